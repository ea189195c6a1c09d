// Runs the game server stand-in alone: dotnet run --project stubs/GameServer [port]
using System;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : Server.DefaultPort;
			using (Server server = Server.Start(port, Server.DefaultContentDir))
			{
				server.OnLog = Console.WriteLine;
				Console.WriteLine("game server stand-in on " + server.BaseUrl + " (Enter stops it)");
				Console.ReadLine();
			}
		}
	}
}
