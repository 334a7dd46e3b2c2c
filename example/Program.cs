using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	// The host's part of the engine: loads the main scene (or the scene named as the argument), runs the player loop at 60 frames a second and reads the
	// player's commands from stdin between frames. The game's log goes to the console.
	public static class Program
	{
		public static void Main(string[] args)
		{
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true };

			SceneBuilder.RegisterScenes();
			SceneManager.LoadScene(args.Length > 0 ? args[0] : SceneBuilder.MainScene);
			reader.Start();

			Commands commands = new Commands(Console.Out);
			Stopwatch clock = Stopwatch.StartNew();
			double next = 0;
			while (true)
			{
				string line;
				if (lines.TryTake(out line))
				{
					Console.WriteLine("> " + line);
					if (!commands.Execute(line))
						break;
				}
				else if (lines.IsCompleted)
					break;
				EngineHost.Step(1f / 60f);
				next += 1000.0 / 60.0;
				double ahead = next - clock.Elapsed.TotalMilliseconds;
				if (ahead > 0)
					Thread.Sleep((int)ahead);
				else
					next = clock.Elapsed.TotalMilliseconds;
			}
			Console.WriteLine("Bye.");
		}
	}
}
