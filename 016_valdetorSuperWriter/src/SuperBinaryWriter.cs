using System;
using System.IO;

namespace valdetor.SuperWriter
{
	/// <summary>
	/// This class is used to write out objects to a binary stream
	/// It will write a null value if the object has a null value
	/// </summary>
	public class SuperBinaryWriter
	{
		/// <summary>
		/// Create a binary writer that points to a memory stream
		/// </summary>
		public SuperBinaryWriter ()
		{
			// This instance creates the MemoryStream itself, and callers reach the written bytes
			// through SaveStream.
			SaveStream = new MemoryStream ();
			Writer = new BinaryWriter (SaveStream);
		}

		/// <summary>
		/// Create a binary writer that points to a stream that we provide
		/// </summary>
		/// <param name="stream">The destination stream</param>
		public SuperBinaryWriter (Stream stream)
		{
			// The caller owns this stream. Nothing in this class closes or disposes it.
			SaveStream = stream;
			Writer = new BinaryWriter (SaveStream);
		}

		/// <summary>
		/// Write a value using a base C# type and a object that is null
		/// </summary>
		/// <param name="value">The object value to write.</param>
		/// <param name="dataType">The type of the C# object whose value is set to null.</param>
		public void WriteUsingNull (object value, Type dataType)
		{
			// A nullable element with no value boxes to a null reference, so this one check covers
			// both reference types and the Nullable values from the array overloads.
			bool isNull = (value == null);

			// Each branch writes the flag before the payload, and the reader must follow the same
			// order. An unsupported dataType reaches the final else and throws before anything is
			// written, so the stream is left unchanged.
			if (dataType == typeof (string)) {
				Writer.Write (isNull);
				if (!isNull) {
					string convertedValue = value as string;
					// BinaryWriter stores a string as a 7-bit encoded byte length followed by its
					// UTF-8 bytes, so no separate length is needed.
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (Int64)) {
				Writer.Write (isNull);
				if (!isNull) {
					// The cast goes through dynamic so that a boxed value of a different numeric
					// type still converts at run time. For example, a boxed Int32 of 5 is written
					// as the Int64 5 instead of failing on the unbox.
					Int64 convertedValue = (Int64)(dynamic)value;
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (Boolean)) {
				Writer.Write (isNull);
				if (!isNull) {
					Boolean convertedValue = (Boolean)(dynamic)value;
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (Int32)) {
				Writer.Write(isNull);
				if (!isNull) {
					Int32 convertedValue = (Int32)(dynamic)value;
					Writer.Write (convertedValue);
				}
			}
			else if (dataType == typeof (Int16)) {
				Writer.Write(isNull);
				if (!isNull) {
					Int16 convertedValue = (Int16)(dynamic)value;
					Writer.Write (convertedValue);
				}
			}
			else if (dataType == typeof (byte)) {
				Writer.Write(isNull);
				if (!isNull) {
					Byte convertedValue = (Byte)(dynamic)value;
					Writer.Write(convertedValue);
				}
			}
			else if (dataType == typeof (Single)) {
				Writer.Write(isNull);
				if (!isNull) {
					Single convertedValue = (Single)(dynamic)value;
					Writer.Write (convertedValue);
				}
			}
			else if (dataType == typeof (Double)) {
				Writer.Write(isNull);
				if (!isNull) {
					Double convertedValue = (Double)(dynamic)value;
					Writer.Write(convertedValue);
				}
			}
			else if (dataType == typeof (DateTime)) {
				Writer.Write(isNull);
				if (!isNull) {
					DateTime dateTime = (DateTime)(dynamic)value;
					// Only the Ticks count is kept, at 10,000,000 ticks per second, so the
					// DateTimeKind of the value is not stored.
					Int64 convertedValue = dateTime.Ticks;
					Writer.Write (convertedValue);
				}
			}
			else if (dataType == typeof (Decimal)) {
				Writer.Write(isNull);
				if (!isNull) {
					Decimal convertedValue = (Decimal)(dynamic)value;
					// A decimal always takes 16 bytes.
					Writer.Write(convertedValue);
				}
			}
			else if (dataType == typeof (Guid)) {
				Writer.Write(isNull);
				if (!isNull) {
					Guid convertedValue = (Guid)(dynamic)value;
					// ToByteArray always returns 16 bytes, so the reader can take a fixed size
					// without a length prefix.
					Writer.Write(convertedValue.ToByteArray ());
				}
			}
			else if (dataType == typeof (TimeSpan)) {
				Writer.Write(isNull);
				if (!isNull) {
					TimeSpan convertedValue = (TimeSpan)(dynamic)value;
					Int64 tickCount = convertedValue.Ticks;
					Writer.Write (tickCount);
				}
			}
			else if (dataType == typeof (byte[])) {
				Writer.Write(isNull);
				if (!isNull) {
					byte[] byteArray = (byte[])(dynamic)value;
					// The Int32 length comes first so the reader knows how many raw bytes follow.
					// A 3-byte array costs 1 flag byte, 4 length bytes and 3 data bytes, 8 bytes
					// in all.
					Writer.Write (byteArray.Length);
					Writer.Write (byteArray);
				}
			}
			else 
				throw new ArgumentException (string.Format ("WriteUsingNull - Unknown datatype: {0}", dataType));
		}

		/// <summary>
		/// Write a value using a base C# type and a object that is DbNull
		/// </summary>
		/// <param name="value">The object value to write.</param>
		/// <param name="dataType">The type of the C# object whose value is set to DBNull.</param>
		public void WriteUsingDBNull (object value, Type dataType)
		{
			// Only DBNull.Value counts as missing here. Any other value, a null reference
			// included, gets a false flag and goes on to the payload.
			bool isDbNull = (value == DBNull.Value);

			if (dataType == typeof (string)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					string convertedValue = value as string;
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (Int64)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					// This is a plain unbox, so the boxed value must be exactly Int64; a boxed
					// Int32 makes it throw InvalidCastException. The same holds for every branch
					// of this method.
					Int64 convertedValue = (Int64)value;
					Writer.Write(convertedValue);
				}
			} else if (dataType == typeof (Int32)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					Int32 convertedValue = (Int32)value;
					Writer.Write(convertedValue);
				}
			} else if (dataType == typeof (Int16)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					Int16 convertedValue = (Int16)value;
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (byte)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					Byte convertedValue = (Byte)value;
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (Boolean)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					Boolean convertedValue = (Boolean)value;
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (Single)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					Single convertedValue = (Single)value;
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (Double)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					Double convertedValue = (Double)value;
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (DateTime)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					DateTime dateTime = (DateTime)value;
					Int64 convertedValue = dateTime.Ticks;
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (Decimal)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					Decimal convertedValue = (Decimal)value;
					Writer.Write (convertedValue);
				}
			} else if (dataType == typeof (Guid)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					Guid convertedValue = (Guid)value;
					Writer.Write (convertedValue.ToByteArray ());
				}
			} else if (dataType == typeof (TimeSpan)) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					TimeSpan convertedValue = (TimeSpan)value;
					Int64 tickCount = convertedValue.Ticks;
					Writer.Write (tickCount);
				}
			} else if (dataType == typeof (byte[])) {
				Writer.Write (isDbNull);
				if (!isDbNull) {
					byte[] byteArray = (byte[])value;
					Writer.Write (byteArray.Length);
					Writer.Write (byteArray);
				}
			} else
				throw new ArgumentException (string.Format ("WriteUsingDBNull - Unknown datatype: {0}", dataType));
		}

		/// <summary>
		/// Write a int to the current location in the binary stream
		/// </summary>
		/// <param name="value">The value to write to the binary stream</param>
		public void Write (int value)
		{
			// This writes just the 4 bytes of the value, with no null flag, for headers or counts
			// that the reader expects bare.
			Writer.Write (value);
		}


		/// <summary>
		/// Write a boolean value to the binary stream
		/// </summary>
		/// <param name="value">The boolean value to write</param>
		public void Write (bool value)
		{
			Writer.Write (value);
		}


		/// <summary>
		/// Write a string value to the binary stream
		/// </summary>
		/// <param name="value">The string value to write</param>
		public void Write (string value)
		{
			Writer.Write (value);
		}


		/// <summary>
		/// Flush the stream output
		/// </summary>
		public void Flush ()
		{
			// Call this before reading SaveStream so the buffered output reaches the stream.
			Writer.Flush ();
		}


		/// <summary>
		/// Write out an array of Guid values
		/// </summary>
		/// <param name="guidArray">The array of values to write out</param>
		public void Write (Guid?[] guidArray)
		{
			bool isNull = (guidArray == null);

			Writer.Write (isNull);
			if (!isNull) {
				// The layout is an array flag, an Int32 count, then a flag and a payload for each
				// element. For example, a double array of {1.5, null} takes 1 + 4 + (1 + 8) + 1 =
				// 15 bytes. An empty array writes a count of 0 and nothing after it.
				Writer.Write (guidArray.Length);
				for (int index = 0; index < guidArray.Length; index++)
				{
					Guid? value = guidArray[index];
					WriteUsingNull (value, typeof (Guid));
				}
			}
		}


		/// <summary>
		/// Write out an array of double values
		/// </summary>
		/// <param name="doubleArray">The array of values to write out</param>
		public void Write (double?[] doubleArray)
		{
			bool isNull = (doubleArray == null);

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (doubleArray.Length);
				for (int index = 0; index < doubleArray.Length; index++)
					WriteUsingNull (doubleArray[index], typeof (Double));
			}
		}


		/// <summary>
		/// Write out an array of long values
		/// </summary>
		/// <param name="int64Array">The array of values to write out</param>
		public void Write (Int64?[] int64Array)
		{
			bool isNull = (int64Array == null);

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (int64Array.Length);
				for (int index = 0; index < int64Array.Length; index++)
					WriteUsingNull (int64Array[index], typeof (Int64));
			}
		}


		/// <summary>
		/// Write out an array of float values
		/// </summary>
		/// <param name="singleArray">The array of values to write out</param>
		public void Write (Single?[] singleArray)
		{
			bool isNull = (singleArray == null);

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (singleArray.Length);
				for (int index = 0; index < singleArray.Length; index++)
					WriteUsingNull (singleArray[index], typeof (Single));
			}
		}


		/// <summary>
		/// Write out an array of boolean values
		/// </summary>
		/// <param name="booleanArray">The array of values to write out</param>
		public void Write (Boolean?[] booleanArray)
		{
			bool isNull = (booleanArray == null);

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (booleanArray.Length);
				for (int index = 0; index < booleanArray.Length; index++)
					WriteUsingNull (booleanArray[index], typeof (Boolean));
			}
		}


		/// <summary>
		/// Write out an array of DateTime values
		/// </summary>
		/// <param name="dateTimeArray">The array of values to write out</param>
		public void Write (DateTime?[] dateTimeArray)
		{
			bool isNull = (dateTimeArray == null);

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (dateTimeArray.Length);
				for (int index = 0; index < dateTimeArray.Length; index++)
					WriteUsingNull (dateTimeArray[index], typeof (DateTime));
			}
		}


		/// <summary>
		/// Write out an array of TimeSpan values
		/// </summary>
		/// <param name="timeSpanArray">The array of values to write out</param>
		public void Write (TimeSpan?[] timeSpanArray)
		{
			bool isNull = (timeSpanArray == null);

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (timeSpanArray.Length);
				for (int index = 0; index < timeSpanArray.Length; index++)
					WriteUsingNull (timeSpanArray[index], typeof (TimeSpan));
			}
		}


		/// <summary>
		/// Write out an array of int values
		/// </summary>
		/// <param name="int32Array">The array of values to write out</param>
		public void Write (Int32?[] int32Array)
		{
			bool isNull = (int32Array == null);

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (int32Array.Length);
				for (int index = 0; index < int32Array.Length; index++)
					WriteUsingNull (int32Array[index], typeof (Int32));
			}
		}


		/// <summary>
		/// Write out an array of int values
		/// </summary>
		/// <param name="intArray">The array of values to write out</param>
		public void Write (Int32[] intArray)
		{
			bool isNull = (intArray == null);

			Writer.Write (isNull);
			if (!isNull) {
				// Unlike the Int32?[] overload, there is no flag for each element here, just 4
				// bytes per value. The reader must know which of the two layouts it is reading.
				Writer.Write (intArray.Length);
				for (int index = 0; index < intArray.Length; index++)
					Writer.Write (intArray[index]);
			}
		}


		/// <summary>
		/// Write out an Array of short values
		/// </summary>
		/// <param name="int16Array">The data to write out</param>
		public void Write (Int16?[] int16Array)
		{
			bool isNull = (int16Array == null);

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (int16Array.Length);
				for (int index = 0; index < int16Array.Length; index++)
					WriteUsingNull (int16Array[index], typeof (Int16));
			}
		}


		/// <summary>
		/// Write out an Array of short values
		/// </summary>
		/// <param name="int16Array">The data to write out</param>
		public void Write (Int16[] int16Array)
		{
			bool isNull = (int16Array == null);

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (int16Array.Length);
				// Each element is a bare 2 bytes with no flag of its own.
				for (int index = 0; index < int16Array.Length; index++)
					Writer.Write (int16Array[index]);
			}
		}


		/// <summary>
		/// Write out an Array of byte values
		/// </summary>
		/// <param name="byteArray">The array of data to write out</param>
		public void Write (Byte?[] byteArray)
		{
			bool isNull = (byteArray == null);

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (byteArray.Length);
				for (int index = 0; index < byteArray.Length; index++) {
					WriteUsingNull (byteArray[index], typeof (Byte));
				}
			}
		}


		/// <summary>
		/// Write out the array of byte values
		/// </summary>
		/// <param name="byteArray">The array of data to write out</param>
		public void Write (Byte[] byteArray)
		{
			bool isNull = (byteArray == null);

			Writer.Write (isNull);
			if (!isNull) {
				// Bytes are written one at a time with no flag for each one. This gives the same
				// flag, length and bytes layout that WriteUsingNull produces for byte[].
				Writer.Write (byteArray.Length);
				for (int index = 0; index < byteArray.Length; index++) {
					Writer.Write (byteArray[index]);
				}
			}
		}


		/// <summary>
		/// Write out an array of string values
		/// </summary>
		/// <param name="stringArray">The array of data to write out</param>
		public void Write (string[] stringArray)
		{
			bool isNull = (stringArray == null);

			if (!isNull && Array.IndexOf (stringArray, null) >= 0)
				throw new ArgumentException ("Write - string array contains a null element", nameof (stringArray));

			Writer.Write (isNull);
			if (!isNull) {
				Writer.Write (stringArray.Length);
				for (int index = 0; index < stringArray.Length; index++) {
					// There is no flag for each element. Each string uses the length-prefixed
					// UTF-8 form.
					Writer.Write (stringArray[index]);
				}
			}
		}

		/// <summary>
		/// Get the stream that we are working with
		/// </summary>
		public Stream SaveStream { get; }

		/// <summary>
		/// Get the actual binary writer we use to write out the data
		/// </summary>
		public BinaryWriter Writer { get; }
	}
}
