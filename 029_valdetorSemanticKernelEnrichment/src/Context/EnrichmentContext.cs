using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;

namespace valdetor.SemanticKernel.Enrichment.Context;

/// <summary>
/// Shared context for all enrichment agents providing access to the enrichment session,
/// current notebook, and case data. Handles state management between user messages.
/// This is the core abstraction that all specialized agents use to interact with
/// the valdetor enrichment engine state.
/// </summary>
public class EnrichmentContext : IEnrichmentContext
{
	private string _datasetName = "";

	private ValdetorEnrichment? _enrichment;
	private ValdetorEnrichmentNotebook? _notebook;
	private SuperCaseView? _caseView;

	/// <inheritdoc />
	public event Action<EnrichmentBlock>? OnBlockAdded;

	/// <inheritdoc />
	public event Action<Guid>? OnBlockRemoved;

	/// <inheritdoc />
	public event Action? OnBlocksCleared;

	/// <inheritdoc />
	public ValdetorEnrichment? Enrichment => _enrichment;

	/// <inheritdoc />
	public ValdetorEnrichmentNotebook? ActiveNotebook => _notebook;

	/// <inheritdoc />
	public SuperCaseView? CaseView => _caseView;

	/// <inheritdoc />
	public SuperLog? Log => _caseView?.Log;

	/// <inheritdoc />
	public int CaseCount => _caseView?.Rows?.Count ?? 0;

	/// <inheritdoc />
	public int EventCount => _caseView?.GetEventCount() ?? 0;

	/// <inheritdoc />
	public string DatasetName => _datasetName;

	/// <inheritdoc />
	public bool IsDataLoaded => _caseView != null && _notebook != null;

	/// <inheritdoc />
	public IReadOnlyList<EnrichmentBlock> Blocks => _notebook?.Blocks
		?? new List<EnrichmentBlock>();

	/// <summary>
	/// Initializes the enrichment context with a loaded enrichment session.
	/// </summary>
	/// <param name="enrichment">The loaded valdetor enrichment session.</param>
	/// <param name="notebook">The notebook (enrichment pipeline) for this session.</param>
	/// <param name="caseView">The case data with access to all variables.</param>
	/// <param name="datasetName">The name of the loaded dataset.</param>
	public void Initialize(
		ValdetorEnrichment enrichment,
		ValdetorEnrichmentNotebook notebook,
		SuperCaseView caseView,
		string datasetName)
	{
		// Replaces any earlier session without raising events, so block subscribers are not told
		// that the block list changed.
		_enrichment = enrichment;
		_notebook = notebook;
		_caseView = caseView;
		_datasetName = datasetName;
	}

	/// <inheritdoc />
	public EnrichmentBlock AddOperator(IEnrichmentOperator op, string? title = null)
	{
		if (_notebook == null)
		{
			throw new InvalidOperationException("No active notebook. Initialize state first.");
		}

		// AddNewOperator appends the block to the notebook before it is titled, so OnBlockAdded
		// subscribers see the final title and AutoTitle flag.
		var block = _notebook.AddNewOperator(op);
		block.Title = title ?? op.OperatorName;
		// AutoTitle is true when no title was given, including an empty string, so the operator
		// name stays in place as a default title.
		block.AutoTitle = string.IsNullOrEmpty(title);
		OnBlockAdded?.Invoke(block);
		return block;
	}

	/// <inheritdoc />
	public bool RemoveBlock(Guid blockId)
	{
		if (_notebook == null)
		{
			return false;
		}

		var block = _notebook.Blocks.FirstOrDefault(b => b.EnrichmentBlockId == blockId);
		if (block == null)
		{
			return false;
		}

		_notebook.Remove(block);
		OnBlockRemoved?.Invoke(blockId);
		return true;
	}

	/// <inheritdoc />
	public bool RemoveBlockByPosition(int position)
	{
		if (_notebook == null)
		{
			return false;
		}

		// Positions are one-based, matching the [1], [2] numbering in GetStateSummary; 0,
		// negatives and values past the count return false.
		if (position < 1 || position > _notebook.Blocks.Count)
		{
			return false;
		}

		var block = _notebook.Blocks[position - 1];
		// Falls back to Guid.Empty when the block has no id; RemoveBlock then matches only a block
		// whose id equals Guid.Empty and returns false otherwise.
		return RemoveBlock(block.EnrichmentBlockId ?? Guid.Empty);
	}

	/// <inheritdoc />
	public void ClearAllBlocks()
	{
		if (_notebook == null)
		{
			return;
		}

		// Clears the notebook's list directly, so OnBlockRemoved is never raised per block;
		// subscribers must handle OnBlocksCleared on its own.
		_notebook.Blocks.Clear();
		OnBlocksCleared?.Invoke();
	}

	/// <inheritdoc />
	public string GetStateSummary()
	{
		// Both the case view and the notebook must be set, otherwise the summary is the fixed "No
		// data loaded." text.
		if (!IsDataLoaded)
		{
			return "No data loaded.";
		}

		var summary = new System.Text.StringBuilder();
		summary.AppendLine($"Dataset: {_datasetName}");
		summary.AppendLine($"Cases: {CaseCount:N0}");
		summary.AppendLine($"Events: {EventCount:N0}");
		summary.AppendLine($"Activities: {Log?.ActivityNames?.Length ?? 0}");
		summary.AppendLine();

		if (Blocks.Count > 0)
		{
			summary.AppendLine($"Current enrichment blocks ({Blocks.Count}):");
			for (int i = 0; i < Blocks.Count; i++)
			{
				var block = Blocks[i];
				// Shows the title when it is set and falls back to the operator name, e.g. the
				// second block prints as "  [2] " plus its title.
				summary.AppendLine($"  [{i + 1}] {block.Title ?? block.OperatorName}");
			}
		}
		else
		{
			summary.AppendLine("No enrichment blocks added yet.");
		}

		return summary.ToString();
	}

	/// <inheritdoc />
	public string[] GetAvailableColumns()
	{
		if (Log == null)
		{
			return Array.Empty<string>();
		}

		var columns = new List<string>();
		foreach (var column in Log.CaseTable.ColumnList)
		{
			// Hidden columns are left out; the [Case] and [Event] prefixes keep same-named columns
			// from the two tables apart.
			if (!column.Hidden)
			{
				columns.Add($"[Case] {column.ColumnName}");
			}
		}

		foreach (var column in Log.EventTable.ColumnList)
		{
			if (!column.Hidden)
			{
				columns.Add($"[Event] {column.ColumnName}");
			}
		}

		return columns.ToArray();
	}

	/// <inheritdoc />
	public string[] GetAvailableActivities()
	{
		if (Log == null)
		{
			return Array.Empty<string>();
		}

		return Log.ActivityNames ?? Array.Empty<string>();
	}
}
