/*
 * Network envelope carrying a channel, a sequence, timing values, the packet and device types, the
 * device id and name, and an optional nested message. WriteExternal and ReadExternal must keep the
 * same field order. Enums travel as ints, and the message is preceded by a boolean presence flag.
 */
using System;
using ObtaNo.Util;
using ObtaNo.Devices;

namespace ObtaNo.IO
{
	public class Packet:BMExternalisable
	{
		/// <summary>
		/// received, reliability and networkDelta are never written or read, so they hold only
		/// values set locally.
		/// </summary>
		private DateTime received;

		private int channel=0;
		private int sequence;

		private double timestamp=0;

		private double rtt=0;

		private PacketType packetType;
		private DeviceType deviceType;
		/// <summary>
		/// Defaults to the empty string, while deviceName starts null.
		/// </summary>
		private string deviceId="";
		private string deviceName;
		private BMExternalisable message;
		private ConnectionReliability reliability;

		public int networkDelta;

		public Packet ()
		{

		}

		public override string ToString(){
			return channel +" "+ sequence +" "+ timestamp +" "+ rtt +" "+ packetType +" "+ deviceType  +" "+ deviceId +" "+ deviceName;
		}

		public void WriteExternal(BMStream output) {
			output.WriteInt(channel);
			output.WriteInt(sequence);
			output.WriteDouble(timestamp);
			output.WriteDouble(rtt);
			output.WriteInt((int)packetType);
			output.WriteInt((int)deviceType);
			output.WriteUTF(deviceId);
			output.WriteUTF(deviceName);
			// A null message is sent as just the false flag.
			if (message != null) {
				output.WriteBoolean(true);
				output.WriteObject(message);
			} else {
				output.WriteBoolean(false);
			}
		}

		public void ReadExternal(BMStream input) {
			channel      = input.ReadInt();
			sequence     = input.ReadInt();
			timestamp    = input.ReadDouble();
			rtt          = input.ReadDouble();
			packetType   = (PacketType)input.ReadInt();
			deviceType   = (DeviceType)input.ReadInt();
			deviceId     = input.ReadUTF();
			deviceName   = input.ReadUTF();
			// When the flag is false, the message field is left as it was, which is null for a
			// freshly constructed packet.
			bool hasMessage = input.ReadBoolean();
			if (hasMessage) {
				message = input.ReadObject();
			}
		}

		/// <summary>
		/// Only the type and message are set here; channel, sequence and reliability are filled in
		/// by NetChannel.WriteHeader when the packet is sent.
		/// </summary>
		public static Packet CreatePacket(PacketType packetType, BMExternalisable message){

			Packet p = new Packet();
			p.packetType = packetType;
			p.message = message;

			return p;

		}

		public int Channel {
			get { return channel; }
			set { channel = value; }
		}

		public int Sequence {
			get { return sequence; }
			set { sequence = value; }
		}


		public PacketType PacketType {
			get { return packetType; }
			set { packetType = value; }
		}

		public DeviceType DeviceType{
			get { return deviceType; }
			set { deviceType = value; }
		}

		public string DeviceId {
			get { return deviceId; }
			set { deviceId = value; }
		}

		public string DeviceName {
			get { return deviceName; }
			set { deviceName = value; }
		}


		public BMExternalisable Message {
			get { return message; }
			set { message = value; }
		}

		public ConnectionReliability Reliability{
			get{ return reliability;}
			set{reliability = value;}
		}

		public double TimeStamp {
			get { return timestamp; }
			set { timestamp = value; }
		}

		/// <summary>
		/// No setter, so rtt changes only through ReadExternal.
		/// </summary>
		public double RTT {
			get { return rtt; }
		}

		public DateTime Received { 
			get { return this.received; }
			set { this.received= value; }
		}
	}
}
