namespace ObtaNo.IO
{
	/// <summary>
	/// A string sent as an object.
	/// </summary>
	public class StringLiteral : BMExternalisable
	{
		public string value = "";

		public StringLiteral() {}

		public StringLiteral(string value)
		{
			this.value = value;
		}

		public void WriteExternal(BMStream output) { output.WriteUTF(value); }

		public void ReadExternal(BMStream input) { value = input.ReadUTF(); }

		public override string ToString() { return value; }
	}

	/// <summary>
	/// A shake of the phone. It carries no data: its arrival is the event.
	/// </summary>
	public class BMShake : BMExternalisable
	{
		public void WriteExternal(BMStream output) {}

		public void ReadExternal(BMStream input) {}
	}

	/// <summary>
	/// A named block of bytes, such as the control XML: the name, the byte count, the bytes.
	/// </summary>
	public class BMByteChunk : BMExternalisable
	{
		public string name = "";
		public byte[] bytes = new byte[0];

		public BMByteChunk() {}

		public BMByteChunk(string name, System.ArraySegment<byte> bytes)
		{
			this.name = name;
			this.bytes = new byte[bytes.Count];
			System.Buffer.BlockCopy(bytes.Array, bytes.Offset, this.bytes, 0, bytes.Count);
		}

		public void WriteExternal(BMStream output)
		{
			output.WriteUTF(name);
			output.WriteInt(bytes.Length);
			output.WriteBytes(bytes, 0, bytes.Length);
		}

		public void ReadExternal(BMStream input)
		{
			name = input.ReadUTF();
			bytes = input.ReadBytes(input.ReadInt());
		}
	}
}
