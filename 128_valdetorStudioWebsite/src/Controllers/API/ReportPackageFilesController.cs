using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using valdetor.DatabaseRepository;
using valdetor.Engine.Storage;
using valdetor.Studio.Shared.Services;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// The files of a report package, as the report packages page's viewer frame asks for them
    /// (/internal/report-packages/{tenantId}/{projectId}/{packageId}/files/{path}): read from the
    /// tenant's storage where ReportPackageService put them. The frame is sandboxed without
    /// allow-same-origin, so the package's own relative files (style sheets, scripts) are asked for
    /// from an opaque origin that the SameSite=Lax sign-in cookie does not go with: the route's
    /// three ids, which must match as stored, stand for the sign-in.
    /// </summary>
    [ApiController]
    [AllowAnonymous]
    [Route("internal/report-packages")]
    public class ReportPackageFilesController : ControllerBase
    {
        // Built once: the provider fills its table of several hundred extensions when made.
        private static readonly FileExtensionContentTypeProvider ContentTypes = new();
        private readonly ValdetorDbService _dbService;

        public ReportPackageFilesController(ValdetorDbService dbService)
        {
            _dbService = dbService;
            _dbService.InitFullPermissions(null);
        }

        [HttpGet("{tenantId:guid}/{projectId:guid}/{packageId:guid}/files/{**path}")]
        public async Task<IActionResult> GetFile(Guid tenantId, Guid projectId, Guid packageId, string path)
        {
            var tenant = _dbService.Database.Tenants.GetTenantFromProjectId(projectId);
            var package = await _dbService.Database.ReportPackages.GetByIdAsync(packageId);
            if (tenant?.TenantId != tenantId || package?.ProjectId != projectId
                || string.IsNullOrEmpty(path) || path.Replace('\\', '/').Split('/').Contains(".."))
            {
                return NotFound();
            }

            var storage = ValdetorStorageHelper.GetTenantStorage();
            var filename = $"{ReportPackageService.GetPackageDirectory(projectId, packageId)}/files/{path}";
            if (!storage.FileExists(tenant.Name, filename))
            {
                return NotFound();
            }

            if (!ContentTypes.TryGetContentType(path, out var contentType))
            {
                contentType = "application/octet-stream";
            }
            return File(await storage.ReadAllBytesAsync(tenant.Name, filename), contentType);
        }
    }
}
