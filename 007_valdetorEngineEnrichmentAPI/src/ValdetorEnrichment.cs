namespace valdetor.Engine.EnrichmentAPI;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

//**********************************************************************************************
/// <summary>
/// valdetorEnrichment is used to create an Enrichment object that can be published to a Process Mining
/// Project. This object contains a list of EnrichmentBlocks that will be executed when the Execute
/// function is called on the valdetorEnrichment object.
/// 
/// After being created and exected, this Enrichment object can be saved (called AddEnrichment) in 
/// the OriginalDataset class. This way the enrichment object will be executed every time that the editing
/// screen is loaded as well as any time that a SuperLog is loaded that has been original Dataset fully data mined
/// with user communtic data in the data mining log. This approach will allow future datasets to be enriched
/// as they are created by the users.
/// </summary>
public class ValdetorEnrichment
{
    /// <summary>
    /// An option property to contain a description of this enrichment
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// The unique identifier of the original dataset (as stored in the OriginalDataset) table
    /// </summary>
    public Guid OriginalDatasetId { get; set; }

    /// <summary>
    /// Optional information about the original event log that was used to create the enrichment
    /// </summary>
    public SuperLog OriginalEventLog { get; set; }

    /// <summary>
    /// Tracks the target dataset that this enrichment should be saved to.
    /// </summary>
    public Guid TargetDatasetId { get; set; }

    /// <summary>
    /// Optional name of the target dataset.
    /// </summary>
    public string TargetDatasetName { get; set; }

    /// <summary>
    /// The date of the creation of the loanEnrichment object gets created. This is not the date that it gets 
    /// added to the system.
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Optional field that track the user that created this enrichment object
    /// </summary>
    public Guid? CreatedByUserId { get; set; }

    /// <summary>
    /// Optional field that tracks the user Display name who created this enrichment object.
    /// </summary>
    public string CreatedByUserDisplayName { get; set; }

    /// <summary>
    /// Optional field for storing the date this enrichment object was last modified.
    /// </summary>
    public DateTime? DateModified { get; set; }

    /// <summary>
    /// Optional field for storing the user Id that modified this enrichment object.
    /// </summary>
    public Guid? ModifiedByUserId { get; set; }

    /// <summary>
    /// Optional field for storing the display name of the user that last modified this enrichment object.
    /// </summary>
    public string ModifiedByUserDisplayName { get; set; }

    /// <summary>
    /// The name of this enrichment unique Id for this enrichment.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The Id of this enrichment
    /// </summary>
    public Guid EnrichmentId { get; init; }

    /// <summary>
    /// Parameterless constructor that leaves EnrichmentId as Guid.Empty. EnrichmentId is init-only,
    /// so it can only be set in an object initializer.
    /// </summary>
    public ValdetorEnrichment()
    { }

    /// <summary>
    /// Creates a new enrichment with a fresh id.
    /// </summary>
    public ValdetorEnrichment(string enrichmentName)
    {
        Name = enrichmentName;
        EnrichmentId = Guid.NewGuid();
    }

    /// <summary>
    /// The list of notebooks in this enrichment.
    /// </summary>
    public List<ValdetorEnrichmentNotebook> NotebookList { get; } = new ();

    /// <summary>
    /// ExecuteResults is where data is moved from the Execution Context object after the .Execute
    /// function is called. Since execution context can only hold the latest execution data, this property
    /// preserver the execution data after each execution is completed.
    /// </summary>
    public List<BlockExecuteResult> ExecuteResults { get; set; } = new ();

    /// <summary>
    /// Set at the end of every Execute or ExecuteAsync call, including runs where notebooks failed.
    /// </summary>
    public SuperLog LastExecutedLog { get; private set; }

    /// <summary>
    /// An empty result list counts as success, so a run with no notebooks reports Success. A
    /// notebook that threw leaves a failed result.
    /// </summary>
    public bool Success
    {
        get
        {
            foreach (var result in ExecuteResults)
                if (!result.Success)
                    return false;
            return true;
        }
    }

    public bool HasErrors
    {
        get
        {
            // Always the inverse of Success.
            return ExecuteResults.Any (r => !r.Success);
        }
    }

