/*
 * Drives a Blazor editor that turns a CalculatorBlock's output tables into a DashboardBlock, which
 * holds either a single-value or a multi-column data selector plus JSON display settings.
 * OnInitialized calls SetDefaultValues. In the Add state that loads the parent's tables; in the
 * Edit state it restores the existing block's settings, title, selector and table index before
 * choosing the table. GenerateTableList then rebuilds the grid's row list. DataTablesChanged
 * switches tables and HandleOutputTypeSelection switches the output type, while
 * ValidateInputSettings checks the selector for the current mode and passes the result to
 * NotifyParent, which writes the new block or the errors to EditorWrapper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.Model.Super;
using valdetor.MiscellaneousViews.Dashboard.SelectorDatatableComponents;
using valdetor.Studio.Dashboard.Panels.SingleValue;
using Newtonsoft.Json;

namespace valdetor.MiscellaneousViews.Dashboard
{
    public partial class DatatableDashboardBlockEditor : ValdetorEditorBase
    {
        [Inject]
        private ILogger<DatatableDashboardBlockEditor> Log { get; set; }

        #region Variables

        /// <summary>
        /// Used only when IsSingleValue is true. InitializeSelector and HandleOutputTypeSelection
        /// null both selectors first, so at most one of the two is set after either runs.
        /// </summary>
        public SelectorSingleValueFromLabel SingleValueSelector
        {
            get;
            set;
        }

        /// <summary>
        /// Used only when IsSingleValue is false; in Edit mode its presence is what puts the editor
        /// into multi-column mode.
        /// </summary>
        public SelectorMultiColumns MultiColumnsSelector
        {
            get;
            set;
        }

        public string Title { get; set; }

        public int CurrentStep { get; set; }
        public string Description { get; set; }
        public ElementReference InputTitleRef { get; set; }
        public CalculatorBlock ParentBlock { get; set; }
        public DashboardBlock Block { get; set; }

        /// <summary>
        /// Picks which selector ValidateInputSettings checks and which one NotifyParent stores in
        /// the block.
        /// </summary>
        public bool IsSingleValue { get; set; } 
        public DataTable[] Datatables { get; set; }
        public DataTable SelectedDatatable { get; private set; }
        /// <summary>
        /// Position of SelectedDatatable in Datatables. In Edit mode it comes from the saved
        /// selector and is used to pick the table back out.
        /// </summary>
        public int TableIndex { get; private set; }
        public List<DataRow> TableList { get; private set; }
        private SingleValuePanelDisplaySettings DisplaySettings { get; set; }

        /// <summary>
        /// True while GenerateTableList clears and refills TableList, so the grid can be torn down
        /// and rebuilt for the new table.
        /// </summary>
        public bool ResetGrid { get; set; }

        #endregion



        protected override void OnInitialized()
        {
            try
            {
                // Get editor default values, generally in SetDefaultValues method
                SetDefaultValues(EditorWrapper.CaseView);
                // This runs after SetDefaultValues, so it keeps any selector read from an existing
                // block and otherwise starts in single-value mode with an empty selector.
                IsSingleValue = MultiColumnsSelector == null;
                if (IsSingleValue && SingleValueSelector == null)
                {
                    SingleValueSelector = new SelectorSingleValueFromLabel();
                }
                // Starts at step 2, the same step HandleOutputTypeSelection moves to once an
                // output type is chosen.
                CurrentStep = 2;
            }
            catch (Exception e)
            {

                // Errors during setup are logged and shown to the user instead of being rethrown,
                // so the component still renders.
                Log.LogError(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Not Used
        /// </summary>
        /// <returns></returns>
        public override async Task AutoGenerateTitle()
        {
            return;
        }
        /// <summary>
        /// Not Used
        /// </summary>
        /// <param name="block">Block</param>
        /// <returns>null</returns>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            return null;
        }


        /// <summary>
        /// Sets the title input value
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public async Task SetTitle(string title)
        {
            Title = title;
            // The short delay yields before re-rendering, and InvokeAsync keeps StateHasChanged on
            // the renderer's context.
            await Task.Delay(10);
            await InvokeAsync(StateHasChanged);
        }
        #region Abstract



        #region Validate Settings

        public override void ValidateInputSettings()
        {
            // Cleared on each run so messages from an earlier validation are not passed to the
            // parent again.
            ValidationErrorMessages.Clear();

            if (IsSingleValue)
            {
                if (SingleValueSelector == null)
                {
                    ValidationErrorMessages.Add("Valid data is required");
                }
            }
            else
            {
                if (MultiColumnsSelector == null)
                {
                    ValidationErrorMessages.Add("Valid data is required");
                }
            }
            // An empty message list means the selector for the current mode exists, so the block
            // can be built.
            if (!ValidationErrorMessages.Any())
            {
                NotifyParent(true);
            }
            else
            {
                NotifyParent(false);
            }
            
        }

        #endregion

        #region Notify Parent

        /// <summary>
        /// Notify parent of the block editor, via EditorWrapper.
        /// If success is true, it will set a new block in EditorWrapper that will notify the parent
        /// If success is false, it will add all validation error messages to the error message array
        /// </summary>
        protected override void NotifyParent(bool success)
        {
            try
            {
                // Notify Parent Only if validation succeeded
                if (success)
                {
                    // Serialize Display Settings then store the Settings in a block
                    string settings = System.Text.Json.JsonSerializer.Serialize(DisplaySettings);
                    // The new block carries the parent and the settings JSON; DisplaySettings is
                    // the fresh default unless Edit mode read saved JSON.
                    DashboardBlock newBlock = new DashboardBlock
                    {
                        ParentBlock = ParentBlock,
                        DisplaySettings = settings,
                    };

                    if (IsSingleValue)
                    {
                        newBlock.DataSelector = SingleValueSelector;
                    }
                    else
                    {
                        newBlock.DataSelector = MultiColumnsSelector;
                    }

                    // Title and Description go on the wrapper rather than the block, so they must
                    // be set before SetValidBlock hands the block on.
                    EditorWrapper.Title = Title;
                    EditorWrapper.Description = Description;
                    EditorWrapper.SetValidBlock(newBlock);
                }
                else
                {
                    // On failure no block is created, and only the error messages reach the
                    // wrapper.
                    EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            }
        }

        #endregion


        #region Initialize Values



        #region Default Values

        /// <summary>
        /// Get Default Value
        /// SettingsView, will contains the parent block when the value is EditNewBlock,
        /// or the existing block when the value is EditExistingBlock
        /// Based on the value the parent block or existing block will not be null.
        /// </summary>
        /// <param name="caseView">Project SuperCase</param>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // Both collections are reset first, so an Add with no tables still ends with an empty
            // row list and default display settings.
            TableList = new List<DataRow>();
            DisplaySettings = new SingleValuePanelDisplaySettings();
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    ParentBlock = EditorWrapper.ParentBlock as CalculatorBlock;
                    // With no output tables, Datatables and SelectedDatatable stay null and
                    // TableIndex stays 0.
                    if (ParentBlock.OutputData.TableCount > 0)
                    {
                        Datatables = ParentBlock.OutputData.Tables;
                        SelectedDatatable = ParentBlock.OutputData.GetFirstTable();
                        // GenerateTableList runs synchronously up to its first await, so TableList
                        // is null at this point and is filled after the delay completes.
                        GenerateTableList();
                        TableIndex = Array.IndexOf(Datatables, SelectedDatatable);
                    }
                    break;
                case ESettingsViewState.Edit:
                    Block = EditorWrapper.ExistingBlock as DashboardBlock;
                    // Saved settings replace the defaults only when the block has a settings
                    // string.
                    if (Block?.DisplaySettings != null)
                    {
                        DisplaySettings = System.Text.Json.JsonSerializer.Deserialize<SingleValuePanelDisplaySettings>(Block.DisplaySettings);
                    }
                    // The parent is read from the existing block, so later table lookups use the
                    // same calculator output as when the block was saved.
                    ParentBlock = EditorWrapper.ExistingBlock.ParentBlock as CalculatorBlock;
                    Title = Block?.Title;
                    Description = Block?.Description;
                    InitializeEditValues();
                    break;
            }
        }

        #endregion

        public async Task DataTablesChanged(ChangeEventArgs args)
        {
            // The change value is the option index as text. For example, "1" selects
            // Datatables[1]; a non-numeric value makes int.Parse throw.
            SelectedDatatable = Datatables[int.Parse($"{args.Value}")];
            // Recomputed from the reference, which gives back the parsed index unless the same
            // table appears twice in the array.
            TableIndex = Array.IndexOf(Datatables, SelectedDatatable);
            StateHasChanged();
            await GenerateTableList();
        }

        public void InitializeEditValues()
        {
            // This must run before the table lookup, because it sets TableIndex from the saved
            // selector.
            InitializeSelector();
            if (ParentBlock.OutputData.TableCount > 0)
            {
                Datatables = ParentBlock.OutputData.Tables;
            }
            // Uses the saved index, so a selector saved with TableIndex 2 reopens on the third
            // table.
            SelectedDatatable = Datatables[TableIndex];
            GenerateTableList();
        }

        private void InitializeSelector()
        {
            SingleValueSelector = null;
            MultiColumnsSelector = null;
            if (Block != null)
            {
                var selector = Block.DataSelector;
                // A selector of any other type leaves both fields null. OnInitialized then treats
                // this as single-value mode and creates an empty selector.
                switch (selector)
                {
                    case SelectorMultiColumns multi:
                        MultiColumnsSelector = Block.DataSelector as SelectorMultiColumns;
                        TableIndex = MultiColumnsSelector.TableIndex;
                        break;
                    case SelectorSingleValueFromLabel single:
                        SingleValueSelector = Block.DataSelector as SelectorSingleValueFromLabel;
                        TableIndex = SingleValueSelector.TableIndex;
                        break;
                }
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Renders twice: once with ResetGrid true and no rows, then again with the rows of
        /// SelectedDatatable.
        /// </summary>
        private async Task GenerateTableList()
        {
            ResetGrid = true;
            TableList = null;

            await Task.Delay(10);
            await InvokeAsync(StateHasChanged);

            // With no selected table, TableList stays null after the reset instead of becoming an
            // empty list.
            if (SelectedDatatable != null)
            {
                TableList = SelectedDatatable.Rows.OfType<DataRow>().Select(x => x).ToList();
            }

            // The rows are in place before ResetGrid is cleared, so the grid rebuilds with the new
            // table's data on the next render.
            ResetGrid = false;

            await Task.Delay(10);
            await InvokeAsync(StateHasChanged);
        }

        private void HandleSortColumn((string, Super.Components.Grid.ESuperDataGridSortOrder, Guid) args)
        {
        }

        private void HandleColumnSelected((string, bool) args)
        {
        }


        public void HandleOutputTypeSelection(EDataTableSelectorType selectorType)
        {
            SingleValueSelector = null;
            MultiColumnsSelector = null;
            // Any other selector type leaves both selectors null and IsSingleValue unchanged, so
            // validation then fails for whichever mode was active.
            switch (selectorType)
            {
                case EDataTableSelectorType.Single:
                    SingleValueSelector = new SelectorSingleValueFromLabel();
                    IsSingleValue = true;
                    break;
                case EDataTableSelectorType.Multiple:
                    MultiColumnsSelector = new SelectorMultiColumns();
                    IsSingleValue = false;
                    break;
            }
        
            ChangeWizardStep(2);
        }

        /// <summary>
        /// Only stores the step number; nothing here checks that the step is in range.
        /// </summary>
        public void ChangeWizardStep(int stepNumber)
        {
            CurrentStep = stepNumber;
        }

    }
}
