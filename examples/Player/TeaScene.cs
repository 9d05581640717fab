// Example player: the tea-making robot-arm game scene.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		static void Tea() {}
	}
}
