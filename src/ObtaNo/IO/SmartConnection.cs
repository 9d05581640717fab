using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ObtaNo.Devices;
using ObtaNo.Util;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
	/// <summary>
	/// The host's connection to its phones: one shared UDP socket for all of them, and per phone a
	/// MultiSocket whose reliable socket connects to the phone. Packets go out stamped with the
	/// local device; each packet that comes in goes to the device it names, once.
	/// </summary>
	public class SmartConnection : INetConnection, ISocketListener
	{
		private static ILogger log = LoggerFactory.GetLogger("SmartConnection");

		/// <summary>
		/// The host's own device.
		/// </summary>
		private BMDevice localDevice;

		public event DeviceConnectionStateEvent DeviceStateChange;
		public event ServerErrorEvent ServerError;
		public event Action<BMDevice> DeviceConnectFailed;

		private UnreliableSocket sharedSocket;
		private Dictionary<BMDevice, DeviceSocket> sockets = new Dictionary<BMDevice, DeviceSocket>();

		/// <summary>
		/// The ports are the ones the host is known by; the shared socket binds a free port.
		/// </summary>
		public SmartConnection(int unreliablePort, int reliablePort) {}

		public void ClearEvents()
		{
			DeviceStateChange = null;
			ServerError = null;
			DeviceConnectFailed = null;
		}

		/// <summary>
		/// Binds the shared UDP socket and starts receiving.
		/// </summary>
		public bool EstablishConnection()
		{
			try
			{
				sharedSocket = new UnreliableSocket();
				sharedSocket.AddListener(this);
				sharedSocket.BindSocket();
				sharedSocket.BeginWaitingForData();
			}
			catch (Exception e)
			{
				log.Error("Could not open the shared socket: {0}", e.Message);
				return false;
			}
			return true;
		}

		public void SetLocalDevice(BMDevice device)
		{
			localDevice = device;
			((AbstractDevice)device).Connection = this;
		}

		public void ConnectDevice(BMDevice device)
		{
			((AbstractDevice)device).Connection = this;
			DeviceSocket socket = new DeviceSocket(sharedSocket);
			socket.AddListener(new DeviceListener(this, device));
			socket.Reliable.OnConnectFailed += s => OnConnectFailed(device, socket);
			socket.Reliable.OnDisconnect += s => OnDisconnect(device, socket);
			lock (sockets)
			{
				sockets[device] = socket;
			}
			ChangeState(device, ConnectionState.CONNECTING);
			socket.ConnectSocket(device.GetAddress());
		}

		public void KillDevice(BMDevice device)
		{
			Close(device);
			if (device.GetConnectionState() != ConnectionState.DISCONNECTED)
			{
				ChangeState(device, ConnectionState.DISCONNECTED);
			}
		}

		public void Send(Packet packet, BMDevice toDevice)
		{
			DeviceSocket socket;
			lock (sockets)
			{
				sockets.TryGetValue(toDevice, out socket);
			}
			if (socket == null || localDevice == null)
			{
				log.Warn("No connection to {0}", toDevice);
				return;
			}
			packet.DeviceId = localDevice.GetDeviceId();
			packet.DeviceName = localDevice.GetDeviceName();
			packet.DeviceType = localDevice.GetDeviceType();
			socket.Send(packet, toDevice.GetAddress());
		}

		public void Dispose()
		{
			List<BMDevice> devices;
			lock (sockets)
			{
				devices = new List<BMDevice>(sockets.Keys);
			}
			foreach (BMDevice device in devices)
			{
				Close(device);
				device.UpdateConnectionState(ConnectionState.DISCONNECTED);
			}
			if (sharedSocket != null)
			{
				sharedSocket.Dispose();
				sharedSocket = null;
			}
		}

		private void ChangeState(BMDevice device, ConnectionState toState)
		{
			ConnectionState fromState = device.GetConnectionState();
			device.UpdateConnectionState(toState);
			if (DeviceStateChange != null)
			{
				DeviceStateChange(this, device, fromState, toState);
			}
		}

		/// <summary>
		/// Once the phone's reliable socket is up and the game knows the device, the phone is told
		/// where to send its UDP input.
		/// </summary>
		private void OnConnected(BMDevice device)
		{
			ChangeState(device, ConnectionState.CONNECTED);
			BMAddress hostAddress = new BMAddress(LocalAddressFor(device.GetAddress().address), sharedSocket.LocalPort, 0);
			Packet ack = Packet.CreatePacket(PacketType.ACK, new AckPacket(localDevice, hostAddress));
			ack.Reliability = ConnectionReliability.RELIABLE_ORDERED;
			Send(ack, device);
		}

		private void OnConnectFailed(BMDevice device, DeviceSocket socket)
		{
			if (Close(device) == socket)
			{
				device.UpdateConnectionState(ConnectionState.DISCONNECTED);
				if (DeviceConnectFailed != null)
				{
					DeviceConnectFailed(device);
				}
			}
		}

		private void OnDisconnect(BMDevice device, DeviceSocket socket)
		{
			if (Close(device) == socket)
			{
				ChangeState(device, ConnectionState.DISCONNECTED);
			}
		}

		/// <summary>
		/// Drops and disposes the device's socket; returns it, or null if it had none.
		/// </summary>
		private DeviceSocket Close(BMDevice device)
		{
			DeviceSocket socket;
			lock (sockets)
			{
				if (sockets.TryGetValue(device, out socket))
				{
					sockets.Remove(device);
				}
			}
			if (socket != null)
			{
				sharedSocket.RemoveListener(socket);
				socket.Dispose();
			}
			return socket;
		}

		/// <summary>
		/// The local address that routes to the given one. Connecting a UDP socket sends nothing.
		/// </summary>
		private static IPAddress LocalAddressFor(IPAddress remote)
		{
			using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			{
				probe.Connect(remote, 9);
				return ((IPEndPoint)probe.LocalEndPoint).Address;
			}
		}

		public void ProcessPacket(Packet packet) {}

		public void SocketConnected(BMSocket socket, bool connected) {}

		/// <summary>
		/// Socket failures reach the game as ServerError on the main thread.
		/// </summary>
		public void SocketFailed(BMSocketException e)
		{
			SocketException cause = e.exception ?? new SocketException((int)SocketError.SocketError);
			BMMessengerService.Post(() => {
				if (ServerError != null)
				{
					ServerError(new ObtaNoSocketException(e.Message, cause));
				}
			});
		}

		private class DeviceSocket : MultiSocket
		{
			public DeviceSocket(BMSocket shared) : base(shared) {}

			public ReliableSocket Reliable
			{
				get { return (ReliableSocket)sockets[ConnectionReliability.RELIABLE_ORDERED]; }
			}
		}

		/// <summary>
		/// Every device's MultiSocket hears the shared UDP socket, so a packet is taken only by the
		/// listener of the device it names.
		/// </summary>
		private class DeviceListener : ISocketListener
		{
			private SmartConnection owner;
			private BMDevice device;

			public DeviceListener(SmartConnection owner, BMDevice device)
			{
				this.owner = owner;
				this.device = device;
			}

			public void ProcessPacket(Packet packet)
			{
				if (packet.DeviceId == device.GetDeviceId())
				{
					device.ProcessPacket(packet);
				}
			}

			public void SocketConnected(BMSocket socket, bool connected)
			{
				if (connected)
				{
					owner.OnConnected(device);
				}
			}

			public void SocketFailed(BMSocketException e)
			{
				owner.SocketFailed(e);
			}
		}
	}
}
