// dotnet run --project host [server address]
// Without an address the game server stand-in starts on loopback (port GAME_SERVER_PORT, else
// 18080, else a free one). Commands on standard input: screen, click NAME [SENDER or PATH/SENDER], type N TEXT,
// tap N [S] (the N-th lane of a play, held S seconds), back (the device's back key),
// background S (the app leaves for S seconds), wait S, quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		GameServer.Server server = null;
		string url;
		if (args.Length > 0)
		{
			url = args[0];
		}
		else
		{
			string port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			try { server = GameServer.Server.Start(port == null ? GameServer.Server.DefaultPort : int.Parse(port), GameServer.Server.DefaultContentDir); }
			catch (System.Net.HttpListenerException) { server = GameServer.Server.Start(0, GameServer.Server.DefaultContentDir); }
			server.OnLog = line => Console.WriteLine("[server] " + line);
			url = server.BaseUrl;
			Console.WriteLine("[server] game server stand-in on " + url);
		}

		BlockingCollection<string> commands = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) commands.Add(line);
			commands.Add("quit");
		}) { IsBackground = true }.Start();

		Host.Boot(url);
		Stopwatch clock = Stopwatch.StartNew();
		int waitUntil = 0;
		while (!Engine.QuitRequested)
		{
			string command;
			if (Engine.FrameCount >= waitUntil && commands.TryTake(out command))
			{
				if (!Run(command.Trim(), ref waitUntil)) break;
			}
			Engine.Step();
			double ahead = Engine.FrameCount / 60.0 - clock.Elapsed.TotalSeconds;
			if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
		}
		if (server != null) server.Dispose();
		return 0;
	}

	private static bool Run(string command, ref int waitUntil)
	{
		string[] words = command.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		switch (words[0])
		{
			case "quit":
				return false;
			case "back":
				Input.PressKey(KeyCode.Escape);
				break;
			case "screen":
				Console.Write(Host.Screen());
				break;
			case "click":
				if (words.Length > 1 && !Host.Click(words[1], words.Length > 2 ? words[2] : null)) Console.WriteLine("that button is off");
				break;
			case "type":
				int n;
				if (words.Length < 2 || !int.TryParse(words[1], out n) || !Host.Type(n, words.Length > 2 ? words[2] : "")) Console.WriteLine("no such input field");
				break;
			case "wait":
				double seconds;
				// in frames from the command before it (each command takes a frame), so taps between
				// waits keep the beat
				if (words.Length > 1 && double.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds)) waitUntil = Engine.FrameCount - 1 + (int)Math.Round(seconds * 60);
				break;
			case "tap":
				int lane;
				float held = 0f;
				if (words.Length < 2 || !int.TryParse(words[1], out lane) || (words.Length > 2 && !float.TryParse(words[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out held)) || !Host.Tap(lane, held)) Console.WriteLine("no such lane");
				break;
			case "background":
				float away;
				if (words.Length > 1 && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out away)) Engine.Background(away);
				break;
			default:
				Console.WriteLine("commands: screen, click NAME [SENDER], type N TEXT, tap N [S], back, background S, wait S, quit");
				break;
		}
		return true;
	}
}
