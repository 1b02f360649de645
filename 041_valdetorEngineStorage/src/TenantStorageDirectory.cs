using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Storage;

namespace valdetor.Engine.Storage
{
    /// <summary>
    /// File-system backed tenant storage. Every tenant maps to BaseDirectory/&lt;lowercased tenant
    /// name&gt;, and every file or directory argument is resolved beneath that folder or rejected.
    /// </summary>
    public class TenantStorageDirectory: ITenantStorage
    {
        public StorageLocationType GetStorageLocationType()
        {
            return StorageLocationType.FileStorage;
        }

        /// <summary>
        /// Gets or sets the base directory path where tenant storage is located.
        /// </summary>
        public static string BaseDirectory { get; set; }

        /// <summary>
        /// Gets the specific directory path for a given tenant.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <returns>Specific directory path for the given tenant.</returns>
        public static string GetTenantDirectory(string tenantName)
        {
            if (BaseDirectory == null)
            {
                throw new ArgumentNullException(nameof(BaseDirectory));
            }

            if (tenantName == null)
            {
                throw new ArgumentNullException(nameof(tenantName));
            }

            // Tenant names are lowercased, so names that differ only by case share one folder.
            var lower = tenantName.ToLower();
            var tenantDirectory = Path.Combine(BaseDirectory, lower);
            // Rejects tenant names such as "../other" that would resolve outside BaseDirectory. An
            // empty tenant name resolves to BaseDirectory itself and is accepted.
            EnsureWithinDirectory(BaseDirectory, tenantDirectory);

            return tenantDirectory;
        }

