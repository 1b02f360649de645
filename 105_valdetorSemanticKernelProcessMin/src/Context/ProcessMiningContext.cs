using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;

namespace valdetor.SemanticKernel.ProcessMining.Context
{
    /// <summary>
    /// Context holding the loaded process mining data.
    /// This is the in-memory store for the conversational notebook.
    /// </summary>
    public class ProcessMiningContext : IProcessMiningContext
    {
        private readonly List<NotebookBlock> _blockStack = new List<NotebookBlock>();
        private SuperLog? _log;
        private SuperCaseView? _activeCaseView;
        private string _datasetName = string.Empty;
        private int _originalCaseCount;
        private int _originalEventCount;

        public SuperLog? Log => _log;
        public SuperCaseView? ActiveCaseView => _activeCaseView;
        public string DatasetName => _datasetName;
        public bool IsLogLoaded => _log != null;
        /// <summary>
        /// Always null here; this context keeps no notebook object.
        /// </summary>
        public ValdetorNotebook? Notebook => null;
        public int CaseCount => _activeCaseView?.Rows?.Count ?? 0;
        /// <summary>
        /// Enumerates every event of the active view on each read, so the cost grows with the log
        /// size.
        /// </summary>
        public int EventCount => _activeCaseView?.GetAllEvents()?.Count() ?? 0;
        public int OriginalCaseCount => _originalCaseCount;
        public int OriginalEventCount => _originalEventCount;
        public IReadOnlyList<NotebookBlock> BlockStack => _blockStack.AsReadOnly();

        public event EventHandler<ContextChangedEventArgs>? ContextChanged;

        public string? LastBlockSettings { get; set; }
        public string? LastError { get; set; }
        public string? LastErrorType { get; set; }
        public string? LastErrorBlockId { get; set; }

        public void Initialize(SuperLog log, string datasetName)
        {
            _log = log;
            _activeCaseView = log.CaseView;
            _datasetName = datasetName;
            // The original counts are captured once per load and serve as the baseline for every
            // later "x / y" summary and for the first step of recalculation.
            _originalCaseCount = log.CaseView.Rows.Count;
            _originalEventCount = log.CaseView.GetAllEvents().Count();
            // Loading a new log drops every block, because their filters and views belong to the
            // previous data.
            _blockStack.Clear();

            OnContextChanged(new ContextChangedEventArgs { ChangeType = ContextChangeType.Initialized });
        }

        /// <summary>
        /// Add a block to the processing chain.
        /// </summary>
        public void AddBlock(NotebookBlock block)
        {
            _blockStack.Add(block);

            // If this block has an output view (e.g., filter), use it as the new active view
            if (block.Type == "Filter" && block.OutputView != null)
            {
                _activeCaseView = block.OutputView;
            }

            OnContextChanged(new ContextChangedEventArgs
            {
                ChangeType = ContextChangeType.BlockAdded,
                Block = block
            });
        }

        /// <summary>
        /// Remove a block by ID and recalculate all subsequent blocks.
        /// </summary>
        public bool RemoveBlock(string blockId)
        {
            // Ids are GUID strings, so the first match is the only match.
            var block = _blockStack.FirstOrDefault(b => b.Id == blockId);
            if (block == null)
                return false;

            var index = _blockStack.IndexOf(block);
            // Removing any block replays the whole filter chain from the log's view, so every
            // later filter is re-executed against the shortened chain.
            _blockStack.RemoveAt(index);

            // Recalculate the chain from the original view
            RecalculateView();

            OnContextChanged(new ContextChangedEventArgs
            {
                ChangeType = ContextChangeType.BlockRemoved,
                BlockId = blockId
            });

            return true;
        }

        /// <summary>
        /// Remove a block by position (1-indexed) and recalculate.
        /// </summary>
        public bool RemoveBlockByPosition(int position)
        {
            // Positions are 1-indexed to match what the user sees; 0, negative or past-the-end
            // positions return false instead of throwing.
            if (position < 1 || position > _blockStack.Count)
                return false;

            var block = _blockStack[position - 1];
            return RemoveBlock(block.Id);
        }

