using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using valdetor.Compress;
using valdetor.Engine.Model.Super;

namespace valdetor.IO.Binary
{
	/// <summary>
	/// Stores a SuperLog in its binary form (SuperLog.SaveToStream): plain, gzip-compressed (.mzz), or
	/// packed, i.e. compressed and then AES-encrypted with the tenant's key and IV. A packed log too large
	/// to unpack into one array is unpacked into a file under TempBinData and read from there.
	/// </summary>
	public class BinaryHelper
	{
		/// <summary>The folder of the temporary files of large packed logs.</summary>
		public static string TempBinDataDirectory => Path.Combine(Path.GetTempPath(), "TempBinData");

		public static byte[] SaveToBinaryArray(SuperLog log)
		{
			using var stream = new MemoryStream();
			log.SaveToStream(stream);
			return stream.ToArray();
		}

		public static SuperLog LoadFromArray(byte[] data)
		{
			using var stream = new MemoryStream(data, false);
			return SuperLog.LoadFromStream(stream);
		}

		public static byte[] SaveToCompressedArray(SuperLog log) =>
			CompressAndEncryptHelper.CompressArrayToArray(SaveToBinaryArray(log));

		public static SuperLog LoadFromCompressedArray(byte[] compressedData) =>
			LoadFromArray(CompressionHelper.DecompressArray(compressedData));

		public static void SaveToCompressedFile(SuperLog log, string filename) =>
			CompressAndEncryptHelper.CompressArrayToFile(SaveToBinaryArray(log), filename);

		public static Task SaveToCompressedFileAsync(SuperLog log, string filename) =>
			CompressAndEncryptHelper.CompressArrayToFileAsync(SaveToBinaryArray(log), filename);

		public static SuperLog LoadFromCompressedFile(string filename) =>
			LoadFromArray(CompressionHelper.DecompressToArray(filename));

		public static byte[] SaveToPackedArray(SuperLog log, byte[] key, byte[] iv) =>
			CompressAndEncryptHelper.PackArrayToArray(SaveToBinaryArray(log), key, iv);

		public static void SaveTopackedFile(SuperLog log, string filename, byte[] key, byte[] iv) =>
			CompressAndEncryptHelper.PackArrayToFile(SaveToBinaryArray(log), key, iv, filename);

		public static SuperLog LoadFromPackedFile(string filename, byte[] key, byte[] iv) =>
			LoadFromPackedArray(File.ReadAllBytes(filename), key, iv);

		public static SuperLog LoadFromPackedArray(byte[] packedData, byte[] key, byte[] iv)
		{
			byte[] data;
			try
			{
				data = CompressAndEncryptHelper.UnpackArray(packedData, key, iv);
			}
			catch (DatasetTooLargeException)
			{
				Directory.CreateDirectory(TempBinDataDirectory);
				string tempFile = Path.Combine(TempBinDataDirectory, Guid.NewGuid().ToString("N") + ".bin");
				try
				{
					CompressAndEncryptHelper.UnpackToFile(packedData, key, iv, tempFile);
					using var stream = new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.None, 1 << 20);
					return SuperLog.LoadFromStream(stream);
				}
				finally
				{
					File.Delete(tempFile);
				}
			}
			return LoadFromArray(data);
		}

		/// <summary>A new random AES-256 key.</summary>
		public static byte[] GetRandomKey() => RandomNumberGenerator.GetBytes(32);

		/// <summary>A new random AES initialisation vector (one block).</summary>
		public static byte[] GetRandomIv() => RandomNumberGenerator.GetBytes(16);

		/// <summary>
		/// Deletes the TempBinData files last written longer ago than maxAge (left by a process that
		/// stopped while reading a large log); returns how many it deleted.
		/// </summary>
		public static int PurgeStaleTempFiles(TimeSpan maxAge)
		{
			if (!Directory.Exists(TempBinDataDirectory))
				return 0;
			int purged = 0;
			DateTime cutoff = DateTime.UtcNow - maxAge;
			foreach (var file in new DirectoryInfo(TempBinDataDirectory).GetFiles())
			{
				if (file.LastWriteTimeUtc < cutoff)
				{
					file.Delete();
					purged++;
				}
			}
			return purged;
		}
	}
}