    public bool HasWarnings
    {
        get
        {
            // Warnings do not affect Success or HasErrors.
            return ExecuteResults.Any (r => r.HasWarning);
        }
    }

    /// <summary>
    /// Another name for HasErrors.
    /// </summary>
    public bool CompletedWithErrors => HasErrors;

    /// <summary>
    /// Takes a notebook object and adds it to the list of notebooks in this enrichment object.
    /// </summary>
    /// <param name="notebook">The notebook to be added to this enrichment.</param>
    /// <returns>The notebook that was added.</returns>
    public ValdetorEnrichmentNotebook AddNotebook (ValdetorEnrichmentNotebook notebook)
    {
        // Sets the back-reference before adding. A notebook added to two enrichments keeps only
        // the last owner.
        notebook.Enrichment = this;
        // The order is always recalculated to place the notebook last, so any NotebookOrder set on
        // it beforehand is overwritten.
        notebook.NotebookOrder = SuperListOrdering.AddLast (NotebookList.Select (x => x.NotebookOrder));
        NotebookList.Add (notebook);
        return notebook;
    }

    /// <summary>
    /// Finds a named notebook in the current enrichment.
    /// </summary>
    /// <param name="notebookName">The name of the notebook to be looked for.</param>
    /// <returns>The notebook that was found, if it was found. If not, it returns null.</returns>
    public ValdetorEnrichmentNotebook FindNotebook (string notebookName)
    {
        // Matching is ordinal and case-sensitive, and the first match wins if names are
        // duplicated.
        return NotebookList.FirstOrDefault (p => p.Name == notebookName);
    }

    /// <summary>
    /// Sets <see cref="EnrichmentBlock.IsDisabled"/> = true on every block in this
    /// enrichment whose <see cref="EnrichmentBlock.OperatorName"/> matches the given value
    /// (ordinal, case-sensitive). Used by the dataset-reset sweep to turn off the
    /// "Create Process Predicates" block that writes the Dataset_BaseColumns /
    /// Dataset_BaseVirtualColumns / Dataset_TriggersColumns tables — once those tables
    /// are dropped, re-running the block is expensive and unwanted, so the user has to
    /// explicitly re-enable it. Blocks already disabled are skipped (no log noise / no
    /// counter inflation).
    /// </summary>
    /// <param name="operatorName">The operator class name to disable, e.g.
    /// <c>"CreateProcessPredicatesOperator"</c>.</param>
    /// <returns>The number of blocks whose <see cref="EnrichmentBlock.IsDisabled"/> flag
    /// transitioned from false to true. Already-disabled matches are not counted.</returns>
    public int DisableBlocksByOperator (string operatorName)
    {
        // A null or blank name is rejected; otherwise it could match blocks whose OperatorName is
        // unset.
        ArgumentException.ThrowIfNullOrWhiteSpace(operatorName);
        var disabled = 0;
        // Only the IsDisabled flag is changed. Saving the change is left to the caller.
        foreach (var notebook in NotebookList)
            foreach (var block in notebook.Blocks)
                if (string.Equals(block.OperatorName, operatorName, StringComparison.Ordinal)
                    && !block.IsDisabled)
                {
                    block.IsDisabled = true;
                    disabled++;
                }
        return disabled;
    }

    /// <summary>
    /// Executes an enrichment as an async operation
    /// </summary>
    /// <param name="log"></param>
    /// <param name="executionSettings"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>The log that has been enriched based on the Enrichment calculations.</returns>
    public async Task<SuperLog> ExecuteAsync (SuperLog log, EnrichmentExecutionSettings executionSettings, CancellationToken cancellationToken)
    {
        // Results from the previous run are dropped, so ExecuteResults only ever describes the
        // latest run.
        ExecuteResults.Clear ();

        // Sorts a copy, so NotebookList keeps its insertion order. With equal orders, OrderBy is
        // stable, so insertion order decides.
        var sortedList = NotebookList.OrderBy (p => p.NotebookOrder).ToList ();

        foreach (var notebook in sortedList)
        {
            try
            {
                // Each notebook receives the log returned by the previous notebook, so the order
                // of steps determines which columns later notebooks can see.
                log = await notebook.ExecuteAsync (log, executionSettings, cancellationToken);

                // Results are only added after the notebook returns. If it throws, its results are
                // lost and a failed result carrying the exception stands in for them.
                this.ExecuteResults.AddRange (notebook.ExecuteResults);
            }
            catch (Exception ex)
            {
                // A failing notebook is logged and recorded as a failed result. The run carries on
                // with the log as it was before that notebook, unless cancellation was requested.
                Log.Error (ex, ex.Message);
                this.ExecuteResults.Add (new BlockExecuteResult { EnrichmentNotebookId = notebook.EnrichmentNotebookId, NotebookName = notebook.Name, Ex = ex });
                if (cancellationToken.IsCancellationRequested)
                    break;
            }
        }

        LastExecutedLog = log;

        return log;
    }

