using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A notebook of blocks within an enrichment, placed by NotebookOrder.
/// </summary>
public class TblEnrichmentNotebook
{
    public Guid EnrichmentNotebookId { get; set; }

    public Guid EnrichmentId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public int? NotebookType { get; set; }

    /// <summary>
    /// A decimal order allows a notebook to be inserted between two others without renumbering.
    /// </summary>
    public decimal NotebookOrder { get; set; }

    /// <summary>
    /// Marks notebooks that the engine created rather than a user.
    /// </summary>
    public bool EngineGenerated { get; set; }

    /// <summary>
    /// if the block has been duplicated from another block, this is the original block id
    /// (self reference)
    /// </summary>
    public Guid? CopiedFromId { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }
}
