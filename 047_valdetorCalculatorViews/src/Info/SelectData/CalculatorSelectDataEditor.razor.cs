/*
 * Edits a select-data calculator. The user picks an eligible ancestor calculator block, one of its
 * output tables, the value columns, a sort column and direction, a row limit and per-column
 * display formats. On first render, SetDefaultValues collects the eligible blocks from the
 * notebook's parent chain. It then either applies defaults (Add) or copies the existing
 * calculator's settings (Edit). A choice made in one dropdown cascades downward: block, then
 * table, then value columns, then sort columns. Each step clears the dependent state and flips a
 * Reset flag around two re-renders, so the dependent dropdown is removed and rebuilt with its new
 * items. ValidateInputSettings runs the validator, and NotifyParent either hands a new
 * CalculatorBlock to EditorWrapper or passes on the error messages.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculator.Info;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Block;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Grid.SuperDataTable;
using System.Data;
using System.Text.Json;

namespace valdetor.CalculatorViews.Info.SelectData
{
    public class CalculatorSelectDataEditor : ValdetorCalculatorEditorBase
    {
        /// <summary>
        /// Working calculator that every control reads and writes; created in OnInitialized, filled
        /// in SetDefaultValues and the change handlers, and wrapped in a new block by NotifyParent.
        /// </summary>
        private CalculatorSelectData Calculator { get; set; }
        private List<BaseBlock> ValidCalculatorBlocks { get; set; }
        /// <summary>
        /// Holds the same blocks as ValidCalculatorBlocks, keyed by BlockId, so SetValidTables and
        /// SetValidColumns can find the source block from Calculator.InputBlockId.
        /// </summary>
        private Dictionary<Guid, BaseBlock> AncestorBlocks { get; set; }
        /// <summary>
        /// Table names of the source block's output in table order; a table's position here is the
        /// TableIndex stored on the calculator, and unnamed tables appear as "Default".
        /// </summary>
        private List<string> ValidTables { get; set; }
        private List<string> ValidColumns { get; set; }
        private List<SortOrderEnum> ValidSortDirection { get; set; }
        private List<string> ValidSortColumns { get; set; }
        /// <summary>
        /// While a Reset flag is true, BuildRenderTree leaves out the matching dropdown, so the
        /// next render removes it and the following one recreates it with fresh items.
        /// </summary>
        private bool ResetColumns { get; set; }
        private bool ResetSortColumns { get; set; }
        private bool ResetTables { get; set; }
        private EmailFrequencyEnum EmailFrequency { get; set; }
        private bool Loaded { get; set; }
        private CalculatorSelectDataValidator Validator { get; set; }
        private string SelectedTableName { get; set; }
        public bool ColumnFormatDialogVisible { get; set; }
        /// <summary>
        /// Maps each selected value column to its data type; built by ShowColumnFormatDialog and
        /// handed to the format dialog.
        /// </summary>
        public Dictionary<string, Type> ColumnMap { get; private set; }
        /// <summary>
        /// Per-column format settings; loaded from the existing block's JSON in Edit mode, replaced
        /// when the dialog is submitted, and pruned and serialized in SetDisplaySettings.
        /// </summary>
        public DataColumnDisplaySettings DisplaySettings { get; private set; }
        public BaseBlock SourceBlock { get; private set; }
        /// <summary>
        /// Backs the Max Rows input; Calculator.MaxRows is written separately by the input's
        /// OnValueChanged callback, and a null limit from an existing calculator shows here as 0.
        /// </summary>
        public int MaxRows { get; set; }

        /// <summary>
        /// Loaded stays false until OnAfterRenderAsync has filled the choice lists, so
        /// BuildRenderTree draws no form fields before then.
        /// </summary>
        protected override void OnInitialized()
        {
            Loaded = false;
            Calculator = new CalculatorSelectData();
            Validator = new CalculatorSelectDataValidator();
        }

        /// <summary>
        /// Setup waits for the first render; the short delay yields before the re-render request,
        /// so the now-loaded form is drawn on a later pass.
        /// </summary>
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    SetDefaultValues(EditorWrapper.CaseView);
                    Loaded = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                }
            }
        }

        /// <summary>
        /// Leaves the title as it is and returns an already completed task.
        /// </summary>
        public override Task AutoGenerateTitle()
        {    
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds a summary of a select-data calculator block for display. It returns null when the
        /// block is of another kind or when its input block is not found among the block's
        /// ancestors.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if (block is CalculatorBlock cb && cb.Calculator is CalculatorSelectData selectData)
            {
                var parentBlock = GetAncestorBlock(selectData.InputBlockId, cb.ParentBlock);

                if (parentBlock != null)
                {
                    var result = new Dictionary<string, object>
                        {
                            {
                                "Parent Block", parentBlock.Title
                            }
                        };

                    // TableIndex is nullable; a lifted comparison with null is false, so an unset
                    // index adds no Table entry.
                    if (selectData.TableIndex >= 0)
                    {
                        // The table is only looked up when the input block is a CalculatorBlock;
                        // otherwise outputData stays null and no Table entry is added.
                        var outputData = (parentBlock as CalculatorBlock)?.OutputData;

                        var table = outputData?.GetTable(selectData.TableIndex.Value);

                        if (table != null)
                        {
                            // An unnamed table is reported as "Default", matching the names used
                            // in ValidTables.
                            result.Add("Table", string.IsNullOrEmpty(table.TableName) ? "Default" : table.TableName);
                        }
                    }

                    // Example: three selected columns give "3 selected"; null ColumnNames yields
                    // an empty count, giving " selected".
                    result.Add("Value Columns", $"{selectData.ColumnNames?.Count()} selected");

                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks upward through ParentBlock links, starting at the block passed in, and returns the
        /// first block whose id matches. It returns null when the chain runs out; callers pass the
        /// block's parent, so the block itself is never matched.
        /// </summary>
        private BaseBlock GetAncestorBlock(Guid inputBlockId, BaseBlock parentBlock)
        {
            while (parentBlock != null)
            {
                if (parentBlock.BlockId == inputBlockId)
                {
                    return parentBlock;
                }

                parentBlock = parentBlock.ParentBlock;
            }

            return null;
        }

        /// <summary>
        /// On success, wraps the working calculator in a new CalculatorBlock, attaches display
        /// settings, then applies the wrapper's settings text before registering the block as
        /// valid. On failure, only the collected messages are passed up.
        /// </summary>
        protected override void NotifyParent(bool success)
        {
            try
            {
                if (success)
                {
                    var currentBlock = new CalculatorBlock()
                    {
                        Calculator = Calculator, 
                    };

                    SetDisplaySettings(currentBlock);

                    if (!string.IsNullOrEmpty(EditorWrapper.Settings))
                    {
                        // Runs after SetDisplaySettings, so settings text from the wrapper is
                        // layered onto the calculator last.
                        currentBlock.Calculator.LoadSettingsFromText(EditorWrapper.Settings);
                    }

                    EditorWrapper.SetValidBlock(currentBlock);
                }
                else
                {
                    EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Clears display settings when no value columns are selected. In Edit mode, if the dialog
        /// was never used, it first loads the existing block's JSON, and stops with null when that
        /// text is empty. It then drops settings for deselected columns and stores the rest as JSON
        /// on the new block.
        /// </summary>
        private void SetDisplaySettings(CalculatorBlock currentBlock)
        {
            if (Calculator.ColumnNames == null)
            {
                currentBlock.DisplaySettings = null;
            }
            else
            {
                if (!Calculator.ColumnNames.Any())
                {
                    currentBlock.DisplaySettings = null;
                }
                else
                {
                    // Only applies when editing and the dialog has not produced settings in this
                    // session; settings from the dialog take precedence over the stored JSON.
                    if (EditorWrapper.ExistingBlock != null && DisplaySettings == null)
                    {
                        if (string.IsNullOrEmpty(EditorWrapper.ExistingBlock.DisplaySettings))
                        {
                            currentBlock.DisplaySettings = null;
                            return;
                        }
                        else
                        {
                            DisplaySettings = JsonSerializer.Deserialize<DataColumnDisplaySettings>(EditorWrapper.ExistingBlock.DisplaySettings);
                        }
                    }

                    if (DisplaySettings != null && DisplaySettings.DataColumnSettings != null && Calculator.ColumnNames != null)
                    {
                        // Example: settings for A, B and C with A and C selected removes B. ToList
                        // materializes the lazy Where first, so the list is not changed while it
                        // is being enumerated; this also prunes the editor's own DisplaySettings
                        // field.
                        DisplaySettings.DataColumnSettings.Where(x => !Calculator.ColumnNames.Contains(x.ColumnName)).ToList().ForEach(x => DisplaySettings.DataColumnSettings.Remove(x));
                    }

                    if (DisplaySettings != null)
                    {
                        currentBlock.DisplaySettings = JsonSerializer.Serialize(DisplaySettings);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every choice list, then seeds the calculator from the view state: Add gets an
        /// ascending sort, a limit of 1000 rows and an automatic block choice, while Edit copies
        /// the existing calculator's values and rebuilds the dependent lists.
        /// </summary>
        protected override async void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
            AncestorBlocks = new Dictionary<Guid, BaseBlock>();
            ValidCalculatorBlocks = new List<BaseBlock>();
            ValidTables = new List<string>();
            ValidColumns = new List<string>();
            SetValidSortDirection();
            // Collection starts above the notebook's output block, so the output block itself is
            // never offered as a source.
            SetValidCalculatorBlocks(EditorWrapper.Notebook.OutputBlock.ParentBlock);

            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    Calculator.SortBy = new SortColumn { SortOrder = SortOrderEnum.Ascending };
                    Calculator.MaxRows = 1000;
                    Calculator.QueryNotebook = EditorWrapper.Notebook;
                    // ValidCalculatorBlocks is filled from the nearest block upward, so the last
                    // entry is the eligible block farthest up the chain; with no eligible blocks
                    // this passes null and the handler does nothing.
                    await HandleOnCalculatorBlockChanged(ValidCalculatorBlocks.LastOrDefault());
                    break;
                case ESettingsViewState.Edit:
                    var currentBlock = EditorWrapper.ExistingBlock as CalculatorBlock;
                    var currentCalculator = currentBlock.Calculator as CalculatorSelectData;
                    Calculator.InputBlockId = currentCalculator.InputBlockId;
                    // Stays null if the stored input block is no longer among the eligible
                    // ancestors, leaving the block dropdown empty.
                    SourceBlock = ValidCalculatorBlocks?.FirstOrDefault(x => x.BlockId == currentCalculator.InputBlockId);
                    Calculator.TableIndex = currentCalculator.TableIndex;
                    // Both calculators then refer to the same ColumnNames array until a selection
                    // change replaces it.
                    Calculator.ColumnNames = currentCalculator.ColumnNames;
                    Calculator.QueryNotebook = EditorWrapper.Notebook;
                    Calculator.SortBy = currentCalculator.SortBy ?? new SortColumn() { SortOrder = SortOrderEnum.Ascending };
                    Calculator.MaxRows = currentCalculator.MaxRows;
                    MaxRows = currentCalculator.MaxRows ?? 0;
                    // Order matters: tables need InputBlockId, columns need TableIndex, and sort
                    // columns need ColumnNames, all of which are set above.
                    SetValidTables();
                    SetValidColumns();
                    SetValidSortColumnNames();

                    if (Calculator.TableIndex.HasValue && ValidTables != null)
                    {
                        // The bounds check guards against a source that now has fewer tables; for
                        // example, index 2 with two tables leaves SelectedTableName unset.
                        if (Calculator.TableIndex.Value < ValidTables.Count)
                        {
                            SelectedTableName = ValidTables[Calculator.TableIndex.Value];
                        }
                    }

                    if (currentBlock != null && !string.IsNullOrEmpty(currentBlock.DisplaySettings))
                    {
                        DisplaySettings = JsonSerializer.Deserialize<DataColumnDisplaySettings>(currentBlock.DisplaySettings);
                    }

                    break;
            }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override object GetCalculator()
        {
           return Calculator;
        }

        /// <summary>
        /// Uses a fresh validator for each run and clears earlier messages, so only the current
        /// errors are reported; success means the message list is empty.
        /// </summary>
        public override void ValidateInputSettings()
        {
            Validator = new CalculatorSelectDataValidator();
            ArgumentNullException.ThrowIfNull(Calculator, nameof(Calculator));
            ValidationErrorMessages.Clear();
            ValidationResult results = Validator.Validate(Calculator);

            if (!results.IsValid)
            {
                ValidationErrorMessages = results.Errors.Select(e => e.ErrorMessage).ToList();
            }

            NotifyParent(!ValidationErrorMessages.Any());
        }

        /// <summary>
        /// Recursively walks from the given block to the root. It keeps calculator blocks other
        /// than those of the CalculatorShowData operator type, and skips the block being edited so
        /// it cannot select itself. Results are in nearest-first order.
        /// </summary>
        private void SetValidCalculatorBlocks(BaseBlock block)
        {
            if (block == null)
            {
                return;
            }

            if 
            (
                block is CalculatorBlock && 
                block.GetOperatorTypeName() != "CalculatorShowData" 
             )
            {
                if (block.BlockId != EditorWrapper?.ExistingBlock?.BlockId)
                {
                    // A BlockId seen twice would make Dictionary.Add throw; the caller's catch
                    // passes the exception to RaiseException.
                    AncestorBlocks?.Add(block.BlockId, block);
                    ValidCalculatorBlocks?.Add(block);
                }
            }

            SetValidCalculatorBlocks(block?.ParentBlock);
        }

        /// <summary>
        /// Rebuilds the table names from the source block's output tables. The source block is
        /// looked up only among the collected ancestors, so an input block that is not eligible
        /// yields an empty list.
        /// </summary>
        private void SetValidTables()
        {
            ValidTables = new List<string>();

            if (Calculator?.InputBlockId != null && AncestorBlocks != null)
            {
                AncestorBlocks.TryGetValue(Calculator.InputBlockId, out var sourceBlock);

                if (sourceBlock is CalculatorBlock calculatorBlock)
                {
                    if (calculatorBlock.OutputData != null && calculatorBlock.OutputData.Tables != null)
                    {
                        foreach (DataTable dt in calculatorBlock.OutputData.Tables)
                        {
                            if (string.IsNullOrEmpty(dt.TableName))
                            {
                                ValidTables.Add("Default");
                            }
                            else
                            {
                                ValidTables.Add(dt.TableName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the value column list only when a table is chosen and the source block is an
        /// eligible calculator block with an OutputCaseView; otherwise the list is left empty.
        /// </summary>
        private void SetValidColumns()
        {
            ValidColumns = new List<string>();

            if 
            (
                Calculator?.TableIndex != null && 
                AncestorBlocks != null &&
                AncestorBlocks.TryGetValue(Calculator.InputBlockId, out var sourceBlock) && 
                sourceBlock is CalculatorBlock && 
                sourceBlock.OutputCaseView != null
            )
            {
                // The names come from the DataColumn items that the calculator reports for its
                // current source and table.
                var columns = Calculator.GetSourceColumnNames();

                if (columns != null)
                {
                    foreach (DataColumn dc in columns)
                    {
                        ValidColumns.Add(dc.ColumnName);
                    }
                }
            }
        }

        /// <summary>
        /// Fixed two-item list for the direction dropdown; set before the view-state switch so both
        /// modes have it.
        /// </summary>
        private void SetValidSortDirection()
        {
            ValidSortDirection = new List<SortOrderEnum>
            {
                SortOrderEnum.Ascending,
                SortOrderEnum.Descending
            };
        }

        /// <summary>
        /// Sort options are limited to the currently selected value columns, in their selection
        /// order.
        /// </summary>
        private void SetValidSortColumnNames()
        {
            ValidSortColumns = new List<string>();

            if (Calculator?.ColumnNames != null)
            {
                foreach (string columnName in Calculator.ColumnNames)
                {
                    ValidSortColumns.Add(columnName);
                }
            }
        }

        /// <summary>
        /// Handles a new source block: stores it, clears the table choice, and rebuilds the table
        /// list between a hide render and a show render. It then cascades to the first table, or to
        /// an empty choice when the block has no tables. A null block is ignored.
        /// </summary>
        private async Task HandleOnCalculatorBlockChanged(BaseBlock block)
        {
            try
            {
                if (block != null)
                {
                    ArgumentNullException.ThrowIfNull(Calculator, nameof(Calculator));
                    SourceBlock = block;
                    Calculator.InputBlockId = block.BlockId;
                    Calculator.TableIndex = null;
                    ResetTables = true;
                    // The one-millisecond delays yield so each StateHasChanged render actually
                    // runs between flag changes; without them the dropdown would not be torn down
                    // and rebuilt.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    SetValidTables();
                    ResetTables = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    if (ValidTables?.Any() == true)
                    {
                        await HandleOnTableChanged(ValidTables?.FirstOrDefault());
                    }
                    else
                    {
                        // An empty string passes the null check in HandleOnTableChanged and maps
                        // to a null index, which leaves the column list empty.
                        await HandleOnTableChanged(string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Handles a table choice: maps the name to its index, clears the value columns and
        /// rebuilds the column list with the same hide and show renders. It finishes by clearing
        /// the selection through HandleOnValueColumnsChanged. A null name throws and is routed to
        /// RaiseException.
        /// </summary>
        private async Task HandleOnTableChanged(string args)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Calculator, nameof(Calculator));
                ArgumentNullException.ThrowIfNull(args);
                SelectedTableName = args;
                Calculator.TableIndex = GetTableIndex(args);
                Calculator.ColumnNames = null;
                ResetColumns = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                SetValidColumns();
                ResetColumns = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                // Passing an empty array both resets the selection and rebuilds the now-empty sort
                // column list; this call is not awaited.
                HandleOnValueColumnsChanged(Array.Empty<string>());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Returns the position of the name in ValidTables; for example, "Sales" in ["Default",
        /// "Sales"] gives 1. Null, empty or unknown names give null, and repeated names resolve to
        /// their first position.
        /// </summary>
        private int? GetTableIndex(string args)
        {
            if (string.IsNullOrEmpty(args) == false)
            {
                if (ValidTables != null && ValidTables.Any())
                {
                    for (int i = 0; i < ValidTables.Count; i++)
                    {
                        if (ValidTables[i] == args)
                        {
                            return i;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Stores the chosen value columns, then rebuilds the sort column options between a hide
        /// render and a show render.
        /// </summary>
        private async void HandleOnValueColumnsChanged(string[] args)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Calculator, nameof(Calculator));
                Calculator.ColumnNames = args;
                ResetSortColumns = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                SetValidSortColumnNames();
                ResetSortColumns = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Prepares and opens the format dialog. It maps each distinct selected column to its
        /// source DataType, skipping names with no matching source column, and makes sure
        /// DisplaySettings exists. It then prunes settings for deselected columns before showing
        /// the dialog.
        /// </summary>
        private async Task ShowColumnFormatDialog()
        {
            try
            {
                if (Calculator == null)
                {
                    return;
                }

                var columnNames = Calculator.ColumnNames ?? Array.Empty<string>();
                // Removes duplicate selections, so each column appears once in ColumnMap; for
                // example, ["Qty", "Qty", "Name"] becomes two entries.
                columnNames = columnNames.Distinct().ToArray();
                var columns = Calculator.GetSourceColumnNames().Distinct();
                ColumnMap = new Dictionary<string, Type>();

                if (columnNames != null && columns != null)
                {
                    foreach (string columnName in columnNames.Distinct())
                    {
                        var datatype = columns.FirstOrDefault(x => x.ColumnName == columnName)?.DataType;

                        if (datatype != null)
                        {
                            if (ColumnMap.ContainsKey(columnName) == false)
                            {
                                ColumnMap.Add(columnName, datatype);
                            }
                        }
                    }
                }

                ColumnFormatDialogVisible = true;
                // Creates empty settings when none exist, so the dialog always receives an object
                // to edit.
                DisplaySettings ??= new DataColumnDisplaySettings();

                if (DisplaySettings?.DataColumnSettings != null && columnNames != null)
                {
                    DisplaySettings.DataColumnSettings.Where(x => !columnNames.Contains(x.ColumnName)).ToList().ForEach(x => DisplaySettings.DataColumnSettings.Remove(x));
                }

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Takes the settings from the dialog and closes it; they stay on the editor until
        /// NotifyParent serializes them into the block.
        /// </summary>
        private async Task UpdateDisplaySettings(DataColumnDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            ColumnFormatDialogVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The Set Formats button stays disabled until at least one value column is selected.
        /// </summary>
        private bool DisableSetFormatButton()
        {
            return Calculator == null || Calculator.ColumnNames == null || !Calculator.ColumnNames.Any();
        }

        /// <summary>
        /// Builds the form by hand with fixed sequence numbers per call site, which Blazor uses to
        /// match elements between renders. Dropdowns whose Reset flag is set are left out for that
        /// render. Each dropdown gets an OnSelectedItemChanged handler that drives the cascade,
        /// plus a SelectedItemChanged callback that keeps the bound field in sync.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Loaded)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-2 tw-gap-x-4");

                if (ValidCalculatorBlocks != null)
                {
                    builder.OpenComponent<ValdetorDropdownBlockSingle>(2);
                    builder.AddComponentParameter(3, "LabelText", "Calculator Block");
                    builder.AddComponentParameter(4, "Items", ValidCalculatorBlocks);
                    builder.AddComponentParameter(5, "OnSelectedItemChanged", EventCallback.Factory.Create<BaseBlock>(this, HandleOnCalculatorBlockChanged));
                    builder.AddComponentParameter(6, "SelectedItem", SourceBlock);
                    builder.AddComponentParameter(7, "SelectedItemChanged", EventCallback.Factory.Create<BaseBlock>(this, value => SourceBlock = value));
                    builder.CloseComponent();
                }

                if (ValidTables != null && !ResetTables)
                {
                    builder.OpenComponent<ValdetorDropdownTextSingle>(8);
                    builder.AddComponentParameter(9, "LabelText", "Table");
                    builder.AddComponentParameter(10, "Items", ValidTables);
                    builder.AddComponentParameter(11, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, HandleOnTableChanged));
                    builder.AddComponentParameter(12, "SelectedItem", SelectedTableName);
                    builder.AddComponentParameter(13, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => SelectedTableName = value));
                    builder.CloseComponent();
                }

                builder.CloseElement();

                // The column row, the Set Formats button and the sort and row-limit grid appear
                // only once ValidColumns exists, which SetDefaultValues ensures after loading.
                if (ValidColumns != null)
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "tw-flex tw-w-full tw-space-x-4 tw-items-end");

                    if (!ResetColumns)
                    {
                        builder.OpenElement(16, "div");
                        builder.AddAttribute(17, "class", "tw-flex-1");
                        builder.OpenComponent<ValdetorDropdownTextMulti>(18);
                        builder.AddComponentParameter(19, "LabelText", "Value Columns");
                        builder.AddComponentParameter(20, "Items", ValidColumns);
                        builder.AddComponentParameter(21, "OnSelectedItemsChanged", EventCallback.Factory.Create<string[]>(this, HandleOnValueColumnsChanged));
                        builder.AddComponentParameter(22, "SelectedItems", Calculator.ColumnNames);
                        builder.AddComponentParameter(23, "SelectedItemsChanged", EventCallback.Factory.Create<string[]>(this, value => Calculator.ColumnNames = value));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    builder.OpenComponent<SuperButton>(24);
                    builder.AddComponentParameter(25, "ButtonType", ButtonType.Button);
                    builder.AddComponentParameter(26, "CssClass", "tw-bg-primary tw-px-4 tw-py-3 tw-rounded-lg tw-text-white tw-text-xs tw-flex tw-justify-center tw-items-center");
                    builder.AddComponentParameter(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowColumnFormatDialog));
                    builder.AddComponentParameter(28, "Disabled", DisableSetFormatButton());
                    // Button text is supplied as a RenderFragment under the ChildContent
                    // attribute.
                    builder.AddAttribute(29, "ChildContent", (RenderFragment)(content => content.AddContent(30, "Set Formats")));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "tw-grid tw-grid-cols-3 tw-gap-x-4");

                    // Both Add and Edit assign SortBy, so these controls appear after loading in
                    // either mode.
                    if (Calculator != null && Calculator.SortBy != null)
                    {
                        if (!ResetSortColumns && ValidSortColumns != null)
                        {
                            builder.OpenComponent<ValdetorDropdownTextSingle>(34);
                            builder.AddComponentParameter(35, "LabelText", "Sort Column");
                            builder.AddComponentParameter(36, "Items", ValidSortColumns);
                            builder.AddComponentParameter(37, "SelectedItem", Calculator.SortBy.ColumnName);
                            builder.AddComponentParameter(38, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Calculator.SortBy.ColumnName = value));
                            builder.CloseComponent();
                        }

                        if (ValidSortDirection != null && ValidSortDirection.Any())
                        {
                            builder.OpenComponent<ValdetorDropdownEnumSingle<SortOrderEnum>>(39);
                            builder.AddComponentParameter(40, "LabelText", "Sort Direction");
                            builder.AddComponentParameter(41, "Items", ValidSortDirection);
                            builder.AddComponentParameter(42, "SelectedItem", Calculator.SortBy.SortOrder);
                            builder.AddComponentParameter(43, "SelectedItemChanged", EventCallback.Factory.Create<SortOrderEnum>(this, value => Calculator.SortBy.SortOrder = value));
                            builder.CloseComponent();
                        }

                        builder.OpenComponent<ValdetorSimpleInputNumber<int>>(44);
                        builder.AddComponentParameter(45, "LabelText", "Max Rows");
                        // Typing a value updates Calculator.MaxRows through this callback, while
                        // ValueChanged keeps the displayed MaxRows field in step.
                        builder.AddComponentParameter(46, "OnValueChanged", EventCallback.Factory.Create<int>(this, x => Calculator.MaxRows = x));
                        builder.AddComponentParameter(47, "Value", MaxRows);
                        builder.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<int>(this, value => MaxRows = value));
                        builder.CloseComponent();
                    }

                    builder.CloseElement();
                }
            }

            // The dialog is rendered independently of Loaded; closing it hides it without changes,
            // and submitting it goes through UpdateDisplaySettings.
            if (ColumnFormatDialogVisible)
            {
                builder.OpenComponent<CalculatorDataColumnFormatDialog>(49);
                builder.AddComponentParameter(50, "OnClose", EventCallback.Factory.Create<bool>(this, () => ColumnFormatDialogVisible = false));
                builder.AddComponentParameter(51, "ColumnMap", ColumnMap);
                builder.AddComponentParameter(52, "OnSubmit", EventCallback.Factory.Create<DataColumnDisplaySettings>(this, UpdateDisplaySettings));
                builder.AddComponentParameter(53, "ExistingDisplaySettings", DisplaySettings);
                builder.CloseComponent();
            }
        }
    }
}
