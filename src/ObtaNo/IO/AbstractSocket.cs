using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using ObtaNo.Util.Logging;
using System.Collections.Generic;

namespace ObtaNo.IO
{
	/// <summary>
	/// Base for sockets that queue packets in both directions. Init, called from the constructor,
	/// starts one send thread and one receive thread, and both run until closing is set. Listeners
	/// are called on the receive-queue thread while the listener lock is held.
	/// </summary>
	public abstract class AbstractSocket : BMSocket
	{
		/// <summary>
		/// Logger instance
		/// </summary>
		public static ILogger log = LoggerFactory.GetLogger("AbstractSocket");

		/// <summary>
		/// Event to read when connection times out
		/// </summary>
		public const int readTimeout = 10000;

		/// <summary>
		/// Size of receive buffer
		/// </summary>
		private const int RECEIVE_BUFFER_SIZE = 1024;

		/// <summary>
		/// The version of this BMSocket
		/// </summary>
		public Version socketVersion;

		/// <summary>
		/// The underlying <c>Socket</c> object
		/// </summary>
		protected Socket socket;

		/// <summary>
		/// Listeners to receive data from this BMSocket
		/// </summary>
		protected ArrayList listeners = new ArrayList();

		/// <summary>
		/// Byte buffer for storing/converting data when sending | receiving
		/// </summary>
		protected byte[] receiveBuffer = new byte[RECEIVE_BUFFER_SIZE];

		/// <summary>
		/// Indicates whether or not this BMSocket is connected
		/// </summary>
		protected bool connected = false;

		/// <summary>
		/// Indicates whether or not this BMSocket is closing
		/// </summary>
		protected volatile bool closing = false;

		/// <summary>
		/// Queue for Packets which have been received, and are pending processing
		/// </summary>
		protected Queue<Packet> receiveQueue = new Queue<Packet>();

		/// <summary>
		/// Queue of Packets which need to be sent to remote peer
		/// </summary>
		protected Queue<AddressedPacket> sendQueue = new Queue<AddressedPacket>();

		/// <summary>
		/// Constructs an AbstractSocket / Socket with specified
		/// family, socket type, and protocol information
		/// </summary>
		/// <param name="addressFamily">Family of sockets</param>
		/// <param name="socketType">Socket type to implement</param>
		/// <param name="protocolType">Protocol to use</param>
		public AbstractSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
		{
			// Init is virtual and is called from this constructor, so an override runs before the
			// subclass constructor body has run.
			socket = new Socket(addressFamily, socketType, protocolType);
			// Allow for quick reuse of the same socket
			socket.SetSocketOption(SocketOptionLevel.Socket,
								   SocketOptionName.ReuseAddress,
									 1);
			Init();
		}

		public bool Connected
		{
			get
			{
				// Reports the underlying Socket's state, which can differ from the connected field
				// returned by GetConnected.
				return socket.Connected;
			}
		}

		/// <summary>
		/// Begins the process of receiving data on this BMSocket
		/// </summary>
		public virtual void BeginWaitingForData() {}

		/// <summary>
		/// Indicates whether or not this BMSocket is a shared socket (shared
		/// being the same BMSocket is used to communicate with a specified address
		/// at multiple connection reliabilities)
		/// </summary>
		/// <returns>True if shared, false if not</returns>
		public virtual bool IsSharedConnection()
		{
			// Shared sockets are skipped by MultiSocket.Dispose. Subclasses that own their socket
			// override this to return false.
			return true;
		}

		/// <summary>
		/// Adds a listener to receive callbacks about happenings with this BMSocket
		/// </summary>
		/// <param name="listener">The listener to be added to this BMSocket</param>
		public void AddListener(ISocketListener listener)
		{
			lock(listeners.SyncRoot)
			{
				// Duplicates are ignored, so each listener gets every callback once.
				if (!listeners.Contains(listener))
				{
					listeners.Add(listener);
				}
			}
		}

		/// <summary>
		/// Removes a listener from this BMSocket
		/// </summary>
		/// <param name="listener">The listener to be removed from this BMSocket</param>
		public void RemoveListener(ISocketListener listener)
		{
			if (listeners != null)
			{
				lock(listeners.SyncRoot)
				{
					if (listeners.Contains(listener))
					{
						listeners.Remove(listener);
					}
				}
			}
		}

