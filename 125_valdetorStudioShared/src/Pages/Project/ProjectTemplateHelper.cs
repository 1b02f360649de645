using valdetor.Api.Dto.ValdetorPackages;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Project
{
    /// <summary>
    /// Contains the ProjectTemplates directory path and helper methods for managing project templates.
    /// </summary>
    public class ProjectTemplateHelper
    {
        /// <summary>
        /// The wwwroot directory path.
        /// </summary>
        public static string WwwRoot { get; set; } = string.Empty;

        /// <summary>
        /// Gets the project templates directory path and ensures it exists.
        /// </summary>
        public static string ProjectTemplatesDirectory
        {
            get
            {
                // Every read of this property creates the folder when it is missing, so callers
                // never see a nonexistent directory, even when WwwRoot is still empty and the path
                // is relative.
                string directory = Path.Combine(WwwRoot, "project_templates");
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        /// <summary>
        /// Gets the full file path for a project template package.
        /// </summary>
        /// <param name="packageFilename">The MPZ filename (e.g., "SapDemo.mpz")</param>
        /// <returns>The full path to the template file</returns>
        public static string GetLocalProjectTemplateFilepath(string packageFilename)
        {
            // The filename is combined as given. An absolute or rooted filename replaces the
            // templates directory in Path.Combine.
            return Path.Combine(ProjectTemplatesDirectory, packageFilename);
        }

        /// <summary>
        /// This cache is keyed by the filename exactly as passed, with case-sensitive keys, so
        /// "a.mpz" and "A.mpz" are cached separately. Null is stored for packages without a
        /// thumbnail, and entries live until ClearCache.
        /// </summary>
        private static readonly Dictionary<string, string?> _thumbnailCache = new();
        private static readonly object _thumbnailCacheLock = new();

        /// <summary>
        /// Gets the thumbnail URL for a project template package.
        /// Uses the Thumbnail property from project.mcl, or else extracts thumbnail.jpg from the .mpz package as a base64 data URL.
        /// Results are cached in memory to avoid repeated file reads.
        /// </summary>
        /// <param name="packageFilename">The MPZ filename (e.g., "SapDemo.mpz")</param>
        /// <returns>Thumbnail URL if found, null otherwise</returns>
        public static string? GetLocalThumbnailUrl(string packageFilename)
        {
            // Check cache first
            lock (_thumbnailCacheLock)
            if (_thumbnailCache.TryGetValue(packageFilename, out string? cachedResult))
            {
                // A cached null is returned here too, so a package added after a miss shows no
                // thumbnail until ClearCache runs.
                return cachedResult;
            }

            string? thumbnailUrl = null;

            // Get the full path to the MPZ package
            string mpzPath = GetLocalProjectTemplateFilepath(packageFilename);

            // Check if package exists
            if (!File.Exists(mpzPath))
            {
                // A missing file is cached as null so later calls skip the disk check.
                lock (_thumbnailCacheLock) _thumbnailCache[packageFilename] = null;
                return null;
            }

            // A corrupt archive or invalid JSON ends up in the catch. The partial result (usually
            // null) is still cached below.
            try
            {
                // Open the ZIP archive
                using (ZipArchive archive = ZipFile.OpenRead(mpzPath))
                {
                    // Method 1: Check project.mcl for Thumbnail property
                    ZipArchiveEntry projectEntry = archive.GetEntry("project.mcl");
                    if (projectEntry != null)
                    {
                        using (Stream stream = projectEntry.Open())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string projectJson = reader.ReadToEnd();
                            JObject manifest = JObject.Parse(projectJson);

                            var projects = manifest["Projects"] as JArray;
                            if (projects != null && projects.Count > 0)
                            {
                                // Only the first project in the manifest is consulted, and the
                                // Thumbnail value is used verbatim as the URL.
                                string? mclThumbnail = projects[0]["Thumbnail"]?.ToString();
                                if (!string.IsNullOrEmpty(mclThumbnail))
                                {
                                    thumbnailUrl = mclThumbnail;
                                }
                            }
                        }
                    }

                    // Method 2: Fallback to thumbnail.jpg
                    if (thumbnailUrl == null)
                    {
                        ZipArchiveEntry thumbnailEntry = archive.GetEntry("thumbnail.jpg");
                        if (thumbnailEntry != null)
                        {
                            using (Stream stream = thumbnailEntry.Open())
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                stream.CopyTo(memoryStream);
                                byte[] imageBytes = memoryStream.ToArray();
                                string base64Image = Convert.ToBase64String(imageBytes);
                                // The whole image is inlined. For example, a 30 KB jpeg becomes
                                // roughly 40 KB of base64, because base64 grows data by a third.
                                thumbnailUrl = $"data:image/jpeg;base64,{base64Image}";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to extract thumbnail from package: {PackageFilename}", packageFilename);
            }

            // Cache the result (including null for packages without thumbnails)
            lock (_thumbnailCacheLock) _thumbnailCache[packageFilename] = thumbnailUrl;
            return thumbnailUrl;
        }

        /// <summary>
        /// Cached package information to avoid repeated file reads
        /// </summary>
        private static ValdetorPackageInfo[]? _cachedPackageInfos;
        /// <summary>
        /// MinValue makes the age check fail until the first successful scan sets the time.
        /// </summary>
        private static DateTime _cacheTime = DateTime.MinValue;
        private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(5); // Cache for 5 minutes

        /// <summary>
        /// Gets all available project template package information by reading project.mcl files from .mpz packages.
        /// </summary>
        /// <returns>Array of ValdetorPackageInfo with names, descriptions, filenames and modification times</returns>
        public static async Task<ValdetorPackageInfo[]> GetPackageInfos()
        {
            // Return cached result if still valid
            if (_cachedPackageInfos != null && (DateTime.Now - _cacheTime) < CacheDuration)
            {
                // Callers receive the shared cached array, so mutating it changes what later
                // callers see.
                return _cachedPackageInfos;
            }

            List<ValdetorPackageInfo> packageInfos = new List<ValdetorPackageInfo>();

            try
            {
                string directory = ProjectTemplatesDirectory;
                if (!Directory.Exists(directory))
                {
                    // This check cannot succeed because the property creates the directory. The
                    // empty result would not be cached.
                    return Array.Empty<ValdetorPackageInfo>();
                }

                // Get all .mpz files in the directory
                string[] packageFiles = Directory.GetFiles(directory, "*.mpz");

                foreach (string mpzPath in packageFiles)
                {
                    // One unreadable package is logged and skipped so the rest of the list still
                    // loads.
                    try
                    {
                        ValdetorPackageInfo? packageInfo = await ExtractPackageInfoFromMpz(mpzPath);
                        if (packageInfo != null)
                        {
                            packageInfos.Add(packageInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Failed to read package info from: {MpzPath}", mpzPath);
                    }
                }

                // Sort by package name to ensure consistent ordering
                packageInfos.Sort((a, b) => string.Compare(a.PackageName, b.PackageName, StringComparison.OrdinalIgnoreCase));
                
                // The cache is only refreshed when the directory scan as a whole succeeds. After
                // an outer failure, the partial list is returned uncached, so the next call
                // rescans.
                _cachedPackageInfos = packageInfos.ToArray();
                // Local time is used for the five-minute age check, so a clock shift can shorten
                // or extend it.
                _cacheTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to scan project templates directory");
            }

            return packageInfos.ToArray();
        }

        /// <summary>
        /// Extracts package information from a single .mpz file.
        /// Reads the project.mcl file to get title and description.
        /// </summary>
        private static async Task<ValdetorPackageInfo?> ExtractPackageInfoFromMpz(string mpzPath)
        {
            using (ZipArchive archive = ZipFile.OpenRead(mpzPath))
            {
                // Find project.mcl file
                ZipArchiveEntry? projectEntry = archive.GetEntry("project.mcl");
                if (projectEntry == null)
                {
                    Log.Warning("No project.mcl found in package: {MpzPath}", mpzPath);
                    return null;
                }

                using (Stream stream = projectEntry.Open())
                using (StreamReader reader = new StreamReader(stream))
                {
                    string projectJson = await reader.ReadToEndAsync();
                    JObject manifest = JObject.Parse(projectJson);

                    // Extract project info from Projects array
                    var projects = manifest["Projects"] as JArray;
                    if (projects == null || projects.Count == 0)
                    {
                        Log.Warning("No projects found in project.mcl: {MpzPath}", mpzPath);
                        return null;
                    }

                    // Only the first project describes the package. Packages with an empty
                    // Projects array or no ProjectName are left out of the list.
                    JToken projectInfo = projects[0];
                    string? projectName = projectInfo["ProjectName"]?.ToString();
                    string? description = projectInfo["Description"]?.ToString();

                    if (string.IsNullOrEmpty(projectName))
                    {
                        Log.Warning("No ProjectName found in project.mcl: {MpzPath}", mpzPath);
                        return null;
                    }

                    // Get file last write time for LastModifiedTime
                    FileInfo fileInfo = new FileInfo(mpzPath);
                    // The archive file's own write time is used, not any date inside the manifest.
                    DateTime lastModifiedTime = fileInfo.LastWriteTime;

                    // Create package info
                    ValdetorPackageInfo packageInfo = new ValdetorPackageInfo
                    {
                        PackageName = projectName,
                        Description = description,
                        PackageFilename = Path.GetFileName(mpzPath),
                        LastModifiedTime = lastModifiedTime
                    };

                    return packageInfo;
                }
            }
        }

        /// <summary>
        /// Clears the package info cache, forcing a fresh read from files on next access.
        /// </summary>
        public static void ClearCache()
        {
            // Resetting the time as well ensures the next GetPackageInfos call rescans even if the
            // array were repopulated.
            _cachedPackageInfos = null;
            _cacheTime = DateTime.MinValue;
            // Thumbnails are cleared together with package infos so that both reflect the same set
            // of files.
            lock (_thumbnailCacheLock) _thumbnailCache.Clear();
        }
    }
}
