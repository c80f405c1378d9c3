using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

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

	// Runs frames, a few at a time, until the condition holds: the stand-in servers answer on their own threads, so this
	// waits on real time too (30 seconds at most).
	public void RunUntil(Func<bool> done)
	{
		RunUntil(1, done);
	}

	public void RunUntil(int frames, Func<bool> done)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out");
			Run("frames " + frames);
			Thread.Sleep(1);
		}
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
