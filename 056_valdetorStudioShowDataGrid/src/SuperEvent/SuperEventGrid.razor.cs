/*
 * Shows the events of a case view in a Blazor grid, choosing which columns appear and keeping the
 * rows sorted and searchable. OnInitialized copies the case view and splits the visible columns
 * into default and other columns. After the first render, SetInitialColumnSort picks a sort, and
 * HandleSortColumn reorders the cases, rebuilds the columns and flattens the events into
 * EventRows. SearchGrid filters the original CaseView parameter and then reapplies the current
 * sort, and HandleOnViewChanged swaps the column settings and reruns the initial sort. Selection,
 * export and navigation are passed to the parent through the EventCallback parameters.
 */
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Text;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Studio.DatasetAttributeView;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Exceptions;
using valdetor.Shared.Services;
using valdetor.Super.Components;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;
using System.Globalization;
using valdetor.Super.Components.Status;
using valdetor.Shared.Enums;

namespace valdetor.Studio.ShowDataGrid.SuperEvent
{
    public partial class SuperEventGrid: ComponentBase
    {
        /// <summary>
        /// Source data for the grid. Searches always filter from this parameter, and
        /// IsDefaultColumn reads its table column names, so it must stay set for the component's
        /// lifetime.
        /// </summary>
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public bool EnableFooter { get; set; }

        [Parameter]
        public EventCallback<SuperGridSortResult> OnDataSorted { get; set; }

        [Parameter]
        public EventCallback<byte[]> OnExport { get; set; }
        [Parameter]
        public EventCallback OnViewCases { get; set; }

        [Parameter]
        public EventCallback OnShowAddDataView { get; set; }

        /// <summary>
        /// When set, this sort wins over the default choice, both on first render and on every view
        /// change.
        /// </summary>
        [Parameter]
        public SuperGridSortResult InitalSortedResult { get; set; }

        [Parameter]
        public EventCallback<SuperGridSelectionResult> OnDataSelected { get; set; }

        /// <summary>
        /// Overwritten with the first-column link style in OnInitialized and OnParametersSet
        /// whenever such a style exists. HandleSelection only reacts to clicks in the column named
        /// by the first entry.
        /// </summary>
        [Parameter]
        public List<SuperDataTableLinkColumnStyle> LinkedColumnStyles { get; set; }

        [Parameter]
        public Guid DatasetId { get; set; }

        [Parameter]
        public Guid UserId { get; set; }

        /// <summary>
        /// Visible columns that are not default columns, in the order SetValidDisplayColumns adds
        /// them.
        /// </summary>
        public List<SuperColumn> ValidColumns { get; private set; }

        public List<SuperEventRow> EventRows { get; private set; }

        public SuperGridSortResult CurrentSortedResult { get; private set; }

        /// <summary>
        /// Last selection that passed the link-column check in HandleSelection.
        /// </summary>
        public SuperGridSelectionResult CurrentSlectedItem { get; private set; }

        public SuperLog Log { get; set; }

        public string SearchText { get; private set; }

        /// <summary>
        /// Working copy that sorting and searching replace. The CaseView parameter is left as the
        /// unfiltered reference.
        /// </summary>
        public SuperCaseView CurrentCaseView { get; private set; }

