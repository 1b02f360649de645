using valdetor.Engine.Model.Super;

namespace valdetor.Studio.Shared.Pages.Dataset;

/// <summary>
/// Contains the results of processing and loading event log data.
/// Used to communicate success/failure state and provide validation messages back to the upload dialog.
/// </summary>
public class LoadedDataResults
{
    /// <summary>
    /// Constructor that initializes message lists.
    /// </summary>
    /// <param name="errorList">Initial list of error messages (can be null)</param>
    /// <param name="warningList">Initial list of warning messages (can be null)</param>
    public LoadedDataResults(List<string> errorList, List<string> warningList)
    {
        // Fresh lists are always created, so the caller's lists are copied rather than shared, and
        // null arguments yield empty lists.
        this.ErrorMessageList = new List<string>();
        if (errorList != null)
        {
            this.ErrorMessageList.AddRange(errorList);
        }

        this.WarningMessageList = new List<string>();
        if (warningList != null)
        {
            this.WarningMessageList.AddRange(warningList);
        }
    }

    /// <summary>
    /// Gets or sets the dataset record.
    /// </summary>
    public valdetor.DatabaseRepository.Models.TblDataset Dataset { get; set; }

    /// <summary>
    /// Gets or sets the file path of the uploaded dataset.
    /// </summary>
    public string FilePath { get; set; }

    /// <summary>
    /// Rows that failed validation during ingestion (empty if none).
    /// </summary>
    public SuperRow[] InvalidRows { get; set; } = Array.Empty<SuperRow>();

    /// <summary>
    /// Gets the list of error messages encountered during log loading.
    /// </summary>
    public List<string> ErrorMessageList { get; }

    /// <summary>
    /// Gets the list of warning messages from the log loading process.
    /// </summary>
    public List<string> WarningMessageList { get; }

    /// <summary>
    /// Gets whether there are any errors.
    /// </summary>
    public bool HasError => this.ErrorMessageList.Count > 0;

    /// <summary>
    /// Gets the loaded event log (if successful).
    /// </summary>
    public SuperLog Log { get; internal set; }

    /// <summary>
    /// Gets or sets whether the results were produced in demo mode.
    /// </summary>
    public bool DemoMode { get; set; }

    /// <summary>
    /// Gets or sets the maximum allowed cases for current tenant.
    /// </summary>
    public int MaxAllowedCases { get; internal set; }

    /// <summary>
    /// Gets or sets the original case count before any reduction.
    /// </summary>
    public int OriginalCaseCount { get; internal set; }

    /// <summary>
    /// Gets whether case count was reduced to fit tenant limits.
    /// </summary>
    public bool CaseCountWasReduced { get; internal set; }

    /// <summary>
    /// Gets the final event log (reduced if necessary).
    /// </summary>
    public SuperLog FinalLog { get; internal set; }
}
