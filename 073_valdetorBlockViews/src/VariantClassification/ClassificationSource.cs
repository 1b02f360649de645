namespace valdetor.BlockViews.VariantClassification
{
	/// <summary>
	/// Source of a variant's classification.
	/// </summary>
	public enum ClassificationSource
	{
		/// <summary>
		/// Classification selected by user (Good or Bad button).
		/// </summary>
		UserSelected,

		/// <summary>
		/// Classification from conformance check inheritance.
		/// </summary>
		Conformance,

		/// <summary>
		/// User manually overrode the conformance classification.
		/// </summary>
		UserOverride
	}
}
