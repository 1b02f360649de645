using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One operator step in an enrichment notebook; blocks run in BlockOrder sequence.
/// </summary>
public class TblEnrichmentBlock
{
    public Guid EnrichmentBlockId { get; set; }

    public Guid EnrichmentNotebookId { get; set; }

    /// <summary>
    /// A decimal order lets a block be inserted between two others, for example 2.5, without
    /// renumbering.
    /// </summary>
    public decimal BlockOrder { get; set; }

    public string OperatorName { get; set; }

    /// <summary>
    /// UI title run when the block model was created
    /// </summary>
    public string Title { get; set; }

    public string Description { get; set; }

    public int OperatorType { get; set; }

    public string GroupName { get; set; }

    /// <summary>
    /// Serialized operator settings; their shape can change between versions, which Version tracks.
    /// </summary>
    public string OperatorSettings { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid? CreatedBy { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// Used for CyraNex Control, tracking the block serialization version created
    /// </summary>
    public int? Version { get; set; }

    /// <summary>
    /// if the block has been duplicated from another block, this is the original block id
    /// (self reference)
    /// </summary>
    public Guid? CopiedFromId { get; set; }

    /// <summary>
    /// Links to the trained model when the operator is an ML block.
    /// </summary>
    public Guid? EnrichmentModelId { get; set; }

    /// <summary>
    /// Disabled blocks keep their place in the order.
    /// </summary>
    public bool IsDisabled { get; set; }

    public string LastExecutionStatus { get; set; }

    public string LastErrorMessage { get; set; }

    public DateTime? LastExecuted { get; set; }

    public string MlTrainingState { get; set; }
}
