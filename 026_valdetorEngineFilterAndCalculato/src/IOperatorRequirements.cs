namespace valdetor.Engine.FilterAndCalculator
{
	/// <summary>
	/// Interface IOperatorRequirements
	/// </summary>
	public interface IOperatorRequirements
	{
		/// <summary>
		/// Gets the required attributes.
		/// </summary>
		/// <value>The required attributes.</value>
		string[] RequiredAttributes { get; }

		/// <summary>
		/// Gets the required activities.
		/// </summary>
		/// <value>The required activities.</value>
		string[] RequiredActivities { get; }
	}
}
