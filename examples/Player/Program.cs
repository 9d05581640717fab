using System;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Scenes.Build(args.Length > 0 ? args[0] : "sdk");
			EngineDriver.RunFrames(10);
			EngineDriver.Quit();
			return 0;
		}
	}
}
