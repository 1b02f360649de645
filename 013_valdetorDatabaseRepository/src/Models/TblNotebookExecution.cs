using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblNotebookExecution table in the Azure Sql Database.
/// This is used to store the base knowledge and other overall results, but a compressed and seperate table to avoid impacting performance of the overall notebook.
/// </summary>
public partial class TblNotebookExecution
{
    /// <summary>
    /// NotebookId is both the key and the link to the notebook, so there is at most one execution
    /// row per notebook.
    /// </summary>
    public Guid NotebookId { get; set; }
    public string BaseKnowledge { get; set; }
    public string OutputData { get; set; }
    public DateTime DateUpdated { get; set; }
    
    public virtual TblNotebook Notebook { get; set; }
    
    #region Nullable Members
    
    /// <summary>
    /// These statistics are nullable because a run may not record them.
    /// </summary>
    public int? ExecutionDurationMs { get; set; }
    public int? BaseKnowledgeLength { get; set; }
    public int? SectionCount { get; set; }
    public int? EstimatedTokens { get; set; }
    public int? ActualTokens { get; set; }
    
    #endregion
}
