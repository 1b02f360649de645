#nullable enable

namespace valdetor.Api.Dto.Usage
{
	/// <summary>
	/// Auto top-up configuration in plain units.
	/// </summary>
	public sealed record UsageAutoTopUpDto
	{
		/// <summary>
		/// True when auto top-up is on.
		/// </summary>
		public required bool Enabled { get; init; }

		/// <summary>
		/// Balance threshold below which a top-up is made.
		/// </summary>
		public required decimal Below { get; init; }

		/// <summary>
		/// Amount added by each top-up.
		/// </summary>
		public required decimal Amount { get; init; }
	}
}
