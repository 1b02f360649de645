using System;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Describes one operator-settings rewrite planned under the global configuration
	/// lock (<see cref="EnrichmentBlockRepository.UpdateOperatorSettingsWithGlobalLock"/>).
	/// </summary>
	/// <param name="BlockId">The id of the block (enrichment block id) to rewrite.</param>
	/// <param name="ExpectedSettings">
	/// The <c>OperatorSettings</c> value the callback derived its merge from, or
	/// <c>null</c> to accept an unconditional rewrite. Non-null makes the write a
	/// compare-and-set: the update is applied only if the stored value still matches.
	/// </param>
	/// <param name="NewSettings">
	/// The complete replacement <c>OperatorSettings</c> JSON content (the repository
	/// extracts the searchable <c>MlTrainingState</c> from it).
	/// </param>
	public sealed record OperatorSettingsUpdate(Guid BlockId, string ExpectedSettings, string NewSettings);
}
