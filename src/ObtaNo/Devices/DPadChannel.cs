using ObtaNo.IO;


namespace ObtaNo.Devices
{
	public delegate void DPadHandler(object sender, DPadState e);

	class DPadChannel : NetChannel
	{
		private DPadHandler _DPadReceived;

		/**
		 * construct a dpad channel on some numbered channel
		 */
		public DPadChannel(int channel) : base(channel)
		{
			// Ordered delivery keeps pad changes from arriving out of sequence, so a stale
			// direction never overwrites a newer one.
			reliability = ConnectionReliability.RELIABLE_ORDERED;
		}


		/**
		 * add a new handler for receiving DPad packets
		 */
		public event DPadHandler DPadReceived {
			add { _DPadReceived += value; }
			remove { _DPadReceived -= value; }
		}


		/**
		 * read a packet off the wire
		 */
		public override void ReadPacket(Packet packet)
		{
			if (_DPadReceived != null && packet.Message != null) {
				// A message of another type throws InvalidCastException here; only
				// DPadStateWrapper payloads are expected on this channel.
				DPadStateWrapper dpad = (DPadStateWrapper) packet.Message;
				_DPadReceived(this, dpad.GetState());
			}
		}

	}
}
