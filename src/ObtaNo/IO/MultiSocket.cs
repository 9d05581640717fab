using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;

namespace ObtaNo.IO
{
	/// <summary>
	/// Holds one BMSocket per ConnectionReliability and relays their packets to its own listeners.
	/// A RELIABLE_ORDERED socket is always created; an UNRELIABLE socket exists only when one is
	/// passed in.
	/// </summary>
	public class MultiSocket : ISocketListener, BMSocket
	{
		/// <summary>
		/// Counter for MultiSocket IDs
		/// </summary>
		public static int mid = 0;

		/// <summary>
		/// Dictionary of BMSockets based on connection
		/// reliability.
		/// </summary>
		protected Dictionary<ConnectionReliability,BMSocket> sockets = new Dictionary<ConnectionReliability, BMSocket>();

		/// <summary>
		/// Listeners who wish to be notified about properties of this socket
		/// </summary>
		protected ArrayList listeners = new ArrayList();

		/// <summary>
		/// Creates a new, empty MultiSocket
		/// </summary>
		public MultiSocket()
		{
			CreateSockets();
		}

		/// <summary>
		/// Creates a new MultiSocket with the specified UDP socket
		/// (used for server since it requires an already bound socket)
		/// TCP sockets can be created Re the listen on a new port
		/// other than the listen port.
		/// </summary>
		/// <param name="unreliable">The UDP socket to use</param>
		public MultiSocket(BMSocket unreliable)
		{
			// CreateSockets adds only RELIABLE_ORDERED, so this key cannot clash with it in
			// Dictionary.Add.
			sockets.Add(ConnectionReliability.UNRELIABLE, unreliable);
			unreliable.AddListener(this);

			CreateSockets();
		}

		/// <summary>
		/// Adds a listener to this socket for received callbacks
		/// </summary>
		/// <param name="listener">Listener to add</param>
		public void AddListener(ISocketListener listener)
		{
			lock(listeners.SyncRoot)
			{
				// Unlike AbstractSocket, duplicates are not filtered, so a listener added twice
				// gets each callback twice.
				listeners.Add(listener);
			}
		}

		public virtual bool IsSharedConnection()
		{
			// Returning false lets an owner holding this MultiSocket dispose it.
			return false;
		}

		/// <summary>
		/// Removes a listener from this socket for received callbacks
		/// </summary>
		/// <param name="listener">Listener to remove</param>
		public void RemoveListener(ISocketListener listener)
		{
			lock(listeners.SyncRoot)
			{
				// ArrayList.Remove removes only the first occurrence.
				listeners.Remove(listener);
			}
		}

		/// <summary>
		/// Dispatches the packet to all receive listeners
		/// </summary>
		/// <param name="packet">The packet to be processed</param>
		public void ProcessPacket(Packet packet)
		{
			lock(listeners.SyncRoot)
			{
				foreach(ISocketListener listener in listeners)
				{
					listener.ProcessPacket(packet);
				}
			}
		}

		/// <summary>
		/// Called if any socket related (connection new, etc)
		/// problem happens within a socket of a specified connection
		/// reliability
		/// </summary>
		/// <param name="e">The exception</param>
		public virtual void SocketFailed(BMSocketException e) {}

		/// <summary>
		/// Creates all of the underlying BMSocket objects which will correspond
		/// to a specified connection type
		/// </summary>
		protected void CreateSockets()
		{
			// Dictionary.Add throws if the key already exists, so this must run once per instance.
			sockets.Add(
				ConnectionReliability.RELIABLE_ORDERED,
				CreateReliableSocket()
			);
		}

		/// <summary>
		/// Creates an unreliable socket, and attaches all listeners for this
		/// MultiSocket to the new socket
		/// </summary>
		/// <returns>The unreliable socket created</returns>
		protected BMSocket CreateUnreliableSocket()
		{
			return RegisterEventListeners(new UnreliableSocket());
		}

