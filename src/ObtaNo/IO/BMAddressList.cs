/*
 * Serialisable fixed array of addresses, written as an int count followed by each address object.
 */
using System.Collections.Generic;
using ObtaNo.Util;

namespace ObtaNo.IO
{
	public class BMAddressList:BMExternalisable
	{

		private BMAddress[] list;

		public BMAddressList ()
		{
		}

		public BMAddressList(BMAddress[] list){
			this.list = list;
		}

		/// <summary>
		/// Plain array indexing, so an index outside 0 to Length-1 throws.
		/// </summary>
		public BMAddress Get(int index){
			return list [index];
		}

		public void ReadExternal(BMStream stream) {

			int length = stream.ReadInt ();
			// A negative count is rejected; zero yields an empty array rather than null.
			if (length < 0) {
				throw new System.IO.InvalidDataException ("Invalid address count: " + length);
			}
			List<BMAddress> items = new List<BMAddress> ();
			for (int i = 0; i < length; i++) {
				items.Add ((BMAddress)stream.ReadObject());
			}
			list = items.ToArray ();

		}

		public void WriteExternal(BMStream stream) {

			stream.WriteInt (list.Length);

			foreach (BMAddress a in list) {
				stream.WriteObject (a);	
			}
		}

		public int Length {
			get { return list.Length;}
		}

	}
}
