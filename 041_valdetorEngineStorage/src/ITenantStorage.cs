using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Engine.Storage
{
    /// <summary>
    /// Explicit values start at 1, so a default (zero) value matches neither member.
    /// </summary>
    public enum StorageLocationType
    {
        AzureBlobStorage = 1,
        FileStorage = 2
    }

    /// <summary>
    /// Every path argument is relative to the tenant's own storage area and uses '/' as its
    /// separator. The implementation here rejects paths that resolve outside that area.
    /// </summary>
    public interface ITenantStorage
    {
        /// <summary>
        /// Returns the back end storage lcoation type
        /// </summary>
        /// <returns></returns>
        StorageLocationType GetStorageLocationType();

        /// <summary>
        /// Create a new tenant storage data store
        /// </summary>
        /// <param name="tenantName"></param>
        void CreateStorage( string tenantName );

        /// <summary>
        /// Returns true if the tenant data store exists.
        /// </summary>
        /// <param name="tenantName"></param>
        /// <returns></returns>
        bool ContainerExists( string tenantName );

        /// <summary>
        /// Returns true if a file exists for the tenant
        /// </summary>
        /// <param name="tenantName"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        bool FileExists( string tenantName, string filename );

        /// <summary>
        /// Gets file info about a file in tenant storage
        /// </summary>
        /// <param name="tenantName"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        FileInformation GetFileInfo( string tenantName, string filename );

        /// <summary>
        /// Deletes the file if it exists.
        /// </summary>
        /// <param name="tenantName"></param>
        /// <param name="filename"></param>
        void DeleteIfExists( string tenantName, string filename );

        /// <summary>
        /// Deletes the directory and all subdirectories and files. Does not raise an exception if it does not exist.
        /// </summary>
        /// <param name="tenantName"></param>
        /// <param name="directoryName"></param>
        void DeleteDirectoryIfExists(string tenantName, string directoryName);

        /// <summary>
        /// Implementations differ on a missing file: the file-system version throws
        /// ArgumentException.
        /// </summary>
        byte[] ReadAllBytes( string tenantName, string filename);

        Task<byte[]> ReadAllBytesAsync(string tenantName, string filename);
        
        void SaveBytes(string tenantName, string filename, byte[] bytes);

        Task SaveBytesAsync( string tenantName, string filename, byte[] bytes );

        /// <summary>
        /// Saves stream content to the target file. No in-memory buffering of the full payload.
        /// Caller owns the source stream; the implementation must
        /// not dispose it. The target implementation will honor the cancellation token.
        /// </summary>
        /// <param name="tenantName">Tenant identifier.</param>
        /// <param name="filename">Path within tenant storage. Same semantics as other methods on this interface.</param>
        /// <param name="content">Source stream to copy from. Caller is responsible for any pre-validation (size limits, etc).</param>
        /// <param name="ct">Cancellation token; implementations should observe it during the copy.</param>
        Task SaveStreamAsync(string tenantName, string filename, Stream content, CancellationToken ct = default);

        /// <summary>
        /// Opens a stream for reading the target file. Caller owns the returned stream and must dispose it.
        /// </summary>
        /// <param name="tenantName">Tenant identifier.</param>
        /// <param name="filename">Path within tenant storage.</param>
        /// <returns>A readable Stream.</returns>
        Stream OpenReadStream(string tenantName, string filename);

        /// <summary>
        /// A missing file raises an exception rather than returning null or an empty string.
        /// </summary>
        string ReadAllText(string tenantName, string filename);

        Task<string> ReadAllTextAsync(string tenantName, string filename);

        void SaveText(string tenantName, string filename, string text);

        Task SaveTextAsync(string tenantName, string filename, string text);

        /// <summary>
        /// Returns all files in the specified tenant directory. Does not create the directory if it doesn't exist.
        /// </summary>
        /// <param name="tenantName">Tenant identifier.</param>
        /// <param name="directory">Directory path to list files from.</param>
        /// <returns>Array of full file paths.</returns>
        string[] GetAllFiles(string tenantName, string directory);
    }
}
