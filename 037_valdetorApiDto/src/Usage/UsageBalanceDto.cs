#nullable enable

using System;

namespace valdetor.Api.Dto.Usage
{
	/// <summary>
	/// The usage balance of a tenant. Amounts are in plain units.
	/// </summary>
	public sealed record UsageBalanceDto
	{
		/// <summary>
		/// Tenant the balance belongs to.
		/// </summary>
		public required Guid TenantId { get; init; }

		/// <summary>
		/// True when usage is metered.
		/// </summary>
		public required bool Metered { get; init; }

		/// <summary>
		/// Monthly allowance in plain units.
		/// </summary>
		public required decimal MonthlyAllowance { get; init; }

		/// <summary>
		/// Currency code.
		/// </summary>
		public required string Currency { get; init; }

		/// <summary>
		/// Auto top-up configuration in plain units.
		/// </summary>
		public required UsageAutoTopUpDto AutoTopUp { get; init; }

		/// <summary>
		/// Figures for the current usage month.
		/// </summary>
		public required UsageFiguresDto Figures { get; init; }

		/// <summary>
		/// True when usage runs on the tenant's own provider.
		/// </summary>
		public bool OnTenantsOwnProvider { get; init; }

		/// <summary>
		/// True when card payments are taken.
		/// </summary>
		public bool TakesCardPayments { get; init; }

		/// <summary>
		/// True when a saved card is available.
		/// </summary>
		public bool HasSavedCard { get; init; }

		/// <summary>
		/// Reason auto top-up is paused, or null.
		/// </summary>
		public string? AutoTopUpPausedReason { get; init; }
	}
}