        /// <summary>
        /// Get a block by its unique ID.
        /// </summary>
        public NotebookBlock? GetBlockById(string blockId)
        {
            return _blockStack.FirstOrDefault(b => b.Id == blockId);
        }

        /// <summary>
        /// Get a block by its position (1-indexed).
        /// </summary>
        public NotebookBlock? GetBlockByPosition(int position)
        {
            if (position < 1 || position > _blockStack.Count)
                return null;
            return _blockStack[position - 1];
        }

        /// <summary>
        /// Update an existing block's title or settings and recalculate.
        /// This allows modifying filters without removing and re-adding them.
        /// </summary>
        public Task<BlockUpdateResult> UpdateBlockAsync(string blockId, string? newTitle = null, string? newSettings = null, bool? isDisabled = null)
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

            // Store original state
            var originalCaseCount = _activeCaseView?.Rows.Count ?? 0;

            // Update title if provided
            if (newTitle != null)
            {
                block.DisplayName = newTitle;
            }

            // Update disabled state if provided
            if (isDisabled.HasValue)
            {
                block.IsDisabled = isDisabled.Value;
            }

            // Update settings if provided (only for filters)
            if (newSettings != null && block.Type == "Filter" && block.FilterInstance != null)
            {
                block.Settings = newSettings;
            }

            // Recalculate the chain
            RecalculateView();

            var newCaseCount = _activeCaseView?.Rows.Count ?? 0;

            OnContextChanged(new ContextChangedEventArgs
            {
                ChangeType = ContextChangeType.ViewChanged,
                Block = block
            });

            return Task.FromResult(new BlockUpdateResult
            {
                Success = true,
                CasesBefore = originalCaseCount,
                CasesAfter = newCaseCount,
                RequiresReExecution = newSettings != null
            });
        }

        /// <summary>
        /// Clear all blocks and reset to original data.
        /// </summary>
        public void ClearAllBlocks()
        {
            // Clearing resets the active view straight to the log's view without replaying, which
            // is the same result an empty chain would give.
            _blockStack.Clear();
            if (_log != null)
            {
                _activeCaseView = _log.CaseView;
            }

            OnContextChanged(new ContextChangedEventArgs { ChangeType = ContextChangeType.BlocksCleared });
        }

        /// <summary>
        /// Add a filter block to the chain.
        /// </summary>
        public Task<BlockAddResult> AddFilterBlockAsync(IFilter filter, string title, string settingsJson)
        {
            if (_activeCaseView == null)
            {
                // The active view is null only before Initialize, so a filter cannot be added
                // until a log is loaded.
                throw new InvalidOperationException("No data loaded. Load a CSV file first.");
            }

            var casesBefore = _activeCaseView.Rows.Count;

            // The filter runs once here on the current active view, and the new block becomes the
            // head of the chain through AddBlock. A later recalculation runs it again on whatever
            // view precedes it at that time.
            var outputView = filter.Filter(_activeCaseView);
            var blockId = Guid.NewGuid();

            var block = new NotebookBlock
            {
                Id = blockId.ToString(),
                Type = "Filter",
                OperatorName = filter.GetType().Name,
                DisplayName = title,
                Settings = settingsJson,
                Summary = $"Cases: {outputView.Rows.Count:N0} / {casesBefore:N0}",
                OutputView = outputView,
                FilterInstance = filter,
                CasesBefore = casesBefore,
                CasesAfter = outputView.Rows.Count
            };

            AddBlock(block);

            return Task.FromResult(new BlockAddResult
            {
                BlockId = blockId,
                Success = true,
                HasWarning = false,
                HasError = false,
                WarningMessage = null,
                ErrorMessage = null,
                CasesBefore = casesBefore,
                CasesAfter = outputView.Rows.Count
            });
        }

