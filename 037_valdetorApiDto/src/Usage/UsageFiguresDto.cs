#nullable enable

namespace valdetor.Api.Dto.Usage
{
	/// <summary>
	/// Figures for the tenant's current usage month, in plain units.
	/// </summary>
	public sealed record UsageFiguresDto
	{
		/// <summary>
		/// Month key of the usage period.
		/// </summary>
		public required string Period { get; init; }

		/// <summary>
		/// Allowance granted for this month.
		/// </summary>
		public required decimal GrantedThisMonth { get; init; }

		/// <summary>
		/// Carried balance plus purchased credit brought into this month.
		/// </summary>
		public required decimal PurchasedCarriedIn { get; init; }

		/// <summary>
		/// Extra purchased this month.
		/// </summary>
		public required decimal ToppedUpThisMonth { get; init; }

		/// <summary>
		/// Total available this month.
		/// </summary>
		public required decimal AvailableThisMonth { get; init; }

		/// <summary>
		/// Charged so far this month.
		/// </summary>
		public required decimal ChargedThisMonth { get; init; }

		/// <summary>
		/// What is left of the amount available this month.
		/// </summary>
		public required decimal Remaining { get; init; }

		/// <summary>
		/// Share left as a percentage.
		/// </summary>
		public required decimal PercentLeft { get; init; }

		/// <summary>
		/// Usage state, for example Healthy, Low, Depleted or Paused.
		/// </summary>
		public required string State { get; init; }
	}
}
