using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Pages.Admin.Tenant;
using valdetor.SuperLogging;
using valdetor.Engine.Storage;
using valdetor.IO.Binary;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// This is the admin service for tenants: creation with license and range checks, partial
    /// updates, listing, deletion after name checks, and expiry handling. Failures in create,
    /// update and delete come back as result objects instead of exceptions.
    /// </summary>
    public class TenantService
    {
        public TenantService (ILogger<TenantService> logger, ValdetorDbService dbService, ReportPackageService reportPackageService)
        {
            Logger = logger;
            DbService = dbService;
            ReportPackageService = reportPackageService;
        }
        public void InitializeFullPermissions ()
        {
            // Null is passed as the permission context; the service's database calls rely on
            // whatever this grants.
            DbService.InitFullPermissions (null);
        }
        /// <summary>
        /// Creates a new tenant with the specified parameters and creates the associated blob storage container.
        /// </summary>
        /// <param name="name">Tenant unique name (lowercase, alphanumeric with hyphens, 3-63 chars)</param>
        /// <param name="displayName">Human-readable tenant name</param>
        /// <param name="description">Optional tenant description</param>
        /// <param name="maxAnalyst">Maximum number of analysts allowed</param>
        /// <param name="maxUsers">Maximum number of users allowed</param>
        /// <param name="maxCases">Maximum number of cases allowed (null for no limit)</param>
        /// <param name="timeZoneId">Timezone identifier (e.g., "UTC", "America/New_York", "Europe/London")</param>
        /// <param name="expirationDate">Optional expiration date (UTC). When reached, tenant will be auto-disabled.</param>
        /// <returns>TenantCreationResult with success/failure status and tenant details</returns>
        public async Task<TenantCreationResult> CreateTenant(
            string name,
            string displayName,
            string description,
            int maxAnalyst,
            int maxUsers,
            int? maxCases,
            string timeZoneId,
            DateTime? expirationDate = null
            )
        {
            try
            {
                // Validate required fields
                if (string.IsNullOrWhiteSpace(name))
                {
                    return TenantCreationResult.Failure("Tenant name is required");
                }

                if (string.IsNullOrWhiteSpace(displayName))
                {
                    return TenantCreationResult.Failure("Display name is required");
                }

                // Check if tenant name already exists
                var existingTenant = DbService.Database.Tenants.GetTenantByName(name);
                if (existingTenant != null)
                {
                    return TenantCreationResult.Failure($"A tenant with the name '{name}' already exists", "DUPLICATE_NAME");
                }

                // Check tenant limit from license
                var maxTenants = valdetor.Engine.Licensing.LicenseHelper.GetCustomFieldAsInt("MaxTenants") ?? 2; // Default minimum of 2
                // The license field caps the total number of tenants and falls back to 2 when it
                // is absent. Existing tenants count against it, so with a cap of 2 and 2 tenants
                // present the request is refused before any other check.
                var currentTenantCount = DbService.Database.Tenants.GetTenantCount();
                if (currentTenantCount >= maxTenants)
                {
                    return TenantCreationResult.Failure(
                        $"Tenant limit has been reached. Current: {currentTenantCount}, Max: {maxTenants}",
                        "LICENSE_LIMIT_REACHED");
                }

                // Validate counts within acceptable range (0-10000)
                const int MinCount = 0;
                const int MaxCount = 10000;

                if (maxAnalyst < MinCount)
                {
                    return TenantCreationResult.Failure("Max Analyst count cannot be negative");
                }
                if (maxAnalyst > MaxCount)
                {
                    return TenantCreationResult.Failure($"Max Analyst count cannot exceed {MaxCount}");
                }

                if (maxUsers < MinCount)
                {
                    return TenantCreationResult.Failure("Max Users count cannot be negative");
                }
                if (maxUsers > MaxCount)
                {
                    return TenantCreationResult.Failure($"Max Users count cannot exceed {MaxCount}");
                }

                // Validate TimeZone ID if provided
                if (!string.IsNullOrEmpty(timeZoneId))
                {
                    try
                    {
                        // The lookup is only a validation step and its result is discarded. Only
                        // TimeZoneNotFoundException maps to the invalid-id message; any other
                        // exception from the lookup reaches the outer catch as an internal error.
                        var timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                    }
                    catch (TimeZoneNotFoundException)
                    {
                        return TenantCreationResult.Failure($"Invalid timezone ID: {timeZoneId}");
                    }
                }

                // Validate expiration date is in the future
                if (expirationDate.HasValue && expirationDate.Value <= DateTime.UtcNow)
                {
                    // The comparison is against UTC now, and a date equal to now is rejected as
                    // well as past dates.
                    return TenantCreationResult.Failure("Expiration date must be in the future");
                }

                // Create the tenant in database with default security settings
                var addedTenant = await DbService.Database.Tenants.AddTenantAsync(
                    name.ToLowerInvariant(),      // Lowercase name
                    displayName,                   // Display name
                    description,                   // Description
                    BinaryHelper.GetRandomIv(),    // Random IV
                    BinaryHelper.GetRandomKey(),   // Random AES Key
                    false,                         // Autoload
                    false,                         // IsAcademic
                    false,                         // PreRelease
                    false,                         // TemplateTenant
                    false,                         // AllowMultiRegion
                    maxUsers,                      // MaxUserCount
                    maxAnalyst,                    // MaxAnalystCount
                    false,                         // WithUsageAccount
                    maxCases);                     // MaxCases (null = unlimited)

                // The tenant is stored under the lowercased name with a freshly generated IV and
                // key and all feature flags off. A null return means no tenant exists to attach
                // storage or an expiration to.
                if (addedTenant == null)
                {
                    return TenantCreationResult.Failure("Failed to create tenant in database");
                }

                // Set expiration date if provided and update the tenant
                if (expirationDate.HasValue)
                {
                    // The add call takes no expiration, so it is applied here with a second write
                    // to the row that was just created.
                    addedTenant.ExpirationDate = expirationDate.Value;
                    await DbService.Database.Tenants.UpdateTenantAsync(addedTenant);
                }

                // Set timezone tenant setting if provided
                if (!string.IsNullOrEmpty(timeZoneId))
                {
                    await UpdateTenantTimeZoneSetting(addedTenant.TenantId, timeZoneId);
                }

                // Create blob storage container for the tenant
                bool containerCreated = false;
                try
                {
                    // Storage errors are caught here, so the call still succeeds with
                    // StorageContainerCreated false. The outer catch only sees failures from the
                    // database steps.
                    var tenantStorage = ValdetorStorageHelper.GetTenantStorage();
                    // The container is keyed by the stored, lowercased name, and an existing
                    // container counts as created.
                    if (!tenantStorage.ContainerExists(addedTenant.Name))
                    {
                        tenantStorage.CreateStorage(addedTenant.Name);
                        containerCreated = true;
                    }
                    else
                    {
                        // Container already exists, consider it success
                        containerCreated = true;
                    }
                }
                catch (Exception storageEx)
                {
                    Log.Error(storageEx, $"Failed to create blob storage for tenant '{addedTenant.Name}'");
                    // Continue - tenant is created even if storage creation fails
                    // The storage can be created later when needed
                }

                Logger.LogInformation($"Successfully created tenant {addedTenant.TenantId} ({addedTenant.DisplayName})");
                return TenantCreationResult.Success(addedTenant, containerCreated);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to create tenant '{name}'");
                return TenantCreationResult.Failure($"Internal error: {ex.Message}");
            }
        }
        /// <summary>
        /// Updates an existing tenant with the specified parameters.
        /// </summary>
        /// <param name="tenantId">The unique identifier of the tenant to update</param>
        /// <param name="displayName">Human-readable tenant name (optional)</param>
        /// <param name="description">Tenant description (optional)</param>
        /// <param name="autoload">Auto-load flag (optional)</param>
        /// <param name="isAcademic">Academic tenant flag (optional)</param>
        /// <param name="preRelease">PreRelease mode (optional)</param>
        /// <param name="templateTenant">Template tenant flag (optional)</param>
        /// <param name="allowMultiRegion">Allow multi-region flag (optional)</param>
        /// <param name="maxUsers">Maximum number of users allowed (optional)</param>
        /// <param name="maxAnalyst">Maximum number of analysts allowed (optional)</param>
        /// <param name="maxCases">Maximum number of cases allowed, null for unlimited (optional)</param>
        /// <param name="timeZoneId">Timezone identifier (e.g., "UTC", "America/New_York") (optional)</param>
        /// <param name="isDisabled">Whether the tenant is disabled (optional)</param>
        /// <param name="expirationDate">Expiration date (UTC) when tenant will be auto-disabled (optional)</param>
        /// <param name="clearExpirationDate">If true, removes the expiration date (makes tenant permanent)</param>
        /// <returns>TenantUpdateResult with success/failure status and updated tenant details</returns>
        public async Task<TenantUpdateResult> UpdateTenant(
            Guid tenantId,
            string displayName = null,
            string description = null,
            bool? autoload = null,
            bool? isAcademic = null,
            bool? preRelease = null,
            bool? templateTenant = null,
            bool? allowMultiRegion = null,
            int? maxUsers = null,
            int? maxAnalyst = null,
            int? maxCases = null,
            string timeZoneId = null,
            bool? isDisabled = null,
            DateTime? expirationDate = null,
            bool clearExpirationDate = false)
        {
            try
            {
                // Validate tenant ID
                if (tenantId == Guid.Empty)
                {
                    return TenantUpdateResult.Failure("Tenant ID cannot be empty");
                }

                // Get existing tenant
                var existingTenant = DbService.Database.Tenants.AdminGetTenantById(tenantId);
                if (existingTenant == null)
                {
                    return TenantUpdateResult.Failure($"Tenant with ID '{tenantId}' not found", "TENANT_NOT_FOUND");
                }

                // Update properties only if they are supplied (not null)
                if (!string.IsNullOrWhiteSpace(displayName))
                {
                    existingTenant.DisplayName = displayName;
                }
                if (description != null)
                {
                    existingTenant.Description = description;
                }
                if (autoload.HasValue)
                {
                    existingTenant.Autoload = autoload.Value;
                }
                if (isAcademic.HasValue)
                {
                    existingTenant.IsAcademic = isAcademic.Value;
                }
                if (preRelease.HasValue)
                {
                    existingTenant.PreRelease = preRelease.Value;
                }
                if (templateTenant.HasValue)
                {
                    existingTenant.TemplateTenant = templateTenant.Value;
                }
                if (allowMultiRegion.HasValue)
                {
                    existingTenant.AllowMultiRegion = allowMultiRegion.Value;
                }
                if (maxUsers.HasValue)
                {
                    // Validate count within acceptable range (0-10000)
                    if (maxUsers.Value < 0)
                    {
                        return TenantUpdateResult.Failure("Max Users count cannot be negative");
                    }
                    if (maxUsers.Value > 10000)
                    {
                        return TenantUpdateResult.Failure($"Max Users count cannot exceed {10000}");
                    }
                    existingTenant.MaxUserCount = maxUsers.Value;
                }
                if (maxAnalyst.HasValue)
                {
                    // Validate count within acceptable range (0-10000)
                    if (maxAnalyst.Value < 0)
                    {
                        return TenantUpdateResult.Failure("Max Analyst count cannot be negative");
                    }
                    if (maxAnalyst.Value > 10000)
                    {
                        return TenantUpdateResult.Failure($"Max Analyst count cannot exceed {10000}");
                    }
                    existingTenant.MaxAnalystCount = maxAnalyst.Value;
                }
                // A negative value removes the case limit and stores null. Zero is kept as a real
                // limit of zero, so -1 means unlimited and 0 means none allowed.
                if (maxCases.HasValue)
                {
                    // Treat negative values as "no limit" (null)
                    existingTenant.MaxCases = maxCases.Value >= 0 ? maxCases.Value : (int?)null;
                }
                if (isDisabled.HasValue)
                {
                    // Log when enabling/disabling
                    bool wasDisabled = existingTenant.TenantDisabled;
                    existingTenant.TenantDisabled = isDisabled.Value;

                    // This is logged only on an actual change. Setting the same state again writes
                    // the row but logs nothing.
                    if (wasDisabled != existingTenant.TenantDisabled)
                    {
                        Log.Warning($"Tenant '{existingTenant.DisplayName}' ({existingTenant.TenantId}) " +
                                   $"status changed from {(wasDisabled ? "DISABLED" : "ENABLED")} to {(existingTenant.TenantDisabled ? "DISABLED" : "ENABLED")}");
                    }
                }
                // Clearing takes precedence, so when clearExpirationDate is true any
                // expirationDate passed in the same call is ignored without validation.
                if (clearExpirationDate)
                {
                    // Remove expiration date (make tenant permanent)
                    if (existingTenant.ExpirationDate != null)
                    {
                        Log.Information($"Tenant '{existingTenant.DisplayName}' ({existingTenant.TenantId}) " +
                                       $"expiration date cleared (was {existingTenant.ExpirationDate:yyyy-MM-dd})");
                    }
                    existingTenant.ExpirationDate = null;
                }
                else if (expirationDate.HasValue)
                {
                    // Validate expiration date is in the future
                    if (expirationDate.Value <= DateTime.UtcNow)
                    {
                        // Future is judged against UTC now; a date equal to now fails.
                        return TenantUpdateResult.Failure("Expiration date must be in the future");
                    }

                    var oldExpiration = existingTenant.ExpirationDate;
                    existingTenant.ExpirationDate = expirationDate.Value;

                    // Log expiration date update
                    Log.Information($"Tenant '{existingTenant.DisplayName}' ({existingTenant.TenantId}) " +
                                   $"expiration date changed from {(oldExpiration.HasValue ? oldExpiration.Value.ToString("yyyy-MM-dd") : "NULL")} " +
                                   $"to {expirationDate.Value:yyyy-MM-dd}");
                }
                // The time zone is checked only after the other fields have been changed on the
                // loaded entity, but before the save. An unknown id therefore returns before
                // anything is written.
                if (!string.IsNullOrEmpty(timeZoneId))
                {
                    try
                    {
                        var timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                    }
                    catch (TimeZoneNotFoundException)
                    {
                        return TenantUpdateResult.Failure($"Invalid timezone ID: {timeZoneId}");
                    }
                }
                // Update the tenant in database
                var result = await DbService.Database.Tenants.UpdateTenantAsync(existingTenant);

                // Update timezone tenant setting if provided
                if (!string.IsNullOrEmpty(timeZoneId))
                {
                    // The time zone lives in a tenant setting, not on the tenant row. It is
                    // written only after the row update, as a separate write, so a failure here
                    // leaves the row saved and the setting unchanged.
                    await UpdateTenantTimeZoneSetting(tenantId, timeZoneId);
                }

                Logger.LogInformation($"Successfully updated tenant {tenantId} ({existingTenant.DisplayName})");
                return TenantUpdateResult.Success(existingTenant);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to update tenant '{tenantId}'");
                return TenantUpdateResult.Failure($"Internal error: {ex.Message}");
            }
        }

        /// <summary>
        /// Retrieves a tenant by its unique identifier.
        /// </summary>
        /// <param name="tenantId">The unique identifier of the tenant to retrieve</param>
        /// <returns>The tenant entity or null if not found</returns>
        public TblTenant GetTenantById(Guid tenantId)
        {
            // An empty id returns null without querying the database.
            if (tenantId == Guid.Empty)
            {
                return null;
            }

            return DbService.Database.Tenants.AdminGetTenantById(tenantId);
        }

        /// <summary>
        /// Retrieves all tenants with their user and project counts.
        /// Optionally filters by name or display name using case-insensitive matching.
        /// </summary>
        /// <param name="searchFilter">Optional filter text to search name or display name (case insensitive)</param>
        /// <returns>List of tenant objects with counts and storage information</returns>
        public List<ManageTenantDataObject> GetAllTenants(string searchFilter = null)
        {
            // Get raw tenant data from database
            var tenantData = DbService.Database.Tenants.GetManageTenantData();
            // A null result from the database becomes an empty list, so callers never receive
            // null.
            if (tenantData == null)
            {
                return new List<ManageTenantDataObject>();
            }

            // Convert tuples to ManageTenantDataObject instances
            var tenants = tenantData
                .Select(x => new ManageTenantDataObject(x))
                .OrderBy(x => x.DisplayName)
                .ToList();

            // Apply search filter if provided
            if (!string.IsNullOrWhiteSpace(searchFilter))
            {
                // The filter runs after ordering, so matches keep display-name order. Both sides
                // are lowercased, so matching ignores case and the text is matched anywhere in the
                // name or display name.
                string searchLower = searchFilter.ToLowerInvariant();
                tenants = tenants
                    .Where(t =>
                        t.DisplayName.ToLowerInvariant().Contains(searchLower) ||
                        t.Name.ToLowerInvariant().Contains(searchLower))
                    .ToList();
            }

            return tenants;
        }

        /// <summary>
        /// Gets the total count of tenants in the database.
        /// </summary>
        /// <returns>Number of tenants</returns>
        public int GetTenantCount()
        {
            return DbService.Database.Tenants.GetTenantCount();
        }

        /// <summary>
        /// Updates the main timezone setting for a tenant.
        /// </summary>
        private async Task UpdateTenantTimeZoneSetting(Guid tenantId, string timeZoneId)
        {
            // Get existing timezone setting
            var existingSetting = DbService.Database.TenantSettings.GetTenantSetting(tenantId, "MainTimeZone");

            // This is an upsert on the "MainTimeZone" key: the existing setting's value is
            // replaced, otherwise a new unencrypted string setting is added for the tenant.
            if (existingSetting != null)
            {
                // Update existing setting
                existingSetting.SettingValue = timeZoneId;
                await DbService.Database.TenantSettings.UpdateTenantSettingAsync(existingSetting);
            }
            else
            {
                // Create new setting
                var newSetting = new valdetor.DatabaseRepository.Models.TblTenantSetting
                {
                    Category = "TimeZone",
                    IsEncrypted = false,
                    SettingDescription = "Timezone set for the company.",
                    SettingKey = "MainTimeZone",
                    SettingName = "Main Timezone",
                    SettingValue = timeZoneId,
                    SettingType = "String",
                    TenantId = tenantId
                };

                await DbService.Database.TenantSettings.AddTenantSettingAsync(newSetting);
            }
        }

        /// <summary>
        /// Deletes a tenant with name verification for safety.
        /// IMPORTANT: No database transaction is used - this is a best-effort deletion.
        /// If deletion fails, partial data may remain and manual cleanup may be required.
        /// Admins must manually verify deletion completed successfully.
        /// </summary>
        /// <param name="tenantId">The unique identifier of the tenant to delete</param>
        /// <param name="name">The exact tenant name for verification (case-sensitive)</param>
        /// <param name="displayName">The exact tenant display name for verification (case-sensitive)</param>
        /// <returns>TenantDeletionResult with success/failure status</returns>
        public async Task<TenantDeletionResult> DeleteTenant(Guid tenantId, string name, string displayName)
        {
            try
            {
                // Validate inputs
                if (tenantId == Guid.Empty)
                {
                    return TenantDeletionResult.Failure("Tenant ID cannot be empty");
                }

                if (string.IsNullOrWhiteSpace(name))
                {
                    return TenantDeletionResult.Failure("Tenant name is required for verification");
                }

                if (string.IsNullOrWhiteSpace(displayName))
                {
                    return TenantDeletionResult.Failure("Display name is required for verification");
                }

                // Get existing tenant
                var tenant = DbService.Database.Tenants.AdminGetTenantById(tenantId);
                if (tenant == null)
                {
                    return TenantDeletionResult.Failure($"Tenant with ID '{tenantId}' not found", "TENANT_NOT_FOUND");
                }

                // Verify tenant name matches (case-sensitive exact match)
                if (!tenant.Name.Equals(name, StringComparison.Ordinal))
                {
                    // The comparison is ordinal and case-sensitive against the stored name. Since
                    // creation stores the name lowercased, the caller must supply it in lowercase.
                    return TenantDeletionResult.Failure(
                        $"Tenant name verification failed. Expected '{tenant.Name}', got '{name}'",
                        "NAME_MISMATCH");
                }

                // Verify display name matches (case-sensitive exact match)
                if (!tenant.DisplayName.Equals(displayName, StringComparison.Ordinal))
                {
                    return TenantDeletionResult.Failure(
                        $"Display name verification failed. Expected '{tenant.DisplayName}', got '{displayName}'",
                        "DISPLAY_NAME_MISMATCH");
                }

                // Delete all projects associated with this tenant using ProjectService.
                // This is best-effort - no transaction is used.
                var logger = NullLogger<ProjectService>.Instance;
                // This is a separate ProjectService with full permissions and a discarding logger,
                // so project deletion does not depend on the caller's security context and its
                // logs are not kept.
                var projectService = new ProjectService(logger, DbService, ReportPackageService);
                projectService.InitializeFullPermissions();

                var projects = DbService.Database.Projects.GetTenantProjects(tenantId);

                // Projects are deleted one at a time before the tenant row. An exception from any
                // of them jumps to the catch, leaving later projects and the tenant row in place.
                foreach (var project in projects)
                {
                    await projectService.DeleteProject(tenant, project.ProjectId);
                }

                bool storageDeleted = false;

                // Delete tenant from database.
                // The tenant database row is removed without requiring an admin security context.
                DbService.Database.Tenants.RemoveTenantWithoutPermissions(tenantId);

                // IMPORTANT: Verify deletion completed successfully
                // Since there's no database transaction, we cannot guarantee atomicity
                // Admin should verify that tenant was fully deleted

                Logger.LogInformation($"Successfully deleted tenant {tenantId} ({tenant.DisplayName})");
                // The tenant row has already been removed, so the returned names come from the
                // entity loaded before deletion.
                return TenantDeletionResult.Success(tenant.Name, tenant.DisplayName, storageDeleted);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to delete tenant '{tenantId}'");
                return TenantDeletionResult.Failure($"Internal error: {ex.Message}");
            }
        }

        /// <summary>
        /// Automatically disables tenants that have passed their expiration date.
        /// This method should be called periodically by a scheduled background service.
        /// </summary>
        /// <returns>Number of tenants that were disabled</returns>
        public async Task<int> DisableExpiredTenantsAsync()
        {
            try
            {
                // A single "now" is taken so every tenant is compared against the same cutoff.
                var now = DateTime.UtcNow;

                // Get all tenants
                var allTenants = DbService.Database.Tenants.GetAllTenants();

                // Filter to find expired tenants that are not already disabled
                var expiredTenants = allTenants
                    .Where(t => t.ExpirationDate != null &&
                           t.ExpirationDate.Value < now &&
                           !t.TenantDisabled)
                    .ToList();

                // Disable each expired tenant
                foreach (var tenant in expiredTenants)
                {
                    // Each tenant is saved separately. If one save throws, the ones before it stay
                    // disabled and the exception is logged and rethrown, so the caller does not
                    // get a count.
                    tenant.TenantDisabled = true;
                    await DbService.Database.Tenants.UpdateTenantAsync(tenant);

                    Log.Warning($"Tenant '{tenant.DisplayName}' ({tenant.TenantId}) " +
                               $"auto-disabled due to expiration (expired: {tenant.ExpirationDate:yyyy-MM-dd})");
                }

                // Only tenants that were enabled and past expiry are counted; tenants that were
                // already disabled are excluded.
                return expiredTenants.Count;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during tenant expiration check");
                throw;
            }
        }

        /// <summary>
        /// Checks if a tenant has expired based on its expiration date.
        /// </summary>
        /// <param name="tenant">The tenant to check</param>
        /// <returns>True if the tenant has an expiration date and it has passed, false otherwise</returns>
        public static bool IsTenantExpired(TblTenant tenant)
        {
            // A tenant without an expiration date never expires.
            if (tenant.ExpirationDate == null)
            {
                return false; // No expiration date = never expires
            }

            // The comparison is strict, so a tenant whose expiry equals the current instant is not
            // yet expired.
            return tenant.ExpirationDate.Value < DateTime.UtcNow;
        }

        /// <summary>
        /// Gets the number of days until a tenant expires.
        /// </summary>
        /// <param name="tenant">The tenant to check</param>
        /// <returns>Number of days until expiration, 0 if already expired, or null if tenant never expires</returns>
        public static int? GetDaysUntilExpiration(TblTenant tenant)
        {
            if (tenant.ExpirationDate == null)
            {
                return null; // No expiration date = never expires
            }

            // TimeSpan.Days truncates toward zero. For example, 1 day 23 hours left gives 1, and
            // anything under 24 hours gives 0, the same value that expired tenants get from the
            // clamp.
            var daysRemaining = (tenant.ExpirationDate.Value - DateTime.UtcNow).Days;
            return daysRemaining < 0 ? 0 : daysRemaining; // Return 0 for already expired tenants
        }

        private ValdetorDbService DbService { get; set; }
        private ILogger<TenantService> Logger { get; set; }
        private ReportPackageService ReportPackageService { get; set; }
    }

    /// <summary>
    /// Result object for tenant creation operations.
    /// </summary>
    public class TenantCreationResult
    {
        /// <summary>
        /// Indicates whether the operation was successful.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// The created tenant (null if failed).
        /// </summary>
        public TblTenant Tenant { get; set; }

        /// <summary>
        /// Error message if operation failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error code if operation failed (e.g., "DUPLICATE_NAME", "LICENSE_LIMIT_REACHED").
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Indicates whether the blob storage container was successfully created.
        /// Container creation failures don't prevent tenant creation.
        /// </summary>
        public bool StorageContainerCreated { get; set; }

        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public static TenantCreationResult Success(TblTenant tenant, bool storageCreated)
        {
            // A successful result carries the tenant and the storage flag; the error fields stay
            // null.
            return new TenantCreationResult
            {
                IsSuccess = true,
                Tenant = tenant,
                StorageContainerCreated = storageCreated
            };
        }

        /// <summary>
        /// Creates a failed result with an error message.
        /// </summary>
        public static TenantCreationResult Failure(string errorMessage, string errorCode = null)
        {
            // A failed result leaves Tenant null and StorageContainerCreated false.
            return new TenantCreationResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage,
                ErrorCode = errorCode
            };
        }
    }

    /// <summary>
    /// Result object for tenant deletion operations.
    /// </summary>
    public class TenantDeletionResult
    {
        /// <summary>
        /// Indicates whether the operation was successful.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// The name of the deleted tenant.
        /// </summary>
        public string TenantName { get; set; }

        /// <summary>
        /// The display name of the deleted tenant.
        /// </summary>
        public string TenantDisplayName { get; set; }

        /// <summary>
        /// Error message if operation failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error code if operation failed (e.g., "TENANT_NOT_FOUND", "NAME_MISMATCH").
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Indicates whether the blob storage container was successfully deleted.
        /// Storage deletion failures don't prevent tenant deletion.
        /// </summary>
        public bool StorageContainerDeleted { get; set; }

        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public static TenantDeletionResult Success(string tenantName, string displayName, bool storageDeleted)
        {
            // A successful result carries the names captured before the row was removed.
            return new TenantDeletionResult
            {
                IsSuccess = true,
                TenantName = tenantName,
                TenantDisplayName = displayName,
                StorageContainerDeleted = storageDeleted
            };
        }

        /// <summary>
        /// Creates a failed result with an error message.
        /// </summary>
        public static TenantDeletionResult Failure(string errorMessage, string errorCode = null)
        {
            // A failed result leaves the names null and StorageContainerDeleted false.
            return new TenantDeletionResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage,
                ErrorCode = errorCode
            };
        }
    }

    /// <summary>
    /// Result object for tenant update operations.
    /// </summary>
    public class TenantUpdateResult
    {
        /// <summary>
        /// Indicates whether the operation was successful.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// The updated tenant (null if failed).
        /// </summary>
        public TblTenant Tenant { get; set; }

        /// <summary>
        /// Error message if operation failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error code if operation failed (e.g., "TENANT_NOT_FOUND").
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public static TenantUpdateResult Success(TblTenant tenant)
        {
            return new TenantUpdateResult
            {
                IsSuccess = true,
                Tenant = tenant
            };
        }

        /// <summary>
        /// Creates a failed result with an error message.
        /// </summary>
        public static TenantUpdateResult Failure(string errorMessage, string errorCode = null)
        {
            // A failed result leaves Tenant null; ErrorCode is null unless a code is passed.
            return new TenantUpdateResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage,
                ErrorCode = errorCode
            };
        }
    }
}
