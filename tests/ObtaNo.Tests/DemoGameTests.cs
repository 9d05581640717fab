/*
 * Each test loads a demo scene through the shared Host fixture, joins one or more PhoneStub
 * phones, sends them text commands and runs frames until the scene's drawing, game objects, engine
 * log or the phone's received messages show the expected result. Frames only advance through the
 * host's RunUntil and Frames or EngineDriver.RunFrames, so every check waits on one of those. Each
 * test ends by calling Leave on its phones, and one also resets showLog, because the fixture is
 * given to every test of the "host" collection.
 */
using System;
using System.Collections.Generic;
using ObtaNo.Devices;
using Phone;
using UnityEngine;
using Xunit;

namespace ObtaNo.Tests
{
	/// <summary>
	/// The demo games driven by phones.
	/// </summary>
	[Collection("host")]
	public class DemoGameTests
	{
		private Host host;

		public DemoGameTests(Host host)
		{
			this.host = host;
		}

		/// <summary>
		/// Runs frames until the phone has received the text, passing 4000 to RunUntil as its
		/// limit.
		/// </summary>
		bool Said(PhoneStub phone, string text)
		{
			return host.RunUntil(() => phone.WaitFor(text, 0), 4000);
		}

		/// <summary>
		/// An exact count of active game objects tagged LineSegment; FindGameObjectsWithTag skips
		/// objects that are inactive in the hierarchy.
		/// </summary>
		bool Lines(int count)
		{
			return GameObject.FindGameObjectsWithTag("LineSegment").Length == count;
		}

		/// <summary>
		/// Sends the commands, then runs frames until the host has read the phone's last reliable message.
		/// </summary>
		void Send(PhoneStub phone, params string[] commands)
		{
			foreach (string command in commands)
			{
				phone.Command(command);
			}
			// The count is a fixed 300 frames, however many commands were sent.
			host.Frames(300);
		}

		[Fact]
		public void MenuMovesFocusRunsButtonsEditsTheNameAndSlides()
		{
			host.Load("menu");
			PhoneStub phone = host.Join("Tester");
			// Waiting for control mode 1 first means navigation commands are only sent once the
			// menu has set up the phone.
			Assert.True(Said(phone, "invoke SetControlMode(1, )"));
			Assert.True(host.RunUntil(() => host.Drawn("Tester")));

			Send(phone, "nav down");
			Assert.True(host.RunUntil(() => host.Drawn("Over About this App"), 3000));
			Send(phone, "nav activate");
			Assert.True(host.RunUntil(() => host.Drawn("This app shows how to make your own menu!"), 3000));
			Send(phone, "nav up", "nav up");
			Assert.True(host.RunUntil(() => host.Drawn("Over Sensitivity"), 3000));

			Send(phone, "nav up", "nav activate");
			Assert.True(Said(phone, "invoke SetControlMode(2, Player Name)"));
			// The test expects the bare key command to drop the last letter, so Bob becomes Bo,
			// and the newline to end editing, which returns the phone to control mode 1.
			Send(phone, "key Bob", "key", "key \\n");
			Assert.True(host.RunUntil(() => host.Drawn("Player NameBo"), 3000));
			Assert.True(Said(phone, "invoke SetControlMode(1, )"));

			Send(phone, "nav down", "nav right", "nav right", "nav left");
			Assert.True(host.RunUntil(() => host.Drawn("Slider Value: 0.55"), 3000));
			host.Leave(phone);
		}

		[Fact]
		public void PaintDrawsALinePerTouchAndClears()
		{
			host.Load("paint");
			PhoneStub phone = host.Join("Tester");
			Assert.True(Said(phone, "invoke SetControlMode(3, )"));
			Assert.True(Said(phone, "invoke setTouchInterval(0.05)"));

			Send(phone, "touch 1 100 100 Began 2 300 200 Began", "touch 1 150 120 Moved 2 320 220 Moved");
			// Two touch ids, each with a Began and then a Moved, must give two lines of two
			// vertices each.
			Assert.True(host.RunUntil(() => Lines(2) && Array.TrueForAll(GameObject.FindGameObjectsWithTag("LineSegment"), line => line.GetComponent<LineRenderer>().vertexCount == 2), 3000));

			Send(phone, "press Clear");
			Assert.True(host.RunUntil(() => Lines(0), 3000));
			Send(phone, "touch 3 10 10 Began");
			Assert.True(host.RunUntil(() => Lines(1), 3000));
			// Ending touch 3 and beginning it again with the same id must start a second line, not
			// extend the first.
			Send(phone, "touch 3 10 10 Ended", "touch 3 40 40 Began");
			Assert.True(host.RunUntil(() => Lines(2), 3000));
			Send(phone, "call onClearLines down");
			Assert.True(host.RunUntil(() => Lines(0), 3000));
			host.Leave(phone);
		}

