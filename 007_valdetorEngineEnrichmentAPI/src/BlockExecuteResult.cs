namespace valdetor.Engine.EnrichmentAPI;

using System;
using System.Text;

/// <summary>
/// Result of running one enrichment block. Success and failure are not stored; they are derived
/// from ErrorText and Ex, so setting either one marks the result as failed.
/// </summary>
public class BlockExecuteResult
{
    /// <summary>
    /// The elapsed time in milliseconds for executing this result
    /// </summary>
    public long ElapsedMilliseconds { get; internal set; }

    /// <summary>
    /// Gets the timing information for the execution
    /// </summary>
    /// <returns>the timing information as a string</returns>
    public string GetTiminingText ()
    {
        // A warning does not make the result fail. Only error text or an exception does.
        if (Success)
        {
            // Unlike GetInfoText, this line includes the elapsed milliseconds, which GetTimingText
            // collects into the timing report.
            var returnValue = $"Success - {NotebookName} - {BlockTitle}({OperatorName}): - {ElapsedMilliseconds} ms";
            if (HasWarning)
                returnValue += "\nWarning: " + WarningText;
            return returnValue;
        }

        // The failure line leaves out the notebook name and the timing. It carries the combined
        // error text, which can contain a full exception dump.
        return $"Error - {BlockTitle}({OperatorName})\n{CombinedErrorText}";
    }

    /// <summary>
    /// Gets the summary information for the execution
    /// </summary>
    /// <returns>the summary information as a string</returns>
    public string GetInfoText()
    {
        if (Success)
        {
            var returnValue = $"Success - {NotebookName} - {BlockTitle}({OperatorName})";
            if (HasWarning)
                returnValue += "\nWarning: " + WarningText;
            return returnValue;
        }

        return $"Error - {BlockTitle}({OperatorName})\n{CombinedErrorText}";
    }

    /// <summary>
    /// The exception that was generated
    /// </summary>
    public Exception Ex { get; internal set; }

    /// <summary>
    /// Error text set by the runner. It is separate from Ex, and CombinedErrorText joins the two.
    /// </summary>
    public string ErrorText { get; internal set; }

    /// <summary>
    /// The warning text associated with the log
    /// </summary>
    public string WarningText { get; set; }

    /// <summary>
    /// Gets the combined error
    /// </summary>
    /// <returns>the combined error</returns>
    public string CombinedErrorText
    {
        get
        {
            // ErrorText comes first and then the exception's ToString, each on its own line. For
            // example, "bad column" plus an exception gives two lines.
            var returnValue = new StringBuilder();
            if (ErrorText != null)
                returnValue.AppendLine(ErrorText);
            if (Ex != null)
                returnValue.AppendLine($"{Ex}");

            // Returns null rather than an empty string. HasError and Success compare against null,
            // so an empty string here would count as a failure.
            if (returnValue.Length == 0)
                return null;
            return returnValue.ToString();
        }
    }

    /// <summary>
    /// Determines if there is a warning associated with the execution context
    /// </summary>
    public bool HasWarning => WarningText != null;

    /// <summary>
    /// Gets if there is an error associated with the log.
    /// </summary>
    public bool HasError => CombinedErrorText != null;

    /// <summary>
    /// Gets if the execution of the log was successful
    /// </summary>
    public bool Success => CombinedErrorText == null;

    /// <summary>
    /// Meta data about the execution of this block
    /// </summary>
    public string OutputText { get; set; }

    /// <summary>
    /// The EnrichmentBlock Id for this execution.
    /// </summary>
    public Guid EnrichmentBlockId { get; set; }

    /// <summary>
    /// The name of the operator for this enrichment execution.
    /// </summary>
    public string OperatorName { get; set; }

    /// <summary>
    /// The title assigned to this enrichment block
    /// </summary>
    public string BlockTitle { get; set; }

    /// <summary>
    /// The notebook Id that was executed
    /// </summary>
    public Guid EnrichmentNotebookId { get; set; }

    /// <summary>
    /// The name of this notebook
    /// </summary>
    public string NotebookName { get; set; }
}
