/*
 * Declares what a peer must offer: its id, name and type, a connection state that callers can
 * update, an address, channels created for a remote address and fetched by number, and ways to
 * process and send packets.
 */
using ObtaNo.Devices;
using ObtaNo.IO;

namespace ObtaNo
{
	/// <summary>
	/// A peer: the host itself, a phone or the registry.
	/// </summary>
	public interface BMDevice : BMExternalisable
	{
		string GetDeviceId();
		string GetDeviceName();
		DeviceType GetDeviceType();
		ConnectionState GetConnectionState();
		void UpdateConnectionState(ConnectionState state);
		BMAddress GetAddress();
		void SetAddress(BMAddress address);
		void CreateChannels(BMAddress remoteAddress);
		NetChannel GetChannel(int channel);
		void ProcessPacket(Packet packet);
		MessageChannel MessageHandler { get; }
		void Send(Packet packet);
		void Send(Packet packet, BMDevice toDevice);
	}
}
