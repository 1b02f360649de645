using System;
using System.Globalization;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// The usage-pricing settings keys and their value parsing rules. The
	/// admin usage page owns these keys; the host's send-invoice service
	/// reads them from here, so the rules stay single-sourced.
	/// </summary>
	public static class UsageSettingKeys
	{
		/// <summary>
		/// The tenant's multiplication factor on every session cost. A
		/// missing or non-positive value means no markup.
		/// </summary>
		public const string Factor = "UsageFactor";

		/// <summary>
		/// The default monthly allowance in USD for a new month with
		/// no tenant override. Same positive-decimal rule.
		/// </summary>
		public const string DefaultMonthlyAllowance = "UsageDefaultMonthlyAllowance";

		/// <summary>
		/// The tenant's over-the-allowance stop limit in USD. A non-positive
		/// value disables the stop limit.
		/// </summary>
		public const string DefaultStopLimitUsd = "UsageDefaultStopLimitUsd";

		/// <summary>
		/// Where emailed invoices are sent. Read by the host send-invoice
		/// service only; the page no longer edits it.
		/// </summary>
		public const string InvoiceEmail = "UsageInvoiceEmail";

		/// <summary>
		/// Optional recipient for the new-tenant staff notification, the same
		/// role InvoiceEmail plays for the invoice. Empty means the event is
		/// written but nothing is emailed.
		/// </summary>
		public const string StaffAlertEmail = "UsageStaffAlertEmail";

		/// <summary>
		/// License allowance and concurrency keys with no parsing rule attached here; each reader
		/// decides how to interpret its value.
		/// </summary>
		public const string LlmLicenseDefaultMonthlyAllowanceDesktop = "LlmLicenseDefaultMonthlyAllowanceDesktop";
		public const string LlmLicenseDefaultMonthlyAllowanceOnPremise = "LlmLicenseDefaultMonthlyAllowanceOnPremise";
		public const string LlmLicenseMaxRequestsAtOnce = "LlmLicenseMaxRequestsAtOnce";
		/// <summary>
		/// Plain-decimal parsing shared by the usage settings and the
		/// administrator nudge: leading and trailing whitespace plus an
		/// optional sign and decimal point, parsed invariant-culture, and
		/// nothing else.
		/// </summary>
		const NumberStyles PlainDecimal = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
			NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;

		/// <summary>
		/// The rule for monetary settings: strict invariant-culture decimal,
		/// trimmed, and strictly positive. Blank, malformed or non-positive
		/// values return null.
		/// </summary>
		public static Decimal? ParsePositiveDecimal(String value)
		{
			// Null, empty and all-whitespace input return null before TryParse, so callers never
			// see an exception from a missing setting.
			if (String.IsNullOrWhiteSpace (value))
			{
				return null;
			}
			Decimal parsed;
			// Trim is redundant with the whitespace flags but harmless; thousands separators,
			// exponents, currency symbols and culture commas all fail here, so "1,5" or "1e2"
			// returns null rather than a misread amount. Zero and negative values also return
			// null, which callers treat as no markup or no stop limit.
			if (!Decimal.TryParse (value.Trim (), PlainDecimal, CultureInfo.InvariantCulture, out parsed) || parsed <= 0m)
			{
				return null;
			}
			// A value like " 12.50 " yields 12.50.
			return parsed;
		}
	}
}
