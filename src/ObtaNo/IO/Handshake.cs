using System;

namespace ObtaNo.IO
{
	/// <summary>
	/// The first message each way on a reliable socket: the sender's version. The reader accepts
	/// only the version it requires.
	/// </summary>
	public class Handshake
	{
		private Version requiredVersion;
		private Version receivedVersion;

		public Handshake(Version requiredVersion)
		{
			this.requiredVersion = requiredVersion;
		}

		/// <summary>
		/// The length-prefixed handshake, ready to send.
		/// </summary>
		public BMStream WriteHandshake()
		{
			BMStream body = new BMStream();
			body.WriteUTF(requiredVersion.ToString());
			BMStream output = new BMStream();
			output.WriteInt(body.WrittenSegment.Count);
			output.WriteBytes(body.Buffer, 0, body.WrittenSegment.Count);
			return output;
		}

		public void ParseHandshake(BMStream input)
		{
			receivedVersion = new Version(input.ReadUTF());
		}

		public bool isValid()
		{
			return requiredVersion.Equals(receivedVersion);
		}
	}
}
