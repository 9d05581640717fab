/*
 * Contracts for the network layer: a BMSocket connects, sends and receives, reporting packets,
 * connection results and failures to the ISocketListener objects added to it, and an
 * INetConnection sends a Packet to a BMDevice.
 */
namespace ObtaNo.IO
{
	public interface BMSocket
	{
		void AddListener(ISocketListener listener);
		void RemoveListener(ISocketListener listener);
		bool IsSharedConnection();
		bool ConnectSocket(BMAddress address);
		void BeginWaitingForData();
		void Send(Packet packet, BMAddress address);
		bool GetConnected();
		void Dispose();
	}

	public interface ISocketListener
	{
		void ProcessPacket(Packet packet);
		void SocketConnected(BMSocket socket, bool connected);
		void SocketFailed(BMSocketException e);
	}

	/// <summary>
	/// What a device sends its packets through.
	/// </summary>
	public interface INetConnection
	{
		void Send(Packet packet, BMDevice toDevice);
	}
}
