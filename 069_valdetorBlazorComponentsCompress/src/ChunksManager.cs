/*
 * Receives a file upload in numbered chunks over HTTP and later joins them into one file.
 * ReceiveFileChunkAsync buffers each request body, checks it against the MD5 hex digest in a
 * header, and writes it into a directory named by the x-file-guid header under x-Base-Path; the
 * chunk number, padded to eight digits, plus a C or N suffix for compression, forms the file name.
 * JoinChunks lists that same directory, sorts by name, inflates the C chunks, appends all chunks
 * into the target file and deletes them. Both calls need matching guid and base path headers.
 */
using global::ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using valdetor.SuperLogging;
using Microsoft.AspNetCore.Http;
using valdetor.Actions;
using valdetor.Engine.Storage;

namespace valdetor.Blazor.Components.CompressedFileUpload.ServerAPI
{
    public class ChunksManager
    {
        /// <summary>
        /// Null when the parameterless constructor is used; every logging call is null-conditional,
        /// so chunks are still stored and joined without logging.
        /// </summary>
        private readonly ActionLogScopedService actionLogScoped;

        public ChunksManager()
        {
        }

        public ChunksManager(ActionLogScopedService actionLogScoped)
        {
            this.actionLogScoped = actionLogScoped;
        }

        public async Task ReceiveFileChunkAsync(HttpRequest Request)
        {
            // Get Fixed Headers
            var contentLength = Request.Headers["x-Content-Length"];

            // Read File bytes
            var ms = new MemoryStream();
            // The whole body is buffered first so the hash is computed over exactly the bytes that
            // get written.
            await Request.Body.CopyToAsync(ms);
            var rawChunkDataFromJs = ms.ToArray();

            // Require Fileguid Header
            var headerFileGuid = (string)Request.Headers["x-file-guid"];
            var headerChunkNumber = (string)Request.Headers["x-chunk-number"];
            var headerFileBasePath = (string)Request.Headers["x-Base-Path"];

            if (string.IsNullOrEmpty(headerFileGuid))
                throw new ArgumentException("Missing required header: x-file-guid");

            if (string.IsNullOrEmpty(headerChunkNumber))
                throw new ArgumentException("Missing required header: x-chunk-number");

            if (string.IsNullOrEmpty(headerFileBasePath))
                throw new ArgumentException("Missing required header: x-Base-Path");

            // A non-numeric header throws FormatException here, before anything is logged or
            // written.
            var chunkNumber = int.Parse(headerChunkNumber);

            // Optional headers
            var isCompressed = false;
            // A missing or empty header leaves the chunk marked uncompressed; text that is not a
            // boolean makes bool.Parse throw.
            if (Request.Headers.TryGetValue("x-is-compressed", out var header2Value))
            {
                var stringValue = header2Value.ToString();
                if (!string.IsNullOrEmpty(stringValue))
                    isCompressed = bool.Parse(stringValue);
            }

            // Optional headers
            var md5HashValue = (string)Request.Headers["x-md5-hash"];

            // Calculate MD5 hash of inbound chunk bytes
            var md5HashOfChunk = GetHash(rawChunkDataFromJs);

            // Guid.Parse throws if the header is not a GUID. The logged name is the last segment
            // of the combined path, which is the guid header itself.
            var actionLogItems = actionLogScoped?.StartLogAction("Upload", "ReceiveFileChunkAsync", "File", Guid.Parse(headerFileGuid), Path.GetFileName(Path.Combine(headerFileBasePath, headerFileGuid)));

            // If x-md5-hash is absent, the left side is null and the check fails, so the header is
            // effectively required. Both sides are lowercased because GetHash returns uppercase
            // hex.
            if (md5HashValue?.ToLower() != md5HashOfChunk.ToLower())
            {
                var exception = new Exception("Checksum failed");
                actionLogItems?.OutcomeError(exception);
                throw exception;
            }

            // Write chunk file to the chunk directory with compression flag as filename suffix; the
            // directory must lie inside the storage folder
            var chunkDir = new DirectoryInfo(Path.Combine(headerFileBasePath, headerFileGuid));
            // The check runs before Create, so no directory is made for a path that fails it.
            TenantStorageDirectory.EnsureWithinDirectory(TenantStorageDirectory.BaseDirectory, chunkDir.FullName);
            chunkDir.Create();

            // Zero padding makes name order match numeric order: chunk 2 becomes 00000002N and
            // chunk 10 becomes 00000010C, so 2 sorts first. Resending the same number with the
            // same flag overwrites the earlier chunk.
            File.WriteAllBytes(Path.Combine(chunkDir.FullName, chunkNumber.ToString("00000000") + (isCompressed ? "C" : "N")),
                rawChunkDataFromJs);

            actionLogItems?.OutcomeSuccess();
        }