        /// <summary>
        /// Add a calculator block to the chain.
        /// Note: Calculators don't filter the data, they compute dashboard results.
        /// </summary>
        public Task<BlockAddResult> AddCalculatorBlockAsync(object calculator, string title, string settingsJson)
        {
            var blockId = Guid.NewGuid();
            // Unlike filters, a calculator may be added with no log loaded; the case counts are
            // then 0.
            var casesBefore = _activeCaseView?.Rows.Count ?? 0;

            var block = new NotebookBlock
            {
                Id = blockId.ToString(),
                Type = "Calculator",
                OperatorName = calculator.GetType().Name,
                DisplayName = title,
                Settings = settingsJson,
                Summary = "Calculator executed",
                CasesBefore = casesBefore,
                CasesAfter = casesBefore // Calculators don't filter cases
            };

            AddBlock(block);

            return Task.FromResult(new BlockAddResult
            {
                BlockId = blockId,
                Success = true,
                HasWarning = false,
                HasError = false,
                WarningMessage = null,
                ErrorMessage = null,
                CasesBefore = casesBefore,
                CasesAfter = casesBefore
            });
        }

        /// <summary>
        /// Get a summary of the current state.
        /// </summary>
        public string GetStateSummary()
        {
            if (!IsLogLoaded)
            {
                return "No data loaded.";
            }

            var filterCount = _blockStack.Count(b => b.Type == "Filter");
            var calcCount = _blockStack.Count(b => b.Type == "Calculator");
            return $"Dataset: {DatasetName}\n" +
                   $"Cases: {CaseCount:N0} / {OriginalCaseCount:N0}\n" +
                   $"Events: {EventCount:N0} / {OriginalEventCount:N0}\n" +
                   $"Filters: {filterCount}\n" +
                   $"Calculators: {calcCount}";
        }

        /// <summary>
        /// Recalculate the active view from the original data and block chain.
        /// </summary>
        private void RecalculateView()
        {
            if (_log == null)
                return;

            var currentView = _log.CaseView;
            // Starts from the counts taken at Initialize, so the first filter's CasesBefore always
            // equals OriginalCaseCount even if the log's view has since changed.
            var previousCaseCount = _originalCaseCount;

            // Only filter blocks are replayed; calculator blocks are skipped because they never
            // change the case view. Each filter runs on the output of the enabled filter before
            // it, so the order in the block stack is the order of application.
            foreach (var block in _blockStack.Where(b => b.Type == "Filter"))
            {
                block.CasesBefore = previousCaseCount;

                // A disabled filter passes the current view through untouched, so CasesAfter
                // equals CasesBefore and the next filter sees the same cases. Its stored
                // OutputView is left as it was.
                if (block.IsDisabled)
                {
                    // Block is disabled - skip filtering but keep the data unchanged
                    block.CasesAfter = previousCaseCount;
                    block.Summary = $"Cases: {block.CasesAfter:N0} / {block.CasesBefore:N0} (disabled)";
                }
                else if (block.FilterInstance != null)
                {
                    // Re-execute the filter on the current view
                    currentView = block.FilterInstance.Filter(currentView);
                    block.OutputView = currentView;
                    block.CasesAfter = currentView.Rows.Count;
                    block.Summary = $"Cases: {block.CasesAfter:N0} / {block.CasesBefore:N0}";
                    previousCaseCount = block.CasesAfter;
                }
                else if (block.OutputView != null)
                {
                    // Fallback: take the case count from the stored output view
                    block.CasesAfter = block.OutputView.Rows.Count;
                    previousCaseCount = block.CasesAfter;
                }
            }

            // The active view becomes the result of the last enabled filter, or the log's full
            // view when no filter applies.
            _activeCaseView = currentView;
        }

        protected virtual void OnContextChanged(ContextChangedEventArgs e)
        {
            ContextChanged?.Invoke(this, e);
        }
    }
}
