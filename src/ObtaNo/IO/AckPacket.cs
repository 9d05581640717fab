/*
 * Serialisable pairing of a device and its network address; both are written and read as nested
 * objects in the same order, device first.
 */
using ObtaNo.Util;

namespace ObtaNo.IO
{
	public class AckPacket:BMExternalisable
	{

		public BMDevice device;
		public BMAddress address;
		public AckPacket ()
		{


		}

		public AckPacket(BMDevice device, BMAddress address){
			this.device = device;
			this.address = address;
		}

		public void WriteExternal(BMStream output) {

			output.WriteObject(device);
			output.WriteObject(address);


		}

		public void ReadExternal(BMStream input) {
			device    = (BMDevice)input.ReadObject();
			address   = (BMAddress)input.ReadObject();

		}
	}
}
