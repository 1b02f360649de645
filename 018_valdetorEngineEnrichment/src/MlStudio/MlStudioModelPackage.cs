using System;
using System.IO;
using System.IO.Compression;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// Wraps and unwraps serialised Microsoft.ML model bytes so they can be stored as a
    /// single text value. The bytes are gzipped before being base64-encoded.
    /// </summary>
    public static class MlStudioModelPackage
    {
        /// <summary>
        /// Gzips the serialised model bytes and base64-encodes them for safe storage as text.
        /// </summary>
        public static string Pack(byte[] modelBytes)
        {
            ArgumentNullException.ThrowIfNull(modelBytes);
            // Empty input is rejected, so Unpack never has to produce a zero-length model.
            if (modelBytes.Length == 0)
            {
                throw new ArgumentException("Model bytes are empty.", nameof(modelBytes));
            }

            using var compressedStream = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the gzip stream is disposed. The inner
            // using block must close before ToArray so that the final compressed block and gzip
            // footer are written.
            using (var gzipStream = new GZipStream(compressedStream, CompressionLevel.SmallestSize, leaveOpen: true))
            {
                gzipStream.Write(modelBytes, 0, modelBytes.Length);
            }
            return Convert.ToBase64String(compressedStream.ToArray());
        }

        /// <summary>
        /// Reverses <see cref="Pack"/>, returning the raw serialised model bytes that
        /// <c>MLContext.Model.Load</c> expects.
        /// </summary>
        public static byte[] Unpack(string packedModel)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(packedModel);

            // Invalid base64 throws FormatException. Data that is not gzip fails while CopyTo
            // runs.
            var compressedBytes = Convert.FromBase64String(packedModel);
            using var compressedStream = new MemoryStream(compressedBytes);
            using var gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress);
            using var output = new MemoryStream();
            gzipStream.CopyTo(output);
            return output.ToArray();
        }
    }
}
