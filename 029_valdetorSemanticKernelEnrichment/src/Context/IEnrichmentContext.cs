using System;
using System.Collections.Generic;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;

namespace valdetor.SemanticKernel.Enrichment.Context;

/// <summary>
/// Context interface providing access to data state for enrichment agent tools.
/// This allows agents to inspect data and modify the enrichment notebook.
/// </summary>
public interface IEnrichmentContext
{
    /// <summary>
    /// The enrichment API instance.
    /// </summary>
    ValdetorEnrichment Enrichment { get; }

    /// <summary>
    /// The active enrichment notebook where operators are added.
    /// </summary>
    ValdetorEnrichmentNotebook ActiveNotebook { get; }

    /// <summary>
    /// The case view with the loaded data.
    /// </summary>
    SuperCaseView? CaseView { get; }

    /// <summary>
    /// The underlying log with all columns and data.
    /// </summary>
    SuperLog? Log { get; }

    /// <summary>
    /// Number of cases in the loaded data.
    /// </summary>
    int CaseCount { get; }

    /// <summary>
    /// Number of events in the loaded data.
    /// </summary>
    int EventCount { get; }

    /// <summary>
    /// Name of the dataset being enriched.
    /// </summary>
    string DatasetName { get; }

    /// <summary>
    /// Whether data is loaded and available.
    /// </summary>
    bool IsDataLoaded { get; }

    /// <summary>
    /// All blocks currently in the enrichment notebook.
    /// </summary>
    IReadOnlyList<EnrichmentBlock> Blocks { get; }

    /// <summary>
    /// Initialize the context with enrichment data.
    /// </summary>
    /// <param name="enrichment">The enrichment API instance.</param>
    /// <param name="notebook">The active notebook.</param>
    /// <param name="caseView">The case view with data.</param>
    /// <param name="datasetName">Name of the dataset.</param>
    void Initialize(
        ValdetorEnrichment enrichment,
        ValdetorEnrichmentNotebook notebook,
        SuperCaseView caseView,
        string datasetName);

    /// <summary>
    /// Add an enrichment operator to the notebook.
    /// This triggers the UI to update with the new block.
    /// </summary>
    /// <param name="op">The operator to add.</param>
    /// <param name="title">Optional custom title for the block.</param>
    /// <returns>The newly created block.</returns>
    EnrichmentBlock AddOperator(IEnrichmentOperator op, string? title = null);

    /// <summary>
    /// Remove a block from the notebook by its ID.
    /// </summary>
    /// <param name="blockId">The GUID of the block to remove.</param>
    /// <returns>True if the block was found and removed.</returns>
    bool RemoveBlock(Guid blockId);

    /// <summary>
    /// Remove a block by its position (1-based).
    /// </summary>
    /// <param name="position">1-based position number.</param>
    /// <returns>True if the block was found and removed.</returns>
    bool RemoveBlockByPosition(int position);

    /// <summary>
    /// Clear all blocks from the notebook.
    /// </summary>
    void ClearAllBlocks();

    /// <summary>
    /// Get a summary of the current state for agent context.
    /// </summary>
    /// <returns>A formatted string describing the current state.</returns>
    string GetStateSummary();

    /// <summary>
    /// Get available column names from the loaded data.
    /// </summary>
    /// <returns>Array of column names.</returns>
    string[] GetAvailableColumns();

    /// <summary>
    /// Get available activity names from the loaded data.
    /// </summary>
    /// <returns>Array of unique activity names.</returns>
    string[] GetAvailableActivities();

    /// <summary>
    /// Event raised when a block is added to the notebook.
    /// </summary>
    event Action<EnrichmentBlock> OnBlockAdded;

    /// <summary>
    /// Event raised when a block is removed from the notebook.
    /// </summary>
    event Action<Guid> OnBlockRemoved;

    /// <summary>
    /// Event raised when all blocks are cleared from the notebook.
    /// </summary>
    event Action OnBlocksCleared;
}
