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

	/// <summary>A fresh engine over an emptied data folder (no installed data, no saved account).</summary>
	public static void Start()
	{
		Host.Shutdown();
		Engine.Reset();
		if(Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
	}

	/// <summary>The server stand-in in process on a free port, and the game started from scene 0 against it.</summary>
	public static GameServer.Server Boot()
	{
		Start();
		GameServer.Server server = GameServer.Server.Start(0, GameServer.Server.DefaultContentDir);
		Host.Boot(server.BaseUrl);
		return server;
	}

	/// <summary>Boots and waits for the title's Login / New Game choice.</summary>
	public static GameServer.Server BootToTitle()
	{
		GameServer.Server server = Boot();
		Xunit.Assert.True(StepUntil(() => Title != null && Title.State == TitleScene.STATE.Select, 20000));
		return server;
	}

	public static TitleScene Title
	{
		get { return Host.Scene == null ? null : Host.Scene.GetComponent<TitleScene>(); }
	}

	/// <summary>Steps frames until done() or the frame budget runs out; false on time-out.</summary>
	public static bool StepUntil(Func<bool> done, int frames = 6000)
	{
		for(int i = 0; i < frames; ++i)
		{
			if(done()) return true;
			Engine.Step();
			System.Threading.Thread.Sleep(1);
		}
		return done();
	}
}

[Xunit.CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection
{
}
