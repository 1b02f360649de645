using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public partial class UsageRepository
    {
        /// <summary>
        /// The tenant's display name (its name when no display name is set) and the credit e-mail recipients of
        /// the tenant, one per e-mail address.
        /// <para>
        /// Addresses are trimmed and compared case-insensitively; blank addresses are skipped. Recipients are read
        /// in e-mail order, and the first non-empty trimmed display name within an address is the one shown.
        /// </para>
        /// </summary>
        /// <param name="tenantId">The tenant to read; an unknown tenant throws <see cref="InvalidOperationException"/>.</param>
        public async Task<(string TenantDisplayName, IReadOnlyList<UsageRegionAdministrator> RegionAdministrators)> RegionAdministratorsAsync(Guid tenantId)
        {
            var tenant = await Context.TblTenants.AsNoTracking()
                .Where(tbl_tenant => tbl_tenant.TenantId == tenantId)
                .Select(tbl_tenant => new { tbl_tenant.Name, tbl_tenant.DisplayName })
                .FirstOrDefaultAsync()
                    ?? throw new InvalidOperationException($"Tenant {tenantId} does not exist.");

            // Whitespace-only display names fall back to Name, which is returned as stored,
            // untrimmed.
            var displayName = string.IsNullOrWhiteSpace(tenant.DisplayName) ? tenant.Name : tenant.DisplayName;

            // The sort is done by the database's collation before trimming, so leading spaces can
            // change which row of an address is seen first.
            var users = await CreditEmailRecipientUsers(tenantId)
                .OrderBy(tbl_user => tbl_user.Emails)
                .Select(tbl_user => new { tbl_user.Emails, tbl_user.DisplayName })
                .ToListAsync();

            var regionAdministrators = users
                .Where(user => !string.IsNullOrWhiteSpace(user.Emails))
                .GroupBy(user => user.Emails.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(group => new UsageRegionAdministrator(group.Key, group.Select(user => user.DisplayName?.Trim()).FirstOrDefault(displayName => !string.IsNullOrEmpty(displayName))))
                .ToList();

            return (displayName, regionAdministrators);
        }

        public async Task<Dictionary<Guid, DateTime>> BillingFailureNotifiedPerTenantAsync()
        {
            // Only "charge" entries count; a tenant with none is absent from the dictionary rather
            // than mapped to a default.
            var result = await (
                from tbl_saas_usage_entry in Context.TblSaasUsageEntries.AsNoTracking()
                where tbl_saas_usage_entry.Kind == "charge"
                group tbl_saas_usage_entry by tbl_saas_usage_entry.TenantId into @group
                select new
                {
                    TenantId = @group.Key,
                    Last = @group.Max(tbl_saas_usage_entry => tbl_saas_usage_entry.Ts)
                }
            ).ToListAsync();

            // Keys are unique because the query groups by TenantId, so ToDictionary cannot hit a
            // duplicate.
            return result.ToDictionary(row => row.TenantId, row => row.Last);
        }
    }
}
