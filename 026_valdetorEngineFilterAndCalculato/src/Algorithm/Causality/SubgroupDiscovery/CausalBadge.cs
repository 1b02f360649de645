namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery;

/// <summary>
/// Cohen-h effect-size based confidence badge. Observational-known-bias is the base; the causal badges apply once techniques 03-07 (adjustment, sensitivity, IV, RDD, shuffle) are layered in. No statistical-significance badge — silent on low support, per reviewer feedback.
/// </summary>
public enum CausalBadge
{
	/// <summary>
	/// >= 0.50. Drug-signal class. Human approval required before chart-stage promotion.
	/// </summary>
	Causal = 0,

	/// <summary>
	/// 0.20-0.50. Moderate effect, needs domain review.
	/// </summary>
	LikelyCausal = 1,

	/// <summary>
	/// 0.01-0.20. Small effect, rule-mining-style review.
	/// </summary>
	Associated = 2,

	/// <summary>
	/// &lt; 0.01. Negligible against variation. NEVER a causal claim. Detail-cell only.
	/// </summary>
	Correlational = 3
}
