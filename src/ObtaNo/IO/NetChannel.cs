/*
 * Abstract base for a numbered channel over a device. Outgoing packets are stamped with the
 * channel number, an increasing local sequence and the channel's reliability, then handed to the
 * device. Incoming packets pass through ReadRawPacket, which filters them by connection state and,
 * for unreliable channels, by sequence. It then calls the subclass's ReadPacket either directly or
 * through the shared messenger service.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime;
using ObtaNo.IO;
using ObtaNo.Util;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
	public enum ConnectionReliability {
		UNRELIABLE,
		RELIABLE_ORDERED
	}


	public enum ConnectionState{
		NOT_CONNECTED,
		CONNECTED,
		DISCONNECTED,
		CONNECTING,
		RECONNECTING,
		AVAILABLE,
		DISCONNECTING,
	};

	public abstract class NetChannel:System.IDisposable
	{
		public static BMMessengerService messengerService;

		private static ILogger log = LoggerFactory.GetLogger ("BMNetChannel");
		public ConnectionState connectionState = ConnectionState.NOT_CONNECTED;
		public BMAddress address;

		protected bool threadSafe;

		private BMDevice device;

		protected ConnectionReliability reliability = ConnectionReliability.UNRELIABLE;
		private INetConnection connection;
		private int localSequence=0;
		/// <summary>
		/// Starts at -1 so that the first incoming packet with a sequence of 0 or more passes the
		/// ordering check.
		/// </summary>
		private int remoteSequence = -1;
		private int channel=0;

		public NetChannel(int channel){
			this.channel = channel;
		}

		public NetChannel(IPAddress address, int channel){
			this.address = new BMAddress (address);
			this.channel = channel;
		}

		public NetChannel(BMAddress address, int channel){
			this.address = address;
			this.channel = channel;
		}

		public bool ThreadSafe {
			get { return threadSafe; }
			set { threadSafe = value;}
		}

		public virtual void ReadRawPacket(Packet packet,BMDevice d){

			// Packets are accepted in every state except NOT_CONNECTED and DISCONNECTED, so
			// CONNECTING and RECONNECTING channels still read them.
			if (ConnectionState != ConnectionState.NOT_CONNECTED && ConnectionState != ConnectionState.DISCONNECTED) {

				// Reliable ordered channels accept everything, while unreliable ones drop older
				// packets. With remoteSequence at 5, sequence 4 is dropped, while 5 or 6 is read
				// and becomes the new mark.
				if (reliability == ConnectionReliability.RELIABLE_ORDERED || packet.Sequence >= remoteSequence) {
					remoteSequence = packet.Sequence;

					// When thread safe, reading is posted to the messenger service instead of
					// running on the receiving thread, so messengerService must be set first.
					if (ThreadSafe) {
						messengerService.PostAction (delegate() {
							ReadPacket (packet);
						});
					} else {
						ReadPacket (packet);
					}

				} else {
					log.Warn("Dropping Late Packet, {0} - {1}: {2}", packet.Sequence, remoteSequence, Device.GetDeviceName() );
				}
			} else {
				log.Warn("Dropping Packet -- " + ConnectionState + " " + d.GetConnectionState());
			}
		}

		public abstract void ReadPacket(Packet packet);

		// Sender Methods 
		public void SendPacket(Packet packet){

			WriteHeader (packet);

			Send (packet);
		}

		protected void SendPacket(Packet packet,BMDevice toDevice){
			// With no device assigned, the packet is silently not sent.
			if (device != null) {

				WriteHeader (packet);

				device.Send (packet, toDevice);
			}
		}

		protected void Send(Packet packet){
			if (device != null) {

				WriteHeader (packet);

				device.Send (packet);
			}
		}

		// READ METHODS
		protected void ReadHeader(BMStream stream){

		}

		// WRITE METHODS 
		protected void WriteHeader(Packet packet){

			packet.Channel = channel;
			// Pre-increment, so the first stamped packet carries sequence 1.
			packet.Sequence = ++localSequence;
			packet.Reliability = reliability;

		}

		// PROPERTIES
		public INetConnection Connection {
			get { return connection; }
			set { connection = value;}
		}

		public ConnectionState ConnectionState{
			get { return connectionState; }
		}

		public BMAddress Address { 
			get { return address; }
		}

		public ConnectionReliability Reliability { 
			get { return this.reliability; }
		}

		public int Channel { 
			get { return channel; }
			set { channel = value; }
		}

		public void Dispose ()
		{

		}

		public BMDevice Device { 
			get { return device; }
			set { device = value; }
		}
	}


}
