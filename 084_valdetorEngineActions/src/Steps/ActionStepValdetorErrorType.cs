using System;

namespace valdetor.Engine.Actions.Steps
{
	/// <summary>
	/// The different types of error that can trigger a valdetor error block step
	/// </summary>
	public enum ActionStepValdetorErrorType
	{
		/// <summary>
		/// Unknown error type
		/// </summary>
		Unknown = 0 ,
		/// <summary>
		/// UnhandledException - thrown because a normal exception did not include an analysis
		/// </summary>
		UnhandledException = 1 ,

		/// <summary>
		/// LoggedException - an Exception that has been logged by the developer, but not included in the analysis block
		/// </summary>
		LoggedException = 2 ,

		/// <summary>
		/// LoggedError - an error that has a message that was reported by the user, but not included in the analysis block
		/// </summary>
		LoggedError = 3 ,

		/// <summary>
		/// Disabled - the step does nothing and reports no error
		/// </summary>
		Disabled = 4
	}
}