        public string JoinChunks(HttpRequest Request)
        {
            var headerFileGuid = (string)Request.Headers["x-file-guid"];
            var headerFileName = (string)Request.Headers["x-file-name"];
            var headerFileOriginalName = (string)Request.Headers["x-file-original-name"];
            var headerFileBasePath = (string)Request.Headers["x-Base-Path"];

            if (string.IsNullOrEmpty(headerFileGuid))
                throw new ArgumentException("Missing required header: x-file-guid");

            if (string.IsNullOrEmpty(headerFileName))
                throw new ArgumentException("Missing required header: x-file-name");

            if (string.IsNullOrEmpty(headerFileBasePath))
                throw new ArgumentException("Missing required header: x-Base-Path");

            // Get all file chunks in folder with fileGuid, which must lie inside the storage folder
            var chunkDir = new DirectoryInfo(Path.Combine(headerFileBasePath, headerFileGuid));
            TenantStorageDirectory.EnsureWithinDirectory(TenantStorageDirectory.BaseDirectory, chunkDir.FullName);
            var chunkFiles = chunkDir.GetFiles().ToList();
            // This sort is the only thing that fixes chunk order in the joined file.
            chunkFiles.Sort((a, b) => a.Name.CompareTo(b.Name));

            // Create the file target output file in the chunk directory
            var targetFile = Path.Combine(chunkDir.FullName, Path.GetFileName(headerFileName));

            var actionLogItems = actionLogScoped?.StartLogAction("Upload", "JoinChunks", "File", Guid.Parse(headerFileGuid), headerFileName);
            using (var targetStream = new FileStream(targetFile, FileMode.Create, FileAccess.Write))
            {
                using (var bw = new BinaryWriter(targetStream))
                {
                    chunkFiles.ForEach(x =>
                    {
                        var chunkData = File.ReadAllBytes(x.FullName);
                        // Only names ending in C are inflated; other chunks are copied as stored.
                        if (x.Name.EndsWith("C"))
                            chunkData = InflateData(chunkData);
                        bw.Write(chunkData);
                    });
                }
            }

            // Delete the temporary chunk files
            chunkFiles.ForEach(x => x.Delete());

            if (actionLogItems != null)
            {
                actionLogScoped?.OutcomeSuccess(actionLogItems);
            }
            
            return targetFile;
        }

        private static string GetHash(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                // Yields 32 uppercase hex characters with the dashes removed.
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
            }
        }

        /// <summary>
        /// Decompresses one chunk with SharpZipLib's InflaterInputStream into a new array; data
        /// that is not valid compressed input makes the read throw.
        /// </summary>
        private byte[] InflateData(byte[] rawChunkDataFromDisc)
        {
            var outBuffer = new MemoryStream();
            using (var compressedStream = new MemoryStream(rawChunkDataFromDisc))
            using (var inflater = new InflaterInputStream(compressedStream))
            {
                inflater.CopyTo(outBuffer);
                return outBuffer.ToArray();
            }
        }
    }
}
