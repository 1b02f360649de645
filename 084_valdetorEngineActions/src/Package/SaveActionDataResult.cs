using System.Collections.Generic;

namespace valdetor.Engine.Actions.Package;

/// <summary>
/// What NotebookPackageHelper.SaveActionData wrote: the package folder, its ActionExecutionInfo
/// and the folder where the execution zips go. Success is false with ErrorMessage set when the
/// package could not be written.
/// </summary>
public class SaveActionDataResult
{
	public bool Success { get; set; }

	public string ErrorMessage { get; set; }

	public List<string> Warnings { get; } = new List<string>();

	/// <summary>
	/// Blocks whose data could not be written; they are left out of the package.
	/// </summary>
	public int SkippedBlocks { get; set; }

	/// <summary>
	/// The package folder: ActionExecutionInfo.json and Notebooks/{NotebookId}/Blocks/{BlockId}.
	/// </summary>
	public string WorkingDir { get; set; }

	/// <summary>
	/// The folder a script runs in; the package folder, whose ActionExecutionInfo.json the Python
	/// prelude opens by its relative name.
	/// </summary>
	public string WorkingDirectory => WorkingDir;

	/// <summary>
	/// Where the execution zips ({ExecutionId}.zip) are written.
	/// </summary>
	public string ActionExecutionsDir { get; set; }

	public ActionExecutionInfo ActionExecutionInfo { get; set; }
}
