// dotnet run --project host [server address]
// Without an address the game server stand-in starts on loopback (port GAME_SERVER_PORT, else
// 18080, else a free one). Commands on standard input: screen, click NAME [SENDER or PATH/SENDER], type N TEXT,
// back (the device's back key), background S (the app leaves for S seconds), wait S, quit.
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
		double waitUntil = 0;
		while (!Engine.QuitRequested)
		{
			string command;
			if (clock.Elapsed.TotalSeconds >= waitUntil && commands.TryTake(out command))
			{
				if (!Run(command.Trim(), clock, ref waitUntil)) break;
			}
			Engine.Step();
			double ahead = Engine.FrameCount / 60.0 - clock.Elapsed.TotalSeconds;
			if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
		}
		if (server != null) server.Dispose();
		return 0;
	}

	private static bool Run(string command, Stopwatch clock, ref double waitUntil)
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
				if (words.Length > 1 && double.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds)) waitUntil = clock.Elapsed.TotalSeconds + seconds;
				break;
			case "background":
				float away;
				if (words.Length > 1 && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out away)) Engine.Background(away);
				break;
			default:
				Console.WriteLine("commands: screen, click NAME [SENDER], type N TEXT, back, background S, wait S, quit");
				break;
		}
		return true;
	}
}
