using System;

namespace valdetor.Compress
{
    /// <summary>
    /// Thrown when a decompressed payload won't fit in a single .NET array (int.MaxValue). At
    /// that point the payload has to be streamed through a file instead (
    /// CompressAndEncryptHelper.UnpackToFile) rather than materialized as one byte array,
    /// which that code path can't do.
    /// </summary>
    public class DatasetTooLargeException : Exception
    {
        /// <summary>
        /// The output size (in bytes) at the moment the limit was hit. This is the size
        /// reached when decompression was stopped -- not the full decompressed size of the
        /// payload, which is at least this large.
        /// </summary>
        public long DecompressedByteCount { get; }

        /// <summary>
        /// The single-array byte cap that was exceeded (.NET's Array.MaxLength).
        /// </summary>
        public long MaxByteArrayLength { get; }

        public DatasetTooLargeException(long decompressedByteCount, long maxByteArrayLength)
            : base(BuildMessage(decompressedByteCount, maxByteArrayLength))
        {
            DecompressedByteCount = decompressedByteCount;
            MaxByteArrayLength = maxByteArrayLength;
        }

        /// <summary>
        /// N0 uses the current culture's group separator, so the message text changes with locale.
        /// </summary>
        private static string BuildMessage(long decompressedByteCount, long maxByteArrayLength)
        {
            return $"Decompressed payload is {decompressedByteCount:N0} bytes, which exceeds " +
                   $"the {maxByteArrayLength:N0}-byte limit of a single in-memory array. This dataset is too " +
                   $"large to load through the in-memory byte-array code path. Use a file/stream-based code path (UnpackToFile) instead.";
        }
    }
}
