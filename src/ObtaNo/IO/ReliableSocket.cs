using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ObtaNo.Util;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
	/// <summary>
	/// TCP socket. Each frame is a 4-byte length followed by that many bytes. The first frame
	/// received is a version handshake and later frames are packets, read on a background thread
	/// for each connection.
	/// </summary>
	public class ReliableSocket : AbstractSocket
	{
		private static ILogger log = LoggerFactory.GetLogger("ReliableSocket");
		
		public event Action<ReliableSocket> OnDisconnect;
		public event Action<ReliableSocket> OnConnect; 
		public event Action<ReliableSocket> OnConnectFailed; 

		protected NetworkStream stream;
		protected BMAddress remoteAddress;

		public ReliableSocket() : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) {}

		public override bool IsSharedConnection()
		{
			return false;
		}

		protected override void Init()
		{	
			// Replaces the base Init, so the send timeout and linger options are not set here.
			socket.SetSocketOption(
				SocketOptionLevel.Socket, 
				SocketOptionName.ReuseAddress, 
				1
			);

			StartQueueReaders();
		}

		/// <summary>
		/// Attempts to connect this socket to the specified address
		/// through a TCP connection
		/// </summary>
		/// <param name="address"></param>
		/// <returns>True if connection was fine, false otherwise</returns>
		public override bool ConnectSocket(BMAddress address)
		{
			try
			{
				remoteAddress = address;
				// The connect is asynchronous, so true only means it started. The outcome arrives
				// through OnConnect or OnConnectFailed.
				socket.BeginConnect(address.ReliableEndPoint, HandleConnect, null);
				return true;
			}
			catch (SocketException se)
			{
				log.Error("Problem Connecting Reliable Socket (" + se.ErrorCode + ") - " + se.Message);
			}
			return false;
		}

		/// <summary>
		/// Reads and processes a TCP handshake
		/// </summary>
		/// <returns>True if handshake succeeded, false otherwise</returns>
		private bool ReadHandshake()
		{
			try
			{
				BMStream reader = new BMStream(receiveBuffer);
				Handshake incomingHandshake = new Handshake(GetRequiredVersion());
				incomingHandshake.ParseHandshake(reader);
				return incomingHandshake.isValid();
			}
			catch (Exception error)
			{
				log.Error("Got an error on handshake: " + error.Message);
			}
			return false;
		}

		protected override void SocketConnected(bool connected)
		{
			if (connected)
			{
				// Send handshake
				Handshake outgoingHandshake = new Handshake(GetRequiredVersion());
				// The handshake is sent synchronously before listeners hear of the connection.
				socket.Send(outgoingHandshake.WriteHandshake().Buffer);
			}
			base.SocketConnected(connected);
		}

		public override void BeginWaitingForData() {}

		void HandleConnect(IAsyncResult result)
		{
			try
			{
				socket.EndConnect(result);
				// false means the stream does not own the socket, so closing the stream leaves the
				// socket open for Disconnect.
				stream = new NetworkStream(socket, false);
				// Set before the reader starts, because WaitForData exits at once while connected
				// is false.
				connected = true;
				Thread reader = new Thread(WaitForData);
				reader.IsBackground = true;
				reader.Start();
				// Listener calls and events are handed to BMMessengerService.Post instead of
				// running inside this callback.
				BMMessengerService.Post(() => SetConnected(true));
				BMMessengerService.Post(() => PostEvent(OnConnect));
			}
			catch (SocketException se)
			{
				// A socket is no use after a failed connect here, so the retry gets a new one.
				socket.Close();
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				log.Error("Problem connecting socket (" + se.ErrorCode + ") - " + se.Message);
				BMMessengerService.Post(() => PostEvent(OnConnectFailed));
			}
		}

		public override void SendOnSocket(Packet packet, BMAddress address)
		{
			try {
				BMStream stream = new BMStream();
				// The length prefix matches the 4-byte framing that WaitForData reads.
				stream.WriteLengthPrefixedObject(packet);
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

			}
			catch (Exception ex)
			{
				log.Error("Problem Sending Data " + ex.Message);
			}
		}

		/// <summary>
		/// Dispatches a delegate to listener of a given connection
		/// type to the dispatcher thread.
		/// </summary>
		private void PostEvent(Action<ReliableSocket> handler)
		{
			// The event is null when it has no subscribers.
			if (handler != null) handler(this);
		}

		/// <summary>
		/// Reads a specified number of bytes into the receive buffer
		/// </summary>
		/// <param name="bytesToRead">Number of bytes to read</param>
		/// <returns>True if the read was succesffull, false otherwise</returns>
		private bool ReadAllBytes(int bytesToRead)
		{			
			int bytesRead = 0;
			while (bytesRead < bytesToRead) {
				// When the buffer is full, it doubles, capped at bytesToRead, and keeps the bytes
				// already read. Example: a 1024-byte buffer reading a 3000-byte frame grows to
				// 2048, then to 3000. The long cast keeps Length * 2 from overflowing.
				if (bytesRead == receiveBuffer.Length) {
					int newSize = (int) Math.Min((long) bytesToRead, (long) receiveBuffer.Length * 2);
					byte[] grown = new byte[newSize];
					Buffer.BlockCopy(receiveBuffer, 0, grown, 0, bytesRead);
					receiveBuffer = grown;
				}
				int remaining = Math.Min(bytesToRead - bytesRead, receiveBuffer.Length - bytesRead);
				// Read can return fewer bytes than asked for. A return of 0 means the remote side
				// closed the stream.
				int read = stream.Read(receiveBuffer, bytesRead, remaining);
				bytesRead += read;
				if (read == 0)
					break;
			}
			return bytesRead == bytesToRead;
		}

		/// <summary>
		/// Waits for data to be read from the TCP stream, first sets up
		/// with a handshake then passes data over
		/// </summary>
		private void WaitForData()
		{
			bool isSetup = false;
			try
			{
				while (!closing && connected)
				{
					// The length prefix lands in the first 4 bytes of receiveBuffer.
					if (!ReadAllBytes(4)) {
						break;
					}

					BMStream rStream = new BMStream(receiveBuffer);

					int toRead = rStream.ReadInt();
					// A negative length closes the connection.
					if (toRead < 0) {
						log.Warn("Invalid packet length " + toRead + ", Closing connection");
						break;
					}

					// The frame overwrites the prefix at index 0, which is where the parsers read
					// from.
					if (!ReadAllBytes(toRead)) {
						log.Debug("Could not read packet");
						break;
					}
					if (isSetup)
					{
						Packet packet = GetPacketFromBuffer();
						OnPacketReceived(packet);
					}
					else
					{
                        bool result = ReadHandshake();
                        // Set before checking the result; on failure the loop breaks anyway.
                        isSetup = true;
						if (!result)
						{
							log.Warn("Version Handshake failed, Closing connection");
							break;
						}
						log.Debug("Parsed the handshake");
					}
				}
			}
			catch (SocketException se)
			{
				log.Debug("Problem reading from NetworkStream (" + se.ErrorCode + ") - " + se.Message);
			}
			catch (IOException ioe)
			{
				log.Debug("NetworkStream closed - " + ioe.Message);
			}
			finally
			{
				// Runs on every exit. While closing, Dispose handles the socket; otherwise it is
				// disconnected with reuse allowed and OnDisconnect is posted.
				connected = false;
				stream.Close();
				if (!closing)
				{
					socket.Disconnect(true);
					BMMessengerService.Post(() => PostEvent(OnDisconnect));
				}
				log.Debug("Closed reliable thread successfully");
			}
		}
	}
}
