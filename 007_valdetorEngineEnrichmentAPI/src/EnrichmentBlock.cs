namespace valdetor.Engine.EnrichmentAPI;

using System;


//**********************************************************************************************
/// <summary>
/// An operator block that is designed to enrich a valdetorEnrichment object by creating additional
/// columns of data that can be consumed by valdetor studio SQL predicates. 
/// 
/// Right now two of these block types are defined. An Event Column Operator. The Event Column
/// Operator will create an new virtual field on the event log in the valdetorEnrichment object
/// that can be used as any other virtual field. However, this virtual field is calculated once
/// and the saved on the cached data object so that it doesn't need to be calculated in future
/// calls. This is a big performance advantage over normal calculations that need to be run 
/// against each filtered dataset.
/// 
/// The second operator is the Machine Learning Field Creator. This operator will run a machine
/// learning training on all of the event log prior to any filtering, and then create two columns
/// of data in the valdetorEnrichment object. The model file which will be saved on disk, and then
/// the model result column, which is added to the cached log, so that it can be used in filtering
/// with a SQL pedicate against any column in the log. The effect is that the Python based machine
/// learning algorithm can now be pulled into valdetor studio using these virtual fields. The user
/// can specify which columns the Machine Learning Operator should use, and will create a new model
/// and column for each operator that is added to the system.
/// </summary>
public class EnrichmentBlock
{
    /// <summary>
    /// Parameterless constructor used when a block is built property by property. It leaves
    /// EnrichmentBlockId null and Operator unset, so calling Execute before assigning Operator
    /// throws.
    /// </summary>
    public EnrichmentBlock() { }

    /// <summary>
    /// Initializes a new instance of an enrichment block.  This instance will do nothing until
    /// it's execute function is called
    /// </summary>
    /// <param name="newOperator">The operactor to be used when executing this function.</param>
    public EnrichmentBlock(IEnrichmentOperator newOperator)
    {
        // Each block built from an operator gets a fresh id, even if that operator is already used
        // by another block.
        EnrichmentBlockId = Guid.NewGuid();
        // The constructor dereferences newOperator on the next line, so a null operator throws
        // NullReferenceException here, not ArgumentNullException.
        Operator = newOperator;
        // OperatorName is copied once at construction. If Operator is replaced later, this name is
        // not updated, and DisableBlocksByOperator matches on this copied name.
        OperatorName = newOperator.OperatorName;
    }

    /// <summary>
    /// An optional title to be associated with this enrichment.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// An optional description to be associated with this enrichment.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// The database unique global identifier if this block has been saved to the database and
    /// </summary>
    public Guid? EnrichmentBlockId { get; set; }

    /// <summary>
    /// The name of the operator this block calls when it is executed.
    /// </summary>
    public string OperatorName { get; set; }

    /// <summary>
    /// The numeric type of the operator.
    /// </summary>
    public int OperatorType { get; set; }

    /// <summary>
    /// The order in which this block should be executed in relation to other blocks.
    /// </summary>
    public decimal Order { get; set; }

    /// <summary>
    /// The JSON serialized settings assocated with this enrichment. Blocks will be unique in their storage space.
    /// </summary>
    public string OperatorSettings { get; set; }

    /// <summary>
    /// The date and time this enrichment block was created.
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// The user that created this enrichment block.
    /// </summary>
    public Guid? CreatedBy { get; set; }

    /// <summary>
    /// The date and time this enrichment block was last modified.
    /// </summary>
    public DateTime? DateModified { get; set; }

    /// <summary>
    /// The user that modified this enrichment block.
    /// </summary>
    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// The operator object called when this enrichment block is executed.
    /// </summary>
    public IEnrichmentOperator Operator { get; set; }

    /// <summary>
    /// True if the title should be automatically updated to match the operator name. 
    /// </summary>
    public bool AutoTitle { get; set; }

    /// <summary>
    /// True if this enrichment block has been disabled from running.
    /// </summary>
    public bool IsDisabled { get; set; }

    /// <summary>
    /// The status of the last time this Enrichment Block was executed.
    /// </summary>
    public string LastExecutionStatus { get; set; }

    /// <summary>
    /// The last error message from executing this function, if any.
    /// </summary>
    public string LastErrorMessage { get; set; }

    /// <summary>
    /// The last time this enrichment was executed.
    /// </summary>
    public DateTime? LastExecuted { get; set; }

    /// <summary>
    /// Execute is called when an instance of this block is called in an enrichment.
    /// </summary>
    /// <param name="log">The event log to be modified by this enrichment.</param>
    /// <param name="enrichmentBlockId">The enrichment block Id that was executed.</param>
    /// <param name="executionSettings">The settings that are available for execution purposes.</param>
    /// <exception cref="ArgumentNullException">Exception thrown when the operator is null</exception>
    /// <returns></returns>
    public valdetor.Engine.Model.Super.SuperLog Execute (
        valdetor.Engine.Model.Super.SuperLog log,
        Guid enrichmentBlockId,
        EnrichmentExecutionSettings executionSettings)
    {
        // Blocks loaded from storage may carry only OperatorName and OperatorSettings. Execute
        // needs a live operator and throws if none has been attached.
        ArgumentNullException.ThrowIfNull(Operator);

        // The block does not check IsDisabled or record timing or results. The notebook calling
        // this method has to do that.
        var logResult = Operator.Execute (log, enrichmentBlockId, executionSettings);

        // Returns whatever log the operator produces, which may be a different instance from the
        // one passed in. Callers must continue with the returned log.
        return logResult;
    }
}
