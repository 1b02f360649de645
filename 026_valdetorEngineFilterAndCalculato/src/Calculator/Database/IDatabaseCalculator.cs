namespace valdetor.Engine.FilterAndCalculator.Calculator.Database
{
	/// <summary>
	/// Interface IDatabaseCalculator
	/// </summary>
	public interface IDatabaseCalculator
	{
		/// <summary>
		/// Sets the database calculator information.
		/// </summary>
		/// <param name="information">The information.</param>
		void SetDatabaseCalculatorInformation (DatabaseCalculatorInformation information);
	}
}
