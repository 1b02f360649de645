namespace valdetor.Engine.FilterAndCalculator
{
	/// <summary>
	/// The severity level a calculator block reports with its displayed result.
	/// </summary>
	public enum BlockResultTypeEnum
	{
		/// <summary>
		/// Numbering starts at 1, so a default value of 0 is no severity.
		/// </summary>
		Success = 1,
		Warning = 2,
		Error = 3
	}
}
