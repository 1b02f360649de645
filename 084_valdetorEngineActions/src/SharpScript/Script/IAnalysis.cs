using System;

namespace valdetor.Engine.Actions.SharpScript.Script
{
	/// <summary>
	/// Definition fo the interface that is used to implement scripts that will run within the valdetor studio
	/// </summary>
	public interface IAnalysis
	{
		/// <summary>
		/// The name of the analysis
		/// </summary>
		string AnalysisName { get ; }

		/// <summary>
		/// The ID of the analysis
		/// </summary>
		Guid AnalysisId { get ; }

		/// <summary>
		/// the Notebook that we are running in
		/// </summary>
		INotebook Notebook { get ; }

		/// <summary>
		/// The Investigation that represents the big picture context
		/// </summary>
		IInvestigation Investigation { get ; }

		/// <summary>
		/// Get the entire MCL of the notebook that we are running within. Required for dynamic script building
		/// </summary>
		/// <returns></returns>
		string GetMcl () ;

	}
}
