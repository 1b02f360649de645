/*
 * Reads tenant, project and administrator details from the database context without change
 * tracking, for the usage code. The name lookup prefers a tenant's display name and tries a second
 * project table when the first yields no name. The profile lookup joins two usage tenant tables,
 * skips tenants whose region is "home", then loads that tenant's administrators. The two methods
 * share only Context and can be called in any order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public partial class UsageRepository
	{
		/// <summary>Returns (TenantName, ProjectName).</summary>
		public async Task<(string? TenantName, string? ProjectName)> GetUsageTenantInfoAsync(Guid tenantId, Guid? projectId)
		{
			var tenant = await Context.TblTenants
				.AsNoTracking()
				.Where(tbl_tenant => tbl_tenant.TenantId == tenantId)
				.Select(tbl_tenant => new { tbl_tenant.Name, tbl_tenant.DisplayName })
				.FirstOrDefaultAsync();
			// A blank DisplayName falls back to Name, so DisplayName " " with Name "alpha" gives
			// "alpha"; no tenant row gives null.
			var tenantName = tenant != null
				? (string.IsNullOrWhiteSpace(tenant.DisplayName) ? tenant.Name : tenant.DisplayName)
				: null;

			string? projectName = null;
			if (projectId != null)
			{
				projectName = await Context.TblProjects
					.AsNoTracking()
					.Where(tbl_project => tbl_project.ProjectId == projectId)
					.Select(tbl_project => tbl_project.Name)
					.FirstOrDefaultAsync();
				// Also runs when a TblProjects row exists but its Name is null, since both cases
				// reach here as null.
				if (projectName == null)
					projectName = await Context.TblPiProjects
						.AsNoTracking()
						.Where(tbl_pi_project => tbl_pi_project.PiProjectId == projectId)
						.Select(tbl_pi_project => tbl_pi_project.Name)
						.FirstOrDefaultAsync();
			}

			// A whitespace tenant name becomes null here; the project name is passed through
			// unnormalized.
			return (string.IsNullOrWhiteSpace(tenantName) ? null : tenantName, projectName);
		}

		/// <summary>
		/// Returns the profile for a tenant outside the home region: tenant name,
		/// own-provider flag, e-mail language, and administrator list.
		/// </summary>
		public async Task<UsageRegionTenantProfile?> GetUsageTenantProfileAsync(Guid tenantId)
		{
			// The inner join needs matching rows in both tables, so a tenant missing from either,
			// or with Region "home", yields null.
			var tenantRow = await (
					from tbl_saas_usage_region_tenant in Context.TblSaasUsageRegionTenants.AsNoTracking()
					join tbl_saas_usage_tenant in Context.TblSaasUsageTenants.AsNoTracking()
						on tbl_saas_usage_region_tenant.TenantId equals tbl_saas_usage_tenant.TenantId
					where tbl_saas_usage_region_tenant.TenantId == tenantId && tbl_saas_usage_tenant.Region != "home"
					select new
					{
						tbl_saas_usage_tenant.TenantName,
						tbl_saas_usage_region_tenant.AgentOwnProvider,
						tbl_saas_usage_region_tenant.EmailLanguage
					})
				.FirstOrDefaultAsync();

			if (tenantRow == null)
				return null;

			// Sorted by Email so the list order is stable; no admin rows give an empty list.
			var admins = await Context.TblSaasUsageTenantAdmins
				.AsNoTracking()
				.Where(tbl_saas_usage_tenant_admin => tbl_saas_usage_tenant_admin.TenantId == tenantId)
				.OrderBy(tbl_saas_usage_tenant_admin => tbl_saas_usage_tenant_admin.Email)
				.Select(tbl_saas_usage_tenant_admin => new UsageRegionAdministrator(
					tbl_saas_usage_tenant_admin.Email,
					tbl_saas_usage_tenant_admin.Name))
				.ToListAsync();

			// A null TenantName becomes an empty string here, unlike the null returned by the name
			// lookup.
			return new UsageRegionTenantProfile(
				tenantRow.TenantName ?? string.Empty,
				tenantRow.AgentOwnProvider,
				tenantRow.EmailLanguage,
				admins);
		}
	}
}
