namespace valdetor.Engine.IO.Parquet;

/// <summary>
/// Has no setter for the error, so an instance only ever reports success; failures in the case
/// export surface as thrown exceptions.
/// </summary>
public class ExportedCaseResult
{
	/// <summary>
	/// Exception thrown during processing, if Success is false then this might have the exception
	/// </summary>
	public Exception? Ex{ get; private set; }

	/// <summary>
	/// If no success, this will have an error message
	/// </summary>
	public string? ErrorMessage { get; private set; }

	/// <summary>
	/// If true, the result was completly successfull
	/// </summary>
	public bool Success => ErrorMessage == null;
}
