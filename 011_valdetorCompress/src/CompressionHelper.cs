/*
 * Provides plain gzip compression and decompression for single files, byte arrays and streams,
 * plus zip archiving of whole directory trees into memory or a file, with no encryption involved.
 * The gzip output has the same format as the unencrypted compress methods of
 * CompressAndEncryptHelper, so DecompressArray reads either. Each method opens and disposes its
 * own streams, except DecompressStreamToArray, which consumes the caller's stream and closes it.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace valdetor.Compress
{
    public class CompressionHelper
    {
        public static string CompressFileToNewFile(string originalFilename, string outFilename)
        {
            // OpenRead throws FileNotFoundException for a missing source before outFilename is
            // created.
            var fileToGZip = new FileInfo(originalFilename);
            using (var originalFileStream = fileToGZip.OpenRead())
            {
                using (var newFileStream = File.Create(outFilename))
                using (var compressionStream = new GZipStream(newFileStream, CompressionMode.Compress))
                {
                    originalFileStream.CopyTo(compressionStream);
                    // Closing the gzip stream writes the trailer and also closes newFileStream.
                    compressionStream.Close();
                }
            }
            // Returns outFilename as passed in; the path is neither normalised nor checked.
            return outFilename;
        }
        public static void CompressArrayToFile(byte[] array, string outFilename)
        {
            using (var outFileStream = File.Create(outFilename))
            using (var compressionStream = new GZipStream(outFileStream, CompressionMode.Compress))
            using (var inputStream = new MemoryStream(array))
            {
                inputStream.CopyTo(compressionStream);
                compressionStream.Close();
            }
        }

        public static byte[] CompressArrayToArray(byte[] array)
        {
            using (var memoryStream = new MemoryStream())
            using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
            using (var inputStream = new MemoryStream(array))
            {
                inputStream.CopyTo(gzipStream);
                gzipStream.Close();
                return memoryStream.ToArray();
            }
        }

        public static byte[] DecompressToArray(string compressedFilename)
        {
            var fileToUnGZip = new FileInfo(compressedFilename);
            using (var fileStream = fileToUnGZip.OpenRead())
            {
                // DecompressStreamToArray closes fileStream through its gzip stream, so the
                // enclosing using only disposes an already closed stream.
                return DecompressStreamToArray(fileStream);
            }
        }

        public static byte[] DecompressArray(byte[] blobData)
        {
            using (var decryptedStream = new MemoryStream(blobData))
            using (var destinationStream = new MemoryStream())
            using (var zipStream = new GZipStream(decryptedStream, CompressionMode.Decompress))
            {
                zipStream.CopyTo(destinationStream);
                zipStream.Close();
                return destinationStream.ToArray();
            }
        }

        public static byte[] DecompressStreamToArray(Stream originalStream)
        {
            using (var destinationStream = new MemoryStream())
            using (var zipStream = new GZipStream(originalStream, CompressionMode.Decompress))
            {
                zipStream.CopyTo(destinationStream);
                zipStream.Close();
                return destinationStream.ToArray();
            }
        }

        public static byte[] CompressDirectory(string directory) {
                
            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException("The specified directory does not exist: " + directory);
            }

            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen is true so memoryStream survives the archive's disposal; the archive
                // must be disposed before ToArray because the zip central directory is written
                // only then.
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    // Every file in all subdirectories is included, but directories get no entries
                    // of their own, so empty subdirectories are not recorded.
                    var files = Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories);

                    foreach (var file in files)
                    {
                        // Entry names are relative paths using the platform's separator: for
                        // directory "data" and file "data/sub/a.txt" the entry is "sub/a.txt". An
                        // empty tree yields an archive with no entries.
                        var entryName = Path.GetRelativePath(directory, file);
                        using (var entryStream = archive.CreateEntry(entryName, CompressionLevel.Optimal).Open())
                        using (var fileStream = File.OpenRead(file))
                        {
                            fileStream.CopyTo(entryStream);
                        }
                    }
                }

                return memoryStream.ToArray();
            }

        }

        /// <summary>
        /// Compresses all files within the specified directory into a zip file.
        /// </summary>
        /// <param name="directory">The path of the directory to compress.</param>
        /// <param name="zipFileName">The name of the output zip file, including path.</param>
        public static void CompressDirectoryToFile(string directory, string zipFileName)
        {
            if (string.IsNullOrEmpty(zipFileName))
            {
                throw new ArgumentException("Zip file name must be provided.", nameof(zipFileName));
            }

            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException("The specified directory does not exist: " + directory);
            }

            if (File.Exists(zipFileName))
            {
                // An existing archive is removed before the new one is created, so none of its old
                // entries carry over.
                File.Delete(zipFileName);
            }

            using (var fileStream = new FileStream(zipFileName, FileMode.Create))
            using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, true))
            {
                var files = Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    var entryName = Path.GetRelativePath(directory, file);
                    using (var entryStream = archive.CreateEntry(entryName, CompressionLevel.Optimal).Open())
                    using (var fileToCompressStream = File.OpenRead(file))
                    {
                        fileToCompressStream.CopyTo(entryStream);
                    }
                }
            }
        }
    }
}
