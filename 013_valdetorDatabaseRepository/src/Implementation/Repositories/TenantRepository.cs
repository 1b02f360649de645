using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using valdetor.Helpers;
using valdetor.Roles;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class TenantRepository : RepositoryPermissioned<TblTenant>
	{
		public TenantRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		/// <summary>
		/// Creates a new tenant.
		/// Normalizes the tenant name to lower case
		/// </summary>
		/// <param name="tenantName"></param>
		/// <param name="displayName"></param>
		/// <param name="description"></param>
		/// <param name="aesEncryptionIv"></param>
		/// <param name="aesEncryptionKey"></param>
		/// <param name="autoload"></param>
		/// <param name="templateTenant"></param>
		/// <param name="isAcademic"></param>
		/// <param name="allowMultiRegion"></param>
		/// <param name="preReleaseFeatures"></param>
		/// <param name="maxUsers"></param>
		/// <param name="maxAnalyst"></param>
		/// <returns></returns>
		public async Task<TblTenant> AddTenantAsync(string tenantName, string displayName, string description, byte[] aesEncryptionIv,
			byte[] aesEncryptionKey, bool autoload, bool templateTenant, bool isAcademic, bool allowMultiRegion, bool preReleaseFeatures, int maxUsers,
			int maxAnalyst, bool withUsageAccount, int? maxCases = null)
		{
			// An empty or null name is stored as an empty string rather than null.
			var tenantNameFiltered = string.Empty;
			if (!string.IsNullOrEmpty(tenantName))
			{
				tenantNameFiltered = tenantName.ToLowerInvariant();
			}

			// Permissions may be null when running without a user context.
			if ((Permissions != null) && (!ValdetorRole.IsAdministrator(Permissions.RoleName)))
			{
				throw new AccessViolationException("You don't have access to create a tenant");
			}

			var newTenant = new TblTenant()
			{
				TenantId = Guid.NewGuid(),
				Name = tenantNameFiltered,
				DisplayName = displayName,
				Description = description,
				AesEncryptionIv = aesEncryptionIv,
				AesEncryptionKey = aesEncryptionKey,
				Autoload = autoload,
				TemplateTenant = templateTenant,
				IsAcademic = isAcademic,
				AllowMultiRegion = allowMultiRegion,
				MaxCases = maxCases,
				MaxAnalystCount = maxAnalyst,
				MaxUserCount = maxUsers,
				PreRelease = preReleaseFeatures,
				ApiSecret = GenerateTenantSecret()
			};

			// Validate tenant ID doesn't collide with GLOBAL_TENANT_ID
			if (newTenant.TenantId == TblApiKeyRepository.GLOBAL_TENANT_ID)
			{
				throw new InvalidOperationException("Cannot create tenant with reserved tenant ID. Please try again.");
			}

			// The tenant is only staged here; the usage rows added below are saved with it by the
			// one SaveChangesAsync call, so a failure saves none of them.
			Context.TblTenants.Add(newTenant);

			// Optionally provision a usage tenant row and a usage account for the new tenant.
			if (withUsageAccount)
			{
				var utcNow = DateTime.UtcNow;
				Context.TblSaasUsageTenants.Add(UsageTenantRegistry.HomeRow(newTenant.TenantId, utcNow));
				Context.TblSaasUsageAccounts.Add(
					await UsageNewAccount.ForTenantAsync(Context, newTenant.TenantId, utcNow));
			}

			await Context.SaveChangesAsync();
			return newTenant;
		}

		/// <summary>
		/// Each call makes a 32-length secret and runs one query against TblTenants to reject a
		/// value already held by another tenant.
		/// </summary>
		private string GenerateTenantSecret()
		{
			var key = KeyGenerator.GenerateSecret(32);
			if (HasDuplicateAPISecret(key))
			{
				// Retries until a secret is found that no existing tenant uses. The check and the
				// insert are not atomic, so two concurrent creations can still pick the same
				// secret.
				return GenerateTenantSecret();
			}

			return key;
		}

		private bool HasDuplicateAPISecret(string key)
		{
			return Context.TblTenants.Any(x => x.ApiSecret == key);
		}

		/// <summary>
		/// Gets a tenant from a project ID.
		/// </summary>
		/// <param name="projectId"></param>
		/// <returns></returns>
		public TblTenant GetTenantFromProjectId(Guid projectId)
		{
			var tenant = (from tn in Context.TblTenants
						  join prj in Context.TblProjects on tn.TenantId equals prj.TenantId
						  where prj.ProjectId == projectId
						  select tn).FirstOrDefault();

			return tenant;
		}

		public IEnumerable<TblTenant> GetAllTenants()
		{
			IQueryable<TblTenant> tenants;

			// it's null when we don't rely on permissions in the process
			// Or we are an administrator
			if (this.Permissions == null || ValdetorRole.IsAdministrator(this.Permissions.RoleName))
			{
				tenants = (from tenant in Context.TblTenants
						   select tenant);
			}
			else
			{
				tenants = (from tenant in Context.TblTenants
						   join u in Context.TblUserTenants on tenant.TenantId equals u.TenantId
						   where u.UserId == Permissions.UserId
						   select tenant);
			}

			// Returned unexecuted as an IQueryable, so the query runs when enumerated and callers
			// can compose further filters.
			return tenants;
		}

		public async Task<IEnumerable<TblTenant>> GetAllTenantsAsync()
		{
			// The cast always succeeds for the query built above; the null branch only guards
			// against that method returning a non-queryable sequence.
			var tenants = (GetAllTenants() as IQueryable<TblTenant>);
			if (tenants == null)
			{
				return Array.Empty<TblTenant>();
			}

			return await tenants.ToListAsync();
		}

		public IEnumerable<TblTenant> GetAllTemplateTenants()
		{
			var tenants = from tenant in Context.TblTenants
						  where tenant.TemplateTenant == true
						  select tenant;

			return tenants;
		}

		/// <summary>
		/// Returns null when the dashboard does not exist. Project and Tenant are loaded eagerly so
		/// the navigation chain is populated.
		/// </summary>
		public TblTenant FindTenantByDashboard(Guid dashboardId)
		{
			var analysis = Context.TblDashboards.Where(p => p.DashboardId == dashboardId)
				.Include(p => p.Project).ThenInclude(t => t.Tenant).FirstOrDefault();

			if (analysis != null)
			{
				return analysis.Project.Tenant;
			}

			return null;
		}

		/// <summary>
		/// Looks up a notebook by id and walks Investigation, Project and Tenant, all eagerly
		/// loaded; null when the notebook is missing.
		/// </summary>
		public TblTenant FindTenantByAnalysis(Guid analysisId)
		{
			var analysis = Context.TblNotebooks.Where(p => p.NotebookId == analysisId)
				.Include(p => p.Investigation).ThenInclude(t => t.Project).ThenInclude(x => x.Tenant).FirstOrDefault();

			if (analysis != null)
			{
				return analysis.Investigation.Project.Tenant;
			}

			return null;
		}

		public TblTenant GetTenantById(Guid tenantId)
		{
			if (Permissions == null || ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				return (from tenant in Context.TblTenants
						where tenant.TenantId == tenantId
						select tenant).FirstOrDefault();
			}
			else
			{
				return (from tenant in Context.TblTenants
						join u in Context.TblUserTenants on tenant.TenantId equals u.TenantId
						where u.UserId == Permissions.UserId && tenant.TenantId == tenantId
						select tenant).FirstOrDefault();
			}
		}

		/// <summary>
		/// Ignores Permissions entirely, unlike GetTenantById.
		/// </summary>
		public TblTenant AdminGetTenantById(Guid tenantId)
		{
			return Context.TblTenants.Where(tenant => tenant.TenantId == tenantId).FirstOrDefault();
		}

		public async Task<TblTenant> GetTenantByIdAsync(Guid tenantId)
		{
			if (Permissions == null || ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				// Only the administrator path loads TblUserTenants; the user-scoped path returns
				// the tenant without that collection.
				return await Context.TblTenants.Where(t => t.TenantId.Equals(tenantId)).Include(t => t.TblUserTenants).FirstOrDefaultAsync();
			}
			else
			{
				return await (from tenant in Context.TblTenants
							  join u in Context.TblUserTenants on tenant.TenantId equals u.TenantId
							  where u.UserId == Permissions.UserId && tenant.TenantId == tenantId
							  select tenant).FirstOrDefaultAsync();
			}
		}

		/// <summary>
		/// Gets the tenant id by name asynchronously.
		/// </summary>
		/// <param name="tenantName">Name of the tenant.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException">tenantName: {tenantName} is invalid</exception>
		public async Task<Guid> GetTenantIdByNameAsync(string tenantName)
		{
			// GetTenantByNameAsync throws ArgumentException when no visible tenant matches, so
			// this never returns an empty Guid for a missing tenant.
			var tenant = (await GetTenantByNameAsync(tenantName));

			// Return the tenant
			return tenant.TenantId;
		}

		/// <summary>
		/// Gets the tenant by name asynchronously.
		/// </summary>
		/// <param name="tenantName">Name of the tenant.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException">tenantName: {tenantName} is invalid</exception>
		public async Task<TblTenant> GetTenantByNameAsync(string tenantName)
		{
			var lowerTenantName = string.Empty;
			if (!string.IsNullOrEmpty(tenantName))
			{
				lowerTenantName = tenantName.ToLowerInvariant();
			}

			TblTenant tenant;
			if (Permissions == null || ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				// Names are compared lower-cased on both sides, so a stored mixed-case name still
				// matches. A null or empty input searches for an empty name.
				tenant = await Context.TblTenants.Where(t => t.Name.ToLower() == lowerTenantName).FirstOrDefaultAsync();
			}
			else
			{
				tenant = await (from tn in Context.TblTenants
								join u in Context.TblUserTenants on tn.TenantId equals u.TenantId
								where u.UserId == Permissions.UserId && tn.Name.ToLower() == lowerTenantName
								select tn).FirstOrDefaultAsync();
			}

			// Unlike GetTenantByName, a missing or inaccessible tenant is an error here rather
			// than null.
			if (tenant == null)
			{
				throw new ArgumentException($"tenantName: {tenantName} is invalid");
			}

			// Return the tenant
			return tenant;
		}

		/// <summary>
		/// Gets the tenant by name.
		/// </summary>
		/// <param name="tenantName">Name of the tenant.</param>
		/// <returns></returns>
		public TblTenant GetTenantByName(string tenantName)
		{
			var lowerTenantName = string.Empty;
			if (!string.IsNullOrEmpty(tenantName))
			{
				lowerTenantName = tenantName.ToLowerInvariant();
			}

			// Get the first tenant that matches the name
			if (Permissions == null || ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				TblTenant paramTenant = Context.TblTenants.Where(tenant => tenant.Name.ToLower() == lowerTenantName).FirstOrDefault();

				return paramTenant;
			}
			else
			{
				var tenant = (from tn in Context.TblTenants
							  join u in Context.TblUserTenants on tn.TenantId equals u.TenantId
							  where u.UserId == Permissions.UserId && tn.Name.ToLower() == lowerTenantName
							  select tn).FirstOrDefault();

				return tenant;
			}
		}

		/// <summary>
		/// Public version of GetTenantByName for desktop previous version auth flow.
		/// Does not require user permissions and is used for initial tenant lookup during authentication.
		/// </summary>
		/// <param name="tenantName">Name of the tenant to lookup</param>
		/// <returns>The tenant if found, null otherwise</returns>
		public TblTenant LookupTenantByName(string tenantName)
		{
			try
			{
				// Validate input
				if (string.IsNullOrWhiteSpace(tenantName))
				{
					Log.Warning("LookupTenantByName called with null/empty tenant name");
					return null;
				}

				// Validate tenant name length
				if (tenantName.Length > 100)
				{
					Log.Warning($"Tenant name too long: {tenantName.Length} characters");
					return null;
				}

				var lowerTenantName = tenantName.ToLowerInvariant();
				
				Log.Information($"Looking up tenant by name: '{lowerTenantName}' (Original: '{tenantName}')");

				// Log the generated SQL query for debugging
				Log.Information($"Executing query: SELECT * FROM TblTenants WHERE LOWER(Name) = '{lowerTenantName}'");

				// First match only; if names are not unique after lower-casing, which tenant is
				// returned is not defined.
				TblTenant tenant = Context.TblTenants.Where(t => t.Name.ToLower() == lowerTenantName).FirstOrDefault();

				if (tenant == null)
				{
					Log.Warning($"Tenant not found: '{lowerTenantName}'");

					// Debug: Let's see what tenants actually exist
					var allTenantNames = Context.TblTenants.Select(t => new { t.Name, t.TenantId, t.TenantDisabled }).ToList();
					Log.Information($"Total tenants in database: {allTenantNames.Count}");
					
					if (allTenantNames.Count > 0)
					{
						var sampleNames = allTenantNames.Take(5).Select(t => $"'{t.Name}' (ID: {t.TenantId}, Disabled: {t.TenantDisabled})");
						Log.Information($"First 5 tenants: [{string.Join(", ", sampleNames)}]");
						
						// Check if there's a case-sensitive match that might be causing issues
						var exactMatch = allTenantNames.FirstOrDefault(t => t.Name == tenantName);
						if (exactMatch != null)
						{
							Log.Warning($"FOUND exact case-sensitive match: '{exactMatch.Name}' but LOWER() query failed!");
						}
						
						// Look for partial matches
						var partialMatches = allTenantNames.Where(t => 
								t.Name.Contains(tenantName, StringComparison.OrdinalIgnoreCase) ||
								tenantName.Contains(t.Name, StringComparison.OrdinalIgnoreCase))
							.Take(3)
							.ToList();
							
						if (partialMatches.Any())
						{
							var matchNames = partialMatches.Select(t => $"'{t.Name}'");
							Log.Information($"Similar tenant names found: [{string.Join(", ", matchNames)}]");
						}
					}
				}
				else
				{
					Log.Information($"Tenant found successfully: '{tenant.Name}' -> DisplayName: '{tenant.DisplayName}', ID: {tenant.TenantId}, " +
						$"Disabled: {tenant.TenantDisabled}, AuthMethod: '{tenant.AuthenticationMethod}', " +
						$"HasAuthSettings: {!string.IsNullOrEmpty(tenant.AuthenticationSettings)}");
				}

				return tenant;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error looking up tenant: {tenantName}");
				return null;
			}
		}

		/// <summary>
		/// Async version of LookupTenantByName.
		/// </summary>
		public async Task<TblTenant> LookupTenantByNameAsync(string tenantName)
		{
			try
			{
				// Validate input
				if (string.IsNullOrWhiteSpace(tenantName))
				{
					Log.Warning("LookupTenantByNameAsync called with null/empty tenant name");
					return null;
				}

				// Validate tenant name length
				if (tenantName.Length > 100)
				{
					Log.Warning($"Tenant name too long: {tenantName.Length} characters");
					return null;
				}

				var lowerTenantName = tenantName.ToLowerInvariant();

				Log.Information("Looking up tenant by name (async): " + lowerTenantName);

				TblTenant tenant = await Context.TblTenants.Where(t => t.Name.ToLower() == lowerTenantName).FirstOrDefaultAsync();

				if (tenant == null)
				{
					Log.Warning("Tenant not found (async): " + lowerTenantName);
				}
				else
				{
					Log.Information($"Tenant found (async): {tenant.DisplayName} (ID: {tenant.TenantId})");
				}

				return tenant;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error looking up tenant (async): " + tenantName);
				return null;
			}
		}


		/// <summary>
		/// Matches only tenants flagged as templates, by name regardless of case.
		/// </summary>
		public TblTenant GetTemplateTenantByProcessName(string tenantName)
		{
			var lowerTenantName = string.Empty;
			if (!string.IsNullOrEmpty(tenantName))
			{
				lowerTenantName = tenantName.ToLowerInvariant();
			}

			var tenant = Context.TblTenants.Where(tenant => tenant.TemplateTenant == true && tenant.Name.ToLower() == lowerTenantName)
				.FirstOrDefault();

			return tenant;
		}

		/// <summary>
		/// Not filtered by Permissions; any userId may be passed.
		/// </summary>
		public IEnumerable<TblTenant> GetUserTenants(Guid userId)
		{
			var tenant = (from tn in Context.TblTenants
						  join u in Context.TblUserTenants on tn.TenantId equals u.TenantId
						  where u.UserId == userId
						  select tn);

			return tenant;
		}

		public void RemoveTenant(TblTenant tenant)
		{
			// Deleting requires a user context; a null Permissions throws ArgumentNullException
			// instead of being treated as administrator.
			ArgumentNullException.ThrowIfNull(this.Permissions, nameof(this.Permissions));

			if (!ValdetorRole.IsAdministrator(this.Permissions.RoleName))
			{
				throw new System.AccessViolationException("You don't have permission to delete a tenant");
			}

			Context.TblTenants.Remove(tenant);
			Context.SaveChanges();
		}

		public void RemoveTenant(Guid tenantId)
		{
			ArgumentNullException.ThrowIfNull(this.Permissions, nameof(this.Permissions));

			if (!ValdetorRole.IsAdministrator(this.Permissions.RoleName))
			{
				throw new System.AccessViolationException("You don't have permission to delete a tenant");
			}

			// An unknown id is a no-op rather than an error.
			var td = Context.TblTenants.FirstOrDefault(x => x.TenantId == tenantId);
			if (td != null)
			{
				Context.TblTenants.Remove(td);
				Context.SaveChanges();
			}
		}
		/// <summary>
		/// Returns all the tenant IDs in the database.
		/// This method does not check permissions, it is designed to be used by background processes
		/// </summary>
		/// <returns>
		/// A list of all the tenant ID.
		/// The list will be empty if there are no tenants.
		/// </returns>
		public List<Guid> GetAllTenantIdsWithoutPermissions()
		{
			return Context.TblTenants.Select(tenant => tenant.TenantId).ToList();
		}

		/// <summary>
		/// No permission check and no user context required; an unknown id does nothing.
		/// </summary>
		public void RemoveTenantWithoutPermissions(Guid tenantId)
		{
			
				var td = Context.TblTenants.FirstOrDefault(x => x.TenantId == tenantId);
				if (td != null)
				{
				Context.TblTenants.Remove(td);
				Context.SaveChanges();
			}
		}

		public TblTenant UpdateTenant(TblTenant tenant)
		{
			ArgumentNullException.ThrowIfNull(this.Permissions, nameof(this.Permissions));

			if (!ValdetorRole.IsAdministrator(this.Permissions.RoleName))
			{
				throw new System.AccessViolationException("You don't have access to update a tenant");
			}

			// Update marks every column of the entity as modified, so the whole row is written
			// from the passed object, not only changed fields.
			Context.TblTenants.Update(tenant);

			Context.SaveChanges();

			return tenant;
		}

		public async Task<TblTenant> UpdateTenantAsync(TblTenant tenant)
		{
			ArgumentNullException.ThrowIfNull(this.Permissions, nameof(this.Permissions));

			if (!ValdetorRole.IsAdministrator(this.Permissions.RoleName))
			{
				throw new System.AccessViolationException("You don't have access to update a tenant");
			}

			// Tenants saved without a secret get a fresh unique one on async update; the sync
			// UpdateTenant leaves ApiSecret as given.
			if (string.IsNullOrWhiteSpace(tenant.ApiSecret))
			{
				tenant.ApiSecret = GenerateTenantSecret();
			}

			Context.TblTenants.Update(tenant);

			await Context.SaveChangesAsync();

			return tenant;
		}

		/// <summary>
		/// Sets the last tenant access.
		/// </summary>
		/// <param name="userId">The user identifier.</param>
		/// <param name="tenantId">The tenant identifier.</param>
		public void SetLastTenantAccess(Guid userId, Guid tenantId)
		{
			// A missing user still updates LastAccessTime; only a known user decides whether
			// customer access time is set.
			var user = Context.TblUsers.Where(p => p.UserId == userId).FirstOrDefault();
			var tenant = Context.TblTenants.Where(p => p.TenantId == tenantId).FirstOrDefault();
			if (tenant != null)
			{
				tenant.LastAccessTime = DateTime.UtcNow;
				// Emails is matched as a substring, so access by a user with that domain anywhere
				// in the string is not counted as customer access.
				if (user != null && !user.Emails.Contains("valdetor.com"))
				{
					tenant.LastAccessByCustomerTime = DateTime.UtcNow;
				}

				// Both timestamps use separate DateTime.UtcNow calls, so they can differ by a few
				// ticks.
				Context.TblTenants.Update(tenant);

				Context.SaveChanges();
			}
		}

		/// <summary>
		/// Gets the tenant identifier if the secret is valid for the tenant.
		/// </summary>
		/// <param name="tenantName"></param>
		/// <param name="secret"></param>
		/// <returns></returns>
		public Guid? GetTenantIdIfValidSecret(string tenantName, string secret)
		{
			try
			{
				// Both name and secret must match; the name comparison ignores case on both sides,
				// the secret comparison is as the database collation decides. A null tenantName
				// throws here and is logged and rethrown.
				var tenant = Context.TblTenants.Where(t => t.Name.ToLower() == tenantName.ToLowerInvariant() && t.ApiSecret == secret)
								.FirstOrDefault();

				return tenant?.TenantId;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");

				throw;
			}
		}

		/// <summary>
		/// Returns the number of analysts in the tenant
		/// </summary>
		/// <param name="tenantId"></param>
		/// <returns></returns>
		public int GetActiveAnalystCount(Guid tenantId)
		{
			// Counts enabled users of the tenant whose RoleId is neither 0 nor 1.
			return Context.TblUserTenants.Where(x => x.TenantId == tenantId).Include(x => x.User).Where(x => x.User.RoleId != 1 && x.User.RoleId != 0
																										&& x.User.Disabled == false).Count();
		}

		/// <summary>
		/// Returns count of users
		/// </summary>
		/// <param name="tenantId"></param>
		/// <returns></returns>
		public int GetActiveUserCount(Guid tenantId)
		{
			// Counts only enabled users with RoleId 1; together with GetActiveAnalystCount, users
			// with RoleId 0 are in neither count.
			return Context.TblUserTenants.Where(x => x.TenantId == tenantId).Include(x => x.User).Where(x => x.User.RoleId == 1
																										&& x.User.Disabled == false).Count();
		}

		public int GetTenantCount()
		{
			// Disabled tenants are excluded from the count.
			return Context.TblTenants
				.Where(x => x.TenantDisabled == false)
				.Count();
		}

		/// <summary>
		/// Any tenant named other than the installer seed makes this true; the comparison is exact
		/// and case-sensitive as far as the database collation allows.
		/// </summary>
		public bool HasTenantOutsideInstallerSeed()
		{
			// Desktop installs seed a single tenant with this name.
			return Context.TblTenants
				.Any(tenant => tenant.Name != "valdetor-desktop");
		}

		/// <summary>
		/// The tenant that owns the investigation's project; null when the investigation is not found.
		/// </summary>
		public TblTenant FindTenantFromInvestigation(Guid investigationId)
		{
			var tenant = (from tn in Context.TblTenants
						  join prj in Context.TblProjects on tn.TenantId equals prj.TenantId
						  join inv in Context.TblInvestigations on prj.ProjectId equals inv.ProjectId
						  where inv.InvestigationId == investigationId
						  select tn).FirstOrDefault();

			return tenant;
		}

		/// <summary>
		/// Every tenant with its limits and its counts for the tenant administration grid:
		/// analysts are assigned users whose role is not User, users those whose role is User
		/// (users without a role count as neither). Ignores Permissions.
		/// </summary>
		public IEnumerable<(Guid tenantId, string name, string displayName, int? caseCount, int maxUserCount, int maxAnalysisCount, int analystCount, int userCount, bool preRelease, bool tenantDisabled, DateTime? expirationDate)> GetManageTenantData()
		{
			var roles = Context.TblUserTenants.Select(ut => new { ut.TenantId, Role = ut.User.Role.NormalizedName }).ToList();
			return Context.TblTenants.AsNoTracking().ToList().Select(t => (t.TenantId, t.Name, t.DisplayName, t.MaxCases, t.MaxUserCount, t.MaxAnalystCount,
				roles.Count(r => r.TenantId == t.TenantId && r.Role != null && r.Role != "USER"),
				roles.Count(r => r.TenantId == t.TenantId && r.Role == "USER"),
				t.PreRelease, t.TenantDisabled, t.ExpirationDate));
		}

		/// <summary>
		/// The tenant that owns the project, loaded through the project; null when the project is
		/// missing.
		/// </summary>
		public TblTenant GetTenantByProjectId(Guid projectId)
		{
			return Context.TblProjects.Where(p => p.ProjectId == projectId).Include(p => p.Tenant).FirstOrDefault()?.Tenant;
		}
	}
}
