using System;
using System.IO;
using UnityEngine;

/// <summary>Every test runs the engine stand-in headless, with its data under a fresh temp folder.</summary>
public static class TestEnv
{
	public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	static TestEnv()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
	}

	public static void Start()
	{
		Engine.Reset();
	}

	/// <summary>Steps frames until done() or the frame budget runs out; false on time-out.</summary>
	public static bool StepUntil(Func<bool> done, int frames = 6000)
	{
		for(int i = 0; i < frames; ++i)
		{
			if(done()) return true;
			Engine.Step();
			if(i % 10 == 9) System.Threading.Thread.Sleep(1);
		}
		return done();
	}
}

[Xunit.CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection
{
}
