using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using valdetor.Services.Docker;

namespace daltaRex
{
    /// <summary>
    /// Reads and writes the docker image catalog that the configuration client uses to drive the
    /// install/update dropdown and the install workflow.
    ///
    /// Catalog location:
    ///   %ProgramData%\valdetor\docker-catalog\docker-catalog.json
    ///
    /// File format: see <see cref="DockerCatalogFile"/>.
    /// </summary>
    public sealed class DockerCatalogProvider
    {
        private static readonly string CatalogRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valdetor", "docker-catalog");
        private static readonly string CatalogFile = Path.Combine(CatalogRoot, "docker-catalog.json");
        private static readonly HttpClient TarHttpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(30) };

        // The top-level docker-catalog.json document.
        private sealed class DockerCatalogFile
        {
            public List<DockerCatalogEntry> Entries { get; set; } = new List<DockerCatalogEntry>();
        }

        public string CatalogFolder => CatalogRoot;

        public string CatalogFilePath => CatalogFile;

        public IReadOnlyList<DockerCatalogEntry> GetEntries()
        {
            // This runs outside the try, so failures creating the folder or file propagate to the
            // caller. The first call writes an empty catalog to disk.
            EnsureCatalog();

            try
            {
                using var stream = File.OpenRead(CatalogFile);
                // Case-insensitive matching accepts "entries" as well as the "Entries" name
                // written by EnsureCatalog.
                var catalog = JsonSerializer.Deserialize<DockerCatalogFile>(stream, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                // A file holding the JSON literal null also yields an empty list.
                return catalog?.Entries ?? new List<DockerCatalogEntry>();
            }
            catch (Exception)
            {
                // An unreadable catalog is treated as an empty one.
                return Array.Empty<DockerCatalogEntry>();
            }
        }

        /// <summary>
        /// Checks each catalog entry against the set of locally-available Docker images and reports
        /// whether it's installed. Entries whose ImageRef (tag) has a matching local image get
        /// <c>IsInstalled=true</c> plus the local image ID for convenience; everything else gets
        /// <c>IsInstalled=false</c>.
        /// </summary>
        public IReadOnlyList<DockerCatalogEntryStatus> GetStatusForImages(IReadOnlyList<DockerImageInfo> images)
        {
            var entries = GetEntries();
            var imageTagToId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var image in images)
            {
                foreach (var tag in image.Tags)
                {
                    // Tags match case-insensitively. A tag shared by several images maps to the
                    // last one listed.
                    imageTagToId[tag] = image.Id;
                }
            }

            return entries.Select(entry =>
            {
                // A null or empty ImageRef always reports not installed.
                var installed = !string.IsNullOrEmpty(entry.ImageRef) && imageTagToId.TryGetValue(entry.ImageRef, out var id);
                return new DockerCatalogEntryStatus
                {
                    Entry = entry,
                    IsInstalled = installed,
                    InstalledImageId = installed ? imageTagToId[entry.ImageRef] : null
                };
            }).ToList();
        }

        /// <summary>
        /// Opens a stream over the entry's tarball. <paramref name="entry"/>.TarUrl is one of:
        ///   - An absolute file path that exists on the local filesystem.
        ///   - A path relative to the catalog root (the directory containing docker-catalog.json),
        ///     for example "valdetor-studio-2026.11.tar".
        ///   - An http(s) URL. The response body is returned as a stream.
        /// </summary>
        public Stream OpenTarStream(DockerCatalogEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            if (string.IsNullOrWhiteSpace(entry.TarUrl))
            {
                throw new InvalidOperationException($"Catalog entry '{entry.Id}' has no TarUrl.");
            }

            // A rooted path is used directly only if it exists. Otherwise it falls through, and
            // Path.Combine returns a rooted second argument unchanged, so the next check tests the
            // same path again.
            if (Path.IsPathRooted(entry.TarUrl) && File.Exists(entry.TarUrl))
            {
                return File.OpenRead(entry.TarUrl);
            }

            // Forward slashes become the platform separator, so entries written as "sub/x.tar"
            // resolve under the catalog folder. A URL is also tried as a file path here before the
            // http branch.
            var candidatePath = Path.Combine(CatalogRoot, entry.TarUrl.Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(candidatePath))
            {
                return File.OpenRead(candidatePath);
            }

            if (entry.TarUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || entry.TarUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                var httpClient = TarHttpClient;
                // ResponseHeadersRead returns once the headers arrive, so the archive is streamed
                // to the caller rather than buffered in memory.
                var response = httpClient.GetAsync(entry.TarUrl, HttpCompletionOption.ResponseHeadersRead)
                    .GetAwaiter()
                    .GetResult();
                // A non-success status throws HttpRequestException instead of returning an error
                // body as tar data.
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStream();
            }

            throw new FileNotFoundException(
                $"Tar file not found for catalog entry '{entry.Id}'. TarUrl='{entry.TarUrl}'. " +
                $"Expected an absolute path, a relative path under '{CatalogRoot}', or an http(s):// URL.");
        }

        private static void EnsureCatalog()
        {
            if (!Directory.Exists(CatalogRoot))
            {
                Directory.CreateDirectory(CatalogRoot);
            }

            if (!File.Exists(CatalogFile))
            {
                var emptyCatalog = new DockerCatalogFile { Entries = new List<DockerCatalogEntry>() };
                File.WriteAllText(CatalogFile, JsonSerializer.Serialize(emptyCatalog, new JsonSerializerOptions
                {
                    WriteIndented = true
                }));
            }
        }
    }
}
