/*
 * Copies one stream into another in chunks of a caller-chosen size. After each read, the helpers
 * add the chunk's byte count to a shared CopyProgressInfo, so another party holding that object
 * can watch progress during the copy. There is a synchronous variant, an asynchronous one and an
 * asynchronous one with cancellation. Each loop ends when a read returns 0.
 */
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using System;

namespace valdetor.Super.Components.Extensions
{
    public class CopyProgressInfo
    {
        /// <summary>
        /// Accumulates across copies and is never reset here, so reusing one instance adds totals
        /// together.
        /// </summary>
        public long BytesTransfered { get; set; }
    }

    public static class StreamExtensions
    {
        internal static void CopyTo(this Stream fromStream, Stream destination, int bufferSize, CopyProgressInfo progressInfo)
        {
            byte[] buffer = new byte[bufferSize];
            int count;
            while ((count = fromStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                // The count is added before the write, so it includes bytes read even if the write
                // then throws. If each read fills the buffer, a 10000-byte source with bufferSize
                // 4096 reads 4096, 4096 and 1808 bytes, ending at 10000.
                progressInfo.BytesTransfered += count;
                destination.Write(buffer, 0, count);
            }
        }

        internal static async Task CopyToAsync(this Stream fromStream, Stream destination, int bufferSize, CopyProgressInfo progressInfo)
        {
            var buffer = new byte[bufferSize];
            int count;
            while ((count = await fromStream.ReadAsync(buffer, 0, buffer.Length)) != 0)
            {
                progressInfo.BytesTransfered += count;
                await destination.WriteAsync(buffer, 0, count);
            }
        }

        /// <summary>
        /// The token goes to both read and write. Cancelling ends the copy with an exception and
        /// leaves the counter at the bytes read so far.
        /// </summary>
        internal static async Task CopyToAsync(this Stream fromStream, Stream destination, int bufferSize, CopyProgressInfo progressInfo, CancellationToken cancellationToken)
        {
            var buffer = new byte[bufferSize];
            int count;
            while ((count = await fromStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) != 0)
            {
                progressInfo.BytesTransfered += count;
                await destination.WriteAsync(buffer, 0, count, cancellationToken);
            }
        }
    }
}
