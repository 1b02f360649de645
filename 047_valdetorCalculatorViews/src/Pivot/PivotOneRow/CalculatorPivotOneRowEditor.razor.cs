/*
 * Editor code-behind for a Blazor panel that configures a one-row pivot calculator block. The user
 * chooses category columns, aggregates, filters, a sort column and order, and a row limit, and
 * each change re-runs the calculator against the editor's case view to fill a preview grid.
 * OnInitialized builds a fresh calculator through SetDefaultValues, which copies settings from an
 * existing block when editing. The first render then applies any stored display settings and runs
 * the first calculation. Every change handler funnels into HandleChanges, which rebuilds
 * PivotOutput and CurrentTable, prunes column display settings and forces a grid refresh.
 * ValidateInputSettings runs the FluentValidation validator, and NotifyParent then either hands
 * the wrapper a CalculatorBlock carrying serialized display settings or passes it the error
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using FluentValidation;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Label;
using valdetor.CalculatorViews.Info;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Super.Components.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.CalculatorViews.Pivot.PivotOneRow
{
    public partial class CalculatorPivotOneRowEditor : ValdetorCalculatorEditorBase
    {
        #region Injection and Generated Properties

        /// <summary>
        /// Used only to publish the show-data dialog event when a grid link is clicked; the
        /// null-conditional call skips publishing if no bus is set.
        /// </summary>
        [Inject]
        public ISessionBus SessionBus { get; set; }

        #endregion Injection and Generated Properties
        
        /// <summary>
        /// Working calculator that every handler edits in place; SetDefaultValues replaces it with
        /// a new instance on initialization.
        /// </summary>
        public CalculatorPivotOneRow Calculator { get; set; }

        /// <summary>
        /// Sorted by DisplayName for the picker; stays null when GetValidCategoryColumns returns
        /// null.
        /// </summary>
        public List<SuperColumn> ValidCategoryColoumns { get; private set; }

        /// <summary>
        /// Result of the last calculation; it is not cleared when all category columns are removed,
        /// so sort column choices keep reflecting the previous output.
        /// </summary>
        public PivotOneRowOutput PivotOutput { get; private set; }
        /// <summary>
        /// This is the initial datatable that can then be modified by the user if they add aggregated columns
        /// </summary>
        public DataTable CurrentTable { get; private set; }

        /// <summary>
        /// Set to true and back to false across two renders by RefreshDataGrid.
        /// </summary>
        public bool RefreshGrid { get; private set; }

        #region Validator Properties

        /// <summary>
        /// Created on the first validation and reused afterwards.
        /// </summary>
        public CalculatorPivotOneRowValidator CalculatorValidator { get; private set; }

        #endregion Validator Properties

        /// <summary>
        /// True only while Calculate runs inside HandleChanges, so the grid can render greyed out.
        /// </summary>
        public bool Loading { get; private set; }

        public ValdetorDropdownTextSingle SortColumnDropDownReference { get; set; }

        /// <summary>
        /// Rebuilt each time the format dialog opens, mapping each CurrentTable column name to its
        /// data type.
        /// </summary>
        public Dictionary<string, Type> ColumnMap { get; private set; }

        public bool ColumnFormatDialogVisible { get; private set; }

        /// <summary>
        /// Comes from the existing block's JSON or from the format dialog, and may be null until
        /// one of these sets it.
        /// </summary>
        public DataColumnDisplaySettings DisplaySettings { get; private set; }

        /// <summary>
        /// Assigned the same list instance as DisplaySettings.DataColumnSettings, so pruning one
        /// also changes the other.
        /// </summary>
        public List<SuperDataTableColumnFormatter> ColumnFormatters { get; private set; }

        /// <summary>
        /// Holds only the plain descending and ascending orders; SetDefaultValues maps stored slope
        /// orders onto these two.
        /// </summary>
        public List<EnumOrdering> ValidOrdering { get; set; }

        public int? MaxRows { get; set; }
        #region Blazor Methods

        /// <summary>
        /// Any exception during setup goes to RaiseException instead of propagating to the
        /// renderer.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // this gets called when the block object is clicked and an Edit UI panel is rendered
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Applying the display settings also rebuilds the formatters and runs
                // HandleChanges, so an edited block shows its pivot as soon as it first renders.
                await UpdateDisplaySettings(DisplaySettings);
                StateHasChanged();
            }
        }

        #endregion Blazor Methods

        #region Override Methods

        // overridden to do custom logic when generating title and description
        // currently applies logic that the base doesn't like (block is null initially)
        public override Task AutoGenerateTitle()
        {
            // Completes immediately without generating a title.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the summary shown for a block; for example, 2 filters, 3 columns, 1 aggregate and
        /// MaxRows 50 give Filters=2, Columns=3, Aggregates=1 and "Max Rows"=50, and the "Max Rows"
        /// entry is left out when MaxRows is null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if (block is CalculatorBlock calc && calc.Calculator is CalculatorPivotOneRow temp)
            {
                var returnValue = new Dictionary<string, object>
                {
                    {"Filters", temp.FilterList.List.Count()},
                    {"Columns", temp.CategoryColumnNames.Count()},
                    {"Aggregates", temp.AggregationSettingsList.Count()},
                };
                if(temp.MaxRows != null)
                    returnValue.Add("Max Rows", temp.MaxRows);
                return returnValue;
            }

            // Any block that is not a pivot calculator block gets an empty summary.
            return new Dictionary<string, object>();
        }

        protected override void NotifyParent(bool success)
        {
            // set the settings on the case district for use in processing
            try
            {
                if (success)
                {
                    // GetCalculator returns the live Calculator, so the block wraps the same
                    // instance the editor keeps editing.
                    var calculator = GetCalculator() as CalculatorPivotOneRow;
                    var currentBlock = new CalculatorBlock
                    {
                        Calculator = calculator,
                    };
                    // Display settings are worked out from the calculator's current columns before
                    // any wrapper settings text is loaded onto it.
                    SetDisplaySettings(currentBlock);

                    // When the wrapper carries settings text, it is loaded onto the calculator
                    // after the display settings have already been set.
                    if (!string.IsNullOrEmpty(EditorWrapper?.Settings))
                    {
                        // set the block settings
                        // after setting, and running the validation - the calculator object will be populated
                        // this is what we store in the block
                        currentBlock.Calculator.LoadSettingsFromText(EditorWrapper.Settings);
                    }

                    // tell the wrapper that we are valid
                    EditorWrapper?.SetValidBlock(currentBlock);
                }
                else
                {
                    // tell the block that we have validation errors
                    EditorWrapper?.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        /// <summary>
        /// Collects every error message; any message at all sends NotifyParent(false), and only an
        /// empty list lets the block through.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                // Create the validator - based on our Calculator - or use existing one
                CalculatorValidator ??= new CalculatorPivotOneRowValidator();

                // validate the object based on the class we have defined for this calculator
                var validationResults = CalculatorValidator.Validate(Calculator);

                // grab the list of errors out
                ValidationErrorMessages = (from failure in validationResults.Errors select failure.ErrorMessage).ToList();

                // if we have actual errors then invoke false
                if (ValidationErrorMessages.Any())
                    NotifyParent(false);
                else
                    // yes so call the notifyParent callback with true
                    NotifyParent(true);
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        /// <summary>
        /// The base class gets us the existing calculator object
        /// </summary>
        protected override object GetCalculator()
        {
            return Calculator;
        }

        /// <summary>
        /// Set the default values for the calculator.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // Starts from a fresh calculator with empty filters, aggregates and columns and
            // descending order, then overrides these from the existing block when editing.
            Calculator = new CalculatorPivotOneRow();
            var columns = CalculatorPivotOneRow.GetValidCategoryColumns(caseView);
            ValidCategoryColoumns = columns?.OrderBy(x => x.DisplayName).ToList();
            Calculator.FilterList = new SuperFilterList();
            Calculator.AggregationSettingsList = new List<AggregationSettings>();
            Calculator.CategoryColumnNames = Array.Empty<string>();
            CurrentTable = new DataTable();
            Calculator.SortOrder = EnumOrdering.Descending;
            ValidOrdering = new List<EnumOrdering>() { EnumOrdering.Descending, EnumOrdering.Ascending };
            // This stuff is needed to load the block view for editing
            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                // Copies settings only when the existing block holds a pivot calculator; any other
                // block leaves the defaults in place.
                if (EditorWrapper?.ExistingBlock is CalculatorBlock currentBlock)
                {
                    if (currentBlock.Calculator != null)
                    {
                        CalculatorPivotOneRow sumBlock;
                        sumBlock = currentBlock.Calculator as CalculatorPivotOneRow;
                        if (sumBlock != null)
                        {
                            Calculator.SortColumnName = sumBlock.SortColumnName;
                            Calculator.SortOrder = sumBlock.SortOrder;
                            // Slope orders have no entry in ValidOrdering, so they are mapped onto
                            // the plain orders; for example, SlopeAscending becomes Ascending.
                            if (Calculator.SortOrder == EnumOrdering.SlopeDescending)
                                Calculator.SortOrder = EnumOrdering.Descending;
                            if (Calculator.SortOrder == EnumOrdering.SlopeAscending)
                                Calculator.SortOrder = EnumOrdering.Ascending;
                            // The filter list is rebuilt from the serialized text of the stored
                            // one, so it is a separate object; the aggregate list and column array
                            // below are assigned directly and stay shared with the existing
                            // block's calculator.
                            Calculator.FilterList = new SuperFilterList();
                            Calculator.MaxRows = sumBlock.MaxRows;
                            Calculator.AggregationSettingsList = sumBlock.AggregationSettingsList;
                            if (Calculator.AggregationSettingsList != null)
                            {
                                foreach (var aggregationSettings in Calculator.AggregationSettingsList)
                                {
                                    // Empty activity names become null; HandleChanges applies the
                                    // same normalization to new aggregates.
                                    if (string.IsNullOrEmpty(aggregationSettings.ActivityName))
                                        aggregationSettings.ActivityName = null;
                                }
                            }
                            Calculator.CategoryColumnNames = sumBlock.CategoryColumnNames;
                            var filterSettings = sumBlock?.FilterList?.SaveSettingsToString();
                            if (!string.IsNullOrEmpty(filterSettings))
                            {
                                Calculator.FilterList.LoadSettingsFromText(filterSettings);
                            };
                        }
                        // Restores column formatting from the block's JSON; OnAfterRenderAsync
                        // later applies it.
                        if(currentBlock != null)
                            if(!string.IsNullOrEmpty(currentBlock.DisplaySettings))
                                DisplaySettings = JsonSerializer.Deserialize<DataColumnDisplaySettings>(currentBlock.DisplaySettings);
                    }
                }
            }
        }

        /// <summary>
        /// Central recalculation: takes the aggregates and column names to use, falls back to empty
        /// collections when they are null, recomputes the pivot and then updates display settings
        /// and the grid.
        /// </summary>
        private async Task HandleChanges(PivotColoumnAndAggregateData data)
        {
            try
            {
                Calculator ??= new CalculatorPivotOneRow();
                
                if (data?.Aggregates == null)
                    Calculator.AggregationSettingsList = new();
                else
                    Calculator.AggregationSettingsList = data.Aggregates;
                if(Calculator.AggregationSettingsList != null)
                {
                    foreach (var aggregationSettings in Calculator.AggregationSettingsList)
                    {
                        if (string.IsNullOrEmpty(aggregationSettings.ActivityName))
                            aggregationSettings.ActivityName = null;
                    }
                }

                if (data?.ColumnNames == null)
                    Calculator.CategoryColumnNames = Array.Empty<string>();
                else
                    Calculator.CategoryColumnNames = data.ColumnNames;

                // A pivot is computed only when a case view exists and at least one category
                // column is chosen; otherwise the preview becomes an empty table.
                if (EditorWrapper.CaseView != null && Calculator.CategoryColumnNames != null)
                {
                    if (Calculator.CategoryColumnNames.Any())
                    {
                        //Reponsible for rendering the gray out of the grid
                        Loading = true;
                        // The short delay and render let the greyed-out grid appear before the
                        // synchronous Calculate call occupies the thread.
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                    
                        PivotOutput = Calculator.Calculate(EditorWrapper.CaseView);
                        Loading = false;
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                        // A missing or failed result gives an empty table instead of stale rows.
                        if(PivotOutput?.Result != null && PivotOutput.Result.IsOk)
                            CurrentTable = PivotOutput.GetFirstTable();
                        else
                            CurrentTable = new DataTable();
                    }
                    else CurrentTable = new DataTable(); // this try to avoid breaks when all columns are removed before a prior artifact validation
                }
                else CurrentTable = new DataTable();


                // Display settings are pruned against the new columns before the grid is forced to
                // re-render.
                await UpdateColumnFormatSettings();
                await RefreshDataGrid();
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        /// <summary>
        /// Renders once with RefreshGrid true and once with it false, yielding between them so the
        /// grid sees the flag both set and cleared.
        /// </summary>
        private async Task RefreshDataGrid()
        {
            RefreshGrid = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            RefreshGrid = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only reacts when both a row and a column were clicked and the table has a CaseView
        /// column; it publishes that row's case view with the table name as the dialog title.
        /// </summary>
        private void HandleOnLinkClicked(GridSelectionResult selectionResult)
        {
            try
            {
                if (selectionResult.Row != null && selectionResult.Column != null)
                {
                    if (CurrentTable.Columns.Contains("CaseView"))
                    {
                        var caseView = selectionResult.Row.Field<SuperCaseView>("CaseView");
                        SessionBus?.Publish(new ShowDataDialogEvent()
                        {
                            CaseView = caseView,
                            Title = CurrentTable.TableName
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        /// <summary>
        /// Returns an empty list before any pivot has been calculated.
        /// </summary>
        private List<string> GetValidSortColumns()
        {
            if (PivotOutput != null)
                return CalculatorPivotOneRow.GetValidSortColumnNames(PivotOutput).ToList();
            return new List<string>();
        }

        /// <summary>
        /// Copies the incoming filters into the calculator's own list through their serialized
        /// text; blank text clears the list. It then recalculates with the current aggregates and
        /// columns.
        /// </summary>
        private async void HandleFilterListChanged(SuperFilterList args)
        {
            try
            {
                this.Calculator ??= new CalculatorPivotOneRow();
                string filterSettings = args.SaveSettingsToString();
                if (string.IsNullOrWhiteSpace(filterSettings))
                {
                    Calculator.FilterList.Clear();
                }
                else
                {
                    Calculator.FilterList.LoadSettingsFromText(filterSettings);
                }
                await HandleChanges(new PivotColoumnAndAggregateData()
                {
                    Aggregates = Calculator?.AggregationSettingsList,
                    ColumnNames = Calculator?.CategoryColumnNames
                });
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

        }
        #endregion Override Methods

        /// <summary>
        /// Builds the block's display settings from the current category columns plus every
        /// aggregate with a non-blank column name; with no such columns the block gets null.
        /// </summary>
        private void SetDisplaySettings(CalculatorBlock currentBlock)
        {
            var columnNames = new List<string>();
            if (Calculator?.CategoryColumnNames != null)
            {
                columnNames.AddRange(Calculator.CategoryColumnNames);
            }
            if(Calculator?.AggregationSettingsList != null)
            {
                foreach (var aggregationSettings in Calculator.AggregationSettingsList)
                {
                    if (!string.IsNullOrWhiteSpace(aggregationSettings.AggregateColumnName))
                    {
                        columnNames.Add(aggregationSettings.AggregateColumnName);
                    }
                }
            }

            if (columnNames == null)
            {
                currentBlock.DisplaySettings = null;
                return;
            }

            if (!columnNames.Any())
            {
                currentBlock.DisplaySettings = null;
                return;
            }

            // If the editor has no settings of its own yet, it takes them from the existing block;
            // an existing block with empty JSON leaves the new block's settings null.
            if (EditorWrapper.ExistingBlock != null && DisplaySettings == null)
            {
                if (string.IsNullOrEmpty(EditorWrapper.ExistingBlock.DisplaySettings))
                {
                    currentBlock.DisplaySettings = null;
                    return;
                }
                DisplaySettings = JsonSerializer.Deserialize<DataColumnDisplaySettings>(EditorWrapper.ExistingBlock.DisplaySettings);
            }


            //Remove switched columns
            if(DisplaySettings != null && DisplaySettings.DataColumnSettings != null && columnNames != null)
            {
                // Drops entries for columns that no longer exist; for example, settings for A, B
                // and C with current columns A and C lose B. This changes the editor's own
                // DisplaySettings as well as the serialized copy.
                DisplaySettings.DataColumnSettings.Where(x => !columnNames.Contains(x.ColumnName)).ToList().ForEach(x => DisplaySettings.DataColumnSettings.Remove(x));
            }
            if (DisplaySettings != null)
            {
                // Stays unset on the block when no settings exist, even though columns are
                // present.
                currentBlock.DisplaySettings = JsonSerializer.Serialize(DisplaySettings);
            }
        }
        /// <summary>
        /// Maps each column of the current preview table to its type for the dialog and makes sure
        /// the dialog has a settings object to edit.
        /// </summary>
        private async Task ShowColumnFormatDialog()
        {
            ColumnMap = new();
            var columns = CurrentTable?.Columns;
            if (columns != null)
            {
                foreach (DataColumn column in columns)
                {
                    ColumnMap.Add(column.ColumnName, column.DataType);
                }
            }
            DisplaySettings ??= new();
            ColumnFormatDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task UpdateColumnFormatSettings()
        {
            // The temporary block is discarded; what remains is the loading and pruning
            // SetDisplaySettings applies to DisplaySettings.
            SetDisplaySettings(new CalculatorBlock { Calculator = Calculator, DisplaySettings = DisplaySettings != null ? JsonSerializer.Serialize(DisplaySettings) : null });
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Stores the chosen settings, closes the dialog, rebuilds the formatters and recalculates
        /// so the grid shows the new formatting.
        /// </summary>
        private async Task UpdateDisplaySettings(DataColumnDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            ColumnFormatDialogVisible = false;
            SetColumnFormatters();
            await HandleChanges(new PivotColoumnAndAggregateData()
            {
                Aggregates = Calculator?.AggregationSettingsList,
                ColumnNames = Calculator?.CategoryColumnNames
            });
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Uses the same column set as SetDisplaySettings, so formatting is disabled exactly when
        /// there are no category columns and no named aggregate columns.
        /// </summary>
        private bool DisableSetFormatButton()
        {
            var columnNames = new List<string>();
            if (Calculator?.CategoryColumnNames != null)
            {
                columnNames.AddRange(Calculator.CategoryColumnNames);
            }
            if(Calculator?.AggregationSettingsList != null)
            {
                foreach (var aggregationSettings in Calculator.AggregationSettingsList)
                {
                    if (!string.IsNullOrWhiteSpace(aggregationSettings.AggregateColumnName))
                    {
                        columnNames.Add(aggregationSettings.AggregateColumnName);
                    }
                }
            }
            return !columnNames.Any();
        }

        private void SetColumnFormatters()
        {
            ColumnFormatters = new List<SuperDataTableColumnFormatter>();
            if (DisplaySettings?.DataColumnSettings != null)
            {
                // When settings have no column entries, the formatter list stays empty and is not
                // null.
                ColumnFormatters = DisplaySettings.DataColumnSettings;
            }
        }

        /// <summary>
        /// Ignored while no calculator exists; otherwise stores the order and recalculates.
        /// </summary>
        private async Task HandleSortOrderChanged(EnumOrdering ordering)
        {
            if (Calculator == null)
                return;
            Calculator.SortOrder = ordering;
            await HandleChanges(new PivotColoumnAndAggregateData()
            {
                Aggregates = Calculator?.AggregationSettingsList,
                ColumnNames = Calculator?.CategoryColumnNames
            });
        }

        /// <summary>
        /// Ignored while no calculator exists; otherwise stores the column name and recalculates.
        /// </summary>
        private async Task HandleSortColumnChanged(string columnName)
        {
            if (Calculator == null)
                return;
            Calculator.SortColumnName = columnName;
            await HandleChanges(new PivotColoumnAndAggregateData()
            {
                Aggregates = Calculator?.AggregationSettingsList,
                ColumnNames = Calculator?.CategoryColumnNames
            });
        }

        private async Task HandleMaxRowsChanged(ChangeEventArgs args)
        {
            if (Calculator == null)
                return;
            // Text such as "25" becomes 25, while text that does not parse, such as "abc" or an
            // empty string, becomes null.
            if (args.Value == null)
                Calculator.MaxRows = null;
            else
                Calculator.MaxRows = int.TryParse($"{args.Value}", out var maxRows) ? maxRows : null;
            await HandleChanges(new PivotColoumnAndAggregateData()
            {
                Aggregates = Calculator?.AggregationSettingsList,
                ColumnNames = Calculator?.CategoryColumnNames,
            });
        }
    }
}
