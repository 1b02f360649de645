using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.SemanticKernel.ProcessMining.Context;

/// <summary>
/// Web-based implementation of IProcessMiningContext.
/// Manages state for a single user session in SignalR scenarios.
/// Each SignalR connection should have its own instance.
/// </summary>
public class WebProcessMiningContext : IProcessMiningContext
{
    /// <summary>
    /// The whole log stays loaded; the active view is replaced by each filter and reset to the
    /// log's own case view when the block stack is cleared or replayed.
    /// </summary>
    private SuperLog? _log;
    private SuperCaseView? _activeCaseView;
    /// <summary>
    /// Ordered as applied: RecalculateView replays filter blocks in this order, and the 1-based
    /// position methods index into it.
    /// </summary>
    private readonly List<NotebookBlock> _blockStack = new();
    private string _datasetName = string.Empty;

    // Actual valdetor blocks
    private ValdetorNotebook? _notebook;
    /// <summary>
    /// Awaited after a block is added to the notebook and executed, so a block is stored only once
    /// its results exist.
    /// </summary>
    private Func<BaseBlock, Task>? _persistBlockCallback;

    #region IProcessMiningContext Implementation

    public SuperLog? Log => _log;

    public SuperCaseView? ActiveCaseView => _activeCaseView;

    public string DatasetName => _datasetName;

    public bool IsLogLoaded => _log != null;

    public ValdetorNotebook? Notebook => _notebook;

    /// <summary>
    /// Counts the current filtered view, while OriginalCaseCount counts the unfiltered log; both
    /// are zero before a log is loaded.
    /// </summary>
    public int CaseCount => _activeCaseView?.Rows.Count ?? 0;

    public int EventCount => _activeCaseView?.GetEventCount() ?? 0;

    public int OriginalCaseCount => _log?.CaseView?.Rows.Count ?? 0;

    public int OriginalEventCount => _log?.CaseView?.GetEventCount() ?? 0;

    public IReadOnlyList<NotebookBlock> BlockStack => _blockStack.AsReadOnly();

    public event EventHandler<ContextChangedEventArgs>? ContextChanged;
    public string? LastBlockSettings { get; set; }
    public string? LastError { get; set; }
    public string? LastErrorType { get; set; }
    public string? LastErrorBlockId { get; set; }

    #endregion

    #region Initialization

    /// <summary>
    /// Create a context with no data - must call Initialize before use
    /// </summary>
    public WebProcessMiningContext()
    {
    }

    /// <summary>
    /// Create a context with pre-loaded data
    /// </summary>
    public WebProcessMiningContext(SuperLog log, string datasetName)
    {
        // Raises ContextChanged from inside the constructor, where no handler can be attached yet,
        // so callers never see this first Initialized event.
        Initialize(log, datasetName);
    }

    /// <summary>
    /// Initialize or re-initialize the context with a loaded log
    /// </summary>
    public void Initialize(SuperLog log, string datasetName)
    {
        _log = log ?? throw new ArgumentNullException(nameof(log));
        // A null dataset name is replaced with "Unknown", so DatasetName is never null.
        _datasetName = datasetName ?? "Unknown";
        _activeCaseView = log.CaseView;
        // Any earlier block stack belongs to the previous log and would be replayed against the
        // new one, so it is dropped.
        _blockStack.Clear();

        ContextChanged?.Invoke(this, new ContextChangedEventArgs
        {
            ChangeType = ContextChangeType.Initialized
        });
    }

    /// <summary>
    /// Initialize with a filtered view (for restoring state from saved blocks)
    /// </summary>
    public void InitializeWithView(SuperLog log, SuperCaseView filteredView, string datasetName)
    {
        _log = log ?? throw new ArgumentNullException(nameof(log));
        _datasetName = datasetName ?? "Unknown";
        // The restored view is kept as given, but the block stack is emptied; a later
        // RecalculateView rebuilds from log.CaseView and drops this view unless matching filter
        // blocks are added again.
        _activeCaseView = filteredView ?? log.CaseView;
        _blockStack.Clear();

        ContextChanged?.Invoke(this, new ContextChangedEventArgs
        {
            ChangeType = ContextChangeType.Initialized
        });
    }

