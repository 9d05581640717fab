using System;
using System.Net;
using System.Net.Sockets;
using System.Security;
using ObtaNo.Util.Logging;
using ObtaNo.Util;

namespace ObtaNo.IO
{
	/// <summary>
	/// UDP socket that carries one packet per datagram. It counts as connected without any
	/// handshake.
	/// </summary>
	public class UnreliableSocket : AbstractSocket
	{
		/// <summary>
		/// Instance of Logger for debugging
		/// </summary>
		private static ILogger log = LoggerFactory.GetLogger("UnreliableSocket");
		
		/// <summary>
		/// Local endpoint of this socket
		/// </summary>
		private EndPoint epSender;
		
		/// <summary>
		/// The port that has been bound to this UnreliableSocket
		/// </summary>
		public int LocalPort
		{
			get
			{
				// Before the socket is bound, LocalEndPoint is null and this throws.
				return ((IPEndPoint) socket.LocalEndPoint).Port;
			}
		}

		/// <summary>
		/// Default socket constructor, uses IPv4 and UDP
		/// </summary>
		public UnreliableSocket() : base(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) {}

		/// <summary>
		/// Constructs a socket with the specified parameters
		/// </summary>
		/// <param name="family">AddressFamily of this socket</param>
		/// <param name="socketType">SocketType of this socket</param>
		/// <param name="protocolType">ProtocolType of this socket</param>
		public UnreliableSocket(AddressFamily family, SocketType socketType, ProtocolType protocolType) : base(family, socketType, protocolType) {}

		/// <summary>
		/// Waits for data to be received using the <c>BeginReceiveFrom</c> function
		/// </summary>
		public override void BeginWaitingForData()
		{
			base.BeginWaitingForData ();
			// epSender must already be set, which BindSocket does. Each datagram is written at
			// index 0 and overwrites the previous one.
			socket.BeginReceiveFrom(
				receiveBuffer,
				0,
				receiveBuffer.Length,
				SocketFlags.None,
				ref epSender,
				new AsyncCallback(ReceiveData),
				epSender
			);		
		}
		
		/// <summary>
		/// Callback to process the data receiving the asynchronous receive
		/// </summary>
		/// <param name="iar">The asynchronous result</param>
		private void ReceiveData(IAsyncResult iar)
		{
			int recv = 0;
			try
			{
				// EndReceiveFrom replaces epSender with the sender's address.
				recv = socket.EndReceiveFrom(
					iar,
					ref epSender
				);
			}
			catch (SocketException se)
			{
				log.Error("Unreliable socket FAILURE: " + se);
				// Receiving restarts after a socket error so that one failed datagram does not
				// stop reception.
				if (!closing) BeginWaitingForData();
				return;
			}
			catch (SecurityException)
			{
				if (!closing) socket.BeginReceiveFrom(
											  receiveBuffer,
											  0,
											  receiveBuffer.Length,
											  SocketFlags.None,
											  ref epSender,
											  new AsyncCallback(ReceiveData),
											  epSender
										  );
				return;
			}

			// Parse failures are logged, and receiving continues.
			if (recv > 0)
			{
				try {					
					OnPacketReceived(
						GetPacketFromBuffer()
					);
				} catch (Exception ex) {
					
					log.Error("Failed to get packet from buffer {0}", ex);
				}
			}
			else
			{
				// A zero-length datagram clears the connected flag, but receiving still continues.
				connected = false;
				log.Error("Received 0 bytes on socket: " + socket.SocketType + " " + socket);
			}
			// Each callback schedules the next receive; without this, reception stops after one
			// datagram.
			if (!closing) socket.BeginReceiveFrom(
										  receiveBuffer,
										  0,
										  receiveBuffer.Length,
										  SocketFlags.None,
										  ref epSender,
										  new AsyncCallback(ReceiveData),
										  epSender
									  );
		}

		/// <summary>
		/// Init calll
		/// </summary>
		protected override void Init()
		{
			// if error, will throw an exception
			socket.SetSocketOption(SocketOptionLevel.Socket,
								   SocketOptionName.ReuseAddress, 1);
			
			// The base Init's send timeout and linger options are not applied here.
			StartQueueReaders();
		}

		/// <summary>
		/// Wraps existing socket errors in a <c>BMSocketException</c>
		/// and dispatches to the current listeners
		/// </summary>
		/// <param name="msg">Message of the error</param>
		/// <param name="se">The caught exception</param>
		protected void ThrowSocketError(string msg, SocketException se)
		{
			lock(listeners.SyncRoot)
			{
				foreach (ISocketListener listener in listeners)
				{
					listener.SocketFailed(new BMSocketException(BMSocketException.SOCKET_FAILED, msg, se));
				}
			}
		}
		
		/// <summary>
		/// Binds a local endpoint to this unreliable socket with IPAddress.Any
		/// and port 0, meaning a random port will be chosen to bind to
		/// </summary>
		public void BindSocket()
		{
			// Once the socket is bound, further calls do nothing.
			if (socket.IsBound) return;
			log.Debug("attempting to bind");
			// Port 0 lets the system choose a free port, which can then be read from LocalPort.
			IPEndPoint epHost = new IPEndPoint(IPAddress.Any, 0);
			// Gives epSender a non-null value so BeginReceiveFrom can be called.
			epSender = epHost;
			try
			{
				socket.Bind(epHost); // bind to server
			}
			catch (SocketException se)
			{
				log.Error("Problem Binding Socket (" + se.ErrorCode + ") - " + se.Message);
				// A bind failure is reported to listeners as SOCKET_FAILED rather than thrown.
				ThrowSocketError("Problem Binding Socket", se);
			}
		}

		/// <summary>
		/// Sends the provided packet to the destination
		/// </summary>
		/// <param name="packet">The packet to send</param>
		/// <param name="address">The destination of the packet</param>
		public override void SendOnSocket(Packet packet, BMAddress address)
		{
			try
			{
				BMStream stream = new BMStream();
				// No length prefix is needed because a datagram keeps its own boundaries.
				stream.WriteObject(packet);
				ArraySegment<byte> buff = stream.WrittenSegment;
				socket.SendTo(
					buff.Array,
					buff.Offset,
					buff.Count,
					SocketFlags.None,
					address.UnreliableEndPoint
				);
			}
			catch (SocketException se)
			{
				log.Error("Problem Sending Data " + se.ErrorCode + " -- " + se.Message + " -- " + this);
				ThrowSocketError("Problem Sending Data", se);
			}
			catch (Exception ex)
			{
				log.Error("Problem Sending Data " + ex.Message);
			}
		}
		
		/// <summary>
		/// Sets the connected boolean to true
		/// </summary>
		/// <param name="address">Address to connect to, ignored</param>
		/// <returns>True</returns>
		public override bool ConnectSocket(BMAddress address)
		{
			// UDP is connectionless, so this only sets the flag and notifies listeners; the
			// address is not used.
			SetConnected(true);
			return true;
		}
	}
}