    /// <summary>
    /// Executes an valdetorEnrichment object on a SuperLog
    /// </summary>
    /// <param name="log">The SuperLog containing data to be enriched.</param>
    /// <param name="executionSettings">The execution context for this execution.</param>
    /// <returns>The enriched log</returns>
    public SuperLog Execute (SuperLog log, EnrichmentExecutionSettings executionSettings, CancellationToken cancellationToken = default(CancellationToken) )
    {
        // This value is never read.
        var workId = Guid.NewGuid();

        ExecuteResults.Clear ();

        // Same ordering rules as ExecuteAsync. The cancellation token is not passed on to the
        // notebooks.
        var sortedList = NotebookList.OrderBy (p => p.NotebookOrder).ToList ();

        foreach (var notebook in sortedList)
            try
            {
                // Each notebook's output log becomes the next notebook's input.
                log = notebook.Execute (log, executionSettings);

                this.ExecuteResults.AddRange (notebook.ExecuteResults);
            }
            catch (Exception ex)
            {
                // As in ExecuteAsync, an exception goes to the log and is recorded as a failed
                // result, and the run continues with the previous log.
                Log.Error (ex, ex.Message);
                this.ExecuteResults.Add (new BlockExecuteResult { EnrichmentNotebookId = notebook.EnrichmentNotebookId, NotebookName = notebook.Name, Ex = ex });
            }

        LastExecutedLog = log;

        return log;
    }

    /// <summary>
    /// Generates a timings report from the current execution context
    /// </summary>
    /// <returns></returns>
    public string GetTimingText ()
    {
        // One line per recorded result, in execution order.
        var returnValue = new StringBuilder();

        foreach (var result in ExecuteResults)
            returnValue.AppendLine (result.GetTiminingText());

        return returnValue.ToString ();
    }

    /// <summary>
    /// Generates a report of any errors of warnings that are stored in the execution context.
    /// </summary>
    /// <returns></returns>
    public string GetErrorText ()
    {
        var returnValue = new StringBuilder();

        // Collects only ErrorText. Exceptions stored in Ex are left out, so a result can be failed
        // and still add nothing here.
        foreach (var result in ExecuteResults)
            if (result.ErrorText != null)
                returnValue.AppendLine (result.ErrorText);

        // Returns null rather than an empty string when there are no error texts.
        if (returnValue.Length == 0)
            return null;

        return returnValue.ToString ();
    }

    /// <summary>
    /// Gets the output data from the execution context.
    /// </summary>
    /// <returns></returns>
    public string GetOutputText ()
    {
        var returnValue = new StringBuilder();

        // Results with no output are skipped completely, including failed ones.
        foreach (var result in ExecuteResults)
            if (result.OutputText != null)
            {
                returnValue.AppendLine (result.GetInfoText());
                returnValue.AppendLine ("---------------------------------------------------------------------------------------------");
                returnValue.AppendLine (result.OutputText);
                returnValue.AppendLine ("---------------------------------------------------------------------------------------------");
                returnValue.AppendLine();
            }

        // Returns null when no result produced output.
        if (returnValue.Length == 0)
            return null;

        return returnValue.ToString ();
    }

    /// <summary>
    /// Gets the number of results that were recorded in the execution context
    /// </summary>
    public int ExecuteCount => ExecuteResults.Count ();

    /// <summary>
    /// Gets the number of results where the execution did not complete successfully.
    /// </summary>
    public int ExecuteFailedCount => ExecuteResults.Where (p => !p.Success).Count ();
}
