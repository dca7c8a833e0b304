using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world: tests take turns in it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Setup {
	/// <summary>All that the process printed.</summary>
	public static StringWriter log = new StringWriter();
	public static string streaming;

	[ModuleInitializer]
	internal static void Init() {
		string folder = Path.Combine(Path.GetTempPath(), "draritec-tests-" + Guid.NewGuid());
		streaming = Path.Combine(folder, "streaming");
		Directory.CreateDirectory(streaming);
		EngineHost.SetPaths(Path.Combine(folder, "persistent"), streaming);
		Console.SetOut(log);
		// Requests and the local server run on the thread pool while a test waits on frames.
		System.Threading.ThreadPool.SetMinThreads(16, 16);
	}

	/// <summary>Leaves a running game the way the player does, so that none of it lingers.</summary>
	public static void Leave() {
		if (EngineHost.scene == "Game") Player.Run("back");
	}

	/// <summary>What action printed.</summary>
	public static string Log(Action action) {
		int start = log.ToString().Length;
		action();
		return log.ToString().Substring(start);
	}
}
