/*
 * Pairs the case-table and event-table export results; Success is true only when both parts report
 * success, and both are fixed at construction.
 */
namespace valdetor.Engine.IO.Parquet;

public class CaseViewExportedToParquetResult
{
	public bool Success => CaseResult.Success && EventResult.Success;

	public CaseViewExportedToParquetResult(ExportedCaseResult caseResult, 
		ExportedEventResult eventResult)
	{
		CaseResult = caseResult;
		EventResult = eventResult;
	}

	public ExportedCaseResult CaseResult { get; private set; }
	public ExportedEventResult EventResult { get; private set; }

}
