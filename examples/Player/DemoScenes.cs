// Example player: the demo scenes of 002_part and 003_part.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		static void Menu() {}
		static void Paint() {}
		static void Spheres() {}
		static void Cards() {}
		static void Controls() {}
		static void Trial() {}
		static void Gyro() {}
		static void Orientation() {}
		static void EasyMove() {}
	}
}
