// Example player: `dotnet run --project examples/Player -- SCENE [--registry HOST]` builds the scene, runs frames at about 60 a second and takes typed commands from stdin.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		/// <summary>Frames between two looks at what the game draws (about once a second).</summary>
		const int ScreenCheckFrames = 60;

		public static int Main(string[] args)
		{
			string scene = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--registry" && i + 1 < args.Length)
				{
					Scenes.RegistryHost = args[++i];
				}
				else if (scene == null && !args[i].StartsWith("--"))
				{
					scene = args[i];
				}
				else
				{
					return Fail("unknown argument " + args[i]);
				}
			}
			if (scene == null || Array.IndexOf(Scenes.Names, scene) < 0)
			{
				return Fail(scene == null ? "no scene given" : "unknown scene " + scene);
			}

			EngineDriver.EchoLog = true;
			Scenes.Build(scene);
			Console.Out.WriteLine("scene " + scene + " (registry " + Scenes.RegistryHost + "); " + Commands.Usage);

			// Typed lines are queued by a background reader; null marks the end of stdin.
			BlockingCollection<string> typed = new BlockingCollection<string>();
			Thread reader = new Thread(() => {
				string line;
				while ((line = Console.In.ReadLine()) != null)
				{
					typed.Add(line);
				}
				typed.Add(null);
			});
			reader.IsBackground = true;
			reader.Start();

			Stopwatch clock = Stopwatch.StartNew();
			double frameMs = 1000.0 * EngineDriver.FrameStep;
			double due = 0;
			string lastScreen = null;
			for (long frame = 1; ; frame++)
			{
				if (!RunTyped(typed))
				{
					break;
				}
				EngineDriver.RunFrame();
				if (frame % ScreenCheckFrames == 1)
				{
					List<string> text = EngineDriver.LastFrameText().Select(t => t.Length > 80 ? t.Substring(0, 77) + "..." : t).ToList();
					string screen = "screen: " + (text.Count == 0 ? "(no text)" : string.Join(" | ", text).Replace("\n", "\\n"));
					if (screen != lastScreen)
					{
						Console.Out.WriteLine(screen);
						lastScreen = screen;
					}
				}
				due += frameMs;
				double wait = due - clock.Elapsed.TotalMilliseconds;
				if (wait > 0)
				{
					Thread.Sleep(TimeSpan.FromMilliseconds(wait));
				}
				else if (wait < -250)
				{
					// Far behind (a slow frame or a long command): start the schedule again.
					due = clock.Elapsed.TotalMilliseconds;
				}
			}

			// OnApplicationQuit: BMConnection disposes its sockets. A stray foreground thread must not keep us.
			EngineDriver.Quit();
			Console.Out.WriteLine("bye");
			Console.Out.Flush();
			Environment.Exit(0);
			return 0;
		}

		/// <summary>Runs the queued lines between two frames; false on `quit` or the end of stdin.</summary>
		static bool RunTyped(BlockingCollection<string> typed)
		{
			string line;
			while (typed.TryTake(out line))
			{
				if (line == null || line.Trim() == "quit")
				{
					return false;
				}
				Commands.Run(line);
			}
			return true;
		}

		static int Fail(string message)
		{
			Console.Error.WriteLine(message);
			Console.Error.WriteLine("usage: dotnet run --project examples/Player -- SCENE [--registry HOST]; SCENE one of: " + string.Join(", ", Scenes.Names));
			return 2;
		}
	}
}
