using System;
using System.Linq;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Builds the tbl_saas_usage_account record every new tenant is given. The allowance and
	/// stop limit are read from the Application Settings that schema 399 writes.
	/// </summary>
	public static class UsageNewAccount
	{
		/// <summary>Auto top-up when the balance falls below $5.</summary>
		public const decimal AutoTopUpBelow = 5m;

		/// <summary>Auto top-up buys $50.</summary>
		public const decimal AutoTopUpAmount = 50m;

		/// <summary>The account's currency. One currency per tenant account.</summary>
		public const string Currency = "USD";

		/// <summary>
		/// Tenant region value that puts a tenant on euros.
		/// </summary>
		public const string EuroRegion = "europe";

		/// <summary>The account's currency for an EU (region 'europe') tenant.</summary>
		public const string EuroCurrency = "EUR";

		/// <summary>Schema version that inserts the usage-account Application Settings.</summary>
		public const int SchemaVersion = 399;

		/// <summary>
		/// The account's currency for a tenant region: EUR for the euro region, USD otherwise.
		/// </summary>
		public static string CurrencyOfRegion(string region)
		{
			if (region == null)
			{
				throw new ArgumentNullException(nameof(region));
			}

			// Ordinal comparison is case-sensitive, so "Europe" or "EUROPE" gets USD; only the
			// exact value "europe" gets EUR.
			return string.Equals(region, EuroRegion, StringComparison.Ordinal) ? EuroCurrency : Currency;
		}

		/// <summary>
		/// The account of a tenant being created now, for ANY region:
		/// allowance/stop limit from schema 399 Application Settings, $5/$50 thresholds,
		/// USD. A still-missing setting is a configuration error - the schema upgrade did
		/// not run - and is raised here rather than papered over with a guess.
		/// </summary>
		public static async System.Threading.Tasks.Task<TblSaasUsageAccount> ForTenantAsync(
			ValdetorContext context,
			Guid tenantId,
			DateTime utcNow)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// If several rows share a key, FirstOrDefaultAsync takes one of them with no ordering
			// applied. A missing row gives null, which RequirePositiveDecimal reports as unset.
			string allowance = await SettingValues(context, "UsageDefaultMonthlyAllowance").FirstOrDefaultAsync();
			string stopLimit = await SettingValues(context, "UsageDefaultStopLimitUsd").FirstOrDefaultAsync();

			return Build(tenantId, allowance, stopLimit, utcNow);
		}

		/// <summary>
		/// The account of a tenant being created now, with its currency chosen by the
		/// tenant's region: EUR for the euro region, USD otherwise. The starting credit
		/// is the same as for any other tenant; the currency only decides which money
		/// those numbers mean.
		/// </summary>
		public static async System.Threading.Tasks.Task<TblSaasUsageAccount> ForRegionTenantAsync(
			ValdetorContext context,
			Guid tenantId,
			string region,
			DateTime utcNow)
		{
			var account = await ForTenantAsync(context, tenantId, utcNow);
			// Build always sets USD, so the region's currency has to be applied after the shared
			// build. Only the currency is replaced; the allowance, stop limit and $5/$50
			// thresholds stay the same figures, now counted in the region's money.
			account.Currency = CurrencyOfRegion(region);
			return account;
		}

		/// <summary>
		/// The query is built but not run here. AsNoTracking keeps the read-only setting rows out
		/// of the context's change tracker.
		/// </summary>
		private static System.Linq.IQueryable<string> SettingValues(ValdetorContext context, string key)
		{
			return context.TblServerSettings
				.AsNoTracking()
				.Where(tbl_server_setting => tbl_server_setting.SettingKey == key)
				.Select(tbl_server_setting => tbl_server_setting.SettingValue);
		}

		private static TblSaasUsageAccount Build(Guid tenantId, string allowanceValue, string stopLimitValue, DateTime utcNow)
		{
			// Both timestamps get the same utcNow, so a new account shows no modification.
			return new TblSaasUsageAccount
			{
				TenantId = tenantId,
				MonthlyAllowance = RequirePositiveDecimal("UsageDefaultMonthlyAllowance", allowanceValue),
				StopLimitUsd = RequirePositiveDecimal("UsageDefaultStopLimitUsd", stopLimitValue),
				Currency = Currency,
				AutoTopupEnabled = true,
				AutoTopupBelow = AutoTopUpBelow,
				AutoTopupAmount = AutoTopUpAmount,
				DateCreated = utcNow,
				DateModified = utcNow
			};
		}

		/// <summary>
		/// The null check comes first so an absent setting and a malformed one raise different
		/// messages. Any value ParsePositiveDecimal turns down, such as "0" or a negative number,
		/// fails, so the account never starts with a zero or negative allowance or stop limit.
		/// </summary>
		private static decimal RequirePositiveDecimal(string key, string value)
		{
			if (value == null)
			{
				throw new InvalidOperationException(
					"Application Setting '" + key + "' is not set. Every tenant is created with a usage account that starts "
					+ "from it; schema 399 writes it - set it in Application Settings.");
			}

			var parsed = UsageSettingKeys.ParsePositiveDecimal(value);
			if (parsed == null)
			{
				throw new InvalidOperationException(
					"Application Setting '" + key + "' is '" + value + "', which is not a number greater than zero. "
					+ "Correct it in Application Settings.");
			}

			return parsed.Value;
		}
	}
}
