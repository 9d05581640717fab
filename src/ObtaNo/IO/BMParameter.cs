/*
 * Encodes one call argument as a tag string followed by its value; the tag comes from BMRegistry
 * by the runtime type's name, and reading switches on the same tag to rebuild the boxed value.
 */
using System;

namespace ObtaNo.IO
{
	/// <summary>
	/// One argument of a BMInvoke: its BMRegistry encoding, then its value in that encoding.
	/// </summary>
	public class BMParameter : BMExternalisable
	{
		public object value;

		public BMParameter() {}

		public BMParameter(object value)
		{
			this.value = value;
		}

		public void WriteExternal(BMStream output)
		{
			// Null has no type, so it is tagged "@" and goes through WriteObject.
			string encoding = value == null ? "@" : BMRegistry.GetEncodingForType(value.GetType().Name);
			output.WriteUTF(encoding);
			switch (encoding)
			{
				// Unboxing needs the exact type, which holds because the tag came from that type's
				// name.
				case "i": output.WriteInt((int)value); break;
				// A uint travels as the int with the same bits: 4294967295 is written as -1 and
				// read back as 4294967295.
				case "I": output.WriteInt((int)(uint)value); break;
				case "s": output.WriteShort((short)value); break;
				case "f": output.WriteFloat((float)value); break;
				case "d": output.WriteDouble((double)value); break;
				case "*": output.WriteUTF((string)value); break;
				case "B": output.WriteBoolean((bool)value); break;
				default: output.WriteObject(value as BMExternalisable); break;
			}
		}

		public void ReadExternal(BMStream input)
		{
			string encoding = input.ReadUTF();
			switch (encoding)
			{
				case "i": value = input.ReadInt(); break;
				case "I": value = (uint)input.ReadInt(); break;
				case "s": value = input.ReadShort(); break;
				case "f": value = input.ReadFloat(); break;
				case "d": value = input.ReadDouble(); break;
				case "*": value = input.ReadUTF(); break;
				case "B": value = input.ReadBoolean(); break;
				case "@": value = input.ReadObject(); break;
				// An unknown tag ends reading, because the value's length is unknown and the rest
				// of the stream could not be parsed.
				default: throw new BMStreamException("Unknown encoding " + encoding);
			}
		}
	}
}