    /// <summary>
    /// Initialize a valdetor Notebook for creating real valdetor blocks.
    /// Call this after Initialize() to enable valdetor block creation.
    /// </summary>
    /// <param name="notebook">The valdetor notebook to use for block creation</param>
    /// <param name="persistBlockCallback">Optional callback to persist blocks to DB</param>
    public void InitializeNotebook(ValdetorNotebook notebook,
        Func<BaseBlock, Task>? persistBlockCallback = null)
    {
        _notebook = notebook ?? throw new ArgumentNullException(nameof(notebook));
        _persistBlockCallback = persistBlockCallback;
    }

    #endregion

    #region Block Management

    /// <summary>
    /// Add a block to the notebook (simple version)
    /// </summary>
    public void AddBlock(NotebookBlock block)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        // If this is a filter block with the actual filter instance, apply it immediately
        if (block.Type == "Filter" && block.FilterInstance != null && _activeCaseView != null)
        {
            // Counts are captured against the view before this filter, so CasesBefore minus
            // CasesAfter is the number of cases this block removed, for example 1,200 before and
            // 300 after.
            block.CasesBefore = _activeCaseView.Rows.Count;

            var filteredView = block.FilterInstance.Filter(_activeCaseView);
            block.CasesAfter = filteredView.Rows.Count;
            block.OutputView = filteredView;
            // Filters chain: the next filter receives this block's output, not the original log.
            _activeCaseView = filteredView;
        }

        // A block that is not a filter, or that arrives before any log is loaded, is recorded
        // without changing the active view.
        _blockStack.Add(block);

