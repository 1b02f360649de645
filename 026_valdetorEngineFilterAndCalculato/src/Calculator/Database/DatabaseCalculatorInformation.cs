using System;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Database
{
	/// <summary>
	/// Where a database calculator reads from: the connection string and the notebook it runs in.
	/// </summary>
	public class DatabaseCalculatorInformation
	{
		public string DatabaseConnectionString { get; set; }

		public Guid? NoteBookId { get; set; }
	}
}
