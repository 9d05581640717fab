/*
 * Plays the tea scene from a joined phone. Controller calls from the phone move the arm. Then key
 * presses, plus triggers and collisions simulated by EngineDriver, fill the cup and rest it on the
 * tray until the win line is logged. A final key brings the scene back with the game-over flag
 * cleared.
 */
using System;
using System.Collections.Generic;
using Phone;
using UnityEngine;
using Xunit;

namespace ObtaNo.Tests
{
	/// <summary>
	/// The tea game, with a phone as the player.
	/// </summary>
	[Collection("host")]
	public class TeaGameTests
	{
		private Host host;

		public TeaGameTests(Host host)
		{
			this.host = host;
		}

		[Fact]
		public void PhoneDrivesTheArmAndAServedRecipeWins()
		{
			host.Load("tea");
			PhoneStub phone = host.Join("Tester@gmail.com");
			// The scene sets control mode 0 on the phone, and a label reading just Tester must be
			// drawn inside the screen bounds.
			Assert.True(host.RunUntil(() => phone.WaitFor("invoke SetControlMode(0, )", 0)));
			Assert.True(host.RunUntil(() => new List<DrawnItem>(EngineDriver.LastFrameDraws).Exists(d => d.Text == "Tester"
				&& d.Rect.x >= 0 && d.Rect.x < Screen.width && d.Rect.y >= 0 && d.Rect.y < Screen.height)));

			Vector3 target = GameObject.Find("ArmTarget").transform.position;
			// Holds up and raise for 500 ms with the fingers closed, then releases them and lets
			// 300 ms pass. The arm target must have moved forward in z and up in y.
			phone.Command("call onUp down");
			phone.Command("call onRaise down");
			phone.Command("call onFingersClosed down");
			host.Frames(500);
			phone.Command("call onUp up");
			phone.Command("call onRaise up");
			host.Frames(300);
			Vector3 moved = GameObject.Find("ArmTarget").transform.position;
			Assert.True(moved.z > target.z && moved.y > target.y);
			// Closing the fingers sets the index joint's spring target to 80.
			Assert.Equal(80, GameObject.Find("IndexDistal").GetComponent<HingeJoint>().spring.targetPosition);

			EngineDriver.PressKey(KeyCode.F1);
			EngineDriver.RunFrames(2);
			GameObject water = GameObject.Find("CupWater");
			EngineDriver.Trigger(water, GameObject.Find("TeaBag"));
			for (int i = 0; i < 10; i++)
			{
				// Ten presses of the kettle button by the fingertip, 8 frames apart, spawn the
				// water molecules that are then triggered into the cup.
				EngineDriver.Collide(GameObject.Find("KettleButton"), GameObject.Find("IndexDistal"), 3);
				EngineDriver.RunFrames(8);
			}
			foreach (GameObject molecule in EngineDriver.AllObjects.FindAll(o => o.name == "WaterMolecule(Clone)"))
			{
				EngineDriver.Trigger(water, molecule);
			}
			EngineDriver.RunFrames(2);
			Assert.Contains("Cup is acceptably full!", EngineDriver.Log);
			// The cup rests on the tray for 130 frames before the win line is expected.
			for (int i = 0; i < 130; i++)
			{
				EngineDriver.Stay(GameObject.Find("Tray"), GameObject.Find("Cup"));
				EngineDriver.RunFrame();
			}
			Assert.Contains(EngineDriver.Log, l => l.Contains("YOU HAVE SUCCESFULLY OVERCOME ADVERSITY"));

			// F10 brings back the "-ADD TEA BAG" text with the game-over flag cleared.
			EngineDriver.PressKey(KeyCode.F10);
			EngineDriver.RunFrames(3);
			Assert.True(host.Drawn("-ADD TEA BAG"));
			Assert.False(TeaTrayScript.mbGameover);
			host.Leave(phone);
			// No exception line was logged during the whole game.
			Assert.DoesNotContain(EngineDriver.Log, l => l.StartsWith("Exception:"));
		}
	}
}
