/*
 * Editor component that builds and edits a show-data calculator: it selects case columns, a sort
 * column and direction, a row limit, a custom export template and per-column display formats.
 * OnInitialized creates the working CalculatorShowData, then SetDefaultValues fills it, either
 * with defaults in Add mode or from the wrapper's existing block in Edit mode. UI handlers change
 * Calculator and CaseColumns directly. ValidateInputSettings runs the validator and calls
 * NotifyParent, which either hands the wrapper a new CalculatorBlock with serialized display
 * settings or passes on the error messages. DisplaySettings is shared by the format dialog,
 * SetDefaultValues and SetDisplaySettings, and entries for columns that are no longer selected are
 * pruned before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Uploader;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculator.Info;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Status;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Super.Components.Toast;

namespace valdetor.CalculatorViews.Info.ShowData
{
    public partial class CalculatorShowDataEditor : ValdetorCalculatorEditorBase
    {
        /// <summary>
        /// Working calculator that every handler edits; GetCalculator returns it and NotifyParent
        /// wraps it in a block.
        /// </summary>
        private CalculatorShowData Calculator { get; set; }
        /// <summary>
        /// Columns that may be selected, from CalculatorShowData.GetValidColumns; used to turn
        /// saved names back into SuperColumn objects.
        /// </summary>
        private List<SuperColumn> ValidCaseColumns { get; set; }
        /// <summary>
        /// Chosen sort column object; Calculator.SortBy holds only its name.
        /// </summary>
        private SuperColumn SortCaseColumn { get; set; }
        private List<SortOrderEnum> ValidSortDirection { get; set; }
        private CalculatorShowDataValidator Validator { get; set; }

        public bool ColumnFormatDialogVisible { get; set; }
        /// <summary>
        /// Rebuilt each time the format dialog opens: maps each selected name that matches a valid
        /// column with a known data type to its CLR type.
        /// </summary>
        public Dictionary<string, Type> ColumnMap { get; private set; }
        /// <summary>
        /// Set true for one render and then false for the next when the case column selection
        /// changes.
        /// </summary>
        private bool ResetSortColumnNames { get; set; }
        /// <summary>
        /// Set only after the first render.
        /// </summary>
        private bool Loaded { get; set; }

        /// <summary>
        /// Defaults to 1024 * 1024 = 1,048,576 bytes.
        /// </summary>
        public long MaxFileSize { get; set; } = 1024 * 1024;
        /// <summary>
        /// Display settings being edited; null until loaded from an existing block, created by the
        /// dialog or returned from it.
        /// </summary>
        public DataColumnDisplaySettings? DisplaySettings { get; private set; }

        /// <summary>
        /// SuperColumn objects for the current selection, kept in step with
        /// Calculator.CaseColumnNames by the init methods and the selection handler.
        /// </summary>
        public List<SuperColumn> CaseColumns { get; private set; }

        protected override void OnInitialized()
        {
            ValidCaseColumns = new List<SuperColumn>();
            ValidSortDirection = new List<SortOrderEnum>();
            Calculator = new CalculatorShowData();
            Validator = new CalculatorShowDataValidator();

            // Runs after Calculator and the lists are created, so EditorWrapper and its CaseView
            // must already be set here.
            SetDefaultValues(EditorWrapper.CaseView);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    Loaded = true;
                    // The 1 ms delay yields, so the first render finishes before the re-render
                    // that sees Loaded = true.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // A block that is not a CalculatorBlock holding a CalculatorShowData yields an empty
            // dictionary.
            var calculator = (block as CalculatorBlock)?.Calculator as CalculatorShowData;
            if (calculator == null)
            {
                return new Dictionary<string, object>();
            }

            // For example, three case column names give "3 selected" and a null array gives "0
            // selected".
            var result = new Dictionary<string, object>
            {
                ["Case Columns"] = $"{calculator.CaseColumnNames?.Count() ?? 0} selected"
            };
            // Sort entries are added only when SortBy exists, but Max Rows is always added.
            if (calculator.SortBy != null)
            {
                result.Add("Sort Column", calculator.SortBy.ColumnName);
                result.Add("Sort Direction", calculator.SortBy.SortOrder);
            }
            result.Add("Max Rows", calculator.MaxRows);

            return result;
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override void NotifyParent(bool success)
        {
            try
            {
                if (success)
                {
                    // The block wraps the editor's own Calculator object, so later edits in this
                    // editor are seen through that block.
                    var currentBlock = new CalculatorBlock { Calculator = Calculator };
                    SetDisplaySettings(currentBlock);
                    // The wrapper's settings text is applied through dynamic dispatch, so
                    // LoadSettingsFromText is resolved at runtime. If the method does not exist,
                    // the call throws and the catch below handles it.
                    if (!string.IsNullOrEmpty(EditorWrapper.Settings))
                    {
                        ((dynamic)currentBlock.Calculator).LoadSettingsFromText(EditorWrapper.Settings);
                    }
                    EditorWrapper.SetValidBlock(currentBlock);
                }
                else
                {
                    // On failure no block is set and the wrapper gets the current messages.
                    EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Writes display settings only when at least one case column is selected. If no dialog
        /// result exists yet for an existing block, the settings are read from that block's JSON,
        /// and an empty JSON string gives null. With no existing block and no settings, the block's
        /// DisplaySettings is left unassigned.
        /// </summary>
        private void SetDisplaySettings(CalculatorBlock currentBlock)
        {
            if (Calculator.CaseColumnNames == null)
            {
                currentBlock.DisplaySettings = null;
                return;
            }

            if (!Calculator.CaseColumnNames.Any())
            {
                currentBlock.DisplaySettings = null;
                return;
            }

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

            // Remove stale display settings for columns no longer in the selection
            if (DisplaySettings?.DataColumnSettings != null && Calculator.CaseColumnNames != null)
            {
                // ToList takes a snapshot so entries can be removed without changing the list
                // being enumerated. For example, settings for A, B and C with selection A and C
                // remove B.
                DisplaySettings.DataColumnSettings
                    .Where(x => !Calculator.CaseColumnNames.Contains(x.ColumnName))
                    .ToList()
                    .ForEach(x => DisplaySettings.DataColumnSettings.Remove(x));
            }

            if (DisplaySettings != null)
            {
                // Stored on the block as a JSON string.
                currentBlock.DisplaySettings = JsonSerializer.Serialize(DisplaySettings);
            }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                // Valid columns come first because both branches below resolve names against them.
                SetValidCaseColumns(caseView);
                SetValidSortDirection();
                // If this throws, the catch leaves Calculator with whatever was set before the
                // failure.
                ArgumentNullException.ThrowIfNull(EditorWrapper, nameof(EditorWrapper));

                if (Calculator == null)
                {
                    Calculator = new CalculatorShowData();
                }
                if (EditorWrapper.SettingsViewState == ESettingsViewState.Add)
                {
                    // In Add mode the selection starts as only the case id column, or null if that
                    // column is not valid.
                    Calculator.CaseColumnNames = InitCalculatorCaseColumnNames(ValidCaseColumns, caseView);
                    // The sort starts ascending on the first selected column. The next call then
                    // overwrites the name with the first entry of CaseColumns, or null if there is
                    // none, which the following line turns into an empty string.
                    Calculator.SortBy = new SortColumn { SortOrder = SortOrderEnum.Ascending, ColumnName = Calculator.CaseColumnNames?.FirstOrDefault() ?? string.Empty };
                    HandleSortColumnChanged(CaseColumns?.FirstOrDefault());
                    Calculator.SortBy.ColumnName ??= string.Empty;
                    // New blocks default to 1000 rows.
                    Calculator.MaxRows = 1000;
                    Calculator.CustomExportSettings = new CustomExport();
                }
                else if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
                {
                    // Edit mode expects the existing block to be a CalculatorBlock holding a
                    // CalculatorShowData; anything else throws here and is caught.
                    var existingBlock = EditorWrapper.ExistingBlock as CalculatorBlock;
                    var existingCalculator = existingBlock.Calculator as CalculatorShowData;
                    // The saved names are kept as they are, even ones that are no longer valid;
                    // only CaseColumns is filtered.
                    Calculator.CaseColumnNames = SetInitCaseColumnNames(existingCalculator.CaseColumnNames, ValidCaseColumns);
                    Calculator.SortBy = existingCalculator.SortBy ?? new SortColumn { SortOrder = SortOrderEnum.Ascending };
                    // The sort column is looked up through the case view's log, using an empty
                    // name when none was saved.
                    HandleSortColumnChanged(caseView.Log.GetColumn(existingCalculator?.SortBy?.ColumnName ?? ""));
                    Calculator.MaxRows = existingCalculator.MaxRows;
                    Calculator.CustomExportSettings = existingCalculator.CustomExportSettings;

                    if (Calculator.CustomExportSettings == null)
                    {
                        Calculator.CustomExportSettings = new CustomExport();
                    }

                    // Saved display settings are loaded here so that the format dialog starts from
                    // them.
                    if (existingBlock != null && !string.IsNullOrEmpty(existingBlock.DisplaySettings))
                    {
                        DisplaySettings = JsonSerializer.Deserialize<DataColumnDisplaySettings>(existingBlock.DisplaySettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        /// <summary>
        /// Sets CaseColumns to the valid columns that match the given names and returns the names
        /// unchanged. For example, names ["A","X"] with valid columns A and B give CaseColumns [A]
        /// and return ["A","X"].
        /// </summary>
        private string[] SetInitCaseColumnNames(string[] caseColumnNames, List<SuperColumn> validCaseColumns)
        {
            var columns = new List<SuperColumn>();
            if (caseColumnNames != null && validCaseColumns != null)
            {
                foreach (var name in caseColumnNames)
                {
                    var column = validCaseColumns.FirstOrDefault(x => x.ColumnName == name);
                    if (column != null)
                    {
                        columns.Add(column);
                    }
                }
            }

            CaseColumns = columns;

            return caseColumnNames;
        }

        /// <summary>
        /// Returns a one-element array with the case id column name when that column is valid, and
        /// sets CaseColumns to match. Otherwise it returns null; CaseColumns is left unchanged only
        /// if an argument is null.
        /// </summary>
        private string[] InitCalculatorCaseColumnNames(List<SuperColumn> validCaseColumns, SuperCaseView caseView)
        {
            if (validCaseColumns != null && caseView != null)
            {
                var firstColumn = validCaseColumns
                    .FirstOrDefault(x => x.ColumnName == caseView.CaseTable.CaseIdColumnName);

                CaseColumns = firstColumn != null ? new List<SuperColumn>() { firstColumn } : new List<SuperColumn>();
                if (firstColumn != null)
                {
                    return [ firstColumn.ColumnName];
                }
            }

            return null;
        }

        public override void ValidateInputSettings()
        {
            // Errors are rebuilt on each call, so an empty list after validation means success.
            ValidationErrorMessages.Clear();
            ValidationResult validationResult = Validator.Validate(Calculator);
            if (!validationResult.IsValid)
            {
                // Replaces the list with the validator's messages, one per failure.
                ValidationErrorMessages = validationResult.Errors.Select(e => e.ErrorMessage).ToList();
            }
            NotifyParent(!ValidationErrorMessages.Any());
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        private void SetValidCaseColumns(SuperCaseView caseView)
        {
            ValidCaseColumns = CalculatorShowData.GetValidColumns(caseView).ToList();
        }

        /// <summary>
        /// Keeps the sort column object and the name in SortBy in step; a null column sets the name
        /// to null.
        /// </summary>
        private void HandleSortColumnChanged(SuperColumn column)
        {
            try
            {
                SortCaseColumn = column;

                if (Calculator?.SortBy == null)
                {
                    Calculator.SortBy = new SortColumn();
                }
                Calculator.SortBy.ColumnName = column?.ColumnName;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetValidSortDirection()
        {
            ValidSortDirection = new List<SortOrderEnum>
            {
                SortOrderEnum.Ascending,
                SortOrderEnum.Descending
            };
        }

        private async Task HandleOnCaseColumnNamesChanged(SuperColumn[] columns)
        {
            try
            {
                // The objects and their names are updated together; a null ColumnName becomes an
                // empty string.
                CaseColumns = columns.ToList();
                Calculator.CaseColumnNames = columns?.Select(x => x.ColumnName ?? "").ToArray();
                // True for one render, then false for a second, with yields in between so that
                // each state reaches the UI.
                ResetSortColumnNames = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                ResetSortColumnNames = false;
                await Task.Delay(1);

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Builds a fresh ColumnMap for the selected names, leaving out names with no valid column
        /// or an unmapped data type. A repeated name overwrites its entry. It then prunes stale
        /// display settings and opens the dialog.
        /// </summary>
        private async Task ShowColumnFormatDialog()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Calculator, nameof(Calculator));
                var columns = Calculator.CaseColumnNames;
                var superColumns = ValidCaseColumns ?.ToList();
                ColumnMap = new Dictionary<string, Type>();
                if (columns != null && superColumns != null)
                {
                    foreach (var columnName in columns)
                    {
                        var superColumn = superColumns.FirstOrDefault(x => x.ColumnName == columnName);
                        if (superColumn != null)
                        {
                            var type = GetColumnType(superColumn);
                            if (type != null)
                            {
                                if (ColumnMap.ContainsKey(columnName))
                                {
                                    ColumnMap[columnName] = type;
                                }
                                else
                                {
                                    ColumnMap.Add(columnName, type);
                                }
                            }
                        }
                    }
                }

                // Makes sure the dialog always receives a settings object.
                DisplaySettings ??= new DataColumnDisplaySettings();
                // Clean up settings for any columns removed from selection
                if (DisplaySettings.DataColumnSettings != null && Calculator.CaseColumnNames != null)
                {
                    DisplaySettings.DataColumnSettings
                        .Where(x => !Calculator.CaseColumnNames.Contains(x.ColumnName))
                        .ToList()
                        .ForEach(x => DisplaySettings.DataColumnSettings.Remove(x));
                }

                // The dialog becomes visible on the render queued after the yield.
                ColumnFormatDialogVisible = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Maps the nine listed data types to CLR types. Any other type returns null, which leaves
        /// that column out of ColumnMap.
        /// </summary>
        private Type GetColumnType(SuperColumn superColumn)
        {
            switch (superColumn.DataType)
            {
                case TypeEnum.String:
                    return typeof(string);
                case TypeEnum.Int32:
                    return typeof(int);
                case TypeEnum.DateTime:
                    return typeof(DateTime);
                case TypeEnum.Boolean:
                    return typeof(bool);
                case TypeEnum.Single:
                    return typeof(float);
                case TypeEnum.Int64:
                    return typeof(long);
                case TypeEnum.Double:
                    return typeof(double);
                case TypeEnum.Guid:
                    return typeof(Guid);
                case TypeEnum.TimeSpan:
                    return typeof(TimeSpan);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Takes the dialog's result as the current settings and hides the dialog; the result is
        /// serialized into the block only in SetDisplaySettings.
        /// </summary>
        private async Task UpdateDisplaySettings(DataColumnDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            ColumnFormatDialogVisible = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The format button is disabled while no case column is selected.
        /// </summary>
        private bool DisableSetFormatButton()
        {
            return Calculator == null || Calculator.CaseColumnNames == null || !Calculator.CaseColumnNames.Any();
        }

        /// <summary>
        /// A null input gives null, and null column names become empty strings.
        /// </summary>
        private string[] GetColumnNames(IEnumerable<SuperColumn> columns)
        {
            if (columns == null)
            {
                return null;
            }
            return columns.Select(x => x.ColumnName ?? "")?.ToArray();
        }

        /// <summary>
        /// Input that is not an integer is ignored, so MaxRows keeps its previous value. For
        /// example, "250" sets 250 and "abc" changes nothing. No range is checked.
        /// </summary>
        private void HandleOnMaxRowsChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null && int.TryParse(args.Value.ToString(), out int caseMapping))
                {
                    Calculator.MaxRows = caseMapping;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Stores the template name as the export button name, creating export settings if they are
        /// missing.
        /// </summary>
        private async Task HandleTemplateNameChanged(string templateName)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Calculator, nameof(Calculator));
                if (Calculator.CustomExportSettings == null)
                {
                    Calculator.CustomExportSettings = new CustomExport();
                }
                Calculator.CustomExportSettings.ButtonName = templateName;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Stores the uploaded stream's bytes as the export template, creating export settings if
        /// they are missing. The success toast is shown only after the bytes are stored; on any
        /// exception the failure toast is shown before the exception is raised.
        /// </summary>
        private void HandleExcelTemplateUploaded(MemoryStream memoryStream)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Calculator, nameof(Calculator));
                memoryStream.Position = 0;
                var bytes = memoryStream.ToArray();

                if (Calculator.CustomExportSettings == null)
                {
                    Calculator.CustomExportSettings = new CustomExport();
                }
                Calculator.CustomExportSettings.BinaryData = bytes;

                MessageService.ShowToast(new ToastMessage() { Title = "Upload Successful" });
            }
            catch (Exception ex)
            {
                MessageService.ShowToast(new ToastMessage() { Title = "Upload Failed" });
                RaiseException(ex);
            }
        }
    }
}
