/*
 * Drives the shared host end to end, starting each test from a freshly loaded sdk scene. Each test
 * joins stub phones through the Host fixture, pumps engine frames with RunUntil, and checks what
 * the registry stub logged, what the phone stub received and what the last frame drew.
 * Registry.Mark pairs with a zero-timeout WaitFor, so only registry lines after the mark count and
 * RunUntil supplies the waiting. Tests that join a phone finish with Leave, so the next test
 * starts with no controller. Shared connection state that a test changes, such as host visibility
 * or the fatal flag, is set back before it returns.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using ObtaNo.Devices;
using ObtaNo.Discovery;
using ObtaNo.IO;
using Phone;
using Registry;
using UnityEngine;
using Xunit;

namespace ObtaNo.Tests
{
	/// <summary>
	/// The host with the registry and phones.
	/// </summary>
	[Collection("host")]
	public class HostTests
	{
		private Host host;

		/// <summary>
		/// xUnit builds a new instance for each test but passes in the one Host from the collection
		/// fixture. Reloading the sdk scene disposes phones left by the last test and waits up to 3
		/// s for the controller list to empty.
		/// </summary>
		public HostTests(Host host)
		{
			this.host = host;
			host.Load("sdk");
		}

		/// <summary>
		/// Copies the last frame's draw list and returns the first item with this texture, or null
		/// when that logo was not drawn.
		/// </summary>
		DrawnItem Logo(string texture)
		{
			return new List<DrawnItem>(EngineDriver.LastFrameDraws).Find(d => d.Texture == texture);
		}

		[Fact]
		public void HostRegistersTakesItsSlotAndRegistersAgainAfterTheRegistryDrops()
		{
			// Set once in the Host constructor: its first build, with no app id, must log the
			// missing authentication data and never reach setup.
			Assert.True(host.StoppedWithoutAppId);
			// Waits for the colour logo to be drawn with its green channel between 0.39 and 0.41.
			Assert.True(host.RunUntil(() => Logo("bmLogoColor") != null && Logo("bmLogoColor").Color.g > 0.39f && Logo("bmLogoColor").Color.g < 0.41f));

			// Only registry lines after this mark count. WaitFor with a zero timeout checks once,
			// and RunUntil supplies the frames and the waiting.
			int mark = host.Registry.Mark();
			host.Connection.UpdateRegistryDetails();
			host.Connection.SetHostVisible(false);
			Assert.True(host.RunUntil(() => host.Registry.WaitFor("registry.update", 0, mark) && host.Registry.WaitFor("registry.setVisible", 0, mark)));
			// Slot 1 is where the constructor found the host, and after SetHostVisible(false) the
			// registry must list it as hidden there.
			Assert.False(host.Registry.IsVisible(host.Registry.HostInSlot(1)));
			// Makes the host visible again so that later tests find it listed.
			host.Connection.SetHostVisible(true);

			// Replaces the registry on the same port. The host must notice the drop and take slot
			// 1 again within 10 s.
			host.Registry.Dispose();
			host.Registry = new RegistryServer(8088);
			host.Registry.Start();
			Assert.True(host.RunUntil(() => host.Registry.HostInSlot(1) != null, 10000));
		}

		[Fact]
		public void PhoneJoinsAndOneTooManyIsKilled()
		{
			// Collects the state that each device transition moves to.
			List<ConnectionState> states = new List<ConnectionState>();
			host.Connection.DeviceStateChange += (connection, device, from, to) => states.Add(to);
			int mark = host.Registry.Mark();

			PhoneStub phone = host.Join("Tester");

			// Join returns only once the ACK and the device are both in place, so both transitions
			// are already recorded by then.
			Assert.Equal(new[] { ConnectionState.CONNECTING, ConnectionState.CONNECTED }, states);
			Assert.True(host.RunUntil(() => host.Drawn("Tester has connected") && Logo("bmLogoWithConnection") != null));
			// The sdk scene takes one player, so the registry sees 1/1 and the full host is
			// hidden.
			Assert.True(host.RunUntil(() => host.Registry.WaitFor("players 1/1", 0, mark)));
			Assert.False(host.Registry.IsVisible(host.Registry.HostInSlot(1)));

			// A second phone is refused. Its only transition is the third one in the list, to
			// DISCONNECTED, and it leaves no device in the store or the controller list.
			PhoneStub extra = new PhoneStub("Extra");
			extra.Start();
			Assert.True(host.RunUntil(() => states.Count == 3));
			Assert.Equal(ConnectionState.DISCONNECTED, states[2]);
			Assert.False(extra.Connected);
			Assert.Single(BMConnection.ControllerDevices);
			Assert.Null(DeviceStore.GetInstance().GetDevice(extra.Id));
			extra.Dispose();
			host.Leave(phone);
		}

		[Fact]
		public void FailedConnectIsNotified()
		{
			// Earlier tests' notifications may fill the stack, and one more would be dropped.
			Assert.True(host.RunUntil(() => UnityEngine.Object.FindObjectsOfType(typeof(BMPopupNotification)).Length == 0, 15000));
			int mark = host.Registry.Mark();
			PhoneStub phone = new PhoneStub("Gone");
			phone.Start();
			// The phone is disposed as soon as the registry has logged its connect, so the host
			// goes on to reach a phone that is no longer there.
			Assert.True(host.Registry.WaitFor("registry.connect", 5000, mark));
			phone.Dispose();

			// The failure appears as a drawn notification naming the phone and its loopback
			// address, and no controller is added.
			Assert.True(host.RunUntil(() => host.Drawn("Failed to connect to Gone (127.0.0.1)")));
			Assert.Empty(BMConnection.ControllerDevices);
		}

		[Fact]
		public void PhoneInputReachesTheHost()
		{
			PhoneStub phone = host.Join("Tester");
			TouchDevice device = host.DeviceOf(phone);
			List<string> events = new List<string>();
			device.AccelerationChanged += (sender, e) => events.Add("accel");
			device.TouchChanged += (sender, e) => events.Add("touch");

			// Join gave the phone a 480 by 320 screen. So touch 3 at (240, 80) normalises to x
			// 0.5, and touch 4 at (120, 160) normalises to y 0.5.
			phone.Command("accel 0.25 -0.5 1");
			phone.Command("touch 3 240 80 Began 4 120 160 Moved");
			phone.Command("gyro 1 2 3");
			phone.Command("orient 0 0 0.6 0.8");

			// Waits on one value from each of the four commands, since they may land on different
			// frames.
			Assert.True(host.RunUntil(() => device.Orientation.w == 0.8f && device.Gyro.z == 3 && device.touchCount == 2 && device.acceleration.y == -0.5f));
			Assert.Equal(new Vector3(0.25f, -0.5f, 1), device.acceleration);
			Assert.Equal(0.5f, device.touches[0].NormalisedPosition.x);
			Assert.Equal(0.5f, device.touches[1].NormalisedPosition.y);
			Assert.Equal(ObtaNo.Devices.TouchPhase.Moved, device.touches[1].phase);
			// Gyro and orientation raise neither handler, so only accel and touch are recorded, in
			// the order they were sent.
			Assert.Equal(new[] { "accel", "touch" }, events);
			host.Leave(phone);
		}

		[Fact]
		public void HostCommandsReachThePhone()
		{
			PhoneStub phone = host.Join("Tester");
			TouchDevice device = host.DeviceOf(phone);
			BMConnection c = host.Connection;

			c.Vibrate(device);
			c.GetCookie(device, "best");
			c.SetCookie(device, "best", "42");
			// A 901-character value is refused with ArgumentException, and the check after the
			// loop confirms that nothing for it reached the phone.
			Assert.Throws<ArgumentException>(() => c.SetCookie(device, "big", new string('x', 901)));
			c.SetTouchInterval(device, 0.5f);
			c.EnableGyro(device, true);
			c.SetGyroInterval(device, 0.25f);
			c.EnableOrientation(device, false);
			c.SetOrientationInterval(device, 0.125f);
			c.SetIncomingReliability(device, ConnectionReliability.RELIABLE_ORDERED, ConnectionReliability.UNRELIABLE);
			c.SetControlMode(device, ControlMode.NAVIGATION);
			device.SendMessage("hello", "there");
			device.SetControlMode(ControlMode.TEXT_INPUT, "Name");

			// Each call is awaited in turn, up to 3 s each, in the phone's text form. Booleans
			// appear as True and False, and the reliability pair appears as 1 and 0. The
			// connection's own SetControlMode sends an empty second argument, while the device's
			// version carries the text.
			foreach (string call in new[] { "vibrate()", "getCookie(best)", "setCookie(best, 42)", "setTouchInterval(0.5)", "enableGyro(True)", "setGyroInterval(0.25)", "enableOrientation(False)", "setOrientationInterval(0.125)", "setReliabilityForTouch(1, 0)", "SetControlMode(1, )", "hello(there)", "setControlMode(2, Name)" })
			{
				Assert.True(phone.WaitFor("invoke " + call, 3000), call);
			}
			Assert.False(phone.WaitFor("setCookie(big", 0));
			host.Leave(phone);
		}

		[Fact]
		public void CapabilitiesTrialAndStatusesReachBMConnectionPastTheGamesHandler()
		{
			// The controls scene is loaded, and the events below must still reach BMConnection's
			// own handlers.
			host.Load("controls");
			List<string> seen = new List<string>();
			host.Connection.CapabilitiesReceived += device => seen.Add("caps");
			host.Connection.TrialModeChange += device => seen.Add("trial " + device.TrialMode);
			host.Connection.BMStatusChange += (status, device) => seen.Add(status + " " + (device == null ? "none" : device.GetDeviceName()));

			// Capability mask 1 gives GYROSCOPE but not ORIENTATION. The later setCapabilities 3
			// adds ORIENTATION.
			PhoneStub phone = host.Join("Tester", 1);
			TouchDevice device = host.DeviceOf(phone);
			// Joining yields three entries: caps, INITIALIZED and the first trial Normal.
			Assert.True(host.RunUntil(() => seen.Contains("trial Normal")));
			phone.Command("trial start");
			phone.Command("trial end");
			phone.Command("pause");
			phone.Command("parsed");
			// The four commands add only three entries: one more trial Normal from the trial pair,
			// then PAUSE and CONTROLSCHEMEPARSED.
			Assert.True(host.RunUntil(() => seen.Count == 6));
			Assert.True(host.Connection.HasCapability(device, BMCapability.GYROSCOPE));
			Assert.False(host.Connection.HasCapability(device, BMCapability.ORIENTATION));
			phone.Command("call setCapabilities 3");
			Assert.True(host.RunUntil(() => seen.Count == 7));

			Assert.Equal(new[] { "caps", "INITIALIZED Tester", "trial Normal", "trial Normal", "PAUSE Tester", "CONTROLSCHEMEPARSED Tester", "caps" }, seen);
			Assert.True(host.Connection.HasCapabilities(device));
			Assert.True(host.Connection.HasCapability(device, BMCapability.ORIENTATION));
			// No incoming call went unresolved into a missing-method log line.
			Assert.DoesNotContain(EngineDriver.Log, l => l.Contains("No method"));
			host.Leave(phone);
			// The device's capabilities are gone once it has left.
			Assert.False(host.Connection.HasCapabilities(device));
		}

		[Fact]
		public void LeavingKillingAndReconnecting()
		{
			PhoneStub phone = host.Join("Tester");
			TouchDevice device = host.DeviceOf(phone);
			// Joining creates a control layout for the device, and leaving removes it.
			Assert.True(host.RunUntil(() => BMControlScheme.Instance.GetLayoutForDevice(device) != null));
			int mark = host.Registry.Mark();
			host.Leave(phone);
			Assert.True(host.RunUntil(() => host.Drawn("Tester has disconnected")));
			Assert.Null(BMControlScheme.Instance.GetLayoutForDevice(device));
			// With its one player gone, the registry count drops to 0/1 and the host becomes
			// visible again.
			Assert.True(host.RunUntil(() => host.Registry.WaitFor("players 0/1", 0, mark) && host.Registry.IsVisible(host.Registry.HostInSlot(1))));

			PhoneStub killed = host.Join("Killed");
			// Killing by id drops the controller at once, with no frames run, and the phone is
			// told that the host disconnected.
			host.Connection.onKillEvent(killed.Id);
			Assert.Empty(BMConnection.ControllerDevices);
			Assert.True(killed.WaitFor("host disconnected", 3000));

			PhoneStub dropped = host.Join("Dropped");
			host.Connection.DisconnectDevice(host.DeviceOf(dropped));
			Assert.Empty(BMConnection.ControllerDevices);
			Assert.True(dropped.WaitFor("host disconnected", 3000));
			// Gives the device store up to 2 s to empty. The result is not asserted.
			host.RunUntil(() => DeviceStore.GetInstance().Size() == 0, 2000);

			// After a reconnect, 5.5 s of frames pass before a fresh phone must be able to join
			// and leave.
			host.Connection.Reconnect();
			host.Frames(5500);
			PhoneStub again = host.Join("Again");
			host.Leave(again);
			killed.Dispose();
			dropped.Dispose();
		}

		[Fact]
		public void SocketErrorsAreIgnoredWhileAControllerIsConnectedElseFatal()
		{
			// Reads the private socket listener by reflection so that socket failures can be
			// injected directly.
			ISocketListener connection = (ISocketListener)typeof(BMConnection).GetField("connection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Connection);
			List<ObtaNoException> errors = new List<ObtaNoException>();
			host.Connection.ServerError += e => errors.Add(e);
			PhoneStub phone = host.Join("Tester");

			// With a controller connected, the failure is reported through ServerError but does
			// not set the fatal flag.
			connection.SocketFailed(new BMSocketException(BMSocketException.SOCKET_FAILED, "in use", new SocketException(10048)));
			Assert.True(host.RunUntil(() => errors.Count == 1));
			Assert.False(host.Connection.hasFatalError);
			host.Leave(phone);

			// The same failure with no controller is fatal: the error logo is drawn, the error is
			// an ObtaNoSocketException, and the message says the address is already bound.
			connection.SocketFailed(new BMSocketException(BMSocketException.SOCKET_FAILED, "in use", new SocketException(10048)));
			Assert.True(host.RunUntil(() => errors.Count == 2 && Logo("bmLogoError") != null));
			Assert.IsType<ObtaNoSocketException>(errors[1]);
			Assert.True(host.Connection.hasFatalError);
			Assert.Contains("already bound", BMConnection.fatalErrorMsg);
			// Clears the fatal flag so that later tests on the shared host start without it.
			host.Connection.hasFatalError = false;
		}
	}
}
