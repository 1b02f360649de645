/*
 * Reads values back from a binary stream in which each nullable value or array is preceded by a
 * boolean that is true when the value is absent. When the flag is false, the payload follows in
 * BinaryReader form. ReadUsingNull and ReadUsingDBNull pick a decoder from the requested Type, and
 * differ only in whether absence becomes null or DBNull.Value. The array readers read that flag,
 * then a non-negative Int32 count from ReadArrayLength, then each element. The stream carries no
 * type tags, so calls must follow exactly the order and types in which values were written, each
 * call advancing the shared BinaryReader.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace valdetor.SuperWriter
{
	public class SuperBinaryReader
	{
		public SuperBinaryReader(Stream stream)
		{
			// The BinaryReader uses its default UTF-8 encoding, so strings must have been written
			// with that encoding.
			Reader = new BinaryReader(stream);
		}

		private BinaryReader Reader { get; }

		/// <summary>
		/// Each branch reads its flag only after the type matches, so an unknown type, including a
		/// nullable type such as typeof(int?), throws before any byte is consumed. Example for int:
		/// byte 01 yields null after one byte, while 00 followed by four bytes yields the Int32.
		/// </summary>
		public dynamic ReadUsingNull(Type dataType)
		{
			if (dataType == typeof(string))
				return Reader.ReadBoolean() ? null : Reader.ReadString();
			if (dataType == typeof(long))
				return Reader.ReadBoolean() ? null : Reader.ReadInt64();
			if (dataType == typeof(int))
				return Reader.ReadBoolean() ? null : Reader.ReadInt32();
			if (dataType == typeof(short))
				return Reader.ReadBoolean() ? null : Reader.ReadInt16();
			if (dataType == typeof(byte))
				return Reader.ReadBoolean() ? null : Reader.ReadByte();
			if (dataType == typeof(bool))
				return Reader.ReadBoolean() ? null : Reader.ReadBoolean();
			if (dataType == typeof(float))
				return Reader.ReadBoolean() ? null : Reader.ReadSingle();
			if (dataType == typeof(double))
				return Reader.ReadBoolean() ? null : Reader.ReadDouble();
			if (dataType == typeof(DateTime))
				return Reader.ReadBoolean() ? null : new DateTime(Reader.ReadInt64());
			if (dataType == typeof(decimal))
				return Reader.ReadBoolean() ? null : Reader.ReadDecimal();
			if (dataType == typeof(Guid))
				return Reader.ReadBoolean() ? null : new Guid(Reader.ReadBytes(16));
			if (dataType == typeof(TimeSpan))
				return Reader.ReadBoolean() ? null : new TimeSpan(Reader.ReadInt64());
			if (dataType == typeof(byte[]))
			{
				if (Reader.ReadBoolean())
					return null;

				// The Int32 count follows the flag; ReadByteBlock rejects negative counts.
				var count = Reader.ReadInt32();
				return ReadByteBlock(count);
			}

			throw new ArgumentException($"ReadUsingNull - Unknown datatype: {dataType}");
		}

		/// <summary>
		/// Same layout and branch order as ReadUsingNull, but the result is typed object and
		/// absence yields DBNull.Value.
		/// </summary>
		public object ReadUsingDBNull(Type dataType)
		{
			if (dataType == typeof(string))
				return Reader.ReadBoolean() ? DBNull.Value : Reader.ReadString();
			if (dataType == typeof(long))
				return Reader.ReadBoolean() ? DBNull.Value : Reader.ReadInt64();
			if (dataType == typeof(int))
				return Reader.ReadBoolean() ? DBNull.Value : Reader.ReadInt32();
			if (dataType == typeof(short))
				return Reader.ReadBoolean() ? DBNull.Value : Reader.ReadInt16();
			if (dataType == typeof(byte))
				return Reader.ReadBoolean() ? DBNull.Value : Reader.ReadByte();
			if (dataType == typeof(bool))
				return Reader.ReadBoolean() ? DBNull.Value : Reader.ReadBoolean();
			if (dataType == typeof(float))
				return Reader.ReadBoolean() ? DBNull.Value : Reader.ReadSingle();
			if (dataType == typeof(double))
				return Reader.ReadBoolean() ? DBNull.Value : Reader.ReadDouble();
			if (dataType == typeof(DateTime))
				return Reader.ReadBoolean() ? DBNull.Value : new DateTime(Reader.ReadInt64());
			if (dataType == typeof(decimal))
				return Reader.ReadBoolean() ? DBNull.Value : Reader.ReadDecimal();
			if (dataType == typeof(Guid))
				return Reader.ReadBoolean() ? DBNull.Value : new Guid(Reader.ReadBytes(16));
			if (dataType == typeof(TimeSpan))
				return Reader.ReadBoolean() ? DBNull.Value : new TimeSpan(Reader.ReadInt64());
			if (dataType == typeof(byte[]))
			{
				if (Reader.ReadBoolean())
					return DBNull.Value;

				var count = Reader.ReadInt32();
				return ReadByteBlock(count);
			}

			throw new ArgumentException($"ReadUsingDBNull - Unknown datatype: {dataType}");
		}

		/// <summary>
		/// These plain readers expect values written without the absence flag.
		/// </summary>
		public string ReadString()
		{
			return Reader.ReadString();
		}

		public bool ReadBoolean()
		{
			return Reader.ReadBoolean();
		}

		public double ReadDouble()
		{
			return Reader.ReadDouble();
		}

		public float ReadSingle()
		{
			return Reader.ReadSingle();
		}

		public decimal ReadDecimal()
		{
			return Reader.ReadDecimal();
		}

		public int ReadInt32()
		{
			return Reader.ReadInt32();
		}

		public short ReadInt16()
		{
			return Reader.ReadInt16();
		}

		public byte ReadByte()
		{
			return Reader.ReadByte();
		}

		public long ReadInt64()
		{
			return Reader.ReadInt64();
		}

		public byte[] ReadBytes(int count)
		{
			return Reader.ReadBytes(count);
		}

		/// <summary>
		/// Both the array and each element carry a flag. Example [5, null]: 00, count 02 00 00 00,
		/// element 00 05 00 00 00, element 01, which is 11 bytes.
		/// </summary>
		public int?[] ReadNullableInt32Array()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<int?>();

			for (var i = 0; i < length; i++)
			{
				// The dynamic result is either null or a boxed int, so the cast to int? succeeds
				// for both.
				values.Add((int?)ReadUsingNull(typeof(int)));
			}

			return values.ToArray();
		}

		/// <summary>
		/// Unlike the nullable readers, the elements here have no per-element flag; only the array
		/// as a whole can be null.
		/// </summary>
		public int[] ReadInt32Array()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<int>();

			for (var i = 0; i < length; i++)
			{
				values.Add(Reader.ReadInt32());
			}

			return values.ToArray();
		}

		public short?[] ReadNullableInt16Array()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<short?>();

			for (var i = 0; i < length; i++)
			{
				values.Add((short?)ReadUsingNull(typeof(short)));
			}

			return values.ToArray();
		}

		public short[] ReadInt16Array()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<short>();

			for (var i = 0; i < length; i++)
			{
				values.Add(Reader.ReadInt16());
			}

			return values.ToArray();
		}

		public byte?[] ReadNullableByteArray()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<byte?>();

			for (var i = 0; i < length; i++)
			{
				values.Add((byte?)ReadUsingNull(typeof(byte)));
			}

			return values.ToArray();
		}

		/// <summary>
		/// This uses the same flag, count and raw-bytes layout as the byte[] case of ReadUsingNull,
		/// but it reads one byte at a time and stops with EndOfStreamException if data runs out.
		/// </summary>
		public byte[] ReadByteArray()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<byte>();

			for (var i = 0; i < length; i++)
			{
				values.Add(Reader.ReadByte());
			}

			return values.ToArray();
		}

		public DateTime?[] ReadNullableDateTimeArray()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<DateTime?>();

			for (var i = 0; i < length; i++)
			{
				// Each element restores ticks only, so Kind is Unspecified as in ReadUsingNull.
				values.Add((DateTime?)ReadUsingNull(typeof(DateTime)));
			}

			return values.ToArray();
		}

		public bool?[] ReadNullableBoolArray()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<bool?>();

			for (var i = 0; i < length; i++)
			{
				values.Add((bool?)ReadUsingNull(typeof(bool)));
			}

			return values.ToArray();
		}

		public float?[] ReadNullableSingleArray()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<float?>();

			for (var i = 0; i < length; i++)
			{
				values.Add((float?)ReadUsingNull(typeof(float)));
			}

			return values.ToArray();
		}

		public long?[] ReadNullableInt64Array()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<long?>();

			for (var i = 0; i < length; i++)
			{
				values.Add((long?)ReadUsingNull(typeof(long)));
			}

			return values.ToArray();
		}

		public double?[] ReadNullableDoubleArray()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<double?>();

			for (var i = 0; i < length; i++)
			{
				values.Add((double?)ReadUsingNull(typeof(double)));
			}

			return values.ToArray();
		}

		public Guid?[] ReadNullableGuidArray()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<Guid?>();

			for (var i = 0; i < length; i++)
			{
				values.Add((Guid?)ReadUsingNull(typeof(Guid)));
			}

			return values.ToArray();
		}

		public TimeSpan?[] ReadNullableTimeSpanArray()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<TimeSpan?>();

			for (var i = 0; i < length; i++)
			{
				values.Add((TimeSpan?)ReadUsingNull(typeof(TimeSpan)));
			}

			return values.ToArray();
		}

		/// <summary>
		/// Elements have no per-element flag, so every entry is read as a length-prefixed string
		/// and none comes back null.
		/// </summary>
		public string[] ReadStringArray()
		{
			if (Reader.ReadBoolean())
				return null;

			var length = ReadArrayLength();
			var values = new List<string>();

			for (var i = 0; i < length; i++)
			{
				values.Add(Reader.ReadString());
			}

			return values.ToArray();
		}

		/// <summary>
		/// A zero length gives an empty array rather than null. A negative length throws
		/// InvalidDataException before any list is built.
		/// </summary>
		private int ReadArrayLength()
		{
			var length = Reader.ReadInt32();
			if (length < 0)
				throw new InvalidDataException($"Invalid array length in stream: {length}");
			return length;
		}

		/// <summary>
		/// The block is gathered in chunks of at most 81920 bytes, so memory grows with the data
		/// actually present rather than with the claimed count. Example: a count of 200000 reads
		/// 81920, 81920, then 36160.
		/// </summary>
		private byte[] ReadByteBlock(int count)
		{
			if (count < 0)
				throw new InvalidDataException($"Invalid byte count in stream: {count}");

			using var buffer = new MemoryStream();
			while (buffer.Length < count)
			{
				// Math.Min works on long because MemoryStream.Length is long; the cast back to int
				// cannot overflow since the result is at most 81920.
				var chunk = Reader.ReadBytes((int)Math.Min(count - buffer.Length, 81920));
				// An empty chunk means the stream has ended. The loop stops and returns the bytes
				// read so far, which can be fewer than count.
				if (chunk.Length == 0)
					break;
				buffer.Write(chunk, 0, chunk.Length);
			}

			return buffer.ToArray();
		}
	}
}
