/*
 * Registration record for a device: its address, app id and slot, plus player counts that exist
 * only for hosts.
 */
using ObtaNo.Util;


namespace ObtaNo.IO
{
	public class BMRegistryInfo:BMExternalisable
	{

		public BMDevice device;
		public BMAddress address;
		public string appID;
		public short slotID;
		public short currentPlayers;

		public short maxPlayers;

		public BMRegistryInfo ()
		{

		}

		/// <summary>
		/// Slot ids above zero mark a host, and this decides whether the two count shorts follow on
		/// the wire: slotID 0 ends after the slot, while slotID 3 adds both.
		/// </summary>
		public bool isHost(){
			return this.slotID > 0;
		}
			
		public void WriteExternal(BMStream output) {




			output.WriteObject(device);
			output.WriteObject(address);
			output.WriteUTF (appID);
			output.WriteShort (slotID);

			if (isHost ()) {
				output.WriteShort (currentPlayers);
				output.WriteShort (maxPlayers);
			}




		}

		public void ReadExternal(BMStream input) {

			device    = (BMDevice)input.ReadObject();
			address   = (BMAddress)input.ReadObject();
			appID     = input.ReadUTF ();

			slotID = input.ReadShort ();

			if (isHost ()) {
				currentPlayers = input.ReadShort ();
				maxPlayers = input.ReadShort ();
			}


		}

	}
}
