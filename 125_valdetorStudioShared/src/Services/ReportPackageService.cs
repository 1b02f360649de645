using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using valdetor.SolutionIO.MCL;
using valdetor.Studio.Api.Dto.ReportPackages;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Report packages: static HTML reports (a ZIP of a web site, or one HTML page) uploaded to a
    /// project. Each package is kept in the tenant's storage under
    /// StudioProjects/{ProjectId}/reports/{PackageId}/: the uploaded archive as package.zip and
    /// its files, extracted, under files/. The row in tblReportPackage describes it. Project
    /// export and import (.mpz) carry packages through the IMclReportPackageBridge methods.
    /// </summary>
    public class ReportPackageService : IMclReportPackageBridge
    {
        public const long MaxZipSizeBytes = 50L * 1024 * 1024;
        public const long MaxHtmlSizeBytes = 25L * 1024 * 1024;
        public const int MaxFileCount = 2000;
        public const long MaxTotalSizeBytes = 200L * 1024 * 1024;
        public const long MaxFileSizeBytes = 50L * 1024 * 1024;

        private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            ".html", ".htm", ".css", ".js", ".mjs", ".json", ".map", ".txt", ".csv", ".xml", ".md",
            ".png", ".jpg", ".jpeg", ".gif", ".svg", ".webp", ".ico", ".bmp",
            ".woff", ".woff2", ".ttf", ".otf", ".eot"
        };

        private readonly ValdetorDbService _dbService;
        private readonly ILogger<ReportPackageService> _logger;

        public ReportPackageService(ILogger<ReportPackageService> logger, ValdetorDbService dbService)
        {
            _logger = logger;
            _dbService = dbService;
        }

        /// <summary>The tenant storage folder of one package.</summary>
        public static string GetPackageDirectory(Guid projectId, Guid packageId) =>
            $"{DatasetStoragePathHelper.ProjectsDirectory}/{projectId}/reports/{packageId}";

        public Task<List<TblReportPackage>> GetByProjectIdAsync(Guid projectId) =>
            _dbService.Database.ReportPackages.GetByProjectIdAsync(projectId);

        /// <summary>
        /// Stores a ZIP of a static web site. A null entryPoint is looked for: the shallowest
        /// index.html (or index.htm), else the only HTML file of the archive.
        /// </summary>
        public async Task<ReportPackageUploadResult> UploadAsync(Guid projectId, string tenantName, Stream zipStream, string originalFilename,
            string name, string? description, string? entryPoint, string? uploadedBy)
        {
            using var buffer = new MemoryStream();
            await zipStream.CopyToAsync(buffer);
            if (buffer.Length > MaxZipSizeBytes)
                return ReportPackageUploadResult.Failure("ZIP_TOO_LARGE", $"The ZIP file is larger than {MaxZipSizeBytes / (1024 * 1024)} MB.");

            return await SaveZipAsync(projectId, tenantName, buffer.ToArray(), originalFilename, name, description, entryPoint, uploadedBy);
        }

        /// <summary>Stores one HTML page as a package whose entry point is that page.</summary>
        public async Task<ReportPackageUploadResult> UploadHtmlAsync(Guid projectId, string tenantName, Stream htmlStream, string originalFilename,
            string name, string? description, string? uploadedBy)
        {
            var fileName = Path.GetFileName(originalFilename ?? string.Empty);
            var extension = Path.GetExtension(fileName);
            if (!extension.Equals(".html", StringComparison.OrdinalIgnoreCase) && !extension.Equals(".htm", StringComparison.OrdinalIgnoreCase))
                return ReportPackageUploadResult.Failure("DISALLOWED_EXTENSION", "Only .html or .htm files can be uploaded.");

            using var html = new MemoryStream();
            await htmlStream.CopyToAsync(html);
            if (html.Length == 0)
                return ReportPackageUploadResult.Failure("EMPTY_FILE", "The HTML file is empty.");
            if (html.Length > MaxHtmlSizeBytes)
                return ReportPackageUploadResult.Failure("FILE_TOO_LARGE", $"The HTML file is larger than {MaxHtmlSizeBytes / (1024 * 1024)} MB.");

            using var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                using var entry = archive.CreateEntry(fileName).Open();
                html.Position = 0;
                await html.CopyToAsync(entry);
            }

            return await SaveZipAsync(projectId, tenantName, zip.ToArray(), originalFilename, name, description, fileName, uploadedBy);
        }

        /// <summary>Removes the package's row and its files.</summary>
        public async Task<ReportPackageUploadResult> DeleteAsync(Guid packageId, string tenantName)
        {
            var package = await _dbService.Database.ReportPackages.GetByIdAsync(packageId);
            if (package == null)
                return ReportPackageUploadResult.Failure("NOT_FOUND", "The package could not be found.");

            await _dbService.Database.ReportPackages.DeleteAsync(packageId);
            ValdetorStorageHelper.GetTenantStorage().DeleteDirectoryIfExists(tenantName, GetPackageDirectory(package.ProjectId, packageId));
            _logger.LogInformation("Deleted report package {PackageId} of project {ProjectId}", packageId, package.ProjectId);
            return ReportPackageUploadResult.Success(package);
        }

        /// <summary>The package's archive as uploaded (project export).</summary>
        public async Task<byte[]> CreateZipBytesAsync(Guid packageId, string tenantName)
        {
            var package = await _dbService.Database.ReportPackages.GetByIdAsync(packageId)
                ?? throw new InvalidOperationException($"Report package not found: {packageId}");
            return await ValdetorStorageHelper.GetTenantStorage().ReadAllBytesAsync(tenantName, GetPackageDirectory(package.ProjectId, packageId) + "/package.zip");
        }

        /// <summary>Adds a package from a project import; a refused archive stops the import.</summary>
        public async Task ImportFromZipAsync(MclReportPackageImportArgs args)
        {
            var result = await SaveZipAsync(args.ProjectId, args.TenantName, args.ZipBytes, args.OriginalFilename, args.DisplayName,
                args.Description, args.EntryPoint, null);
            if (!result.IsSuccess)
                throw new InvalidOperationException($"Report package '{args.DisplayName}' could not be imported: {result.ErrorMessage}");
        }

        private async Task<ReportPackageUploadResult> SaveZipAsync(Guid projectId, string tenantName, byte[] zipBytes, string? originalFilename,
            string name, string? description, string? entryPoint, string? uploadedBy)
        {
            ZipArchive archive;
            try
            {
                archive = new ZipArchive(new MemoryStream(zipBytes), ZipArchiveMode.Read);
            }
            catch (InvalidDataException)
            {
                return ReportPackageUploadResult.Failure("INVALID_ZIP", "The file is not a valid ZIP archive.");
            }

            using (archive)
            {
                var files = archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)).ToList();
                if (files.Count == 0)
                    return ReportPackageUploadResult.Failure("INVALID_ZIP", "The ZIP archive holds no files.");
                if (files.Count > MaxFileCount)
                    return ReportPackageUploadResult.Failure("TOO_MANY_FILES", $"The ZIP archive holds more than {MaxFileCount} files.");

                long totalSize = 0;
                var paths = new List<string>();
                foreach (var file in files)
                {
                    var path = file.FullName.Replace('\\', '/');
                    if (path.StartsWith('/') || path.Contains(':') || path.Split('/').Any(segment => segment == ".."))
                        return ReportPackageUploadResult.Failure("PATH_TRAVERSAL", $"The file '{file.FullName}' points outside the package.");
                    if (!AllowedExtensions.Contains(Path.GetExtension(path)))
                        return ReportPackageUploadResult.Failure("DISALLOWED_EXTENSION", $"The file type of '{path}' is not allowed.");
                    if (file.Length > MaxFileSizeBytes)
                        return ReportPackageUploadResult.Failure("FILE_TOO_LARGE", $"The file '{path}' is too large.");
                    totalSize += file.Length;
                    if (totalSize > MaxTotalSizeBytes)
                        return ReportPackageUploadResult.Failure("TOTAL_SIZE_TOO_LARGE", "The unpacked files are too large.");
                    paths.Add(path);
                }

                var entry = string.IsNullOrWhiteSpace(entryPoint) ? FindEntryPoint(paths) : paths.FirstOrDefault(p => p == entryPoint.Replace('\\', '/').TrimStart('/'));
                if (entry == null)
                    return ReportPackageUploadResult.Failure("NO_ENTRY_POINT", "No entry page (index.html) was found in the package.");

                var packageId = Guid.NewGuid();
                var directory = GetPackageDirectory(projectId, packageId);
                var storage = ValdetorStorageHelper.GetTenantStorage();
                await storage.SaveBytesAsync(tenantName, directory + "/package.zip", zipBytes);
                for (int i = 0; i < files.Count; i++)
                {
                    using var content = files[i].Open();
                    await storage.SaveStreamAsync(tenantName, $"{directory}/files/{paths[i]}", content);
                }

                var package = await _dbService.Database.ReportPackages.CreateAsync(packageId, projectId, name, description, entry,
                    files.Count, totalSize, originalFilename, uploadedBy);
                _logger.LogInformation("Stored report package {PackageId} ({Count} files) in project {ProjectId}", packageId, files.Count, projectId);
                return ReportPackageUploadResult.Success(package);
            }
        }

        private static string? FindEntryPoint(List<string> paths)
        {
            var index = paths.Where(p => Path.GetFileName(p).Equals("index.html", StringComparison.OrdinalIgnoreCase)
                                         || Path.GetFileName(p).Equals("index.htm", StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p.Count(c => c == '/')).FirstOrDefault();
            if (index != null)
                return index;

            var pages = paths.Where(p => p.EndsWith(".html", StringComparison.OrdinalIgnoreCase) || p.EndsWith(".htm", StringComparison.OrdinalIgnoreCase)).ToList();
            return pages.Count == 1 ? pages[0] : null;
        }
    }
}
