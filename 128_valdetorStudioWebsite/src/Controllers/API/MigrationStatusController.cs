using System;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Services.Migration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Serilog;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// Response contract for GET /api/migration-status.
    /// </summary>
    public sealed class MigrationStatusResponse
    {
        /// <summary>Worker state name.</summary>
        public string WorkerState { get; set; } = ""!;

        /// <summary>Error message reported by the worker.</summary>
        public string? WorkerError { get; set; }

        /// <summary>
        /// Caller-tenant rollup. Null when the caller is not tenant-scoped.
        /// </summary>
        public DatasetMigrationTenantStatus? TenantStatus { get; set; }

        /// <summary>Platform-wide aggregate across every tenant.</summary>
        public DatasetMigrationOverallStatus Overall { get; set; } = null!;

        /// <summary>
        /// Optional pre-scan report. Visible to every authenticated caller.
        /// </summary>
        public DatasetMigrationPreScanReport? PreScan { get; set; }
    }

    /// <summary>
    /// Owns the migration-status polling endpoint.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/migration-status")]
    public sealed class MigrationStatusController : ControllerBase
    {
        private readonly IDatasetMigrationStatusService _status;
        private readonly IDatasetMigrationStatusWriter _statusWriter;
        private readonly ValdetorContext _db;

        public MigrationStatusController(
            IDatasetMigrationStatusService status,
            IDatasetMigrationStatusWriter statusWriter,
            ValdetorContext db)
        {
            // Fails at construction rather than on the first request if dependency injection
            // supplies a null service.
            ArgumentNullException.ThrowIfNull(status);
            ArgumentNullException.ThrowIfNull(statusWriter);
            ArgumentNullException.ThrowIfNull(db);

            _status = status;
            _statusWriter = statusWriter;
            _db = db;
        }

        /// <summary>
        /// Returns the current platform-wide worker state plus, when the
        /// caller is tenant-scoped, their tenant's rollup.
        /// </summary>
        [HttpGet]
        public ActionResult<MigrationStatusResponse> Get()
        {
            // Tenant ID comes from the auth identity name. Missing or
            // non-GUID name means caller isn't tenant-scoped — return
            // worker-wide data with a null TenantStatus.
            var name = HttpContext.User?.Identity?.Name;
            Guid? tenantId = null;
            // Both checks are needed: an empty or missing name and a non-GUID name alike leave
            // tenantId null.
            if (!string.IsNullOrEmpty(name) && Guid.TryParse(name, out var parsed))
            {
                tenantId = parsed;
            }

            // The per-tenant lookup runs only for a parsed GUID, so callers who are not
            // tenant-scoped never reach GetForTenant and get a null TenantStatus.
            var tenant = tenantId.HasValue
                ? _status.GetForTenant(tenantId.Value)
                : null;

            // Overall and PreScan are filled for every caller, tenant-scoped or not.
            var response = new MigrationStatusResponse
            {
                WorkerState = _status.WorkerState.ToString(),
                WorkerError = _status.WorkerError,
                TenantStatus = tenant,
                Overall = _status.GetOverall(),
                PreScan = _status.PreScanReport
            };

            return Ok(response);
        }

        /// <summary>
        /// Releases the pre-scan gate.
        /// </summary>
        [HttpPost("confirm")]
        [Authorize(Policy = "ManageTenantsPolicy")]
        public ActionResult Confirm()
        {
            // Logged before ConfirmProceed, so the recorded state is the one the user saw before
            // confirming, and the entry is written even if ConfirmProceed throws. Only callers who
            // pass both the class-level Authorize and ManageTenantsPolicy reach this line.
            Log.Information(
                "MigrationStatusController: user {User} confirmed migration proceed (worker state was {State})",
                HttpContext.User?.Identity?.Name ?? "<unknown>",
                _status.WorkerState);

            // Releases the pre-scan gate through the writer; the read-only status service is used
            // only to report state.
            _statusWriter.ConfirmProceed();
            // 204 with no body; callers poll GET for the resulting worker state.
            return NoContent();
        }
    }
}
