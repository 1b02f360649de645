namespace valdetor.BlockViews.CommonViews.Process
{
	/// <summary>
	/// Stopped is 0, so a new state value means not running.
	/// </summary>
	public enum FlowSimulationState
	{
		/// <summary>
		/// Flow simulation is not running
		/// </summary>
		Stopped,

		/// <summary>
		/// Flow simulation is running
		/// </summary>
		Playing,

		/// <summary>
		/// Flow simulation has completed
		/// </summary>
		Completed
	}
}
