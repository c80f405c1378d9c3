// The start: builds the scene, starts the stand-in servers, boots the game, then reads commands from standard input.
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		string dataFolder = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_DATA_DIR");
		Scene.RewardsSample = args.Length > 1 && args[1] == "rewards-sample";
		HostSession session = new HostSession(dataFolder);
		session.Start();
		string line;
		while (!session.Ended && (line = Console.ReadLine()) != null)
		{
			session.Execute(line);
		}
		session.Stop();
		return 0;
	}
}
