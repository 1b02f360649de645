namespace valdetor.Engine.IO.Parquet;

public class ExportedEventResult
{
	/// <summary>
	/// Exception thrown during processing, if Success is false then this might have the exception
	/// </summary>
	public Exception? Ex { get; private set; }

	/// <summary>
	/// If no success, this will have an error message
	/// </summary>
	public string? ErrorMessage { get; private set; }

	/// <summary>
	/// If true, the result was completly successfull
	/// </summary>
	public bool Success => ErrorMessage == null;

	/// <summary>
	/// Key is the index into the Event array for that row
	/// </summary>
	public Dictionary<int, ExportedEventRow>? EventRowDictionary { get; set; }

	/// <summary>
	/// Set only after the event file is fully written and closed; stays false when there were no
	/// event columns to export or writing failed.
	/// </summary>
	public bool EventTableSaved {get;internal set;}

	/// <summary>
	/// Returns the same instance so a catch block can record the failure and return in one
	/// expression.
	/// </summary>
	public ExportedEventResult SetException(Exception ex, string errorMessage)
	{
		Ex = ex;
		ErrorMessage = errorMessage;
		return this;
	}

}
