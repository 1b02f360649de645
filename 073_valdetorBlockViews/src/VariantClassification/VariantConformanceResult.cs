namespace valdetor.BlockViews.VariantClassification
{
	/// <summary>
	/// Result of checking if a variant may be Good based on conformance.
	/// </summary>
	public enum VariantConformanceResult
	{
		/// <summary>
		/// Conformance has not been checked for this variant.
		/// </summary>
		NotChecked,

		/// <summary>
		/// Variant fits the Good process model.
		/// </summary>
		Fits,

		/// <summary>
		/// Variant does NOT fit the Good process model.
		/// </summary>
		Fails,

		/// <summary>
		/// Variant has multiple activity owners (needs manual review).
		/// </summary>
		Conflict
	}
}
