/*
 * Checks the wire format and the transport directly, with no host or fixture. RoundTrip writes an
 * object and reads it back from the same buffer. The other tests truncate streams, mismatch
 * handshake versions, feed sequenced packets to a device and dispose a socket mid-read. The
 * assembly attribute turns off parallel runs, so these tests and the host collection never
 * overlap.
 */
using System;
using System.Net;
using System.Threading;
using ObtaNo;
using ObtaNo.Devices;
using ObtaNo.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObtaNo.Tests
{
	/// <summary>
	/// The rules the wire rests on: what is written reads back the same, and what is broken or
	/// out of turn is refused.
	/// </summary>
	public class WireTests
	{
		/// <summary>
		/// Writes the object, then reads it back from the written buffer, so any field the
		/// serialiser skips comes back at its default.
		/// </summary>
		static T RoundTrip<T>(T value) where T : BMExternalisable
		{
			BMStream output = new BMStream();
			output.WriteObject(value);
			return (T)new BMStream(output.Buffer).ReadObject();
		}

		static BMRegistryInfo Info(short slot)
		{
			BMRegistryInfo info = new BMRegistryInfo();
			info.device = new iPhone("Tester", "phone-1");
			info.address = new BMAddress(IPAddress.Loopback, 4000, 4001);
			info.appID = "app";
			info.slotID = slot;
			info.currentPlayers = 1;
			info.maxPlayers = 2;
			return info;
		}

		[Fact]
		public void PacketCarriesAnInvokeWithEveryEncoding()
		{
			// Passes one argument of each kind: int, uint, short, float, double, string, bool, and
			// a nested registry info.
			Packet packet = Packet.CreatePacket(PacketType.DATA, new BMInvoke(7, "call", 5, 6u, (short)-3, 1.5f, 2.25, "text", true, Info(0)));
			packet.Channel = 3;
			packet.Sequence = 9;
			packet.TimeStamp = 12.5;
			packet.DeviceId = "host";
			packet.DeviceName = "Host";
			packet.DeviceType = DeviceType.Unity;

			Packet read = RoundTrip(packet);
			BMInvoke invoke = (BMInvoke)read.Message;

			Assert.Equal(new object[] { 3, 9, 12.5, "host", "Host", DeviceType.Unity }, new object[] { read.Channel, read.Sequence, read.TimeStamp, read.DeviceId, read.DeviceName, read.DeviceType });
			Assert.Equal("call", invoke.Method);
			// The first seven arguments must come back with the same CLR types, since boxed 6u and
			// (short)-3 are not equal to ints of the same value.
			Assert.Equal(new object[] { 5, 6u, (short)-3, 1.5f, 2.25, "text", true }, invoke.Arguments[0..7]);
			BMRegistryInfo info = (BMRegistryInfo)invoke.Arguments[7];
			Assert.Equal("phone-1", info.device.GetDeviceId());
			// The nested device keeps its concrete type as well as its id.
			Assert.IsType<iPhone>(info.device);
		}

		[Fact]
		public void RegistryInfoKeepsPlayerCountsOnlyForAHost()
		{
			// Slot 2 marks a host, which keeps 1 of 2 players. Slot 0 reads back 0 and 0 players,
			// though the device name still travels.
			BMRegistryInfo host = RoundTrip(Info(2));
			BMRegistryInfo phone = RoundTrip(Info(0));

			Assert.Equal(new object[] { (short)2, (short)1, (short)2, "app", 4000, 4001 }, new object[] { host.slotID, host.currentPlayers, host.maxPlayers, host.appID, host.address.unreliablePort, host.address.reliablePort });
			Assert.Equal(new object[] { (short)0, (short)0, (short)0, "Tester" }, new object[] { phone.slotID, phone.currentPlayers, phone.maxPlayers, phone.device.GetDeviceName() });
		}

		[Fact]
		public void TouchesAndAcksComeBackEqual()
		{
			TouchState touch = new TouchState();
			touch.position = new Point(160, 80);
			touch.ScreenWidth = 320;
			touch.ScreenHeight = 480;
			touch.phase = ObtaNo.Devices.TouchPhase.Moved;
			touch.touchID = 4;

			TouchState read = RoundTrip(new TouchSet(new[] { touch })).Touches[0];
			AckPacket ack = RoundTrip(new AckPacket(new UnityDevice("Game", "host-1"), new BMAddress(IPAddress.Loopback, 5000, 0)));

			// Normalised x is 160/320 = 0.5 and normalised y is 80/480, both from the screen size
			// written with the touch.
			Assert.Equal(new object[] { 160f, 80f, 0.5f, 80f / 480, ObtaNo.Devices.TouchPhase.Moved, 4 }, new object[] { read.position.x, read.position.y, read.NormalisedPosition.x, read.NormalisedPosition.y, read.phase, read.touchID });
			Assert.Equal(new object[] { "host-1", "Game", DeviceType.Unity, 5000 }, new object[] { ack.device.GetDeviceId(), ack.device.GetDeviceName(), ack.device.GetDeviceType(), ack.address.unreliablePort });
		}

		[Fact]
		public void BrokenStreamsAreRefused()
		{
			BMStream output = new BMStream();
			output.WriteObject(new AccelerationState(1, 2, 3));
			// The first stream loses its last written byte. The second holds only the short 99,
			// which names no type the reader knows.
			byte[] truncated = new byte[output.WrittenSegment.Count - 1];
			Array.Copy(output.Buffer, truncated, truncated.Length);
			BMStream unknown = new BMStream();
			unknown.WriteShort(99);

			Assert.Throws<BMStreamException>(() => new BMStream(truncated).ReadObject());
			Assert.Throws<BMStreamException>(() => new BMStream(unknown.Buffer).ReadObject());
		}

		[Fact]
		public void HandshakeOfAnotherVersionIsRefused()
		{
			BMStream sent = new Handshake(new Version(1, 0, 0)).WriteHandshake();
			BMStream body = new BMStream(sent.Buffer);
			// The sent handshake starts with an int giving the length of the bytes after it.
			Assert.Equal(sent.Buffer.Length - 4, body.ReadInt());
			byte[] message = body.ReadBytes(sent.Buffer.Length - 4);

			Handshake same = new Handshake(new Version(1, 0, 0));
			same.ParseHandshake(new BMStream(message));
			Handshake other = new Handshake(new Version(2, 0, 0));
			// The same bytes parse as valid only against the matching version.
			other.ParseHandshake(new BMStream(message));

			Assert.True(same.isValid());
			Assert.False(other.isValid());
		}

		[Fact]
		public void UnreliableChannelDropsLatePacketsAndAllWhileNotConnected()
		{
			TouchDevice device = new iPhone("Tester", "phone-2");
			// Channels are created so that packets can be routed by channel number. Nothing is
			// sent over a socket.
			device.CreateChannels(new BMAddress(IPAddress.Loopback, 1, 2));
			int read = 0;
			device.AccelerationChanged += (sender, e) => read++;

			Action<int> receive = sequence => {
				Packet packet = Packet.CreatePacket(PacketType.DATA, new AccelerationState(sequence, 0, 0));
				packet.Channel = 1;
				packet.Sequence = sequence;
				device.ProcessPacket(packet);
			};
			// Sequence 1 arrives before CONNECTED and is dropped. Sequence 5 comes after 7, so it
			// is late and dropped. The repeat of 7 and then 8 both pass, so 7, 7 and 8 give three
			// reads and x ends at 8.
			receive(1);
			device.UpdateConnectionState(ConnectionState.CONNECTED);
			receive(7);
			receive(5);
			receive(7);
			receive(8);

			Assert.Equal(3, read);
			Assert.Equal(8f, device.acceleration.x);
		}

		class SlowListener : ISocketListener
		{
			public int Packets;
			/// <summary>
			/// Sleeps 300 ms per packet, so the second packet is still waiting when the socket is
			/// disposed.
			/// </summary>
			public void ProcessPacket(Packet packet) { Packets++; Thread.Sleep(300); }
			public void SocketConnected(BMSocket socket, bool connected) {}
			public void SocketFailed(BMSocketException e) {}
		}

		[Fact]
		public void DisposeWhilePacketsWaitEndsTheSocketQuietly()
		{
			UnreliableSocket socket = new UnreliableSocket();
			SlowListener listener = new SlowListener();
			socket.AddListener(listener);
			socket.BindSocket();
			socket.BeginWaitingForData();
			UnreliableSocket sender = new UnreliableSocket();
			for (int i = 0; i < 2; i++)
			{
				sender.SendOnSocket(Packet.CreatePacket(PacketType.DATA, new AccelerationState(i, 0, 0)), new BMAddress(IPAddress.Loopback, socket.LocalPort, 0));
			}
			// Waits for the first packet to reach the listener, then disposes the socket 100 ms
			// into that packet's 300 ms sleep.
			Assert.True(SpinWait.SpinUntil(() => listener.Packets == 1, 3000));
			Thread.Sleep(100);
			socket.Dispose();
			sender.Dispose();
			Thread.Sleep(500);
			// The waiting second packet is never delivered after the dispose.
			Assert.Equal(1, listener.Packets);
		}
	}
}
