using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// One read of the board's payment claim: the claimed payment and
	/// whether the claim was won.
	/// </summary>
	/// <typeparam name="TPayment">The payment record type the store claims.</typeparam>
	/// <param name="Payment">The payment the read holds.</param>
	/// <param name="Claimed">True when the claim was won; false otherwise.</param>
	public sealed record UsagePaymentClaim<TPayment>(TPayment Payment, bool Claimed);

	/// <summary>
	/// One attempt to add an entry to a board's ledger.
	/// </summary>
	/// <typeparam name="TEntry">The ledger entry type.</typeparam>
	/// <param name="Entry">The entry the attempt wrote, or an existing entry of the same ledger.</param>
	/// <param name="Written">True when the attempt wrote the entry; false when one was already held.</param>
	public sealed record UsageLedgerWrite<TEntry>(TEntry Entry, bool Written);

	/// <summary>
	/// The rules a region name and a tenant's registration share.
	/// </summary>
	public static class UsageTenantRegistry
	{
		#region Definitions

		/// <summary>
		/// The one region name that is reserved: a tenant registered as <c>home</c> would be the region the home database already is.
		/// </summary>
		public const string HomeRegion = "home";

		/// <summary>
		/// The longest a registered tenant's name may be.
		/// </summary>
		public const int TenantNameMaxLength = 256;

		/// <summary>
		/// The longest a tenant's language for email notifications may be.
		/// </summary>
		public const int EmailLanguageMaxLength = 20;

		/// <summary>
		/// The longest an administrator's email address may be.
		/// </summary>
		public const int AdministratorEmailMaxLength = 320;

		/// <summary>
		/// The longest an administrator's name may be.
		/// </summary>
		public const int AdministratorNameMaxLength = 256;

		/// <summary>
		/// The rule a stored region name is held to.
		/// </summary>
		private static readonly Regex RegionNamePattern = new Regex("^[a-z]{2,20}$", RegexOptions.CultureInvariant);

		#endregion

		#region Methods

		/// <summary>
		/// Whether the string is a usable region name: 2 to 20 lower-case ASCII letters, and not the reserved home name.
		/// </summary>
		/// <param name="region">The candidate name, which may be null.</param>
		public static bool IsRegionName(string region)
		{
			// "home" itself matches the pattern, so the ordinal check is what rejects it. Null
			// fails before the regex runs. For example, "eu" passes, while "EU", "e" and "home"
			// fail.
			return region != null
				&& RegionNamePattern.IsMatch(region)
				&& !string.Equals(region, HomeRegion, StringComparison.Ordinal);
		}

		/// <summary>
		/// The profile with its text trimmed and its addresses folded, or an argument error when the profile is not one a regional board can hold.
		/// </summary>
		/// <param name="profile">The profile to prepare.</param>
		public static UsageRegionTenantProfile Normalised(UsageRegionTenantProfile profile)
		{
			ArgumentNullException.ThrowIfNull(profile);
			// A null list throws ArgumentNullException, unlike the other checks below, which throw
			// ArgumentException.
			ArgumentNullException.ThrowIfNull(profile.Administrators);

			// The length is checked after trimming, so a null or all-blank name counts as 0
			// characters and is rejected.
			string tenantName = (profile.TenantName ?? string.Empty).Trim();
			if (tenantName.Length == 0 || tenantName.Length > TenantNameMaxLength)
			{
				throw new ArgumentException($"A registered tenant's name is 1 to {TenantNameMaxLength} characters.", nameof(profile));
			}

			// There is only an upper bound, so a null or blank language is kept as an empty
			// string.
			string language = (profile.EmailLanguage ?? string.Empty).Trim();
			if (language.Length > EmailLanguageMaxLength)
			{
				throw new ArgumentException($"An email language is at most {EmailLanguageMaxLength} characters.", nameof(profile));
			}

			// Folded to a lower case so one administrator cannot be held twice under two spellings of the same mailbox.
			List<UsageRegionAdministrator> administrators = new List<UsageRegionAdministrator>();
			// Ordinal comparison is enough because addresses are already folded by this point.
			HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
			foreach (UsageRegionAdministrator administrator in profile.Administrators)
			{
				// A null entry in the list becomes an empty address and fails the length check
				// instead of throwing a NullReferenceException.
				string email = (administrator?.Email ?? string.Empty).Trim().ToLowerInvariant();
				if (email.Length == 0 || email.Length > AdministratorEmailMaxLength)
				{
					throw new ArgumentException($"An administrator's address is 1 to {AdministratorEmailMaxLength} characters.", nameof(profile));
				}
				if (!seen.Add(email))
				{
					throw new ArgumentException($"The administrator address '{email}' is given twice.", nameof(profile));
				}

				// The name is optional. A whitespace-only name trims to empty and is stored as
				// null.
				string name = administrator?.Name?.Trim();
				if (name != null && name.Length > AdministratorNameMaxLength)
				{
					throw new ArgumentException($"An administrator's name is at most {AdministratorNameMaxLength} characters.", nameof(profile));
				}
				administrators.Add(new UsageRegionAdministrator(
					email,
					string.IsNullOrEmpty(name) ? null : name));
			}

			// A new profile is returned and the input is left untouched. The administrators keep
			// their given order.
			return new UsageRegionTenantProfile(tenantName, profile.AgentOwnProvider, language, administrators);
		}

		/// <summary>
		/// The row the home board stands a tenant up with: the region home, and the tenant's own id for its home tenant.
		/// </summary>
		/// <param name="tenantId">The tenant's id.</param>
		/// <param name="utcNow">The moment the row is written.</param>
		public static TblSaasUsageTenant HomeRow(Guid tenantId, DateTime utcNow)
		{
			// A HomeTenantId equal to TenantId is what makes the row the tenant's own home. Both
			// dates take the caller's single instant, so they start out equal.
			return new TblSaasUsageTenant
			{
				TenantId = tenantId,
				Region = HomeRegion,
				HomeTenantId = tenantId,
				DateCreated = utcNow,
				DateModified = utcNow
			};
		}
		#endregion
	}

	/// <summary>
	/// What a regional agent stores against a tenant of its own.
	/// </summary>
	/// <param name="TenantName">The tenant's name.</param>
	/// <param name="AgentOwnProvider">True when the agent uses its own provider.</param>
	/// <param name="EmailLanguage">The language the tenant's notifications are sent in.</param>
	/// <param name="Administrators">The tenant's administrators.</param>
	public sealed record UsageRegionTenantProfile(
		string TenantName,
		bool AgentOwnProvider,
		string EmailLanguage,
		IReadOnlyList<UsageRegionAdministrator> Administrators);

	/// <summary>
	/// One person a tenant holds administrators under.
	/// </summary>
	/// <param name="Email">The mailbox the board delivers to.</param>
	/// <param name="Name">The person's name, which may be left out.</param>
	public sealed record UsageRegionAdministrator(string Email, string Name);
}