		/// <summary>
		/// Maintenance called during <c>Socket</c> creation
		/// </summary>
		protected virtual void Init()
		{
			// SendTimeout is in milliseconds, so this sets 5 ms.
			socket.SetSocketOption(SocketOptionLevel.Socket,
								   SocketOptionName.SendTimeout, 5);
			// With linger disabled, Close returns at once and the system handles any unsent data.
			LingerOption opt = new LingerOption(false, 0);
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, opt);

			// Subclass overrides of Init must call StartQueueReaders themselves, as the overrides
			// here do.
			StartQueueReaders();
		}

		/// <summary>
		/// Maintenance called to setup <c>Thread</c> listeners to queues
		/// </summary>
		protected virtual void StartQueueReaders()
		{
			// These are foreground threads, so they keep the process alive until Dispose sets
			// closing and each loop sees it.
			Thread sendQueueProcessor = new Thread(ProcessSendQueue);
			sendQueueProcessor.Start();
			Thread receiveQueueProcessor = new Thread(ProcessReceiveQueue);
			receiveQueueProcessor.Start();
		}

		/// <summary>
		/// Blocking call to listen for and dispatch packets in the Send Queue
		/// </summary>
		protected virtual void ProcessSendQueue()
		{
			// closing is volatile so this loop sees the change made by Dispose on another thread.
			while (!closing)
			{
				ReadSendQueue();
			}
		}

		/// <summary>
		/// Blocking call to listen for and dispatch packets in the Receive Queue
		/// </summary>
		protected virtual void ProcessReceiveQueue()
		{
			while (!closing)
			{
				ReadReceiveQueue();
			}
		}

		/// <summary>
		/// Asynchronously sends a given packet this packets destination
		/// </summary>
		/// <param name="packet">The packet to be sent</param>
		/// <param name="address">The destination address of the packet</param>
		public void Send(Packet packet, BMAddress address)
		{
			lock(sendQueue)
			{
				if (sendQueue != null)
				{
					sendQueue.Enqueue(new AddressedPacket(packet, address));
					// Wakes the send thread waiting in ReadSendQueue.
					Monitor.Pulse(sendQueue);
				}
			}
		}

		/// <summary>
		/// Dequeues the next packet and sends it
		/// </summary>
		protected virtual void ReadSendQueue()
		{
			AddressedPacket readPacket = null;
			lock(sendQueue)
			{
				if (sendQueue.Count == 0)
				{
					// The one-second timeout makes the loop recheck closing at least once a second
					// without a Pulse. Count is checked again because the wait may have timed out.
					Monitor.Wait(sendQueue, 1000);
				}
				if (sendQueue.Count > 0)
				{
					readPacket = sendQueue.Dequeue();
				}
			}

			if (readPacket != null)
			{
				// The packet is sent outside the lock, so a slow send does not block callers of
				// Send.
				SendOnSocket(readPacket.Packet, readPacket.Address);
			}
		}

		/// <summary>
		/// Handles packets which have been received from the remote side, dispatches
		/// packet to individual listeners
		/// </summary>
		/// <param name="packet">The packet to be passed to listeners</param>
		protected virtual void PacketReceived(Packet packet)
		{
			lock(listeners.SyncRoot)
			{
				// Dispatch holds the listener lock. Adding or removing a listener from inside a
				// callback re-enters the lock and changes the ArrayList mid-foreach, which throws
				// InvalidOperationException.
				foreach (ISocketListener listener in listeners)
				{
					listener.ProcessPacket(packet);
				}
			}
		}

		/// <summary>
		/// Disposes the <c>Socket</c> object.
		/// </summary>
		public virtual void Dispose()
		{
			// Set first so both queue loops exit after their current pass.
			closing = true;
			// Cleared under its lock and kept, since the receive thread may still dispatch queued packets.
			lock(listeners.SyncRoot)
			{
				listeners.Clear();
			}
			lock(receiveQueue)
			{
				// The receive thread waits with no timeout, so this null entry is what wakes it.
				// ReadReceiveQueue skips nulls, and the loop then sees closing.
				receiveQueue.Enqueue(null);
				Monitor.Pulse(receiveQueue);
			}
			lock(sendQueue)
			{
				// Pending sends are dropped. The Pulse lets the send thread exit without waiting
				// out its one-second timeout.
				sendQueue.Clear();
				Monitor.Pulse(sendQueue);
			}

			// Shutdown is only tried on a connected socket, and its SocketException is ignored
			// because Close follows anyway.
			if (socket.Connected)
			{
				try
				{
					socket.Shutdown(SocketShutdown.Both);
				}
				catch (SocketException) {}
			}
			else
			{
				log.Debug("Not calling Shutdown() - Socket was not connected");
			}
			socket.Close();
		}

