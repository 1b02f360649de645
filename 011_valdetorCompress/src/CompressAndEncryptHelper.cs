/*
 * Packs byte data by gzip-compressing it and then AES-encrypting the compressed bytes through
 * EncryptionAesHelper, and unpacks by reversing that order: decrypt first, then decompress. The
 * array, stream and file variants all build on PackArrayToArray(Async) and UnpackArray, so a blob
 * written by any Pack method can be read back by any Unpack method given the same key and IV.
 * Plain gzip helpers for arrays and files, and a file-encryption pass-through, sit alongside them.
 * The Unpack paths that end in a file stream the decompressed output, while the array paths hold
 * everything in memory and report an oversized result as DatasetTooLargeException.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace valdetor.Compress
{
    public class CompressAndEncryptHelper
    {
        public static async Task<byte[]> PackArrayToArrayAsync(byte[] array, byte[] key, byte[] iv)
        {
            await using (var compressedMemoryStream = new MemoryStream())
            await using (var compressionStream = new GZipStream(compressedMemoryStream, CompressionMode.Compress))
            await using (var msArray = new MemoryStream(array))
            {
                await msArray.CopyToAsync(compressionStream);
                // Disposing the gzip stream here writes its buffered deflate data and trailer into
                // compressedMemoryStream; reading the buffer before this would give an incomplete
                // gzip stream that fails to decompress. ToArray still works on the memory stream
                // after the gzip stream has closed it.
                await compressionStream.DisposeAsync();

                var compressedArray = compressedMemoryStream.ToArray();
                // Compression runs before encryption because ciphertext does not shrink under
                // gzip; UnpackArray undoes the steps in the opposite order.
                return await EncryptionAesHelper.EncryptBytesAsync(compressedArray, key, iv);
            }
        }

        public static byte[] PackArrayToArray(byte[] array, byte[] key, byte[] iv)
        {
            using (var compressedMemoryStream = new MemoryStream())
            using (var compressionStream = new GZipStream(compressedMemoryStream, CompressionMode.Compress))
            using (var msArray = new MemoryStream(array))
            {
                msArray.CopyTo(compressionStream);
                // Close plays the same role as DisposeAsync in the async version: the gzip trailer
                // must be in the buffer before ToArray is called.
                compressionStream.Close();
                var compressedArray = compressedMemoryStream.ToArray();
                return EncryptionAesHelper.EncryptBytes(compressedArray, key, iv);
            }
        }

        public static async Task PackArrayToStreamAsync(byte[] array, byte[] key, byte[] iv, Stream stream)
        {
            var packedArray = await PackArrayToArrayAsync(array, key, iv);
            // Writes at the stream's current position and leaves the stream open and unflushed, so
            // the caller still owns it.
            await stream.WriteAsync(packedArray, 0, packedArray.Length);
        }

        public static void PackArrayToStream(byte[] array, byte[] key, byte[] iv, Stream stream)
        {
            var packedArray = PackArrayToArray(array, key, iv);
            // The same ownership rule as the async variant applies: the stream is neither flushed
            // nor closed here.
            stream.Write(packedArray);
        }

        public static void PackArrayToFile(byte[] array, byte[] key, byte[] iv, string filename)
        {
            var packedArray = PackArrayToArray(array, key, iv);
            // WriteAllBytes creates the file, or fully overwrites an existing one.
            File.WriteAllBytes(filename, packedArray);
        }

        public static async Task PackArrayToFileAsync(byte[] array, byte[] key, byte[] iv, string filename)
        {
            var packedArray = await PackArrayToArrayAsync(array, key, iv);
            await File.WriteAllBytesAsync(filename, packedArray);
        }

        public static byte[] CompressArrayToArray(byte[] array)
        {
            using (var memoryStream = new MemoryStream())
            using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
            using (var inputStream = new MemoryStream(array))
            {
                inputStream.CopyTo(gzipStream);
                // Closing first flushes the gzip trailer; without it the returned array would be a
                // truncated gzip stream.
                gzipStream.Close();
                return memoryStream.ToArray();
            }
        }

        public static async Task<byte[]> CompressArrayToArrayAsync(byte[] array)
        {
            await using (var compressedMemoryStream = new MemoryStream())
            await using (var compressionStream = new GZipStream(compressedMemoryStream, CompressionMode.Compress))
            await using (var msArray = new MemoryStream(array))
            {
                await msArray.CopyToAsync(compressionStream);
                await compressionStream.DisposeAsync();
                return compressedMemoryStream.ToArray();
            }
        }

        public static void CompressArrayToStream(byte[] array, Stream stream)
        {
            // The output is plain gzip with no encryption, so it is read back with
            // CompressionHelper.DecompressArray rather than UnpackArray.
            var compressedArray = CompressArrayToArray(array);
            stream.Write(compressedArray);
        }

        public static async Task CompressArrayToStreamAsync(byte[] array, Stream stream)
        {
            var compressedArray = await CompressArrayToArrayAsync(array);
            await stream.WriteAsync(compressedArray, 0, compressedArray.Length);
        }

        public static void CompressArrayToFile(byte[] array, string filename)
        {
            var compressedArray = CompressArrayToArray(array);
            File.WriteAllBytes(filename, compressedArray);
        }

        public static async Task CompressArrayToFileAsync(byte[] array, string filename)
        {
            var compressedArray = await CompressArrayToArrayAsync(array);
            await File.WriteAllBytesAsync(filename, compressedArray);
        }

        public static void CompressFile(string sourceFile, string destinationFile)
        {
            // The check runs before the destination is opened, so a missing source leaves
            // destinationFile untouched.
            if (!File.Exists(sourceFile))
            {
                throw new IOException($"Error: File '{sourceFile}' not found!");
            }
            using (FileStream msInputFileStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
            {
                // The gzip stream is disposed before the output file stream, and because it was
                // created without leaveOpen it also closes that file; this order writes the gzip
                // trailer before the handle is released.
                using (FileStream msOutputFileStream = new FileStream(destinationFile, FileMode.Create, FileAccess.Write))
                using (GZipStream zipStream = new GZipStream(msOutputFileStream, CompressionMode.Compress))
                {
                    msInputFileStream.CopyTo(zipStream);
                }
            }
        }

        public static async Task CompressFileAsync(string sourceFile, string destinationFile)
        {
            if (!File.Exists(sourceFile))
            {
                throw new IOException($"Error: File '{sourceFile}' not found!");
            }
            // useAsync opens the handles for overlapped I/O so CopyToAsync does not block a
            // thread; the destination uses FileShare.None, so other openers are refused until the
            // copy ends.
            using (var sourceStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 4096, useAsync: true))
            using (var destinationStream = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 4096, useAsync: true))
            using (var compressionStream = new GZipStream(destinationStream, CompressionMode.Compress))
            {
                await sourceStream.CopyToAsync(compressionStream);
            }
        }

        public static void UnCompressFile(string sourceFile, string destinationFile)
        {
            if (!File.Exists(sourceFile))
            {
                throw new IOException($"Error: File '{sourceFile}' not found!");
            }
            // FileMode.Create truncates an existing destination before decompression starts, so
            // invalid gzip input leaves an empty or partial file.
            using (FileStream msInputFileStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
            using (FileStream msOutputFileStream = new FileStream(destinationFile, FileMode.Create, FileAccess.Write))
            using (GZipStream zipStream = new GZipStream(msInputFileStream, CompressionMode.Decompress))
            {
                zipStream.CopyTo(msOutputFileStream);
            }
        }

        public static void EncryptFile(string sourceFilename, string destinationFilename, byte[] key, byte[] iv)
        {
            // The output of this path is not compressed and begins with the unencrypted IV, unlike
            // the blobs produced by the Pack methods.
            EncryptionAesHelper.EncryptFile(sourceFilename, destinationFilename, key: key, iv: iv);
        }

        public static byte[] UnpackArray(byte[] blobData, byte[] key, byte[] iv)
        {
            // Decryption finishes before decompression begins, so the whole decrypted gzip stream
            // sits in memory alongside the growing output.
            using (var decryptedStream = new MemoryStream(EncryptionAesHelper.DecryptBytes(blobData, key, iv)))
            using (var destinationStream = new MemoryStream())
            using (var zipStream = new GZipStream(decryptedStream, CompressionMode.Decompress))
            {
                // The filter matches IOException itself and no subclass, so subclasses propagate
                // unchanged; a plain IOException during the copy is reported as
                // DatasetTooLargeException, carrying the output length reached so far and
                // Array.MaxLength.
                try
                {
                    zipStream.CopyTo(destinationStream);
                }
                catch (IOException ex) when (ex.GetType() == typeof(IOException))
                {
                    throw new DatasetTooLargeException(destinationStream.Length, Array.MaxLength);
                }

                // Closing the gzip stream also closes decryptedStream; destinationStream stays
                // open, so ToArray returns the full output.
                zipStream.Close();
                return destinationStream.ToArray();
            }
        }
        /// <summary>
        /// Decrypts and decompresses a packed blob directly to a file without ever holding the
        /// decompressed payload in memory as a single array, so it is not limited by
        /// int.MaxValue.
        /// </summary>
        /// <param name="blobData">The packed (encrypted + compressed) byte array.</param>
        /// <param name="key">Encryption key.</param>
        /// <param name="iv">Encryption IV.</param>
        /// <param name="destinationFile">Path of the file to write the decompressed output to.</param>
        public static void UnpackToFile(byte[] blobData, byte[] key, byte[] iv, string destinationFile)
        {
            ArgumentNullException.ThrowIfNull(blobData);
            ArgumentException.ThrowIfNullOrEmpty(destinationFile);

            // The blob is fully decrypted before the destination file is opened, so a wrong key or
            // corrupt ciphertext throws without creating or truncating destinationFile.
            using var decryptedStream = new MemoryStream(EncryptionAesHelper.DecryptBytes(blobData, key, iv));
            using var zipStream = new GZipStream(decryptedStream, CompressionMode.Decompress);
            using var fileStream = new FileStream(destinationFile, FileMode.Create, FileAccess.Write);
            // The using declarations dispose in reverse order at the end of the method: the file
            // stream first, then the gzip and memory streams. A gzip error partway through leaves
            // a partial file behind.
            zipStream.CopyTo(fileStream);
        }

        /// <summary>
        /// Decrypts and decompresses a packed blob read from a stream.
        /// The stream is buffered into a byte array up to the 2 GB-per-array ceiling, then
        /// decrypted/decompressed to the file by UnpackToFile (which it delegates to).
        /// </summary>
        /// <param name="stream">The stream containing the packed (encrypted + compressed) bytes.</param>
        /// <param name="key">Encryption key.</param>
        /// <param name="iv">Encryption IV.</param>
        /// <param name="destinationFile">Path of the file to write the decompressed output to.</param>
        public static void UnpackStreamToFile(Stream stream, byte[] key, byte[] iv, string destinationFile)
        {
            ArgumentNullException.ThrowIfNull(stream);
            ArgumentException.ThrowIfNullOrEmpty(destinationFile);

            // The buffer length is what remains after the current position: Length 100 at Position
            // 20 gives an 80-byte buffer. The stream must support both Length and Position.
            var buffer = new byte[stream.Length - stream.Position];
            // Reads are repeated until the buffer is full, from the current position to the end.
            // A stream that ends early is reported as an error.
            var bytesRead = stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false);
            if (bytesRead != buffer.Length)
            {
                throw new IOException("bytesRead != stream.Length");
            }

            // The caller's stream is left open, positioned at its end.
            UnpackToFile(buffer, key, iv, destinationFile);
        }

        public static byte[] UnpackToArray(string filename, byte[] key, byte[] iv)
        {
            // The whole packed file is read into one array before unpacking, so the file itself
            // must fit in a single array.
            var blob = File.ReadAllBytes(filename);
            return UnpackArray(blob, key, iv);
        }

        public static byte[] UnpackStreamToArray(Stream stream, byte[] key, byte[] iv)
        {
            // Same buffering of the rest of the stream as UnpackStreamToFile, so the stream
            // should be seekable.
            var byteArray = new byte[stream.Length - stream.Position];
            var bytesRead = stream.ReadAtLeast(byteArray, byteArray.Length, throwOnEndOfStream: false);
            if (bytesRead != byteArray.Length)
            {
                throw new IOException("bytesRead != stream.Length");
            }

            // Any bytes before the stream's starting position are ignored; only the remainder is
            // decrypted and decompressed.
            return UnpackArray(byteArray, key, iv);
        }
    }
}