        ContextChanged?.Invoke(this, new ContextChangedEventArgs
        {
            ChangeType = ContextChangeType.BlockAdded,
            Block = block
        });
    }

    /// <summary>
    /// Remove a block by its unique ID
    /// </summary>
    public bool RemoveBlock(string blockId)
    {
        var block = _blockStack.FirstOrDefault(b => b.Id == blockId);
        if (block == null)
        {
            return false;
        }

        // Only the first block with a matching ID is removed if IDs repeat.
        var index = _blockStack.IndexOf(block);
        _blockStack.RemoveAt(index);
        // The view cannot be undone step by step, so it is rebuilt from the original log with the
        // remaining filters.
        RecalculateView();

        ContextChanged?.Invoke(this, new ContextChangedEventArgs
        {
            ChangeType = ContextChangeType.BlockRemoved,
            BlockId = blockId
        });

        return true;
    }

    /// <summary>
    /// Remove a block by its position (1-based for user-facing operations)
    /// </summary>
    public bool RemoveBlockByPosition(int position)
    {
        if (position < 1 || position > _blockStack.Count)
        {
            return false;
        }

        // Positions are 1-based: position 1 is index 0, and anything outside 1..Count returns
        // false.
        var block = _blockStack[position - 1];
        return RemoveBlock(block.Id);
    }

    /// <summary>
    /// Get a block by its unique ID
    /// </summary>
    public NotebookBlock? GetBlockById(string blockId)
    {
        return _blockStack.FirstOrDefault(b => b.Id == blockId);
    }

    /// <summary>
    /// Get a block by its position (1-based)
    /// </summary>
    public NotebookBlock? GetBlockByPosition(int position)
    {
        if (position < 1 || position > _blockStack.Count)
        {
            return null;
        }
        return _blockStack[position - 1];
    }

    /// <summary>
    /// Update an existing block's properties
    /// </summary>
    public Task<BlockUpdateResult> UpdateBlockAsync(
        string blockId,
        string? newTitle = null,
        string? newSettings = null,
        bool? isDisabled = null)
    {
        var block = GetBlockById(blockId);
        if (block == null)
        {
            return Task.FromResult(new BlockUpdateResult
            {
                Success = false,
                ErrorMessage = $"Block with ID '{blockId}' not found."
            });
        }

        // Taken before the replay, so the result reports how the whole pipeline's final case count
        // changed, not just this block's.
        var casesBefore = _activeCaseView?.Rows.Count ?? 0;

        // Update the block properties
        if (newTitle != null)
        {
            block.DisplayName = newTitle;
        }

        if (isDisabled.HasValue)
        {
            block.IsDisabled = isDisabled.Value;
        }

        if (newSettings != null)
        {
            block.Settings = newSettings;
        }

        // A calculator block's engine block takes the new title and settings and runs again
        if (block.Type == "Calculator" && (newTitle != null || newSettings != null) &&
            _notebook?.Blocks.OfType<CalculatorBlock>().FirstOrDefault(b => b.BlockId.ToString() == block.Id) is { } calculatorBlock)
        {
            if (newTitle != null)
                calculatorBlock.Title = newTitle;
            if (newSettings != null)
                calculatorBlock.LoadOperatorSettingsFromString(newSettings);
            _notebook.ExecuteFromBlock(calculatorBlock);
        }

        // Recalculate the pipeline to reflect changes
        RecalculateView();

        var casesAfter = _activeCaseView?.Rows.Count ?? 0;

        ContextChanged?.Invoke(this, new ContextChangedEventArgs
        {
            ChangeType = ContextChangeType.ViewChanged,
            Block = block
        });

        // Only a settings change is flagged for re-execution; title and enable/disable changes are
        // already fully reflected by the replay above.
        return Task.FromResult(new BlockUpdateResult
        {
            Success = true,
            CasesBefore = casesBefore,
            CasesAfter = casesAfter,
            RequiresReExecution = newSettings != null
        });
    }

    /// <summary>
    /// Clear all blocks and return to the original unfiltered view
    /// </summary>
    public void ClearAllBlocks()
    {
        _blockStack.Clear();
        // Null when no log is loaded, which makes CaseCount and EventCount report zero.
        _activeCaseView = _log?.CaseView;

        ContextChanged?.Invoke(this, new ContextChangedEventArgs
        {
            ChangeType = ContextChangeType.BlocksCleared
        });
    }

    #endregion

    #region Actual Block Operations

    /// <summary>
    /// Add an actual FilterBlock to the notebook
    /// </summary>
    public async Task<BlockAddResult> AddFilterBlockAsync(
        IFilter filter,
        string title,
        string settingsJson)
    {
        if (_notebook == null)
        {
            throw new InvalidOperationException(
                "No notebook initialized. Call InitializeNotebook() first.");
        }

        if (filter == null)
        {
            throw new ArgumentNullException(nameof(filter));
        }

        // Read from the notebook's current output block, not from _activeCaseView, so the two can
        // differ if blocks were added with AddBlock.
        var casesBefore = _notebook.OutputBlock?.OutputCaseView?.Rows.Count ?? 0;

        // Create the actual FilterBlock - constructor takes 2 args
        var filterBlock = new FilterBlock(title, filter)
        {
            // Assign a new GUID for database persistence
            BlockId = Guid.NewGuid()
        };

        // The block runs as it is added, so its output and error flags are available for
        // persistence and the result below.
        _notebook.AddBlock(filterBlock, execute: true);

        // Persist to database via callback
        if (_persistBlockCallback != null)
        {
            await _persistBlockCallback(filterBlock);
        }

        // Also add to our local tracking
        var casesAfter = filterBlock.OutputCaseView?.Rows.Count ?? 0;
        var notebookBlock = new NotebookBlock
        {
            Id = filterBlock.BlockId.ToString(),
            Type = "Filter",
            OperatorName = filter.GetType().Name,
            DisplayName = title,
            Settings = settingsJson,
            Summary = $"Cases: {casesAfter:N0}",
            OutputView = filterBlock.OutputCaseView,
            FilterInstance = filter,
            CasesBefore = casesBefore,
            CasesAfter = casesAfter
        };
        // Tracked as a Filter with its FilterInstance, so RecalculateView applies the filter
        // again to the local view, sets the view to after this block and chains the counts.
        _blockStack.Add(notebookBlock);
        RecalculateView();

        return new BlockAddResult
        {
            BlockId = filterBlock.BlockId,
            Success = !filterBlock.HasError,
            HasWarning = filterBlock.HasWarning,
            HasError = filterBlock.HasError,
            WarningMessage = filterBlock.WarningMessage,
            ErrorMessage = filterBlock.ErrorMessage,
            CasesBefore = notebookBlock.CasesBefore,
            CasesAfter = notebookBlock.CasesAfter
        };
    }

    /// <summary>
    /// Add an actual CalculatorBlock to the notebook
    /// </summary>
    public async Task<BlockAddResult> AddCalculatorBlockAsync(
        dynamic calculator,
        string title,
        string settingsJson)
    {
        if (_notebook == null)
        {
            throw new InvalidOperationException(
                "No notebook initialized. Call InitializeNotebook() first.");
        }

        if (calculator == null)
        {
            throw new ArgumentNullException(nameof(calculator));
        }

        var casesBefore = _notebook.OutputBlock?.OutputCaseView?.Rows.Count ?? 0;

        // Create the CalculatorBlock; the constructor is bound dynamically to the calculator's type
        CalculatorBlock calculatorBlock = new CalculatorBlock(title, calculator)
        {
            BlockId = Guid.NewGuid()
        };

        // Calculator blocks have no FilterInstance locally, so RecalculateView skips them and they
        // never change the active view.
        _notebook.AddBlock(calculatorBlock, execute: true);

        // Persist to database via callback
        if (_persistBlockCallback != null)
        {
            await _persistBlockCallback(calculatorBlock);
        }

        // Counted from the parent block's output, since a calculator is given no case view of its
        // own here.
        var casesAfter = calculatorBlock.ParentBlock?.OutputCaseView?.Rows.Count ?? 0;

        // Also add to our local tracking
        var notebookBlock = new NotebookBlock
        {
            Id = calculatorBlock.BlockId.ToString(),
            Type = "Calculator",
            OperatorName = calculator.GetType().Name,
            DisplayName = title,
            Settings = settingsJson,
            Summary = $"Calculator executed",
            CasesBefore = casesBefore,
            CasesAfter = casesAfter
        };
        _blockStack.Add(notebookBlock);

        return new BlockAddResult
        {
            BlockId = calculatorBlock.BlockId,
            Success = !calculatorBlock.HasError,
            HasWarning = calculatorBlock.HasWarning,
            HasError = calculatorBlock.HasError,
            WarningMessage = calculatorBlock.WarningMessage,
            ErrorMessage = calculatorBlock.ErrorMessage,
            CasesBefore = casesBefore,
            CasesAfter = casesAfter
        };
    }

    #endregion

    #region Private Helpers

    /// <summary>
    /// Recalculate the filtered view after the block stack changes by applying all remaining filter blocks in order
    /// </summary>
    private void RecalculateView()
    {
        // Always starts from the unfiltered log; with no log the loop does nothing and the view
        // stays null.
        _activeCaseView = _log?.CaseView;
        var casesBefore = _log?.CaseView?.Rows.Count ?? 0;

        // Replay all filter blocks in order
        foreach (var block in _blockStack.Where(b => b.Type == "Filter"))
        {
            if (_activeCaseView != null)
            {
                // casesBefore carries the previous enabled filter's CasesAfter, so counts chain:
                // 1,000 -> 400 -> 250.
                block.CasesBefore = casesBefore;

                if (block.IsDisabled)
                {
                    // Skip disabled blocks - pass through without filtering
                    block.CasesAfter = casesBefore;
                    // A disabled block passes its input through, so casesBefore and the active
                    // view are left unchanged for the next block.
                    block.Summary = $"Cases: {block.CasesAfter:N0} / {block.CasesBefore:N0} (disabled)";
                }
                else if (block.FilterInstance != null)
                {
                    var filteredView = block.FilterInstance.Filter(_activeCaseView);
                    block.CasesAfter = filteredView.Rows.Count;
                    block.OutputView = filteredView;
                    // Update summary to show cases changed from this filter
                    block.Summary = $"Cases: {block.CasesAfter:N0} / {block.CasesBefore:N0}";
                    _activeCaseView = filteredView;
                    // A filter block with no FilterInstance changes neither the view nor this
                    // running count.
                    casesBefore = block.CasesAfter;  // Next block's "before" is this block's "after"
                }
            }
        }
    }

    #endregion

    #region Debugging

    /// <summary>
    /// Get a summary of the current state for debugging
    /// </summary>
    public string GetStateSummary()
    {
        if (!IsLogLoaded)
        {
            return "No data loaded.";
        }

        var summary = new System.Text.StringBuilder();
        summary.AppendLine($"Dataset: {DatasetName}");
        summary.AppendLine($"Original: {OriginalCaseCount:N0} cases, {OriginalEventCount:N0} events");

        // Reports as filtered whenever any filter block exists, even if all of them are disabled.
        if (_blockStack.Any(b => b.Type == "Filter"))
        {
            summary.AppendLine($"Current View: {CaseCount:N0} cases, {EventCount:N0} events (filtered)");
            summary.AppendLine("Applied Filters:");
            foreach (var block in _blockStack.Where(b => b.Type == "Filter"))
            {
                summary.AppendLine($"  - {block.DisplayName}: {block.CasesBefore:N0} -> {block.CasesAfter:N0} cases");
            }
        }
        else
        {
            summary.AppendLine($"Current View: {CaseCount:N0} cases, {EventCount:N0} events (unfiltered)");
        }

        return summary.ToString();
    }

    #endregion
}