		/// <summary>
		/// Gets the targeted Version for this socket
		/// </summary>
		/// <returns>The targeted socket version</returns>
		protected virtual Version GetRequiredVersion()
		{
			// An explicit socketVersion wins; otherwise the version from SettingsManager is used.
			return socketVersion == null ? SettingsManager.REQUIRED_VERSION : socketVersion;
		}

		/// <summary>
		/// Transforms the buffer into a Packet
		/// </summary>
		/// <returns>A Packet created from the buffer</returns>
		protected virtual Packet GetPacketFromBuffer()
		{
			try
			{
				// Always parses from index 0 of receiveBuffer, where the receive paths place each
				// packet.
				BMStream stream = new BMStream(receiveBuffer);

				// Convert Object into Packet
				Packet p = (Packet) stream.ReadObject();

				p.Received = DateTime.Now;
				return p;
			}
			catch (BMStreamException bmse)
			{	
				log.Error("Failed stream");
				// Stream errors reach listeners as SOCKET_PARSE_ERROR, while other errors are only
				// logged. Both return null, which OnPacketReceived drops.
				lock(listeners.SyncRoot)
				{
					foreach (ISocketListener listener in listeners)
					{
						listener.SocketFailed(new BMSocketException(BMSocketException.SOCKET_PARSE_ERROR, bmse.Message, null));
					}
				}
				return null;
			}
			catch (Exception error)
			{
				log.Error(
					"Problem reading packet from stream \n{0}",
					error.Message
				);
				return null;
			}
		}

		/// <summary>
		/// Handles new packets being received, dispatches to listeners 
		/// and performs necessary actions for different protocols
		/// </summary>
		/// <param name="packet">The received packet</param>
		protected virtual void OnPacketReceived(Packet packet)
		{
			lock(receiveQueue)
			{
				// Failed parses are not queued, so the null that Dispose enqueues can only act as
				// a wake-up.
				if (receiveQueue != null && packet != null)
				{
					receiveQueue.Enqueue(packet);
					Monitor.Pulse(receiveQueue);
				}
			}
		}

		/// <summary>
		/// Blocking read of packets being received, posts packet to packetReceived
		/// </summary>
		protected virtual void ReadReceiveQueue()
		{
			Packet receivedPacket = null;
			lock(receiveQueue)
			{
				// The loop guards against waking with an empty queue. With no timeout, only a
				// Pulse from OnPacketReceived or Dispose ends the wait.
				while (receiveQueue.Count == 0)
				{
					Monitor.Wait(receiveQueue);
				}
				receivedPacket = receiveQueue.Dequeue();
			}
			if (receivedPacket != null)
			{
				PacketReceived(receivedPacket);
			}
		}

		/// <summary>
		/// Determines if the socket is connected or not
		/// </summary>
		/// <returns>False if socket was not connected, true if it was</returns>
		public virtual bool GetConnected()
		{
			return connected;
		}

		/// <summary>
		/// Sets the value of the internal connected boolean to the given
		/// connected value
		/// </summary>
		/// <param name="connected">Value to set as connected</param>
		protected void SetConnected(bool connected)
		{
			this.connected = connected;
			// Listeners are called on the calling thread. ReliableSocket's override sends its
			// handshake first.
			SocketConnected(this.connected);
		}

		/// <summary>
		/// Dispatches the given connected boolean to all of the 
		/// listeners on this socket
		/// </summary>
		/// <param name="connected">The connected value to set</param>
		protected virtual void SocketConnected(bool connected)
		{
			lock(listeners.SyncRoot)
			{
				foreach (ISocketListener listener in listeners)
				{
					listener.SocketConnected(this, connected);
				}
			}
		}

		/// <summary>
		/// Abstract method to begin connecting the socket. Made so 
		/// unreliable and reliable sockets call whatever needs to be
		/// called to begin connecting
		/// </summary>
		/// <param name="address">Address to connect to</param>
		/// <returns>If the socket was connected or not</returns>
		public abstract bool ConnectSocket(BMAddress address);

		/// <summary>
		/// Abstract mehtod for sending a specified packet to the 
		/// specified address, uses the socket type for sending.
		/// Made so unreliable and reliable sockets call whatever
		/// needs to be called to send the packet properly
		/// </summary>
		/// <param name="packet">Packet to send</param>
		/// <param name="address">Address to send packet to</param>
		public abstract void SendOnSocket(Packet packet, BMAddress address);

	}
}
