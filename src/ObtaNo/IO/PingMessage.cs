/*
 * Serialisable ping carrying an identifier string and a device address, written as UTF text and
 * then a nested object, and read back in that order.
 */
using ObtaNo.Util;

namespace ObtaNo.IO
{
	public class PingMessage:BMExternalisable
	{

		public string UID="";

		public BMAddress deviceAddress;

		public PingMessage ()
		{
			
		}

		public PingMessage(string id, BMAddress address){
			UID = id;
			this.deviceAddress = address;
		}


		public void WriteExternal(BMStream output) {
			output.WriteUTF (UID);
			output.WriteObject (deviceAddress);

		}

		public void ReadExternal(BMStream input) {
			UID = input.ReadUTF ();
			deviceAddress = (BMAddress)input.ReadObject ();
		}


	}
}
