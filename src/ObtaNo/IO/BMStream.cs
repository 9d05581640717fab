/*
 * Writes values big-endian into a growable byte array, or reads them back from a given one, with
 * one cursor shared by reads and writes. Writes go through Put or WriteBytes, which call Ensure to
 * grow the array and push length out to the furthest byte written. Reads go through Take or
 * ReadBytes, which throw rather than pass length. An object travels as its registry id and then
 * its own fields, so reading it back needs the same id registered for its type and a public
 * parameterless constructor.
 */
using System;
using System.Text;

namespace ObtaNo.IO
{
	/// <summary>
	/// Big-endian reader and writer, laid out as Java's DataOutput. Objects are written as their
	/// BMRegistry id (a short, -1 for null) followed by their own WriteExternal.
	/// </summary>
	public class BMStream
	{
		private byte[] buffer;
		/// <summary>
		/// position is the cursor for both reading and writing; length counts the valid bytes, and
		/// WriteLengthPrefixedObject relies on it staying put when position moves back.
		/// </summary>
		private int position = 0;
		private int length = 0;

		/// <summary>
		/// A stream to write to. The buffer starts at WRITE_BUFFER_SIZE and grows.
		/// </summary>
		public BMStream()
		{
			buffer = new byte[Math.Max(SettingsManager.WRITE_BUFFER_SIZE, 16)];
		}

		/// <summary>
		/// A stream to read from the given bytes.
		/// </summary>
		public BMStream(byte[] data)
		{
			// The given array is used as it is, not copied, so later changes to it show in later
			// reads.
			buffer = data;
			length = data.Length;
		}

		public ArraySegment<byte> WrittenSegment
		{
			// Shares the internal array, so a later write that grows the buffer leaves this
			// segment on the old array; Buffer below returns a copy instead.
			get { return new ArraySegment<byte>(buffer, 0, length); }
		}

		public byte[] Buffer
		{
			get
			{
				byte[] written = new byte[length];
				System.Buffer.BlockCopy(buffer, 0, written, 0, length);
				return written;
			}
		}

		private void Ensure(int count)
		{
			if (position + count > buffer.Length)
			{
				// Doubles the array, or grows it to the exact size needed if that is more: a
				// 16-byte array at position 14 writing 8 bytes becomes max(32, 22) = 32 bytes.
				byte[] grown = new byte[Math.Max(buffer.Length * 2, position + count)];
				System.Buffer.BlockCopy(buffer, 0, grown, 0, length);
				buffer = grown;
			}
		}

		private void Put(ulong value, int count)
		{
			Ensure(count);
			// Most significant byte first: WriteShort(0x1234) puts 0x12, then 0x34.
			for (int i = count - 1; i >= 0; i--)
			{
				buffer[position++] = (byte)(value >> (8 * i));
			}
			length = Math.Max(length, position);
		}

		private ulong Take(int count)
		{
			if (position + count > length)
			{
				throw new BMStreamException("Read past the end of the stream");
			}
			ulong value = 0;
			for (int i = 0; i < count; i++)
			{
				// Rebuilds the value most significant byte first; ReadInt casts through uint, so
				// bytes FF FF FF FF give -1.
				value = (value << 8) | buffer[position++];
			}
			return value;
		}

		public void WriteInt(int value) { Put((uint)value, 4); }
		public void WriteShort(short value) { Put((ushort)value, 2); }
		public void WriteLong(long value) { Put((ulong)value, 8); }
		public void WriteFloat(float value) { WriteInt(BitConverter.SingleToInt32Bits(value)); }
		public void WriteDouble(double value) { WriteLong(BitConverter.DoubleToInt64Bits(value)); }
		public void WriteBoolean(bool value) { Put(value ? 1UL : 0UL, 1); }

		public void WriteUTF(string value)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
			// The prefix counts UTF-8 bytes, not characters, and a null string is written as an
			// empty one.
			Put((ushort)bytes.Length, 2);
			WriteBytes(bytes, 0, bytes.Length);
		}

		public void WriteBytes(byte[] bytes, int offset, int count)
		{
			Ensure(count);
			System.Buffer.BlockCopy(bytes, offset, buffer, position, count);
			position += count;
			length = Math.Max(length, position);
		}

		public void WriteObject(BMExternalisable value)
		{
			if (value == null)
			{
				WriteShort(-1);
				return;
			}
			short id = BMRegistry.GetId(value.GetType());
			if (id < 0)
			{
				throw new BMStreamException("Unregistered type " + value.GetType().Name);
			}
			WriteShort(id);
			value.WriteExternal(this);
		}

		/// <summary>
		/// The object's byte count as an int, then the object.
		/// </summary>
		public void WriteLengthPrefixedObject(BMExternalisable value)
		{
			int start = position;
			// Writes a zero placeholder, then the object, then moves back to fill in the size: a
			// 10-byte object starting at 0 ends at 14, so the prefix is 14 - 0 - 4 = 10. The
			// rewind does not shrink length, since Put keeps the maximum.
			WriteInt(0);
			WriteObject(value);
			int end = position;
			position = start;
			WriteInt(end - start - 4);
			position = end;
		}

		public int ReadInt() { return (int)(uint)Take(4); }
		public short ReadShort() { return (short)(ushort)Take(2); }
		public long ReadLong() { return (long)Take(8); }
		public float ReadFloat() { return BitConverter.Int32BitsToSingle(ReadInt()); }
		public double ReadDouble() { return BitConverter.Int64BitsToDouble(ReadLong()); }
		public bool ReadBoolean() { return Take(1) != 0; }

		public string ReadUTF()
		{
			// Take reads the two bytes unsigned, so the count runs from 0 to 65535.
			int count = (int)Take(2);
			return Encoding.UTF8.GetString(ReadBytes(count));
		}

		public byte[] ReadBytes(int count)
		{
			// The count may come from the data itself, so a negative value is refused here as
			// well.
			if (count < 0 || position + count > length)
			{
				throw new BMStreamException("Read past the end of the stream");
			}
			byte[] bytes = new byte[count];
			System.Buffer.BlockCopy(buffer, position, bytes, 0, count);
			position += count;
			return bytes;
		}

		public BMExternalisable ReadObject()
		{
			short id = ReadShort();
			if (id == -1)
			{
				return null;
			}
			Type type = BMRegistry.GetType(id);
			if (type == null)
			{
				throw new BMStreamException("Unknown type id " + id);
			}
			// Activator.CreateInstance throws if the registered type has no public parameterless
			// constructor.
			BMExternalisable value = (BMExternalisable)Activator.CreateInstance(type);
			value.ReadExternal(this);
			return value;
		}
	}
}