		[Fact]
		public void TwoPhonesDriveTheirOwnSpheres()
		{
			host.Load("spheres");
			EngineDriver.PressKey(KeyCode.T);
			EngineDriver.RunFrames(3);
			// Pressing T must not have logged any exception before any phone has joined.
			Assert.DoesNotContain(EngineDriver.Log, l => l.StartsWith("Exception:"));
			PhoneStub first = host.Join("First");
			PhoneStub second = host.Join("Second");
			GameObject firstSphere = GameObject.Find("Player 1");
			GameObject secondSphere = GameObject.Find("Player 2");
			Assert.Same(host.DeviceOf(first), firstSphere.GetComponent<SphereControl>().device);
			Assert.Same(host.DeviceOf(second), secondSphere.GetComponent<SphereControl>().device);

			// Contact with the terrain at speed 5 comes before the jump; the jump must then set
			// only the second sphere's vertical velocity to 8.
			EngineDriver.Collide(secondSphere, GameObject.Find("Terrain"), 5);
			Send(second, "press Jump");
			Assert.True(host.RunUntil(() => secondSphere.GetComponent<Rigidbody>().velocity.y == 8, 3000));
			Assert.Equal(0, firstSphere.GetComponent<Rigidbody>().velocity.y);

			EngineDriver.Collide(firstSphere, GameObject.Find("Terrain"), 5);
			Send(first, "accel 0 0.5 0", "call onAccel down");
			Assert.True(host.RunUntil(() => firstSphere.GetComponent<Rigidbody>().lastForce != Vector3.zero, 3000));
			// A speed-5 contact must not make the phone vibrate, while the speed-25 contact below
			// must, and only on the first phone.
			Assert.False(first.WaitFor("invoke vibrate()", 0));
			EngineDriver.Collide(firstSphere, GameObject.Find("Terrain"), 25);
			Assert.True(Said(first, "invoke vibrate()"));
			Assert.False(second.WaitFor("invoke vibrate()", 0));

			// The mark is taken before the key presses and passed to the registry's WaitFor below.
			int mark = host.Registry.Mark();
			EngineDriver.PressKey(KeyCode.L);
			EngineDriver.PressKey(KeyCode.T);
			EngineDriver.PressKey(KeyCode.V);
			EngineDriver.RunFrames(3);
			Assert.True(host.Connection.showLog);
			Assert.True(Said(first, "invoke setReliabilityForTouch(1, 1)"));
			Assert.True(host.RunUntil(() => host.Registry.WaitFor("registry.setVisible", 0, mark) && host.Registry.IsVisible(host.Registry.HostInSlot(1))));
			// showLog is turned back off because the same host is used by the other tests.
			host.Connection.showLog = false;
			host.Leave(first);
			host.Leave(second);
		}

		[Fact]
		public void TrialModeIsShownPerDeviceAndLogged()
		{
			host.Load("trial");
			// Even with the scene loaded twice, the assert below still expects exactly two "is now
			// Normal" log lines for the one phone.
			host.Load("trial");
			PhoneStub phone = host.Join("Tester");
			Assert.True(host.RunUntil(() => host.Drawn("Tester is Normal")));
			Send(phone, "trial start");
			Assert.True(host.RunUntil(() => host.Drawn("At least one connected device is in Trial Mode: True"), 3000));
			Send(phone, "trial end");
			Assert.True(host.RunUntil(() => host.Drawn("Tester is Normal"), 3000));
			Assert.Equal(2, EngineDriver.Log.FindAll(l => l == "Tester is now Normal").Count);
			host.Leave(phone);
		}

		[Fact]
		public void GyroAndOrientationFollowOnlyPhonesThatReportThem()
		{
			host.Load("gyro");
			// Joined without a second argument, this phone must never be sent enableGyro.
			PhoneStub plain = host.Join("Plain");
			Send(plain, "gyro 0 0 1");
			Assert.False(plain.WaitFor("enableGyro", 0));
			host.Leave(plain);
			PhoneStub gyro = host.Join("Gyro", 1);
			Assert.True(Said(gyro, "invoke enableGyro(True)"));
			Send(gyro, "gyro 1 0 2");
			Assert.True(host.RunUntil(() => GameObject.Find("Gyro Cube").transform.position.x < 0 && GameObject.Find("Gyro Cube").transform.position.y > 0, 3000));
			host.Leave(gyro);

			host.Load("orientation");
			// With 3 as the second argument, the orientation scene must enable orientation only,
			// and the gyro scene loaded later must enable only the gyro.
			PhoneStub orientation = host.Join("Turner", 3);
			Assert.True(Said(orientation, "invoke enableOrientation(True)"));
			Assert.False(orientation.WaitFor("enableGyro", 0));
			Send(orientation, "orient 0.6 0 0 0.8");
			// The expected rotation has the x part negated from the sent values (0.6 becomes
			// -0.6), and Equals needs it to match.
			Assert.True(host.RunUntil(() => GameObject.Find("Orientation Cube").transform.rotation.Equals(new Quaternion(-0.6f, 0, 0, 0.8f)), 3000));
			host.Leave(orientation);

			host.Load("gyro");
			PhoneStub both = host.Join("Both", 3);
			Assert.True(Said(both, "invoke enableGyro(True)"));
			Assert.False(both.WaitFor("enableOrientation", 0));
			host.Leave(both);
		}

		[Fact]
		public void EasyMoveTurnsWithTiltShowsTouchesAndTheCameraFollows()
		{
			host.Load("easymove");
			GameObject player = GameObject.Find("Player");
			// Moving the player to x = 10 before joining lets the last assert show that the camera
			// followed it to within 20 units.
			player.transform.position = new Vector3(10, 0, 0);
			PhoneStub phone = host.Join("Tester");
			Send(phone, "accel 0.5 0 0", "touch 7 240 160 Began", "press Fire");

			Assert.True(host.RunUntil(() => !player.transform.rotation.Equals(Quaternion.identity), 3000));
			Assert.True(host.RunUntil(() => host.Drawn("7"), 3000));
			Assert.True(host.RunUntil(() => EngineDriver.Log.Contains("got the fire button up"), 3000));
			Assert.Contains("got the fire button down", EngineDriver.Log);
			Assert.True(Vector3.Distance(GameObject.Find("Main Camera").transform.position, player.transform.position) < 20);
			host.Leave(phone);
		}
	}
}