		/// <summary>
		/// Creates a reliable socket, and attaches all listeners for this
		/// MultiSocket to the new socket
		/// </summary>
		/// <returns>The reliable socket created</returns>
		protected BMSocket CreateReliableSocket()
		{
			return RegisterEventListeners(new ReliableSocket());
		}

		/// <summary>
		/// Registers this MultiSocket as a listener to a given BMSocket
		/// </summary>
		/// <param name="socket">The socket to which this MultiSocket should be
		/// added as a listener</param>
		/// <returns>The socket</returns>
		protected BMSocket RegisterEventListeners(BMSocket socket)
		{
			socket.AddListener(this);
			return socket;
		}

		/// <summary>
		/// Attempts to connect all sockets in this MultiSocket to the 
		/// specified address
		/// </summary>
		/// <param name="address">Address to connect to</param>
		/// <returns>True if all sockets connected, false if any didn't</returns>
		public bool ConnectSocket(BMAddress address)
		{
			bool connected = true;
			foreach (BMSocket socket in sockets.Values)
			{
				// The &= operator evaluates its right side, so every socket is asked to connect
				// even after one fails. Returns true if there are no sockets.
				connected &= socket.ConnectSocket(address);
			}
			return connected;
		}

		/// <summary>
		/// Allows all sockets in this MS to begin waiting for
		/// data to be received
		/// </summary>
		public void BeginWaitingForData()
		{
			foreach (BMSocket socket in sockets.Values)
			{
				socket.BeginWaitingForData();
			}
		}

		/// <summary>
		/// Sends a specified packet to the given address
		/// </summary>
		/// <param name="packet">The packet to be sent</param>
		/// <param name="address">The destination of the packet</param>
		public void Send(Packet packet, BMAddress address)
		{
			BMSocket socket = null;
			// Packets are routed by their own Reliability value.
			if (sockets.TryGetValue(packet.Reliability, out socket))
			{
				socket.Send(packet, address);
			}
			else
			{
				// If there is no socket for that level of reliability, just send
				// it as unreliable and hope for the best =]; without an unreliable
				// socket (the default constructor makes none), send it reliably.
				if (!sockets.TryGetValue(ConnectionReliability.UNRELIABLE, out socket))
				{
					socket = sockets[ConnectionReliability.RELIABLE_ORDERED];
				}
				socket.Send(packet, address);
			}
		}

		/// <summary>
		/// Disposes of all sockets which are not shared connections
		/// </summary>
		public void Dispose()
		{
			foreach (BMSocket socket in sockets.Values)
			{
				// Shared sockets, including an UnreliableSocket passed to the constructor, are
				// left open for their owner to dispose.
				if (!socket.IsSharedConnection())
				{
					socket.Dispose();
				}
			}
		}

		/// <summary>
		/// Determines if the socket is connected or not
		/// </summary>
		/// <returns>False if socket was not connected, true if it was</returns>
		public bool GetConnected()
		{
			// Returns true if there are no sockets; one disconnected socket makes it false.
			bool connected = true;
			foreach(BMSocket socket in sockets.Values)
			{
				if (!socket.GetConnected())
				{
					connected = false;
					break;
				}
			}
			return connected;
		}

		/// <summary>
		/// Process connection callback on a sockets, dispatches given connected
		/// boolean to listeners if and only if the socket is of the same
		/// type of connection reliability of this MultiSocket
		/// </summary>
		/// <param name="socket">The socket whose connection state has changed</param>
		/// <param name="connected">The connected value</param>
		public void SocketConnected(BMSocket socket, bool connected)
		{
			// Only the reliable socket's state is relayed. UnreliableSocket.ConnectSocket reports
			// connected at once, before the TCP connection exists. Listeners receive this
			// MultiSocket as the sender.
			if (socket is ReliableSocket)
			{
				lock(listeners.SyncRoot)
				{
					foreach (ISocketListener listener in listeners)
					{
						listener.SocketConnected(this, connected);
					}
				}
			}
		}
	}
}