        /// <summary>
        /// Throws if the given path does not resolve to the root directory or a location beneath it.
        /// </summary>
        internal static void EnsureWithinDirectory(string rootDirectory, string path)
        {
            // An empty root or path is resolved as the current directory, so both sides are
            // compared as absolute paths after "." and ".." segments are collapsed.
            var root = Path.GetFullPath(string.IsNullOrEmpty(rootDirectory) ? "." : rootDirectory);
            var full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            // GetRelativePath yields ".." or a path starting with "../" when the target lies above
            // the root, and a rooted path when the two share no common root, such as different
            // drives. For example, root "/data" with target "/data/../etc" gives "../etc" and
            // throws, while "/data/acme/a.txt" gives "acme/a.txt" and passes.
            var relative = Path.GetRelativePath(root, full);

            // Both separator forms are checked because the relative path may use either one. The
            // target equal to the root itself gives "." and is accepted.
            if (relative == ".." ||
                relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) ||
                relative.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal) ||
                Path.IsPathRooted(relative))
            {
                throw new ArgumentException($"Path is outside of the storage directory: {path}");
            }
        }

        /// <summary>
        /// Gets the directory path for a given tenant and project (e.g., StudioProjects/Id).
        /// </summary>
        public static string GetProjectDirectory(string tenantName, Guid projectId)
        {
            // Example: tenant "Acme" with a project id gives
            // BaseDirectory/acme/StudioProjects/<id>. None of these path getters creates anything
            // on disk.
            return Path.Combine(GetTenantDirectory(tenantName), "StudioProjects", projectId.ToString());
        }

        /// <summary>
        /// Gets the temp directory path for a given tenant. Used for file downloads and other temporary files.
        /// </summary>
        public static string GetTenantTempDirectory(string tenantName)
        {
            return Path.Combine(GetTenantDirectory(tenantName), "temp");
        }

        /// <summary>
        /// Gets the temp directory path for a given tenant and project.
        /// </summary>
        public static string GetProjectTempDirectory(string tenantName, Guid projectId)
        {
            return Path.Combine(GetProjectDirectory(tenantName, projectId), "temp");
        }

        /// <summary>
        /// Constructs the full pathname for a given tenant and filename.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename for the desired file.</param>
        /// <returns>Full pathname for the given tenant and filename.</returns>
        private string GetFullPathname(string tenantName, string filename)
        {
            if (tenantName == null)
            {
                throw new ArgumentNullException(nameof(tenantName));
            }

            if (BaseDirectory == null)
            {
                throw new ArgumentNullException(nameof(BaseDirectory));
            }

            // Forward slashes in the caller's path become the platform separator, so callers may
            // always pass "a/b.txt". A null filename fails here before any check.
            var fullFileName = TenantStorageDirectoryHelper.ConvertToDirectoryPath( filename );
            var lower = tenantName.ToLower();
            var tenantDirectory = Path.Combine(BaseDirectory, lower);
            // The tenant folder is checked first, then the file against the tenant folder. This
            // way one tenant's file path cannot climb into another tenant's folder.
            EnsureWithinDirectory(BaseDirectory, tenantDirectory);
            var fullPath = Path.Combine(tenantDirectory, fullFileName);
            EnsureWithinDirectory(tenantDirectory, fullPath);

            // GetDirectoryName returns null only for a root path, which the containment checks
            // above make unreachable for a non-root BaseDirectory.
            var dir = Path.GetDirectoryName(fullPath);
            if (dir == null)
            {
                throw new valdetor.Types.ValdetorEngineException("dir == null");
            }

            Directory.CreateDirectory(dir);

            return fullPath;
        }

        /// <summary>
        /// Constructs the full directory path for a given tenant and directory name.
        /// Does NOT create the directory — use this for read/delete operations only.
        /// </summary>
        private string GetFullDirectoryName(string tenantName, string directory)
        {
            if (tenantName == null)
            {
                throw new ArgumentNullException(nameof(tenantName));
            }

            if (BaseDirectory == null)
            {
                throw new ArgumentNullException(nameof(BaseDirectory));
            }

            var directoryPath = TenantStorageDirectoryHelper.ConvertToDirectoryPath(directory);
            var lower = tenantName.ToLower();
            var tenantDirectory = Path.Combine(BaseDirectory, lower);
            EnsureWithinDirectory(BaseDirectory, tenantDirectory);
            var fullDirectory = Path.Combine(tenantDirectory, directoryPath);
            EnsureWithinDirectory(tenantDirectory, fullDirectory);

            return fullDirectory;
        }

        /// <summary>
        /// Reads all bytes from a file in a tenant's specific directory.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename for the desired file.</param>
        /// <returns>Bytes contained in the desired file.</returns>
        public byte[] ReadAllBytes(string tenantName, string filename)
        {
            var fullPathname = GetFullPathname(tenantName, filename);

            // A missing file is reported as ArgumentException rather than FileNotFoundException.
            // Its parent folder has already been created by GetFullPathname.
            if (!File.Exists(fullPathname))
            {
                throw new ArgumentException($"Requested file doesn't exist. Tenant Name {tenantName}, Filename: {filename}");
            }

            return File.ReadAllBytes(fullPathname);
        }

        /// <summary>
        /// Reads all bytes from a file in a tenant's specific directory asynchronously.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename for the desired file.</param>
        /// <returns>Bytes contained in the desired file.</returns>
        public async Task<byte[]> ReadAllBytesAsync(string tenantName, string filename)
        {
            var fullPathname = GetFullPathname(tenantName, filename);

            if (!File.Exists(fullPathname))
            {
                throw new ArgumentException($"Requested file doesn't exist. Tenant Name {tenantName}, Filename: {filename}");
            }

            return await File.ReadAllBytesAsync(fullPathname);
        }

        /// <summary>
        /// Saves a stream directly to a file in a tenant's specific directory without buffering the whole
        /// payload into memory.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename / path for where to save in the tenant's directory.</param>
        /// <param name="content">Source stream. Callers should already have applied size limits before calling.</param>
        /// <param name="ct">Cancellation token observed by CopyToAsync.</param>
        public async Task SaveStreamAsync(string tenantName, string filename, Stream content, CancellationToken ct = default)
        {
            // Checked before any path work so a null stream creates no folders.
            ArgumentNullException.ThrowIfNull(content);

            var fullPathname = GetFullPathname(tenantName, filename);
            MakeSureDirectoryExists(fullPathname);

            // FileMode.Create truncates an existing file. If the copy fails or is cancelled, a
            // partial file remains. FileShare.None blocks concurrent readers during the write.
            await using var destination = new FileStream(
                fullPathname,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                bufferSize: 81920,
                useAsync: true);

            // The source stream is left open, since the interface makes the caller its owner.
            // Copying starts from the stream's current position.
            await content.CopyToAsync(destination, ct);
        }

        /// <summary>
        /// Opens a file in a tenant's specific directory for reading as a Stream. Caller owns the stream
        /// and must dispose it.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename for the desired file.</param>
        /// <returns>A read-only FileStream opened for asynchronous reading.</returns>
        public Stream OpenReadStream(string tenantName, string filename)
        {
            var fullPathname = GetFullPathname(tenantName, filename);
            // Throws FileNotFoundException if the file is missing. FileShare.Read allows other
            // readers but blocks writers while the stream is open.
            return new FileStream(
                fullPathname,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                bufferSize: 81920,
                useAsync: true);
        }

        /// <summary>
        /// Ensures the directory for a given full pathname exists.
        /// </summary>
        /// <param name="fullPathname">Full pathname of the file.</param>
        private void MakeSureDirectoryExists(string fullPathname)
        {
            var dir = Path.GetDirectoryName(fullPathname);
            if (dir != null)
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Saves bytes to a file in a tenant's specific directory.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename for the desired file.</param>
        /// <param name="bytes">Bytes to save in the desired file.</param>
        public void SaveBytes(string tenantName, string filename, byte[] bytes)
        {
            var fullPathname = GetFullPathname(tenantName, filename);

            MakeSureDirectoryExists(fullPathname);

            File.WriteAllBytes(fullPathname, bytes);
        }

        /// <summary>
        /// Saves bytes to a file in a tenant's specific directory asynchronously.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename for the desired file.</param>
        /// <param name="bytes">Bytes to save in the desired file.</param>
        public async Task SaveBytesAsync(string tenantName, string filename, byte[] bytes)
        {
            var fullPathname = GetFullPathname(tenantName, filename);

            MakeSureDirectoryExists(fullPathname);

            await File.WriteAllBytesAsync(fullPathname, bytes);
        }

        /// <summary>
        /// Gets file information for a specified file in a tenant's directory.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename for the desired file.</param>
        /// <returns>File information of the desired file.</returns>
        public FileInformation GetFileInfo(string tenantName, string filename)
        {
            var fullPathname = GetFullPathname(tenantName, filename);

            if (!File.Exists(fullPathname))
            {
                // A missing file yields null rather than an exception, so callers must check for
                // it.
                return null;
            }

            var fileInfo = new FileInfo(fullPathname);

            return new FileInformation
            {
                FileName = Path.GetFileName(filename),
                FileFullName = filename,
                FileSize = fileInfo.Length,
                LastModified = fileInfo.LastWriteTime
            };
        }

        /// <summary>
        /// Checks if a file exists in a tenant's directory.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename to check.</param>
        /// <returns>True if the file exists; otherwise, false.</returns>
        public bool FileExists(string tenantName, string filename)
        {
            var fullPathname = GetFullPathname(tenantName, filename);
            return File.Exists(fullPathname);
        }

        /// <summary>
        /// Deletes a file in a tenant's directory if it exists.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename of the file to delete.</param>
        public void DeleteIfExists(string tenantName, string filename)
        {
            var fullPathname = GetFullPathname(tenantName, filename);
            if (!File.Exists(fullPathname))
            {
                return;
            }

            // File.Delete fails on read-only files on Windows, so the read-only flag is cleared
            // first. Other attribute bits are kept.
            var attrs = File.GetAttributes(fullPathname);
            if ((attrs & FileAttributes.ReadOnly) != 0)
            {
                File.SetAttributes(fullPathname, attrs & ~FileAttributes.ReadOnly);
            }

            File.Delete(fullPathname);
        }

        /// <summary>
        /// Deletes a directory in a tenant's directory if it exists.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="directoryName">Name of the directory to delete.</param>
        public void DeleteDirectoryIfExists(string tenantName, string directoryName)
        {
            var path = GetFullDirectoryName(tenantName, directoryName);
            if (Directory.Exists(path))
            {
                // Recursive delete of everything beneath the path. An empty directory name
                // resolves to the tenant folder itself, which then removes the whole tenant area.
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Gets all files in a specified directory for a tenant. Does not create the directory.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="directory">Directory to list files from.</param>
        /// <returns>Array of file paths. Empty array if directory doesn't exist.</returns>
        public string[] GetAllFiles(string tenantName, string directory)
        {
            var fullDir = GetFullDirectoryName(tenantName, directory);
            // Only the top level is listed, as full paths. A missing directory gives an empty
            // array instead of throwing.
            return Directory.Exists(fullDir) ? Directory.GetFiles(fullDir) : new string[0];
        }

        /// <summary>
        /// Reads all text from a file in a tenant's specific directory.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename for the desired file.</param>
        /// <returns>Text contained in the desired file.</returns>
        public string ReadAllText(string tenantName, string filename)
        {
            var fullPathname = GetFullPathname(tenantName, filename);

            // Unlike ReadAllBytes, a missing file surfaces as FileNotFoundException from the
            // framework.
            return File.ReadAllText(fullPathname);
        }

        /// <summary>
        /// Reads all text from a file in a tenant's specific directory asynchronously.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename for the desired file.</param>
        /// <returns>Text contained in the desired file.</returns>
        public async Task<string> ReadAllTextAsync(string tenantName, string filename)
        {
            var fullPathname = GetFullPathname(tenantName, filename);

            return await File.ReadAllTextAsync(fullPathname);
        }

        /// <summary>
        /// Saves text to a file in a tenant's specific directory.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="filename">Filename for the desired file.</param>
        /// <param name="text">Text to save in the desired file.</param>
        public void SaveText(string tenantName, string filename, string text)
        {
            var fullPathname = GetFullPathname(tenantName, filename);

            MakeSureDirectoryExists(fullPathname);

            // Overwrites any existing file and writes UTF-8 without a byte-order mark.
            File.WriteAllText(fullPathname, text);
        }

        public async Task SaveTextAsync(string tenantName, string filename, string text)
        {
            var fullPathname = GetFullPathname(tenantName, filename);

            MakeSureDirectoryExists(fullPathname);
            
            await File.WriteAllTextAsync(fullPathname, text);
        }


        public void CreateStorage(string tenantName)
        {
            // An empty filename resolves to the tenant folder itself. The parent step creates
            // BaseDirectory, and the next line creates the tenant folder. Calling it again on an
            // existing folder does nothing further.
            var fullPathname = GetFullPathname(tenantName, string.Empty);

            MakeSureDirectoryExists(fullPathname);

            Directory.CreateDirectory(fullPathname);
        }

        public bool ContainerExists(string tenantName)
        {
            // Resolving the path creates BaseDirectory as a side effect, but never the tenant
            // folder, so the existence result is unaffected.
            var fullPathname = GetFullPathname(tenantName, string.Empty);

            return Directory.Exists(fullPathname);
        }
    }
}