        [Inject]
        public required ILogger<SuperEventGrid> Logger { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required SharedComponentData ComponentData { get; set; }

        /// <summary>
        /// Stays null until HandleOnViewChanged runs. While it is null, columns use the built-in
        /// ordering and GetColumnFormat returns null.
        /// </summary>
        private DatasetAttributeViewSettings CurrentView { get; set; }

        /// <summary>
        /// Columns matched by IsDefaultColumn, such as case id, activity, time, start time and
        /// resource. The first of them becomes the link column and the fallback sort column.
        /// </summary>
        private List<SuperColumn> DefaultColumns { get; set; }

        private List<SuperDataTableLinkColumnStyle> FirstColumnLinkStyles { get; set; }

        /// <summary>
        /// Every event of CurrentCaseView, uncapped and unsorted. EventRows holds the sorted copy,
        /// capped at 500,000 rows.
        /// </summary>
        public List<SuperEventRow> AllEventRows { get; private set; }

        /// <summary>
        /// Set while SearchGrid runs, so that a second call during a search returns at once.
        /// </summary>
        public bool SearchingGrid { get; private set; }

        protected override void OnInitialized()
        {
            // Builds a separate SuperCaseView from the parameter's table and rows, so that later
            // sorts and searches replace this instance and not the parameter.
            CurrentCaseView = new SuperCaseView(this.CaseView.CaseTable, this.CaseView.Rows);

            if (CurrentCaseView != null)
            {
                Log = CurrentCaseView.Log;
            }
            ValidColumns = new List<SuperColumn>();
            DefaultColumns = new List<SuperColumn>();
            SetValidDisplayColumns();

            // Only when a default column exists does the first one get an underlined, clickable
            // style. With no saved view, "first" follows the ordering used in
            // SetValidDisplayColumns.
            if (DefaultColumns?.Any() ?? false)
            {
                LinkedColumnStyles = FirstColumnLinkStyles = new List<SuperDataTableLinkColumnStyle>
                {
                    new SuperDataTableLinkColumnStyle
                    {
                       ColumnName = DefaultColumns.FirstOrDefault().ColumnName,
                       StlyeCSS = "tw-underline tw-cursor-pointer"
                    }
                };
            }
        }

        /// <summary>
        /// A parent re-render can push its own LinkedColumnStyles. Restoring the first-column style
        /// keeps selection tied to that column.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (FirstColumnLinkStyles != null)
            {
                LinkedColumnStyles = FirstColumnLinkStyles;
            }
        }

