// Stand-in for the studio's game server: the console start (prefix from the first argument). Not the real backend.
using System;
using System.Threading;

namespace Backend
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			BackendServer server = new BackendServer(args.Length > 0 ? args[0] : "http://127.0.0.1:3000/");
			server.Start();
			Console.WriteLine("Backend stand-in listening on " + server.Prefix);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
