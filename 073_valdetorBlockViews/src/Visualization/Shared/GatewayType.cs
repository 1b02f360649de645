namespace valdetor.BlockViews.Visualization.Shared
{
	/// <summary>
	/// Types of gateways in BPMN-style models.
	/// </summary>
	public enum GatewayType
	{
		/// <summary>
		/// Exclusive gateway (XOR) - represents a choice between mutually exclusive paths.
		/// </summary>
		Exclusive,

		/// <summary>
		/// Parallel gateway (AND) - represents a split or join of parallel paths.
		/// </summary>
		Parallel
	}
}
