#nullable enable

namespace valdetor.Api.Dto.Usage
{
	/// <summary>
	/// The optional request body for the pre-operation gate.
	/// </summary>
	public sealed record UsageMayStartRequestDto
	{
		/// <summary>
		/// Optional feature kind.
		/// </summary>
		public string? FeatureKind { get; init; }

		/// <summary>
		/// Optional flag for use of the tenant's own provider.
		/// </summary>
		public bool? OnTenantsOwnProvider { get; init; }
	}
}
