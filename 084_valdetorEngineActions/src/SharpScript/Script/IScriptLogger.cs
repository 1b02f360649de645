using System;

namespace valdetor.Engine.Actions.SharpScript.Script
{
	/// <summary>
	/// Interface that supports loging of the custom script into the Valdetor script log stream
	/// </summary>
	public interface IScriptLogger
	{
		/// <summary>
		/// Error logging that will report an exception into the script log
		/// </summary>
		/// <param name="ex"></param>
		void Error ( Exception ex ) ;

		/// <summary>
		/// Error logging that will report a custom error message into the script log file
		/// </summary>
		/// <param name="errorMessage"></param>
		void Error ( string errorMessage ) ;

		/// <summary>
		/// Information logging that will report a custom information message into the script log
		/// </summary>
		/// <param name="message"></param>
		void Information ( string message ) ;
	}
}
