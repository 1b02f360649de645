namespace valdetor.Engine.FilterAndCalculator.Filter.Date
{
	/// <summary>
	/// Enum TimeDirectionEnum
	/// </summary>
	public enum TimeDirectionEnum
	{
		/// <summary>
		/// The past
		/// </summary>
		Past = 1,
		/// <summary>
		/// The future
		/// </summary>
		Future = 2
	}
}
