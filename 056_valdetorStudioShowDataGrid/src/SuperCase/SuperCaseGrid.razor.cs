/*
 * Blazor component code that shows the rows of a case table in a data grid, with search, column
 * sort, case-id links and export passed on to the parent through callbacks. The CaseView parameter
 * is kept unchanged as the source, while a working copy in CurrentCaseView is filtered by
 * SearchGrid and re-sorted by HandleSortColumn. HandleSortColumn then rebuilds the column lists
 * with SetValidDisplayColumns and the shown rows with SetCaseRows. Column order and formats come
 * from the view settings once HandleOnViewChanged has supplied them, otherwise from an ordering by
 * data type. Initialization must run first: it builds the working copy, makes the case id column
 * the link column and applies the starting sort, which is what first fills the rows.
 */
using System;
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Studio.DatasetAttributeView;
using valdetor.Types.Formatters;
using System.Linq;
using valdetor.Shared.Exceptions;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using valdetor.Engine.FilterAndCalculator.Filter.Text;
using System.Threading.Tasks;
using valdetor.Super.Components.Grid.SuperDataTable;
using System.Globalization;
using valdetor.Super.Components;
using valdetor.Shared.Services;

namespace valdetor.Studio.ShowDataGrid.SuperCase
{
    public partial class SuperCaseGrid : ComponentBase
    {
        /// <summary>
        /// Source case table and rows. It is never reassigned here, so every search filters from it
        /// and an empty search restores its full row set.
        /// </summary>
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public bool EnableFooter { get; set; } = false;

        [Parameter]
        public EventCallback<SuperGridSelectionResult> OnDataSelected { get; set; }

        [Parameter]
        public EventCallback<byte[]> OnExport { get; set; }

        [Parameter]
        public EventCallback OnViewActivities { get; set; }

        [Parameter]
        public EventCallback OnShowAddDataView { get; set; }

        [Parameter]
        public EventCallback<SuperGridSortResult> OnDataSorted { get; set; }

        /// <summary>
        /// When set, this takes priority over the case-id default as the sort applied at start and
        /// after every view change; the same object becomes CurrentSortedResult.
        /// </summary>
        [Parameter]
        public SuperGridSortResult InitalSortedResult { get; set; }

        /// <summary>
        /// Replaced by the case-id link style whenever the table has a case id column, both at
        /// initialization and on each later parameter update. Its first entry also decides which
        /// column's clicks HandleSelection passes on.
        /// </summary>
        [Parameter]
        public List<SuperDataTableLinkColumnStyle> LinkedColumnStyles { get; set; }

        [Parameter]
        public Guid DatasetId { get; set; }

        [Parameter]
        public Guid UserId { get; set; }

