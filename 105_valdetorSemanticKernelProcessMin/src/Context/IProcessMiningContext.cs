/*
 * Describes the shared state of a process-mining session: a loaded log with its active case view,
 * and a notebook whose blocks form an ordered, read-only stack. Blocks are added, found or removed
 * by id or position, updated or cleared through the interface. Filter and calculator adds and
 * updates run async and return result objects instead of throwing. ModifyCalculatorBlockAsync is
 * built only on BlockStack and UpdateBlockAsync. Listeners learn of changes through
 * ContextChanged, and the Last* properties keep details of the latest failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.SemanticKernel.ProcessMining.Context;

public interface IProcessMiningContext
{
    SuperLog Log { get; }
    SuperCaseView ActiveCaseView { get; }
    string DatasetName { get; }
    bool IsLogLoaded { get; }
    ValdetorNotebook Notebook { get; }
    int CaseCount { get; }
    int EventCount { get; }
    int OriginalCaseCount { get; }
    int OriginalEventCount { get; }
    IReadOnlyList<NotebookBlock> BlockStack { get; }

    void AddBlock(NotebookBlock block);
    bool RemoveBlock(string blockId);
    bool RemoveBlockByPosition(int position);
    NotebookBlock GetBlockById(string blockId);
    NotebookBlock GetBlockByPosition(int position);
    /// <summary>
    /// Every optional argument defaults to null, so a caller can pass only the fields it wants to
    /// change.
    /// </summary>
    Task<BlockUpdateResult> UpdateBlockAsync(string blockId, string newTitle = null, string newSettings = null, bool? isDisabled = null);
    void ClearAllBlocks();
    Task<BlockAddResult> AddFilterBlockAsync(IFilter filter, string title, string settingsJson);
    Task<BlockAddResult> AddCalculatorBlockAsync(object calculator, string title, string settingsJson);

    /// <summary>
    /// Changes the newest calculator block whose operator or title names the given type; an empty
    /// title or settings keeps the block's current value.
    /// </summary>
    async Task<CalculatorModifyResult> ModifyCalculatorBlockAsync(string calculatorType, string title, string settingsJson)
    {
        // LastOrDefault picks the newest match, so if two Calculator blocks both contain
        // "Duration" in their operator name, the later one on the stack is changed; matching is a
        // case-insensitive substring test.
        var block = BlockStack.LastOrDefault(b => b.Type == "Calculator" &&
            (b.OperatorName.Contains(calculatorType, StringComparison.OrdinalIgnoreCase) ||
             b.DisplayName.Contains(calculatorType, StringComparison.OrdinalIgnoreCase)));
        // With no match, an error result is returned and no update is attempted.
        if (block == null)
        {
            return new CalculatorModifyResult { HasError = true, ErrorMessage = $"No calculator block of type '{calculatorType}' in the notebook." };
        }
        // isDisabled is left at its null default, so this path only touches title and settings.
        var update = await UpdateBlockAsync(block.Id,
            string.IsNullOrEmpty(title) ? null : title,
            string.IsNullOrEmpty(settingsJson) ? null : settingsJson);
        // Success is inverted into HasError, and the block's name and id are returned even when
        // the update failed, so the caller can say which block was tried.
        return new CalculatorModifyResult
        {
            HasError = !update.Success,
            ErrorMessage = update.ErrorMessage,
            CalculatorName = block.DisplayName,
            BlockId = block.Id
        };
    }

    /// <summary>
    /// What the last failed block add tried, kept so a retry can start from it.
    /// </summary>
    string LastBlockSettings { get; set; }
    string LastError { get; set; }
    string LastErrorType { get; set; }
    string LastErrorBlockId { get; set; }

    event EventHandler<ContextChangedEventArgs> ContextChanged;

    void Initialize(SuperLog log, string datasetName);
    string GetStateSummary();
}
