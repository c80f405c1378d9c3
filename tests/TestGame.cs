using System;
using System.IO;
using UnityEngine;

// The game started through the host's own code in a fresh data folder; a second TestGame on the same folder is a restart.
public sealed class TestGame : IDisposable
{
	public readonly string Folder;
	public readonly StringWriter Output = new StringWriter();
	public readonly HostSession Session;

	public TestGame(string folder = null)
	{
		Folder = folder ?? Directory.CreateTempSubdirectory("game").FullName;
		Session = new HostSession(Folder, Output);
		Session.Start();
	}

	public Scene Scene { get { return Session.Scene; } }

	// Runs host commands and returns what they printed.
	public string Run(params string[] commands)
	{
		int start = Output.GetStringBuilder().Length;
		foreach (string command in commands)
		{
			Session.Execute(command);
		}
		return Output.ToString().Substring(start);
	}

	public GameObject Find(string path)
	{
		return HostSession.Find(path);
	}

	// The requests on their way reach the servers before these stop: the backend client, like the engine, is one per process.
	public void Dispose()
	{
		Session.RunFrames(5, HostSession.FrameTime);
		Session.Stop();
	}
}
