/*
 * Holds an IP address with separate ports for unreliable and reliable traffic, and caches an
 * endpoint for each. Every constructor that sets an address, and each successful ReadExternal,
 * rebuilds both endpoints.
 */
using System;
using System.Net;
using ObtaNo.Util;

namespace ObtaNo.IO
{
	public class BMAddress : BMExternalisable {

		public IPAddress address;
		public int unreliablePort;
		public int reliablePort;

		private IPEndPoint unreliableEndPoint;
		private IPEndPoint reliableEndPoint;


		public BMAddress ()
		{

		}

		public BMAddress(IPAddress address){
			this.address = address;
			ValidateEndPoints ();
		}

		public BMAddress(IPAddress address,int unreliablePort,int reliablePort){
			this.address = address;
			this.unreliablePort = unreliablePort;
			this.reliablePort = reliablePort;
			ValidateEndPoints ();
		}

		/// <summary>
		/// A string that is not an IP literal is resolved through DNS, and the first returned
		/// address is used.
		/// </summary>
		public BMAddress(string address,int unreliablePort,int reliablePort){
			if(!IPAddress.TryParse(address,out this.address)){
				this.address = Dns.GetHostAddresses (address) [0];
				UnityEngine.Debug.Log("Resolved Address: " + this.address);
			}
			this.unreliablePort = unreliablePort;
			this.reliablePort = reliablePort;
			ValidateEndPoints ();
		}

		public void ReadExternal(BMStream stream) {
			string addr = stream.ReadUTF ();

			// The ports are read only after the address parses; on failure the text is printed and
			// the fields keep their earlier values.
			try{

				this.address = IPAddress.Parse (addr);
				this.unreliablePort = stream.ReadInt ();
				this.reliablePort = stream.ReadInt ();

				ValidateEndPoints ();
			}catch(Exception e){
				Console.WriteLine ("Address could not be parsed {0}", addr);
			}

		}

		public void WriteExternal(BMStream stream) {


			stream.WriteUTF (address.ToString());
			stream.WriteInt (unreliablePort);
			stream.WriteInt (reliablePort);
		}

		public override string ToString(){

			return "BMAddress["+ address +":"+ unreliablePort +":"+ reliablePort + "]";
		}


		/// <summary>
		/// IPEndPoint throws on a null address or a port outside 0 to 65535; the parameterless
		/// constructor leaves both endpoints null.
		/// </summary>
		private void ValidateEndPoints(){
			unreliableEndPoint = new IPEndPoint(address,unreliablePort);
			reliableEndPoint = new IPEndPoint(address,reliablePort);

		}

		public IPEndPoint UnreliableEndPoint {
			get { return unreliableEndPoint; }
		}

		public IPEndPoint ReliableEndPoint {
			get { return reliableEndPoint; }
		}
	}




}
