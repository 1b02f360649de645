/*
 * Holds one tenant's identity, limits, counts and status flags in an immutable record that is
 * filled in one step from an eleven-element tuple. As a record, two instances are equal when all
 * eleven property values match.
 */
using System;

namespace valdetor.Studio.Shared.Pages.Admin.Tenant
{
	public record ManageTenantDataObject
	{
        /// <summary>
        /// Takes every value as one named tuple. Each element is copied, without checks, into the
        /// property of the same name, so null strings and negative counts pass through unchanged.
        /// </summary>
        public ManageTenantDataObject( ( Guid tenantId, string name, string displayName, int? caseCount, int maxUserCount, int maxAnalysisCount, int analystCount, int userCount, bool preRelease, bool tenantDisabled, DateTime? expirationDate ) manageTenantObject )
		{
            TenantId = manageTenantObject.tenantId;
            Name = manageTenantObject.name;
            DisplayName = manageTenantObject.displayName;
            CaseCount = manageTenantObject.caseCount;
            MaxUserCount = manageTenantObject.maxUserCount;
            MaxAnalysisCount = manageTenantObject.maxAnalysisCount;
            AnalystCount = manageTenantObject.analystCount;
            UserCount = manageTenantObject.userCount;
            PreRelease = manageTenantObject.preRelease;
            TenantDisabled = manageTenantObject.tenantDisabled;
            ExpirationDate = manageTenantObject.expirationDate;
        }

        public Guid TenantId { get; }

        public string Name { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Only CaseCount and ExpirationDate can be null. Every other count and flag always holds a
        /// value.
        /// </summary>
        public int? CaseCount { get; }

        public int MaxUserCount { get; }

        public int MaxAnalysisCount { get; }

        public int AnalystCount { get; }

        public int UserCount { get; }

        public bool PreRelease { get; }

        public bool TenantDisabled { get; }

        public DateTime? ExpirationDate { get; }
    }
}
