/*
 * Shows a calculator block's output tables in a searchable, sortable grid, with a table picker
 * when the output holds more than one table and a dialog for looking into a clicked case row.
 * SetData loads the state after the first render and again each time the block raises its executed
 * event. It takes the first table, records all tables and their names, picks the link column,
 * reads the saved sort from the block's operator settings and the column formatters from its
 * display settings, then requests a re-render. BuildRenderTree draws only from that state. The
 * subscription made in OnInitialized is removed in Dispose.
 */
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Info;
using valdetor.CalculatorViews.Generic;
using valdetor.DisplayMapper;
using valdetor.Shared.Events;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Model.Super;
using System.Data;
using System.Text.Json;
using valdetor.Studio.ExportData;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.CalculatorViews.Info.ShowData
{

    public class CalculatorShowDataDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// Icon markup placed in front of the label of both header export buttons by
        /// GetExportButtonMarkup; it is added as raw markup, so it has to stay well-formed SVG.
        /// </summary>
        private const string ExportIconMarkup = "<svg class=\"tw-stroke-current\" width=\"16\" height=\"16\" viewBox=\"0 0 20 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><g clip-path=\"url(#clip0)\"><path d=\"M18.3334 1.6668H12.6667V0.333487C12.6667 0.236651 12.6247 0.144542 12.5512 0.0812215C12.4779 0.0179013 12.3803 -0.0105752 12.2849 0.0037607L1.52124 1.58657C1.03393 1.65833 0.666748 2.08364 0.666748 2.57598V17.4243C0.666748 17.9166 1.03393 18.3419 1.52124 18.4137L12.2849 19.9965C12.3012 19.999 12.3171 20.0001 12.3334 20.0001C12.4128 20.0001 12.4903 19.9717 12.5512 19.9191C12.6247 19.8558 12.6667 19.7636 12.6667 19.6668V18.3335H18.3334C18.8848 18.3335 19.3334 17.8849 19.3334 17.3335V2.6668C19.3334 2.11536 18.8848 1.6668 18.3334 1.6668ZM12.0001 2.00012V4.33344V5.66676V7.66675V9.00007V11.0001V12.3334V14.3334V15.6667V18V19.2808L1.61827 17.7542C1.45585 17.7303 1.33343 17.5885 1.33343 17.4243V2.57598C1.33343 2.41176 1.45581 2.27001 1.61827 2.24606L12.0001 0.719384V2.00012ZM12.6667 4.6668H14.3334V5.33348H12.6667V4.6668ZM12.6667 8.00011H14.3334V8.66679H12.6667V8.00011ZM12.6667 11.3335H14.3334V12.0001H12.6667V11.3335ZM12.6667 14.6668H14.3334V15.3335H12.6667V14.6668ZM18.6667 17.3335C18.6667 17.5172 18.5173 17.6668 18.3334 17.6668H12.6667V16.0001H16.6667C17.0342 16.0001 17.3334 15.7011 17.3334 15.3334V14.6667C17.3334 14.299 17.0343 14.0001 16.6667 14.0001H12.6667V12.6667H16.6667C17.0342 12.6667 17.3334 12.3678 17.3334 12.0001V11.3334C17.3334 10.9657 17.0343 10.6667 16.6667 10.6667H12.6667V9.33339H16.6667C17.0342 9.33339 17.3334 9.03441 17.3334 8.66671V8.00003C17.3334 7.63238 17.0343 7.33336 16.6667 7.33336H12.6667V6.00004H16.6667C17.0342 6.00004 17.3334 5.70105 17.3334 5.33336V4.66668C17.3334 4.29899 17.0343 4 16.6667 4H12.6667V2.33348H18.3334C18.5173 2.33348 18.6667 2.48305 18.6667 2.6668V17.3335ZM15.0001 15.3335V14.6668H16.6668L16.6671 15.3335H15.0001ZM15.0001 12.0001V11.3334H16.6668L16.6671 12.0001H15.0001ZM15.0001 8.66679V8.00011H16.6668L16.6671 8.66679H15.0001ZM15.0001 5.33348V4.6668H16.6668L16.6671 5.33348H15.0001Z\" fill=\"ApplicationTheme.GetHexColorFromName(SettingKeys.ThemeColors.PrimaryName)\"></path>\r\n                                                        <path d=\"M6.09777 10L4.07621 12.4548C3.95902 12.5969 3.97921 12.807 4.12144 12.924C4.18363 12.9751 4.25847 13 4.33304 13C4.42941 13 4.52476 12.9587 4.59054 12.8786L6.52944 10.5242L8.74288 13.212C8.80862 13.292 8.90401 13.3334 9.00038 13.3334C9.07491 13.3334 9.14979 13.3085 9.21198 13.2574C9.35424 13.1403 9.3744 12.9302 9.25721 12.7881L6.96116 10L9.25721 7.21194C9.3744 7.06983 9.3542 6.85972 9.21198 6.74273C9.0694 6.62569 8.85975 6.6462 8.74292 6.78812L6.52948 9.47584L4.59058 7.12147C4.47406 6.97937 4.26375 6.9589 4.12152 7.07604C3.97925 7.19308 3.9591 7.40319 4.07628 7.54526L6.09777 10Z\" fill=\"ApplicationTheme.GetHexColorFromName(SettingKeys.ThemeColors.PrimaryName)\"></path></g>\r\n                                                    <defs><clipPath id=\"clip0\"><rect width=\"20\" height=\"20\" fill=\"white\"></rect></clipPath></defs></svg>";

        [Inject] public ILogger<CalculatorGenericDisplay> Log { get; set; }
        [Inject] public required ExportDataService ExportDataService { get; set; }
        /// <summary>
        /// The table the grid shows. SetData sets it to the output's first table, and a pick in the
        /// select replaces it. It stays null until a table is found, and while it is null the grid
        /// is not rendered.
        /// </summary>
        private DataTable CurrentGrid { get; set; }
        /// <summary>
        /// Every table of the block's output, in the order the output lists them;
        /// HandleOnTableNameChanged finds the picked table here by name.
        /// </summary>
        private List<DataTable> AvailableGrids { get; set; }
        /// <summary>
        /// One-entry list naming the column whose cells render as links; SetLinkColumns returns
        /// without touching it when the first row's CaseRow or CaseView value is null.
        /// </summary>
        private List<SuperDataTableLinkColumnStyle> ValidLinkColumns { get; set; }
        /// <summary>
        /// Names offered in the select, which only renders when this holds two or more.
        /// </summary>
        private List<string> ValidTableNames { get; set; }
        /// <summary>
        /// Sort passed to the grid; it keeps its previous value when the settings name a column the
        /// current grid lacks.
        /// </summary>
        public GridSortResult SortOrder { get; private set; }
        /// <summary>
        /// Holds SelectedTable, the name last picked, which is also bound as the select's value.
        /// </summary>
        private CalculatorGenericDisplaySettings DisplaySettings { get; set; }
        /// <summary>
        /// While false, OnAfterRenderAsync loads data on every render, not only the first; it is
        /// set true after the first load.
        /// </summary>
        public bool InitalRender { get; set; } = false;
        public bool Refresh { get; private set; } = false;
        /// <summary>
        /// Controls whether the case-row dialog is rendered; a link click sets it and closing the
        /// dialog clears it.
        /// </summary>
        private bool ShowCaseRow { get; set; } = false;
        private SuperCaseRow SelectedCaseRow { get; set; } = null;
        private SuperCaseView SelectedCaseView { get; set; } = null;
        private bool IsExportEnabled { get; set; } = true;

        /// <summary>
        /// Rebuilt as an empty list on each SetData, so a block whose display settings are blank
        /// ends up with no formatters instead of the previous ones.
        /// </summary>
        public List<SuperDataTableColumnFormatter> ColumnFormatters { get; private set; }

        /// <summary>
        /// Subscribing here makes the grid reload whenever the block runs again. Dispose removes
        /// the same handler so the block stops calling into the component once it is gone.
        /// </summary>
        protected override void OnInitialized()
        {
            ValidTableNames = new List<string>();
            DisplaySettings = new CalculatorGenericDisplaySettings();
            IsExportEnabled = true;

            if (this.ExistingBlock != null)
            {
                this.ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }
        }

        /// <summary>
        /// The event can be raised away from the render dispatcher; SetData ends with
        /// InvokeAsync(StateHasChanged), which schedules the re-render on the component's own
        /// dispatcher.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block) => SetData();

        /// <summary>
        /// The method group builds a delegate equal to the one added in OnInitialized, so -= finds
        /// and removes it.
        /// </summary>
        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        /// <summary>
        /// Data loads only once a render has happened. After InitalRender is true, later renders
        /// skip this branch and further reloads come only from the executed event. The short delay
        /// is awaited before requesting another render so the loaded state is drawn. Errors go to
        /// RaiseException instead of escaping the lifecycle method.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender || InitalRender == false)
                {
                    SetData();
                    InitalRender = true;
                    await Task.Delay(1);
                    await this.InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Order matters here. SetCurrentGrid runs before SetLinkColumns and SetSortOrder because
        /// both read CurrentGrid, and AvailableGrids is filled before SetValidTableNames reads it.
        /// A re-render is requested whenever a block exists, even when no table was found.
        /// </summary>
        private void SetData()
        {
            try
            {
                var block = this.ExistingBlock as CalculatorBlock;

                if (this.ExistingBlock != null)
                {
                    // A null output is reported and the method still goes on to request the
                    // re-render below.
                    if (block.OutputData == null)
                    {
                        RaiseError("OutputData cannot be null");
                    }

                    if (block.OutputData != null)
                    {
                        // With one or more tables everything is recomputed. With zero tables an
                        // error naming the operator type is raised and the earlier grid state is
                        // left as it was.
                        if (block.OutputData.TableCount > 0)
                        {
                            SetCurrentGrid(block);
                            AvailableGrids = block.OutputData.Tables.ToList();
                            SetLinkColumns(block);
                            SetValidTableNames();
                            SetSortOrder();
                            SetColumnFormattters();
                        }
                        if (block.OutputData.TableCount == 0)
                        {
                            RaiseError(block.GetOperatorTypeName() + " OutputData doesn't have a table");
                        }
                    }

                    InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// The block's DisplaySettings string is read as JSON for DataColumnDisplaySettings.
        /// Malformed JSON throws, and SetData's catch reports it. A JSON null leaves the empty list
        /// in place.
        /// </summary>
        private void SetColumnFormattters()
        {
            ColumnFormatters = new List<SuperDataTableColumnFormatter>();

            if (!string.IsNullOrEmpty(this.ExistingBlock.DisplaySettings))
            {
                var dataColumnDisplaySettings = System.Text.Json.JsonSerializer.Deserialize<DataColumnDisplaySettings>(this.ExistingBlock.DisplaySettings);
                if (dataColumnDisplaySettings != null)
                {
                    ColumnFormatters = dataColumnDisplaySettings.DataColumnSettings;
                }
            }
        }

        /// <summary>
        /// The SortBy value deserialized as object arrives as a JsonElement, whose ToString gives
        /// its raw JSON text; that text is deserialized again into the sort settings. SortOrder 1
        /// maps to Ascending and any other number (0, 2, -1) to Descending. For example, SortBy
        /// naming column Amount with SortOrder 1 sorts ascending on Amount, but only if CurrentGrid
        /// has that column.
        /// </summary>
        private void SetSortOrder()
        {
            var settings = this.ExistingBlock.SaveOperatorSettingsToString();

            if (!string.IsNullOrEmpty(settings))
            {
                var operatorSettings = JsonSerializer.Deserialize<Dictionary<string, object>>(settings);

                if (operatorSettings != null && operatorSettings.TryGetValue("SortBy", out object sortByChild) && sortByChild != null)
                {
                    var sortBy = JsonSerializer.Deserialize<CalculatorGenericSortSettings>(sortByChild.ToString());
                    var sortOrder = sortBy.SortOrder == 1 ? GridSortOrder.Ascending : GridSortOrder.Descending;
                    if (this.CurrentGrid.Columns.Contains(sortBy.ColumnName))
                    {
                        var column = this.CurrentGrid.Columns[sortBy.ColumnName];
                        this.SortOrder = new GridSortResult() { Column = column, SortOrder = sortOrder };
                    }
                }
            }
        }


        /// <summary>
        /// Each reload starts at the output's first table, so a table picked earlier in the select
        /// is not kept.
        /// </summary>
        private void SetCurrentGrid(CalculatorBlock block)
        {
            CurrentGrid = block.OutputData.GetFirstTable();
        }

        /// <summary>
        /// When there are no tables the previous names stay in place; with exactly one name the
        /// select stays hidden.
        /// </summary>
        private void SetValidTableNames()
        {
            if (AvailableGrids != null && AvailableGrids.Any())
            {
                ValidTableNames = AvailableGrids.Select(dt => dt.TableName).ToList();
            }
        }

        /// <summary>
        /// Only the first row is checked. If a CaseRow column exists, a null CaseRow there means no
        /// links are set; otherwise the same test applies to CaseView. With neither column, links
        /// are set anyway. The link always goes on the grid's first column. Example: columns Name,
        /// Amount, CaseRow with a non-null CaseRow in row 0 make the Name cells underlined and
        /// clickable. A grid with no rows or columns leaves ValidLinkColumns unchanged.
        /// </summary>
        private void SetLinkColumns(CalculatorBlock? block = null)
        {
            if (CurrentGrid != null && CurrentGrid.Columns.Count > 0 && CurrentGrid.Rows.Count > 0)
            {
                if (CurrentGrid.Columns.Contains("CaseRow"))
                {
                    if (CurrentGrid.Rows[0].IsNull("CaseRow"))
                    {
                        return;
                    }
                }
                else if (CurrentGrid.Columns.Contains("CaseView"))
                {
                    if (CurrentGrid.Rows[0].IsNull("CaseView"))
                    {
                        return;
                    }
                }

                ValidLinkColumns = new List<SuperDataTableLinkColumnStyle>
                {
                    new SuperDataTableLinkColumnStyle()
                    {
                        ColumnName = CurrentGrid?.Columns.Cast<DataColumn>()?.FirstOrDefault()?.ColumnName,
                        StlyeCSS = "tw-underline tw-cursor-pointer"
                    }
                };
            }
        }

        /// <summary>
        /// The name match is an exact, case-sensitive Equals. First throws when no table has the
        /// name, and the catch below reports it. Only the grid and its link column change; the sort
        /// and formatters stay as computed for the first table.
        /// </summary>
        private void HandleOnTableNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    DisplaySettings.SelectedTable = args.Value.ToString();

                    if (AvailableGrids != null)
                    {
                        CurrentGrid = AvailableGrids.First(g => g.TableName.Equals(DisplaySettings.SelectedTable));
                        SetLinkColumns();
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// The clicked column only has to be non-null. A CaseRow column takes precedence: its value
        /// opens the local dialog, and a DBNull value reads as null and keeps the dialog closed.
        /// Only when there is no CaseRow column is the row's CaseView published on the session bus,
        /// titled with the current table name.
        /// </summary>
        private void HandleOnLinkClicked(GridSelectionResult selectionResult)
        {
            try
            {
                if (selectionResult.Row != null && selectionResult.Column != null)
                {
                    if (this.CurrentGrid.Columns.Contains("CaseRow"))
                    {
                        SelectedCaseRow = selectionResult.Row.Field<SuperCaseRow>("CaseRow");
                        if (SelectedCaseRow != null)
                        {
                            ShowCaseRow = true;
                        }
                        else
                        {
                            ShowCaseRow = false;
                        }
                    }
                    else if (this.CurrentGrid.Columns.Contains("CaseView"))
                    {
                        SelectedCaseView = selectionResult.Row.Field<SuperCaseView>("CaseView");
                        SessionBus.Publish(new ShowDataDialogEvent() { CaseView = SelectedCaseView, InvestigationId = this.InvestigationId, Title = CurrentGrid?.TableName });
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// This panel offers no display types, and the next two members report no current type and
        /// no settings.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            return new List<string>();
        }

        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        public string GetCurrentDisplaySettings()
        {
            return string.Empty;
        }

        public async Task HandleExportFlatLog()
        {
            SessionBus.Publish(new LoadingEvent() { IsLoading = true });
            SessionBus.Publish(new LoadingEvent() { IsLoading = false });
        }

        /// <summary>
        /// Returns the custom button name only when the block is a CalculatorBlock whose calculator
        /// is a CalculatorShowData with a non-blank ButtonName. Otherwise it returns an empty
        /// string.
        /// </summary>
        private string GetExportButtonText()
        {
            var block = this.ExistingBlock as CalculatorBlock;
            if (block != null)
            {
                var calc = block.Calculator as CalculatorShowData;
                if (calc != null)
                {
                    if (!string.IsNullOrWhiteSpace(calc?.CustomExportSettings?.ButtonName))
                    {
                        return calc.CustomExportSettings.ButtonName;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Asks the grid to hand back its export table only when custom export binary data exists,
        /// the same condition HandleExportCustomTable checks before exporting.
        /// </summary>
        private bool EnableDatatableReturn()
        {
            var block = this.ExistingBlock as CalculatorBlock;
            if (block != null)
            {
                var calc = block.Calculator as CalculatorShowData;
                if (calc != null)
                {
                    if (calc?.CustomExportSettings?.BinaryData != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void HandleExportException(Exception exception)
        {
            RaiseException(exception);
        }

        /// <summary>
        /// Receives the table the grid returns for export. It runs the calculator's custom export
        /// with the block title and the current user's display name, then downloads the bytes as
        /// the title plus ".xlsx"; a block titled "Monthly totals" downloads "Monthly totals.xlsx".
        /// Null bytes mean nothing is downloaded.
        /// </summary>
        private async Task HandleExportCustomTable(DataTable dataTable)
        {
            try
            {
                if (dataTable == null)
                {
                    return;
                }

                var block = this.ExistingBlock as CalculatorBlock;
                if (block != null)
                {
                    var calc = block.Calculator as CalculatorShowData;
                    if (calc != null)
                    {
                        if (calc?.CustomExportSettings?.BinaryData != null)
                        {
                            var fileBytes = calc.RunCustomExport(dataTable, block.Title, this.CurrentUserDisplayName);
                            if (fileBytes != null)
                            {
                                await ExportDataService.Download(fileBytes, block.Title + ".xlsx", null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public async Task HandleExportTwoTableLog()
        {
            SessionBus.Publish(new LoadingEvent() { IsLoading = true });
            SessionBus.Publish(new LoadingEvent() { IsLoading = false });
        }

        /// <summary>
        /// Places the icon and the label side by side in one flex row; the label is inserted
        /// unescaped into the markup.
        /// </summary>
        private static string GetExportButtonMarkup(string label)
        {
            return "<div class=\"tw-flex tw-items-center tw-space-x-2 tw-py-0.5\">" + ExportIconMarkup + "\r\n                                                <div>" + label + "</div></div>";
        }

        /// <summary>
        /// Renders, in order: the block description, the table select, the grid with its header
        /// buttons, and the case-row dialog. Sequence numbers are fixed literals, and the options
        /// in the loop reuse theirs, as loops in hand-built render trees do.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.ExistingBlock != null)
            {
                if (!string.IsNullOrWhiteSpace(this.ExistingBlock?.Description))
                {
                    builder.OpenComponent<BlockDescription>(0);
                    builder.AddComponentParameter(1, "Description", this.ExistingBlock.Description);
                    builder.CloseComponent();
                }

                // Options have no value attribute, so each one's value is its text, the table
                // name, which is exactly what HandleOnTableNameChanged looks up.
                if (ValidTableNames != null && ValidTableNames.Count > 1)
                {
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
                    builder.OpenElement(4, "select");
                    builder.AddAttribute(5, "value", DisplaySettings?.SelectedTable);
                    builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnTableNameChanged));
                    builder.AddAttribute(7, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                    foreach (var tableName in ValidTableNames)
                    {
                        builder.OpenElement(8, "option");
                        builder.AddContent(9, tableName);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (CurrentGrid != null)
                {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "tw-w-full tw-h-full tw-overflow-hidden");
                    builder.OpenElement(12, "div");
                    // On a dashboard the grid fills its parent's height; elsewhere it gets a fixed
                    // height.
                    builder.AddAttribute(13, "class", "tw-w-full tw-p-4 " + (this.IsDisplayingOnDashboard ? "tw-h-full" : "tw-h-96"));
                    builder.OpenComponent<SuperDataTableGrid>(14);
                    builder.AddComponentParameter(15, "GridData", CurrentGrid);
                    builder.AddComponentParameter(16, "EnableSearch", true);
                    builder.AddComponentParameter(17, "EnableSort", true);
                    builder.AddComponentParameter(18, "EnableFooter", true);
                    builder.AddComponentParameter(19, "EnableExport", true);
                    builder.AddComponentParameter(20, "SortOption", SortOrder);
                    builder.AddComponentParameter(21, "ExportButtonText", GetExportButtonText());
                    builder.AddComponentParameter(22, "ReturnExportTable", EnableDatatableReturn());
                    // The names are matched exactly as written, so "Caseview", "CaseView",
                    // "caserow" and "CaseRow" are hidden.
                    builder.AddComponentParameter(23, "HiddenColumns", new List<string> { "Caseview", "CaseView", "caserow", "CaseRow" });
                    builder.AddComponentParameter(24, "ColumnFormatters", ColumnFormatters);
                    builder.AddComponentParameter(25, "LinkedColumnStyles", ValidLinkColumns);
                    builder.AddComponentParameter(26, "SelectionMode", GridSelectionMode.Cell);
                    builder.AddComponentParameter(27, "OnDataSelected", EventCallback.Factory.Create<GridSelectionResult>(this, HandleOnLinkClicked));
                    builder.AddComponentParameter(28, "OnExportDatatable", EventCallback.Factory.Create<DataTable>(this, HandleExportCustomTable));
                    builder.AddComponentParameter(29, "OnExportException", EventCallback.Factory.Create<Exception>(this, HandleExportException));
                    builder.AddComponentParameter(30, "GridHeaderContent", (RenderFragment)(headerBuilder =>
                    {
                        // The two header export buttons appear only off the dashboard and only for
                        // users who satisfy TenantAdminPolicy; everyone else gets an empty header.
                        if (!this.IsDisplayingOnDashboard)
                        {
                            headerBuilder.OpenComponent<AuthorizeView>(31);
                            headerBuilder.AddComponentParameter(32, "Policy", "TenantAdminPolicy");
                            headerBuilder.AddComponentParameter(33, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
                            {
                                authorizedBuilder.OpenElement(34, "div");
                                authorizedBuilder.AddAttribute(35, "class", " tw-flex tw-justify-end tw-px-3 tw-w-full tw-items-center tw-space-x-3");

                                authorizedBuilder.OpenComponent<SuperButton>(36);
                                authorizedBuilder.AddComponentParameter(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleExportFlatLog));
                                authorizedBuilder.AddComponentParameter(38, "ButtonStyle", ButtonStyle.Secondary);
                                authorizedBuilder.AddComponentParameter(39, "ButtonSize", ButtonSize.Small);
                                authorizedBuilder.AddComponentParameter(40, "ChildContent", (RenderFragment)(contentBuilder =>
                                {
                                    contentBuilder.AddMarkupContent(41, GetExportButtonMarkup("Export Flat Log"));
                                }));
                                authorizedBuilder.CloseComponent();

                                authorizedBuilder.AddMarkupContent(42, " ");

                                authorizedBuilder.OpenComponent<SuperButton>(43);
                                authorizedBuilder.AddComponentParameter(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleExportTwoTableLog));
                                authorizedBuilder.AddComponentParameter(45, "ButtonStyle", ButtonStyle.Secondary);
                                authorizedBuilder.AddComponentParameter(46, "ButtonSize", ButtonSize.Small);
                                authorizedBuilder.AddComponentParameter(47, "ChildContent", (RenderFragment)(contentBuilder =>
                                {
                                    contentBuilder.AddMarkupContent(48, GetExportButtonMarkup("Export Two Table Log"));
                                }));
                                authorizedBuilder.CloseComponent();

                                authorizedBuilder.CloseElement();
                            }));
                            headerBuilder.CloseComponent();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // This sits outside the ExistingBlock check. Closing the dialog only clears
            // ShowCaseRow, so SelectedCaseRow keeps the last clicked row.
            if (ShowCaseRow)
            {
                builder.OpenComponent<SuperDialog>(49);
                builder.AddComponentParameter(50, "Width", "95%");
                builder.AddComponentParameter(51, "Height", "95%");
                builder.AddComponentParameter(52, "IsDialogShown", ShowCaseRow);
                builder.AddComponentParameter(53, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowCaseRow = false; }));
                builder.AddComponentParameter(54, "Body", (RenderFragment)(bodyBuilder =>
                {
                    if (SelectedCaseRow != null)
                    {
                        bodyBuilder.OpenElement(55, "div");
                        bodyBuilder.AddAttribute(56, "class", "tw-mb-4 tw-overflow-hidden tw-h-full");
                        bodyBuilder.OpenComponent<CommonCaseDataDisplay>(57);
                        bodyBuilder.AddComponentParameter(58, "CaseRow", SelectedCaseRow);
                        // The case view, dataset id and case id column come from the block and its
                        // investigation, not from the clicked row. Each is passed as null when any
                        // link in its chain is missing.
                        bodyBuilder.AddComponentParameter(59, "CaseView", this.ExistingBlock?.OutputCaseView);
                        bodyBuilder.AddComponentParameter(60, "InvestigationId", (Guid?)this.InvestigationId);
                        bodyBuilder.AddComponentParameter(61, "DatasetId", this.ExistingBlock?.Investigation?.DatasetId);
                        bodyBuilder.AddComponentParameter(62, "CaseIdColumnName", this.ExistingBlock?.OutputCaseView?.CaseTable?.CaseIdColumnName);
                        bodyBuilder.AddComponentParameter(63, "IsSingleCase", true);
                        bodyBuilder.CloseComponent();
                        bodyBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
        }
    }
}
