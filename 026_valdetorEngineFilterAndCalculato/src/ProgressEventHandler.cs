namespace valdetor.Engine.FilterAndCalculator
{
	/// <summary>
	/// Delegate ProgressEventHandler
	/// </summary>
	/// <param name="percent">The percent.</param>
	/// <param name="cancel">if set to <c>true</c> [cancel].</param>
	/// <param name="data">The data.</param>
	public delegate void ProgressEventHandler (double percent, bool cancel, object data);
}