        [Inject]
        public required ILogger<SuperCaseGrid> Logger { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required SharedComponentData ComponentData { get; set; }

        /// <summary>
        /// Working copy of CaseView that holds the current search result in the current sort order.
        /// </summary>
        public SuperCaseView CurrentCaseView { get; private set; }

        public List<SuperColumn> ValidColumns { get; private set; }

        /// <summary>
        /// Every row of CurrentCaseView; CaseRows holds the same rows re-sorted and capped at
        /// 500000.
        /// </summary>
        public List<SuperCaseRow> AllCaseRows { get; private set; }

        public List<SuperCaseRow> CaseRows { get; private set; }

        public SuperGridSortResult CurrentSortedResult { get; private set; }

        public SuperGridSelectionResult CurrentSelectedItem { get; private set; }

        public string SearchText { get; set; }

        /// <summary>
        /// Null until HandleOnViewChanged runs. While it is null, columns use the data-type
        /// ordering and GetColumnFormat returns null.
        /// </summary>
        private DatasetAttributeViewSettings CurrentView { get; set; }

        /// <summary>
        /// Holds the visible columns that match the case id column name; every other visible column
        /// goes to ValidColumns.
        /// </summary>
        private List<SuperColumn> DefaultColumns { get; set; }

        /// <summary>
        /// Kept so OnParametersSet can put the case-id link style back after the parent passes new
        /// parameters.
        /// </summary>
        private List<SuperDataTableLinkColumnStyle> CaseIdLinkStyles { get; set; }

        /// <summary>
        /// True while SearchGrid runs, so a second call returns at once instead of overlapping the
        /// first.
        /// </summary>
        public bool SearchingGrid { get; private set; } = false;

        protected override async Task OnInitializedAsync()
        {
            // Without CaseView nothing is built, so CurrentCaseView, the column lists and the rows
            // all stay null.
            if (CaseView == null)
            {
                return;
            }

            CurrentCaseView = new SuperCaseView(CaseView.CaseTable, CaseView.Rows);
            ValidColumns = new List<SuperColumn>();
            DefaultColumns = new List<SuperColumn>();

            SetValidDisplayColumns();

            // The first case id column becomes the only link column, underlined and shown with a
            // pointer cursor. A table without one keeps whatever LinkedColumnStyles the parent
            // passed.
            if (DefaultColumns?.Any() == true)
            {
                LinkedColumnStyles = CaseIdLinkStyles = new List<SuperDataTableLinkColumnStyle>()
                {
                    new SuperDataTableLinkColumnStyle{ColumnName = DefaultColumns.FirstOrDefault().ColumnName, StlyeCSS = "tw-underline tw-cursor-pointer"}
                };
            }

            // Applies the starting sort, which is also the step that first fills CaseRows.
            await SetInitialColumnSort();
        }

        protected override void OnParametersSet()
        {
            // Blazor runs this after initialization and again on each parameter update from the
            // parent, so a LinkedColumnStyles value from the parent never replaces the case-id
            // style once one exists.
            if (CaseIdLinkStyles != null)
            {
                LinkedColumnStyles = CaseIdLinkStyles;
            }
        }

        private void SetValidDisplayColumns()
        {
            // In both branches below, only columns not marked Hidden are candidates.
            var columns = CurrentCaseView?.CaseTable?.ColumnList?.Where(c => !c.Hidden)?.ToList();

            ValidColumns.Clear();
            DefaultColumns.Clear();

            if (CurrentView != null && CurrentView.DataColumnSettings != null)
            {
                // With view settings, column order follows the settings list, and a setting whose
                // name matches no visible column is skipped.
                foreach (var column in CurrentView.DataColumnSettings)
                {
                    string columnName = column.ColumnName;
                    var dataColumn = columns?.FirstOrDefault(c => c.ColumnName == columnName);
                    if (dataColumn != null)
                    {
                        if (IsDefaultColumn(columnName))
                        {
                            DefaultColumns.Add(dataColumn);
                        }
                        else
                        {
                            ValidColumns.Add(dataColumn);
                        }
                    }
                }
            }
            else
            {
                // False sorts before true, so the listed types come out in reverse order. Unlisted
                // types come first, then Boolean, DateTime, decimal, whole-number and String,
                // with DisplayName breaking ties. For example, a date column "A" and a text
                // column "B" come out as A, B.
                foreach (var column in columns
                    .OrderBy(c => c.DataType == TypeEnum.String)
                    .ThenBy(c => c.DataType == TypeEnum.Int64 || c.DataType == TypeEnum.Int32)
                    .ThenBy(c => c.DataType == TypeEnum.Double || c.DataType == TypeEnum.Single)
                    .ThenBy(c => c.DataType == TypeEnum.DateTime)
                    .ThenBy(c => c.DataType == TypeEnum.Boolean)
                    .ThenBy(c => c.DisplayName).ToList())
                {
                    if (column != null)
                    {
                        if (IsDefaultColumn(column.ColumnName))
                        {
                            DefaultColumns.Add(column);
                        }
                        else
                        {
                            ValidColumns.Add(column);
                        }
                    }
                }
            }
        }

        private bool IsDefaultColumn(string columnName)
        {
            // Compares against the case id column named by the source CaseView, using a
            // case-sensitive ordinal match; a null or empty name is never a default column.
            return !string.IsNullOrEmpty(columnName) && columnName.Equals(CaseView.CaseTable.CaseIdColumnName);
        }

        private void SetCaseRows()
        {
            // When this is called from HandleSortColumn, the rows are already in this order, and
            // the sort below repeats it before CaseRows keeps at most 500000 rows.
            AllCaseRows = CurrentCaseView.Rows;
            if (CurrentSortedResult != null)
            {
                if (CurrentSortedResult.SortOrder == GridSortOrder.Ascending)
                {
                    // For example, 600000 rows sorted ascending by an id column leave the 500000
                    // lowest ids in CaseRows, while AllCaseRows keeps all 600000.
                    CaseRows = AllCaseRows.OrderBy(x => x.GetValue(CurrentSortedResult.Column.ColumnName)).Take(500000).ToList();
                }
                else
                {
                    CaseRows = AllCaseRows.OrderByDescending(x => x.GetValue(CurrentSortedResult.Column.ColumnName)).Take(500000).ToList();
                }
            }
            else
            {
                CaseRows = AllCaseRows.Take(500000).ToList();
            }

            StateHasChanged();
        }

        private async Task HandleSortColumn(SuperGridSortResult sortResult)
        {
            if (sortResult != null)
            {
                // The result is stored even when its Column is null. In that case nothing is
                // re-sorted, so CaseRows keeps its earlier value, which is null if no sort has
                // succeeded yet.
                CurrentSortedResult = sortResult;
                if (sortResult.Column != null)
                {
                    if (sortResult.SortOrder == GridSortOrder.Ascending)
                    {
                        var orederedCases = CurrentCaseView.Rows.OrderBy(x => x.GetValue(sortResult.Column.ColumnName));
                        // The sorted rows replace the working view under the same table, so a
                        // search result stays filtered and later searches or sorts start from this
                        // order.
                        CurrentCaseView = new SuperCaseView(CurrentCaseView.CaseTable, orederedCases.ToArray());
                    }
                    else
                    {
                        var orederedCases = CurrentCaseView.Rows.OrderByDescending(x => x.GetValue(sortResult.Column.ColumnName));
                        CurrentCaseView = new SuperCaseView(CurrentCaseView.CaseTable, orederedCases.ToArray());
                    }

                    // Columns are rebuilt before rows, and the parent hears of the sort last,
                    // after the grid state is updated.
                    SetValidDisplayColumns();
                    SetCaseRows();
                    StateHasChanged();
                    await OnDataSorted.InvokeAsync(sortResult);
                }
            }

        }

        private async Task HandleSelection(SuperGridSelectionResult selectionResult)
        {
            if (selectionResult != null && LinkedColumnStyles != null)
            {
                string columnName = selectionResult?.Column?.ColumnName;
                // Only clicks in the first link column count as a selection, and the name is
                // compared case-sensitively, while GetColumnStyle matches link columns ignoring
                // case.
                if (columnName == LinkedColumnStyles?.FirstOrDefault()?.ColumnName)
                {
                    CurrentSelectedItem = selectionResult;
                    await OnDataSelected.InvokeAsync(selectionResult);
                }
            }
        }

        private bool CheckIfSortedColumn(SuperColumn column)
        {
            // Matching is by column name, not by object identity.
            return CurrentSortedResult != null && column.ColumnName == CurrentSortedResult.Column.ColumnName;
        }

        public async Task HandleShowActivities()
        {
            await OnViewActivities.InvokeAsync(EventCallback.Empty);
        }

        public async Task HandleShowAddDataView()
        {
            await OnShowAddDataView.InvokeAsync();
        }

        private async Task HandleOnViewChanged(DatasetAttributeViewSettings args)
        {
            try
            {
                // A view change discards any sort the user chose: columns are rebuilt in the new
                // settings' order and the starting sort is applied again.
                CurrentView = args;
                SetValidDisplayColumns();
                await SetInitialColumnSort();
            }
            catch (Exception ex)
            {
                // Errors are logged with the class and method name and shown to the user, instead
                // of reaching the renderer.
                Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(new ValdetorException("An unexpected error has occurred", ex));
            }
        }

        private async Task SetInitialColumnSort()
        {
            // Priority is the InitalSortedResult parameter, then ascending on the case id column,
            // then ascending on the first other visible column. For example, a table with visible
            // columns CaseId and Name and no initial sort is sorted ascending by CaseId.
            if (InitalSortedResult != null)
            {
                CurrentSortedResult = InitalSortedResult;
            }
            else if (DefaultColumns != null && DefaultColumns.Any())
            {
                CurrentSortedResult = new SuperGridSortResult()
                {
                    SortOrder = GridSortOrder.Ascending,
                    Column = DefaultColumns?.FirstOrDefault()
                };
            }
            else
            {
                // With no visible columns at all, Column is null and HandleSortColumn leaves the
                // rows unbuilt.
                CurrentSortedResult = new SuperGridSortResult()
                {
                    SortOrder = GridSortOrder.Ascending,
                    Column = ValidColumns?.FirstOrDefault()
                };
            }

            await HandleSortColumn(CurrentSortedResult);
        }

        private IDisplayFormatter GetDisplayFormat(SuperColumn column)
        {
            try
            {
                var attributeFormat = GetColumnFormat(column);

                if (attributeFormat != null)
                {
                    // The formatter uses the browser locale from the shared component data. If the
                    // culture or the formatter cannot be created, the error is logged and shown
                    // and null is returned, the same result as a column with no setting.
                    return DisplayFormatterFactory.CreateFormatter(attributeFormat.Format, new DisplayFormatterOption() { Culture = new CultureInfo(ComponentData.BrowserLocal) });
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(new ValdetorException("An unexpected error has occurred", ex));
            }

            return null;
        }

        private string GetColumnDisplayName(SuperColumn column)
        {
            try
            {
                var attributeFormat = GetColumnFormat(column);

                if (attributeFormat != null)
                {
                    // Returns the name from the matching view setting. Without one the result is
                    // an empty string, not the column's own DisplayName.
                    return attributeFormat.DisplayName;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(new ValdetorException("An unexpected error has occurred", ex));
            }

            return string.Empty;
        }

        private SuperDataTableColumnFormatter GetColumnFormat(SuperColumn column)
        {
            try
            {
                // Before any view is chosen, no column has format settings.
                if (CurrentView == null)
                {
                    return null;
                }

                if (column != null && CurrentView.DataColumnSettings != null && CurrentView.DataColumnSettings.Any())
                {
                    // The first setting with exactly the same column name wins.
                    return CurrentView.DataColumnSettings.FirstOrDefault(d => d.ColumnName == column.ColumnName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(new ValdetorException("An unexpected error has occurred", ex));
            }

            return null;
        }

        public async Task SearchGrid()
        {
            // A call made while a search is running is dropped, not queued, so its SearchText is
            // not applied until the next call.
            if (SearchingGrid)
            {
                return;
            }

            SearchingGrid = true;

            // The short delay yields so that the render showing SearchingGrid as true can happen
            // before the filtering work.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            if (string.IsNullOrWhiteSpace(SearchText))
            {
                // A blank or whitespace-only search restores every row of the source view.
                CurrentCaseView = new SuperCaseView(CaseView.CaseTable, CaseView.Rows);
            }
            else
            {
                var filter = new FilterSuperText()
                {
                    CaseSensitive = false,
                    FilterType = SourceEnum.All,
                    SearchSource = SearchSourceEnum.Cases,
                    SearchText = SearchText
                };

                // The filter always starts from the source CaseView, so each search replaces the
                // previous result rather than narrowing it; matching ignores case.
                CurrentCaseView = filter.Filter(CaseView);
            }

            if (CurrentSortedResult != null)
            {
                // Applying the current sort again orders the new rows and also raises OnDataSorted
                // for the parent.
                await HandleSortColumn(CurrentSortedResult);
            }
            else
            {
                // Without a sort, rows keep the order the filter returned.
                SetValidDisplayColumns();
                SetCaseRows();
            }

            // Cleared before the final render, so the grid shows the new rows with the busy state
            // off.
            SearchingGrid = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        public SuperDataTableLinkColumnStyle GetColumnStyle(SuperColumn column)
        {
            if (column != null && LinkedColumnStyles != null)
            {
                // Link styles match column names ignoring case, so a style for "caseid" also
                // styles "CaseId".
                return LinkedColumnStyles.FirstOrDefault(x => string.Equals(column.ColumnName, x.ColumnName, StringComparison.OrdinalIgnoreCase));
            }

            return null;
        }

        public async void HandleExportData(byte[] data)
        {
            // Passes the exported bytes unchanged to the parent.
            await OnExport.InvokeAsync(data);
        }

        public void HandleExportException(Exception ex)
        {
            
        }
    }
}
