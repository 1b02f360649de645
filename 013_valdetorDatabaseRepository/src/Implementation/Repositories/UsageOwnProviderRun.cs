using System;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// One row of the own-provider run query: a timestamp, the cost event's
	/// FeatureKind (empty when the cost event has no session breakdown),
	/// model and token counts.
	/// </summary>
	public sealed record UsageOwnProviderRun(DateTime Ts, string FeatureKind, string ModelId, long InputTokens, long OutputTokens);
}