        /// <summary>
        /// Sorting waits until the first render. The explicit StateHasChanged then shows the sorted
        /// rows.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await SetInitialColumnSort();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Rebuilds both column lists from GetAllColumns. With a saved view, its DataColumnSettings
        /// decide both membership and order. Settings that name no visible column are skipped.
        /// </summary>
        private void SetValidDisplayColumns()
        {
            var allColumns = GetAllColumns();

            // Clear existing columns before adding new ones
            ValidColumns.Clear();
            DefaultColumns.Clear();

            if (CurrentView != null && CurrentView.DataColumnSettings != null)
            {
                foreach (var setting in CurrentView.DataColumnSettings)
                {
                    var columnName = setting.ColumnName;
                    var column = allColumns.FirstOrDefault(c => c.ColumnName == columnName);
                    if (column != null)
                    {
                        if (IsDefaultColumn(columnName))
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
            else {
                // Boolean keys sort false before true, so columns come out as: plain columns by
                // display name, then Currency, Number, Percentage and finally Url. For example, a
                // Number column has keys (false, false, true, false) and a Currency column (false,
                // false, false, true), so the Currency column sorts first.
                foreach (var column in allColumns.OrderBy(c => c.DisplayFormat == DisplayFormatEnum.Url)
                                                    .ThenBy(c => c.DisplayFormat == DisplayFormatEnum.Percentage)
                                                    .ThenBy(c => c.DisplayFormat == DisplayFormatEnum.Number)
                                                    .ThenBy(c => c.DisplayFormat == DisplayFormatEnum.Currency)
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

        /// <summary>
        /// Matches the column name case-insensitively. Returns null when the column or the style
        /// list is missing.
        /// </summary>
        public SuperDataTableLinkColumnStyle GetColumnStyle(SuperColumn column)
        {
            if (column != null && LinkedColumnStyles != null)
            {
                return LinkedColumnStyles.FirstOrDefault(x => string.Equals(column.ColumnName, x.ColumnName, StringComparison.OrdinalIgnoreCase));
            }
            return null;

        }

        /// <summary>
        /// Case-table columns come first, then event-table columns, with hidden ones dropped. A
        /// name that appears in both tables is kept twice.
        /// </summary>
        private List<SuperColumn> GetAllColumns()
        {
            var basicColumns = CurrentCaseView.CaseTable.ColumnList
                .Where(c => !c.Hidden)
                .ToList();

            var additionalColumns= CurrentCaseView.CaseTable.Log.EventTable.ColumnList
                .Where(c => !c.Hidden)
                .ToList();

            List<SuperColumn> allColumns = new List<SuperColumn>();
            if (basicColumns != null)
            {
                allColumns.AddRange(basicColumns);
            }
            if (additionalColumns != null)
            {
                allColumns.AddRange(additionalColumns);
            }
            return allColumns;
        }

        /// <summary>
        /// string.Equals here is ordinal and case-sensitive. A column counts as default only if its
        /// name exactly matches one of the five names configured on CaseView's tables.
        /// </summary>
        private bool IsDefaultColumn(string columnName)
        {
            return !string.IsNullOrEmpty(columnName) && (
                   columnName.Equals(CaseView.CaseTable.CaseIdColumnName) ||
                   columnName.Equals(CaseView.Log.EventTable.ActivityColumnName) ||
                   columnName.Equals(CaseView.Log.EventTable.TimeColumnName) ||
                   columnName.Equals(CaseView.Log.EventTable.StartTimeColumnName) ||
                   columnName.Equals(CaseView.Log.EventTable.ResourceColumnName));        }

        /// <summary>
        /// The sort column is chosen in this order: InitalSortedResult, then the first default
        /// column, then the first valid column. The last two start with SortOrder Descending. If
        /// both lists are empty, Column is null and HandleSortColumn only stores the result.
        /// </summary>
        private async Task SetInitialColumnSort()
        {
            if (InitalSortedResult != null)
            {
                this.CurrentSortedResult = InitalSortedResult;
            }
            else
            {
                if (this.DefaultColumns != null && this.DefaultColumns.Any())
                {
                    this.CurrentSortedResult = new SuperGridSortResult { Column = this.DefaultColumns?.FirstOrDefault(), SortOrder = GridSortOrder.Descending };
                }
                else
                {
                    this.CurrentSortedResult = new SuperGridSortResult { Column = this.ValidColumns?.FirstOrDefault(), SortOrder = GridSortOrder.Descending };
                }
            }
            await this.HandleSortColumn(CurrentSortedResult);

        }

        /// <summary>
        /// Flattens the events of CurrentCaseView and orders them by the sort column's GetValue
        /// according to SortOrder. It must run after CurrentCaseView and CurrentSortedResult are
        /// set.
        /// </summary>
        private void SetEventRows()
        {
            AllEventRows = CurrentCaseView.GetAllEvents().ToList();
            if (CurrentSortedResult != null)
            {
                if (CurrentSortedResult.SortOrder == GridSortOrder.Descending)
                {
                    // Take comes after the ordering, so the cap keeps the first 500,000 rows in
                    // sort order, not in arbitrary order.
                    EventRows = AllEventRows.OrderBy(x => x.GetValue(CurrentSortedResult.Column.ColumnName)).Take(500000).ToList();
                }
                else
                {
                    EventRows = AllEventRows.OrderByDescending(x => x.GetValue(CurrentSortedResult.Column.ColumnName)).Take(500000).ToList();
                }
            }
            else
            {
                EventRows = AllEventRows.Take(500000).ToList();
            }
            this.StateHasChanged();
        }

        /// <summary>
        /// Builds a formatter from the view setting's Format, using the browser locale as the
        /// culture. An unknown locale name makes CultureInfo throw, which is logged and shown, and
        /// the method then returns null.
        /// </summary>
        private IDisplayFormatter GetDisplayFormat(SuperColumn column)
        {
            try
            {
                var formatter = GetColumnFormat(column);
                if (formatter != null)
                {
                    return DisplayFormatterFactory.CreateFormatter(formatter.Format, new DisplayFormatterOption { Culture = new CultureInfo(this.ComponentData.BrowserLocal) });
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                
                MessageService.ShowError(new ValdetorException("An unexpected error has occurred", exception));
            }
            return null;

        }

        /// <summary>
        /// Returns the display name from the column's view setting, or an empty string when there
        /// is no setting or an error occurs.
        /// </summary>
        private string GetColumnDisplayName(SuperColumn column)
        {
            try
            {
                var formatter = GetColumnFormat(column);
                if (formatter != null)
                {
                    return formatter.DisplayName;
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                
                MessageService.ShowError(new ValdetorException("An unexpected error has occurred", exception));
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks up the view setting whose ColumnName exactly equals the column's name. Returns
        /// null when no view is loaded, the settings are empty or nothing matches.
        /// </summary>
        private SuperDataTableColumnFormatter GetColumnFormat(SuperColumn column)
        {
            try
            {
                if (CurrentView == null)
                {
                    return null;
                }

                if (column != null && CurrentView.DataColumnSettings != null && CurrentView.DataColumnSettings.Any())
                {
                    return CurrentView.DataColumnSettings.FirstOrDefault(d => d.ColumnName == column.ColumnName);
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                
                MessageService.ShowError(new ValdetorException("An unexpected error has occurred", exception));
            }
            return null;        }

        /// <summary>
        /// Only selections in the first linked column are stored and forwarded. Clicks in any other
        /// column are ignored.
        /// </summary>
        private async Task HandleSelection(SuperGridSelectionResult selectionResult)
        {
            if (selectionResult != null && this.LinkedColumnStyles != null)
            {
                if ( selectionResult?.Column?.ColumnName == this.LinkedColumnStyles?.FirstOrDefault()?.ColumnName)
                {
                    this.CurrentSlectedItem = selectionResult;
                    await this.OnDataSelected.InvokeAsync(selectionResult);
                }
            }
        }
        /// <summary>
        /// Stores the sort even when its Column is null, but only a non-null column triggers
        /// reordering. The order of steps matters: the case rows are re-sorted into a new view
        /// first, because SetValidDisplayColumns and SetEventRows both read CurrentCaseView, and
        /// the parent is notified last.
        /// </summary>
        private async Task HandleSortColumn(SuperGridSortResult sortResult)
        {
            if (sortResult != null)
            {
                CurrentSortedResult = sortResult;
                if (sortResult.Column != null)
                {
                    if (sortResult.SortOrder == GridSortOrder.Descending)
                    {

                        var caseSortedOrder = CurrentCaseView.Rows.OrderBy(x => x.GetValue(sortResult.Column.ColumnName));
                        CurrentCaseView = new SuperCaseView(CurrentCaseView.CaseTable, caseSortedOrder);
                    }
                    else
                    {
                        var caseSortedOrder = CurrentCaseView.Rows.OrderByDescending(x => x.GetValue(sortResult.Column.ColumnName));
                        CurrentCaseView = new SuperCaseView(CurrentCaseView.CaseTable, caseSortedOrder);
                    }
                    SetValidDisplayColumns();
                    SetEventRows();
                    StateHasChanged();
                    await this.OnDataSorted.InvokeAsync(sortResult);
                }

            }
        }

        /// <summary>
        /// Compares column names exactly against the stored sort column.
        /// </summary>
        private bool CheckIfSortedColumn(SuperColumn column)
        {
            return (CurrentSortedResult != null && column.ColumnName == CurrentSortedResult.Column.ColumnName);
        }

        public async Task HandleShowCases()
        {
            await this.OnViewCases.InvokeAsync(EventCallback.Empty);
        }

        /// <summary>
        /// Task.Delay(1) plus a render lets the busy state appear before the filter runs
        /// synchronously.
        /// </summary>
        public async Task SearchGrid()
        {
            if (SearchingGrid)
            {
                return;
            }
            SearchingGrid = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            
            // A blank or whitespace-only search restores a full copy of the CaseView parameter.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                CurrentCaseView = new SuperCaseView(this.CaseView.CaseTable, this.CaseView.Rows);
            }
            else
            {
                var filter = new FilterSuperText()
                {
                    CaseSensitive = false,
                    FilterType = SourceEnum.All,
                    SearchSource = SearchSourceEnum.CasesAndEvent,
                    SearchText = this.SearchText,
                };

                // The filter runs on the CaseView parameter, so each search starts from the full
                // data instead of narrowing the previous result. It matches case-insensitively
                // across both cases and events.
                CurrentCaseView = filter.Filter(CaseView);
            }

            // Reapplying the sort also rebuilds the columns and rows. Without a stored sort, they
            // are rebuilt unsorted.
            if (CurrentSortedResult != null)
            {
                await HandleSortColumn(CurrentSortedResult);
            }
            else
            {
                SetValidDisplayColumns();
                SetEventRows();
            }

            // Clears the busy flag and renders again so the grid shows the new rows.
            SearchingGrid = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Passes the exported bytes straight to the parent's OnExport callback.
        /// </summary>
        public async void HandleExportData( byte[] data)
        {
            await this.OnExport.InvokeAsync(data);
        }
        public void HandleExportException(Exception ex)
        {
        }

        public async Task HandleShowAddDataView()
        {
            await this.OnShowAddDataView.InvokeAsync();
        }
        /// <summary>
        /// Loads the new column settings, rebuilds the columns, then reruns the initial sort. This
        /// replaces any sort the user chose with InitalSortedResult or the first-column default.
        /// Errors are logged and shown to the user.
        /// </summary>
        private async void HandleOnViewChanged(DatasetAttributeViewSettings args)
        {
            try
            {
                CurrentView = args;
                SetValidDisplayColumns();
                await SetInitialColumnSort();
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(new ValdetorException("An unexpected error has occurred", exception));
            }
        }
    }

}
