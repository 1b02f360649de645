namespace valdetor.BlockViews.VariantClassification
{
	/// <summary>
	/// Represents the user's selection for a variant.
	/// </summary>
	public enum VariantUserSelection
	{
		/// <summary>
		/// No user selection made.
		/// </summary>
		None,

		/// <summary>
		/// User clicked "Good" - variant is marked as acceptable.
		/// </summary>
		MarkedGood,

		/// <summary>
		/// User clicked "Bad" - variant and all higher variants are marked as Bad.
		/// </summary>
		MarkedBad
	}
}
