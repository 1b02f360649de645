/*
 * Shows one case of a process log as a Blazor component built by hand in BuildRenderTree: a grid
 * of case fields, a grid of event (activity) rows, a coloured badge sequence of the case's
 * activities, links taken from URL columns, and a dialog holding a process map of that case alone.
 * OnInitialized only resets flags. The first OnAfterRenderAsync finds the case's position, URL
 * links, activity colours and activity info, then runs GetValues, which builds CaseAttributeData
 * through GetCaseData and EventAttributeData through GetEventData. The render methods read those
 * tables and flags. Previous and next navigation replaces CaseRow and runs the same load path
 * again. Column views chosen in ViewManagementComponent rebuild only the affected table. Failures
 * go through HandleException into the Error fields, which RenderContent shows in place of the
 * content.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.DatabaseRepository;
using valdetor.Shared.Components.VariantList;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.DatasetAttributeView;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Super.Components;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using valdetor.Studio.Blazor.Grid;
using valdetor.Studio.Blazor.Grid.DataTable;
using valdetor.Super.Components.Grid;
using valdetor.Super.Components.Grid.SuperDataTable;
using Microsoft.JSInterop;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Types.Formatters;
using valdetor.BlockViews.CommonViews.Process;

namespace valdetor.BlockViews.CommonViews
{
    /// <summary>
    /// All visible state lives in the properties below, and the Render methods only read it. Each
    /// handler changes that state and then relies on a render, either through an explicit
    /// StateHasChanged or through the automatic re-render that follows an EventCallback created
    /// with this component as receiver.
    /// </summary>
    public class CommonCaseDataDisplay : ComponentBase
    {
        #region Parameters

        /// <summary>
        /// Every call site uses the null-conditional form, so logging is skipped rather than
        /// failing when no logger is set.
        /// </summary>
        [Inject]
        public required ILogger<CommonCaseDataDisplay> Log { get; set; }

        /// <summary>
        /// The case on display. Navigation in SetCaseValues overwrites this parameter with another
        /// row of CaseView, so after the first navigation it no longer holds the value the parent
        /// passed.
        /// </summary>
        [Parameter]
        public SuperCaseRow CaseRow { get; set; }

        /// <summary>
        /// Supplies the row list used for navigation and the "Case n of m" label, the case table
        /// (its id column and URL columns) and the log (activity info). Most reads go through
        /// GetCaseView, which records an error when this is null.
        /// </summary>
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        /// <summary>
        /// When true, RenderContent leaves out the previous/next navigation bar even if CaseView
        /// holds several rows.
        /// </summary>
        [Parameter]
        public bool IsSingleCase { get; set; }

        /// <summary>
        /// Used only as a share-link parameter. A null value interpolates to an empty string there.
        /// </summary>
        [Parameter]
        public Guid? InvestigationId { get; set; }

        /// <summary>
        /// Passed on with GetValueOrDefault, so a null id reaches ViewManagementComponent and the
        /// note event as Guid.Empty.
        /// </summary>
        [Parameter]
        public Guid? DatasetId { get; set; }

        /// <summary>
        /// Handed to both ViewManagementComponent instances, for the case-field view and the
        /// event-field view.
        /// </summary>
        [Parameter]
        public Guid UserId { get; set; }

        /// <summary>
        /// Carries the conformance-issue, share-link, add-note and edit-activity events that this
        /// component publishes.
        /// </summary>
        [Inject]
        public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Shows the errors caught during the first-render setup and while opening the note dialog.
        /// Those paths report through this service rather than through the inline Error state.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Used by HandleGotToUrl to call the browser's open function when a link is picked from
        /// the drop-down.
        /// </summary>
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }
        #endregion
        #region Properties

        /// <summary>
        /// One row per displayed case column, with CaseField (display name), Value (formatted text)
        /// and a Type marker. GetCaseData creates its columns, and SetCaseColumnRows refills its
        /// rows.
        /// </summary>
        private DataTable CaseAttributeData { get; set; }

        /// <summary>
        /// A one-row table that holds only the Case ID. It is handed to the case grid as RowHeader,
        /// separately from the attribute rows.
        /// </summary>
        private DataTable CaseRowHeader { get; set; }

        /// <summary>
        /// One row per event of the case and one string column per displayed event attribute. The
        /// frozen activity, time, start time and resource columns always come first.
        /// </summary>
        private DataTable EventAttributeData { get; set; }

        /// <summary>
        /// Maps each activity name to its badge colour. It starts empty so a render before the
        /// first-render setup finishes still has a map to pass to ActivityBadgeSequence.
        /// </summary>
        private Dictionary<string, Color> ActivityColors { get; set; } = new Dictionary<string, Color>();

        /// <summary>
        /// The case id as a string. It feeds the share link and the note event, and GetCaseData and
        /// the first render keep it in step with CaseRow.
        /// </summary>
        private string CaseId { get; set; }

        /// <summary>
        /// Position of CaseRow in the view's Rows, taken from IndexOf, so it is -1 when the row is
        /// not in that list. Navigation moves it by one. RenderCaseNavigation derives the label and
        /// the disabled state of both buttons from it.
        /// </summary>
        public int CurrentCaseIndex { get; set; }

        /// <summary>
        /// True from OnInitialized until the first-render setup has built the colours and URLs.
        /// While set, RenderContent shows the loading component and the badge sequence is skipped.
        /// </summary>
        public bool IsLoading { get; set; }

        private bool ShareCaseVisible { get; set; }

        private bool ShowAddDataViewDialog { get; set; }

        private valdetor.Shared.Enums.EDataViewType SelectedView { get; set; }

        /// <summary>
        /// When the parent leaves this empty, OnInitialized fills it from the case table.
        /// AddCaseRow still compares against the case table's name directly rather than this
        /// property.
        /// </summary>
        [Parameter]
        public string CaseIdColumnName { get; set; }

        [Parameter]
        public bool? AllowGrouping { get; set; }

        /// <summary>
        /// Normalised to false in OnInitialized, so a parent that never sets it ends up with a
        /// non-null value.
        /// </summary>
        [Parameter]
        public bool? IsShared { get; set; }

        /// <summary>
        /// Its BrowserLocal value is the culture name used to build every display formatter. An
        /// unknown culture name makes CultureInfo throw inside the calling method's try block.
        /// </summary>
        [Inject]
        public required SharedComponentData ComponentData { get; set; }

        /// <summary>
        /// Derived from the case id. For example, case "A17" gives "processmap-A17".
        /// </summary>
        private string ProcessMapId { get; set; }

        /// <summary>
        /// Set to true at the start of each navigation and cleared in RefreshProcessMapIfShown.
        /// When no neighbouring case exists it stays true.
        /// </summary>
        private bool RefreshProcessMap { get; set; }

        /// <summary>
        /// Opens the full-size process map dialog in BuildRenderTree. The Show Process Map button
        /// sets it, and the dialog's close callback clears it.
        /// </summary>
        private bool ExpandedProcessMapVisible { get; set; }

        /// <summary>
        /// A SuperCaseView holding only the current case row, built by SetProcessMapCaseView as the
        /// process map's input.
        /// </summary>
        private SuperCaseView CurrentProcessMapCaseView { get; set; }

        /// <summary>
        /// Until this is true, RenderContent shows a spinner where the event grid goes.
        /// GetEventData sets it after filling the table and never clears it.
        /// </summary>
        public bool EventGridLoaded { get; private set; }

        /// <summary>
        /// Cleared when navigation starts and when the activity grid collapses. Set by the process
        /// map's loaded callback, and by RefreshProcessMapIfShown while the activity grid is
        /// expanded.
        /// </summary>
        public bool IsProcessMapLoaded { get; private set; }

        /// <summary>
        /// While true, the case-field panel is hidden, the activity area takes the full width and
        /// the activity header gets its own Share button.
        /// </summary>
        public bool IsActivityGridExpanded { get; private set; }

        /// <summary>
        /// ErrorMessage, Error and ErrorException are always written together by HandleException.
        /// While Error is set, RenderContent draws only the error component.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public bool Error { get; set; }

        public Exception ErrorException { get; set; }

        /// <summary>
        /// Null means no saved case view. SetCaseColumnRows then lists every case column in default
        /// order, and the display names and values come unformatted from the column.
        /// </summary>
        private DatasetAttributeViewSettings CaseColumnViewSettings { get; set; }

        /// <summary>
        /// Null means no saved event view. GetEventData then shows every non-hidden event column in
        /// default order without formatters.
        /// </summary>
        private DatasetAttributeViewSettings EventColumnViewSettings { get; set; }

        /// <summary>
        /// One freeze style per frozen event column, passed to SuperDataTableFreezeColumnStyle
        /// handling in the grid. It is created on first render, and AddFrozenColumns skips
        /// appending while it is null.
        /// </summary>
        private List<SuperDataTableFreezeColumnStyle> FreezeColumnStyles { get; set; }

        /// <summary>
        /// Names of the event columns actually added, frozen ones first. It limits which columns
        /// the export button writes.
        /// </summary>
        private new List<string> DisplayedColumnNames { get; set; }

        /// <summary>
        /// Read from the case view's log during first render. It must be set before
        /// SetActivityColors runs so stored custom colours are found, and it is also passed to the
        /// badge processing.
        /// </summary>
        public SuperActivityInfoList ActivityInfoList { get; private set; }

        public SuperColumn UrlColumn { get; private set; }

        public string GoToUrl { get; private set; }

        /// <summary>
        /// The first entry of ColumnsWithUrls, or null when the current case has no URL values.
        /// </summary>
        public ColumnUrlMapObject SelectedUrl { get; private set; }

        /// <summary>
        /// True only while SetUrl rebuilds ColumnsWithUrls. In that window RenderUrlLinks draws
        /// nothing.
        /// </summary>
        public bool RefreshUrl { get; private set; }

        /// <summary>
        /// The URL columns of the case table whose value for the current case is not blank, paired
        /// with that value. RenderUrlLinks chooses between a single link button and a drop-down by
        /// its count.
        /// </summary>
        public List<ColumnUrlMapObject> ColumnsWithUrls { get; private set; }
        #endregion
        #region Methods

        /// <summary>
        /// Only flags and defaults are set here. Data loading waits for the first render so the
        /// loading indicator can appear first. When CaseView is null, GetCaseView records an error
        /// and returns null, and the following property access throws into the catch below, which
        /// records that exception instead.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                this.IsLoading = true;
                this.EventGridLoaded = false;
                this.Error = false;
                this.CaseColumnViewSettings = null;
                this.EventColumnViewSettings = null;

                if (IsShared == null)
                    IsShared = false;

                if (string.IsNullOrEmpty(this.CaseIdColumnName))
                    this.CaseIdColumnName = GetCaseView().CaseTable.CaseIdColumnName;
            }
            catch (Exception e)
            {
                // The log message names the class and the running method so entries from the
                // different catch blocks can be told apart.
                this.Log?.LogError(e, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                this.HandleException(e);
            }
        }

        /// <summary>
        /// All setup happens on the first render only. Later renders are driven by the handlers,
        /// which load data themselves. The steps run in order: paint the loading state, resolve the
        /// case and its links, compute colours, leave the loading state, then build both grids in
        /// the background.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // The one-millisecond delay yields, so the render requested next is processed
                    // before the heavier work below begins.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // A missing row sets the Error state. IsLoading stays true, but RenderContent
                    // checks Error first, so the error is what appears.
                    if (CaseRow == null)
                    {
                        HandleException(new ArgumentNullException("CaseRow is null"));
                        return;
                    }

                    var caseId = CaseRow.CaseIdString;
                    SetProcessMapCaseView(caseId);
                    // With a view of 5 rows where CaseRow is the third, this gives 2, and
                    // navigation shows "Case 3 of 5".
                    CurrentCaseIndex = GetCaseView().Rows.IndexOf(CaseRow);
                    this.CaseId = caseId;

                    // The URL list is rebuilt before IsLoading is cleared, so the first full
                    // render of the event header already has its links.
                    await SetUrl(CaseRow);

                    this.ActivityInfoList = GetCaseView().Log.ActivityInfoList;
                    // Both lists must exist before GetValues runs. AddFrozenColumns and AddColumn
                    // append through null-conditional calls and would silently add nothing while
                    // they are null.
                    this.FreezeColumnStyles = new List<SuperDataTableFreezeColumnStyle>();
                    this.DisplayedColumnNames = new List<string>();

                    // Colour assignment runs on a thread-pool thread. Its result is only read at
                    // render time.
                    await Task.Run(() =>
                    {
                        ActivityColors = SetActivityColors();
                    });

                    this.IsProcessMapLoaded = false;
                    this.IsLoading = false;
                    // This render shows the layout with the event-grid spinner while GetValues
                    // fills the tables.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // GetValues runs on a thread-pool thread. GetEventData marshals its own
                    // StateHasChanged back through InvokeAsync when the event grid is ready.
                    await Task.Run(GetValues);
                }
                catch (Exception e)
                {
                    // Failures during setup go to MessageService as a notification. They do not
                    // set the inline Error state.
                    MessageService.ShowError("Error viewing case.", e);
                }
            }
        }

        /// <summary>
        /// Assigns palette colours to activities by their position in GetAllActivities, wrapping
        /// around the palette, and lets any colour stored in the activity info override the palette
        /// choice. Every colour string goes through ColorTranslator.FromHtml.
        /// </summary>
        private Dictionary<string, Color> SetActivityColors()
        {
            var activities = GetCaseView().GetAllActivities().ToList();
            var result = new Dictionary<string, Color>();
            var colorCount = ColorHelper.VisuallyDistinctColors.Length;

            for (int i = 0; i < activities.Count; i++)
            {
                var activityName = activities[i];
                // The palette wraps around. With 10 palette entries and 12 activities, activity 10
                // gets entry 0 and activity 11 gets entry 1.
                var colorIndex = i % colorCount;
                var color = ColorTranslator.FromHtml(ColorHelper.VisuallyDistinctColors[colorIndex]);

                // Check if there's a stored custom color
                var activityInfo = ActivityInfoList?.FindInfo(activityName);
                // A stored colour replaces the palette colour, but the activity still uses up its
                // palette slot, so the colours of the other activities do not shift.
                if (activityInfo?.Color != null)
                {
                    color = ColorTranslator.FromHtml(activityInfo.Color);
                }

                // The indexer is used, so a repeated activity name overwrites the earlier entry
                // instead of throwing.
                result[activityName] = color;
            }

            return result;
        }

        /// <summary>
        /// Rebuilds both case tables from scratch: the one-row Case ID header and the attribute
        /// table's three columns. It then fills the attribute rows through SetCaseColumnRows.
        /// Errors are logged and turned into the Error state.
        /// </summary>
        private void GetCaseData()
        {
            try
            {
                if (CaseRow == null)
                {
                    HandleException(new ArgumentNullException($"CaseRow is null"));
                    return;
                }

                CaseRowHeader = new DataTable();
                CaseAttributeData = new DataTable();

                CaseRowHeader.Columns.Add(new DataColumn() { DataType = typeof(string), ColumnName = "CaseField", Caption = "Case Field" });
                CaseRowHeader.Columns.Add(new DataColumn() { DataType = typeof(string), ColumnName = "Value", Caption = "Value" });

                // The id goes only into the header table. AddCaseRow skips the case id column, so
                // the id is not listed twice.
                var firstRow = CaseRowHeader.NewRow();
                firstRow["CaseField"] = "Case ID";
                firstRow["Value"] = this.CaseRow.CaseIdString;
                CaseRowHeader.Rows.Add(firstRow);

                this.CaseId = CaseRow.CaseIdString;

                var column = new DataColumn() { DataType = typeof(string), ColumnName = "CaseField", Caption = "Case Field" };
                // The ColumnTemplate fragment passed in RenderCaseFields draws only for this
                // CaseField column, adding the type icon in front of the name.
                column.ExtendedProperties.Add("ColumnTemplate", true);
                CaseAttributeData.Columns.Add(column);

                CaseAttributeData.Columns.Add(new DataColumn() { DataType = typeof(string), ColumnName = "Value", Caption = "Value" });
                var typeColumn = new DataColumn() { DataType = typeof(string), ColumnName = "Type", Caption = "Type" };
                // Type carries the column kind marker read by the CaseField template. It is
                // flagged Hidden for the grid.
                typeColumn.ExtendedProperties.Add("Hidden", true);
                CaseAttributeData.Columns.Add(typeColumn);

                SetCaseColumnRows();
            }
            catch (Exception e)
            {
                this.Log?.LogError(e, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                this.HandleException(e);
            }
        }

        /// <summary>
        /// Refills the rows of the existing CaseAttributeData. GetCaseData calls it after creating
        /// the table, and HandleOnCaseColumnViewChanged calls it alone, without rebuilding the
        /// columns. With saved settings, only the listed columns appear, in the settings' order.
        /// Without them, every case column appears in the sorted order described below.
        /// </summary>
        private void SetCaseColumnRows()
        {
            if (CaseRow == null)
            {
                HandleException(new ArgumentNullException($"CaseRow is null"));
                return;
            }

            // Clear removes only the rows, so the columns made by GetCaseData stay in place.
            CaseAttributeData?.Clear();
            // Ordering by booleans puts false before true, so each key pushes its type to the end.
            // The result is: all other types, then Calculated, Performance,
            // ConformanceIssue and Derived last, each group sorted by DisplayName.
            var caseColumns = CaseRow.Table.ColumnList
                    .OrderBy(c => c.ColumnType == SuperColumnType.Derived)
                    .ThenBy(c => c.ColumnType == SuperColumnType.ConformanceIssue)
                    .ThenBy(c => c.ColumnType == SuperColumnType.Performance)
                    .ThenBy(c => c.ColumnType == SuperColumnType.Calculated)
                    .ThenBy(c => c.DisplayName).ToList();

            // When settings exist, their list decides both membership and order. Settings listing
            // [B, A] give row B then row A, whatever the sort below produced. Names with no
            // matching case column are skipped.
            if (this.CaseColumnViewSettings != null && this.CaseColumnViewSettings.DataColumnSettings != null && this.CaseColumnViewSettings.DataColumnSettings.Any())
            {
                foreach (var column in this.CaseColumnViewSettings.DataColumnSettings)
                {
                    var caseColumn = caseColumns.FirstOrDefault(c => c.ColumnName == column.ColumnName);
                    if (caseColumn != null)
                    {
                        AddCaseRow(caseColumn);
                    }
                }
            }
            else
            {
                foreach (var caseColumn in caseColumns)
                {
                    AddCaseRow(caseColumn);
                }
            }
        }

        /// <summary>
        /// Adds one attribute row for a case column. It fills the display name and formatted value
        /// and tags the four special column kinds in Type. A column without a name records an
        /// error, and the case id column is skipped because the header table already shows it.
        /// </summary>
        private void AddCaseRow(SuperColumn column)
        {
            if (column?.ColumnName == null)
            {
                HandleException(new ArgumentNullException($"Error adding CaseRow, column is null"));
                return;
            }

            // The comparison is ordinal and case-sensitive.
            if (column.ColumnName.Equals(GetCaseView().CaseTable.CaseIdColumnName))
                return;

            if (CaseAttributeData == null)
            {
                HandleException(new ArgumentNullException($"CaseAttributeData is null"));
                return;
            }

            var row = CaseAttributeData.NewRow();
            row["CaseField"] = GetDisplayName(column, this.CaseColumnViewSettings);
            // The Value text comes from the same settings, so a saved format applies here and a
            // column without a setting is shown as its plain text.
            row["Value"] = GetCaseValue(column.ColumnName, this.CaseRow, this.CaseColumnViewSettings);

            // Other types leave Type unset. It then reads back as DBNull, and
            // RenderTypeIcon draws nothing for it.
            switch (column.ColumnType)
            {
                case SuperColumnType.Calculated:
                    row["Type"] = "Calculated";
                    break;
                case SuperColumnType.Derived:
                    row["Type"] = "Derived";
                    break;
                case SuperColumnType.ConformanceIssue:
                    row["Type"] = "ConformanceIssue";
                    break;
                case SuperColumnType.Performance:
                    row["Type"] = "Performance";
                    break;
                default:
                    break;
            }

            CaseAttributeData.Rows.Add(row);
        }

        /// <summary>
        /// Takes the display name from the saved column settings when an entry with the same
        /// ColumnName exists, and otherwise from the column. It is used for case row labels and
        /// event column captions.
        /// </summary>
        private string GetDisplayName(SuperColumn column, DatasetAttributeViewSettings settings)
        {
            if (settings != null && settings.DataColumnSettings.Any())
            {
                var columnSettings = settings.DataColumnSettings.FirstOrDefault(f => f.ColumnName == column.ColumnName);
                if (columnSettings != null)
                {
                    return columnSettings.DisplayName;
                }
            }

            return column.DisplayName;
        }

        /// <summary>
        /// Formats a case value through a DisplayFormatterFactory formatter when the settings hold
        /// an entry for the column. The formatter is built per call, with the browser's culture
        /// taken from ComponentData.
        /// </summary>
        private string GetCaseValue(string columnName, SuperCaseRow row, DatasetAttributeViewSettings settings)
        {
            if (settings != null && settings.DataColumnSettings != null && settings.DataColumnSettings.Any())
            {
                var columnSetting = settings.DataColumnSettings.FirstOrDefault(d => d.ColumnName == columnName);
                if (columnSetting != null)
                {
                    IDisplayFormatter formatter = DisplayFormatterFactory.CreateFormatter(columnSetting.Format, new DisplayFormatterOption()
                    {
                        Culture = new System.Globalization.CultureInfo(this.ComponentData.BrowserLocal)
                    });
                    return formatter.Format(row.GetValue(columnName));
                }
            }

            // Without a setting the value is interpolated, so a null value becomes an empty string
            // and any other value uses its ToString.
            return $"{row.GetValue(columnName)}";
        }

        /// <summary>
        /// Rebuilds the event grid table. It adds the frozen columns first, then the remaining
        /// visible columns, either as chosen by the saved view or in the default sorted order. It
        /// then adds one row per event of the case, applying saved formatters per cell. At the end
        /// it marks the grid loaded and requests a render through InvokeAsync, because it may run
        /// off the renderer's thread.
        /// </summary>
        private async Task GetEventData()
        {
            try
            {
                if (CaseRow == null)
                {
                    HandleException(new ArgumentNullException($"CaseRow is null"));
                    return;
                }

                EventAttributeData = new DataTable();
                var eventTable = CaseRow.Table.Log.EventTable;
                AddFrozenColumns(eventTable);
                var eventColumns = eventTable.ColumnList
                    .Where(c => !c.Hidden && !EventAttributeData.Columns.Contains(c.ColumnName)).ToList();

                // Column membership and order come from ColumnNames, while formatting below comes
                // from DataColumnSettings. A view can therefore format a column that it does not
                // list.
                if (this.EventColumnViewSettings != null && this.EventColumnViewSettings.ColumnNames.Any())
                {
                    // Only the listed names survive, and the loop over the settings list then adds
                    // them in the settings' order. The frozen columns stay in front whatever the
                    // view lists.
                    eventColumns = eventColumns.Where(c => this.EventColumnViewSettings.ColumnNames.Contains(c.ColumnName)).ToList();
                    foreach (var item in this.EventColumnViewSettings.ColumnNames)
                    {
                        var column = eventColumns.FirstOrDefault(e => e.ColumnName == item);
                        if (column != null)
                            this.AddColumn(column);
                    }
                }
                else
                {
                    // Same ordering as the case columns: other types first, then Calculated,
                    // Performance, ConformanceIssue and Derived, each group sorted by DisplayName.
                    eventColumns = eventColumns
                        .OrderBy(c => c.ColumnType == SuperColumnType.Derived)
                        .ThenBy(c => c.ColumnType == SuperColumnType.ConformanceIssue)
                        .ThenBy(c => c.ColumnType == SuperColumnType.Performance)
                        .ThenBy(c => c.ColumnType == SuperColumnType.Calculated)
                        .ThenBy(c => c.DisplayName).ToList();

                    foreach (var column in eventColumns)
                    {
                        this.AddColumn(column);
                    }
                }

                EventAttributeData.Clear();

                foreach (var eventRow in CaseRow.Events)
                {
                    var newRow = EventAttributeData.NewRow();

                    foreach (DataColumn column in EventAttributeData.Columns)
                    {
                        var value = eventRow.GetValue(column.ColumnName);
                        if (this.EventColumnViewSettings != null)
                        {
                            // The setting is looked up for every cell, and a new formatter is
                            // built for every formatted cell. With 200 events and 10 columns that
                            // is 2000 lookups per rebuild.
                            var columnSetting = this.EventColumnViewSettings.DataColumnSettings
                                .FirstOrDefault(c => c.ColumnName == column.ColumnName);

                            if (columnSetting != null)
                            {
                                IDisplayFormatter formatter = DisplayFormatterFactory.CreateFormatter(columnSetting.Format, new DisplayFormatterOption()
                                {
                                    Culture = new System.Globalization.CultureInfo(ComponentData.BrowserLocal)
                                });

                                // A missing formatter or a null value keeps the raw value in the
                                // cell.
                                if (formatter != null && value != null)
                                    value = formatter.Format(eventRow.GetValue(column.ColumnName));
                            }
                        }

                        newRow[column.ColumnName] = value;
                    }

                    EventAttributeData.Rows.Add(newRow);
                }

                this.EventGridLoaded = true;
                // The delay yields before the render request so the UI thread can pick it up after
                // the table work.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception e)
            {
                this.Log?.LogError(e, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                this.HandleException(e);
            }
        }

        /// <summary>
        /// Adds the activity and time columns, and the start time and resource columns when the
        /// event table names them, as frozen string columns in that order. Each gets a Freeze
        /// marker, a freeze style with the container background classes, and an entry in
        /// DisplayedColumnNames.
        /// </summary>
        private void AddFrozenColumns(SuperEventTable eventTable)
        {
            var timeColumn = eventTable.TimeColumnName;
            var startTimeColumn = eventTable.StartTimeColumnName;
            var resourceColumn = eventTable.ResourceColumnName;
            var frozenColumns = new List<SuperColumn>()
            {
                eventTable.ActivityColumn,
                eventTable.GetColumn(timeColumn),
            };

            if (!string.IsNullOrEmpty(startTimeColumn))
            {
                frozenColumns.Add(eventTable.GetColumn(startTimeColumn));
            }

            if (!string.IsNullOrEmpty(resourceColumn))
            {
                frozenColumns.Add(eventTable.GetColumn(resourceColumn));
            }

            foreach (var column in frozenColumns)
            {
                // Despite its name, this variable holds a DataColumn. Its caption follows the
                // event view's display names like the other columns.
                var newRow = new DataColumn() { DataType = typeof(string), ColumnName = column.ColumnName, Caption = GetDisplayName(column, this.EventColumnViewSettings) };
                newRow.ExtendedProperties.Add("Freeze", true);
                EventAttributeData?.Columns.Add(newRow);

                // The style is matched to the grid column by ColumnName. The header and the cells
                // get different background classes.
                FreezeColumnStyles?.Add(new SuperDataTableFreezeColumnStyle()
                {
                    ColumnName = column.ColumnName,
                    ColumnHeaderStyle = "tw-bg-containerwrapper",
                    ColumnCellStyle = "tw-bg-containerwrapper-alternate"
                });
                DisplayedColumnNames?.Add(newRow.ColumnName);
            }
        }

        /// <summary>
        /// Adds one non-frozen event column. The four special column kinds get a Type marker, which
        /// the HeaderIconContent fragment in RenderEventFields turns into a header icon. Every
        /// column gets the HeaderColumnTemplate flag and is recorded in DisplayedColumnNames for
        /// export.
        /// </summary>
        private void AddColumn(SuperColumn column)
        {
            var newRow = new DataColumn() { DataType = typeof(string), ColumnName = column.ColumnName, Caption = GetDisplayName(column, this.EventColumnViewSettings) };
            switch (column.ColumnType)
            {
                case SuperColumnType.Calculated:
                    newRow.ExtendedProperties.Add("Type", "Calculated");
                    break;
                case SuperColumnType.Derived:
                    newRow.ExtendedProperties.Add("Type", "Derived");
                    break;
                case SuperColumnType.ConformanceIssue:
                    newRow.ExtendedProperties.Add("Type", "ConformanceIssue");
                    break;
                case SuperColumnType.Performance:
                    newRow.ExtendedProperties.Add("Type", "Performance");
                    break;
                default:

                    break;
            }

            newRow.ExtendedProperties.Add("HeaderColumnTemplate", true);

            EventAttributeData?.Columns?.Add(newRow);
            DisplayedColumnNames?.Add(column.ColumnName);
        }

        /// <summary>
        /// Case data is built before event data. GetEventData catches its own errors, so this catch
        /// mainly covers exceptions thrown by GetCaseData before its own try block.
        /// </summary>
        private async Task GetValues()
        {
            try
            {
                GetCaseData();
                await GetEventData();
            }
            catch (Exception e)
            {
                this.Log?.LogError(e, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                this.HandleException(e);
            }
        }
        /// <summary>
        /// Marks the process map for refresh and renders that state before looking up the previous
        /// row. At index 0 the lookup asks for index -1, and ElementAtOrDefault returns null, so
        /// nothing changes. The index is decremented before the case is loaded so the label matches
        /// the new case.
        /// </summary>
        private async Task HandleClickPreviousCase()
        {
            this.RefreshProcessMap = true;
            this.IsProcessMapLoaded = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            var previousCase = GetCaseView()?.Rows?.ElementAtOrDefault(CurrentCaseIndex - 1);
            if (previousCase != null)
            {
                CurrentCaseIndex--;
                await SetCaseValues(previousCase);
                await RefreshProcessMapIfShown();
            }
        }

        /// <summary>
        /// Ends the refresh started by navigation. While the activity grid is expanded it also
        /// marks the map as loaded, then renders.
        /// </summary>
        private async Task RefreshProcessMapIfShown()
        {
            RefreshProcessMap = false;
            if (IsActivityGridExpanded)
                IsProcessMapLoaded = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Replaces CaseRow and reloads everything that depends on it. The order is URL links, then
        /// the one-case process map view, then both grids. Passing null records an error and leaves
        /// the previous data in place.
        /// </summary>
        private async Task SetCaseValues(SuperCaseRow currentCase)
        {
            CaseRow = currentCase;
            if (CaseRow == null)
            {
                HandleException(new ArgumentNullException($"CaseRow is null"));
                return;
            }

            await SetUrl(CaseRow);
            SetProcessMapCaseView(CaseRow.CaseIdString);
            await GetValues();
        }

        /// <summary>
        /// Rebuilds the list of URL columns with a value for the given case. RefreshUrl is raised
        /// and rendered first so RenderUrlLinks hides the links while the list is replaced. When
        /// CaseView is null, no columns are read and the list stays empty.
        /// </summary>
        private async Task SetUrl(SuperCaseRow caseRow)
        {
            RefreshUrl = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            ColumnsWithUrls = new List<ColumnUrlMapObject>();
            var columns = this.CaseView?.CaseTable.GetUrlColumns();
            if (columns != null)
            {
                foreach (SuperColumn column in columns)
                {
                    // Blank or whitespace-only values are left out, so a column appears only for
                    // cases that actually have a link.
                    var url = caseRow.GetString(column.ColumnName);
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        ColumnsWithUrls.Add(new ColumnUrlMapObject()
                        {
                            Column = column,
                            Url = url
                        });
                    }
                }
            }

            this.SelectedUrl = this.ColumnsWithUrls?.FirstOrDefault();
            RefreshUrl = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Mirrors HandleClickPreviousCase in the other direction. With 5 rows at index 4, the
        /// lookup asks for index 5, gets null, and nothing changes.
        /// </summary>
        private async Task HandleClickNextCase()
        {
            this.RefreshProcessMap = true;
            this.IsProcessMapLoaded = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            var nextCase = GetCaseView()?.Rows?.ElementAtOrDefault(CurrentCaseIndex + 1);
            if (nextCase != null)
            {
                this.CurrentCaseIndex++;
                await SetCaseValues(nextCase);
                await this.RefreshProcessMapIfShown();
            }
        }

        /// <summary>
        /// Wraps the current CaseRow in a new one-row SuperCaseView so the process map shows only
        /// this case. The caseId argument only names the map through SetProcessMapId. Nothing is
        /// built when CaseView or CaseRow is null.
        /// </summary>
        private void SetProcessMapCaseView(string caseId)
        {
            try
            {
                if (CaseView != null && CaseRow != null)
                {
                    CurrentProcessMapCaseView = new SuperCaseView(CaseView.CaseTable, new[] { CaseRow });
                    SetProcessMapId(caseId);
                }
            }
            catch (Exception e)
            {
                Log?.LogError(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                HandleException(e);
            }
        }

        /// <summary>
        /// Completion callback for the process map. It marks the map loaded and requests a render.
        /// </summary>
        private void HandleOnProcessMapLoaded()
        {
            this.IsProcessMapLoaded = true;
            StateHasChanged();
        }

        private void SetProcessMapId(string caseId)
        {
            this.ProcessMapId = "processmap-" + caseId;
        }

        /// <summary>
        /// Toggles the expanded activity layout, which hides the case-field panel. Collapsing also
        /// clears IsProcessMapLoaded, and the explicit StateHasChanged requests the re-render.
        /// </summary>
        private void ExpandActivityGrid()
        {
            this.IsActivityGridExpanded = !this.IsActivityGridExpanded;

            if (!this.IsActivityGridExpanded)
            {
                this.IsProcessMapLoaded = false;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Records which kind of view (case or event) the add button belongs to and raises the
        /// add-view dialog flag.
        /// </summary>
        private void HandleOnAddEventColumnView(EDataViewType viewType)
        {
            this.SelectedView = viewType;
            this.ShowAddDataViewDialog = true;
        }

        /// <summary>
        /// A null settings value returns to the default column list. Only the attribute rows are
        /// refilled, because the case table's columns do not depend on the view. The EventCallback
        /// that calls this re-renders the component afterwards.
        /// </summary>
        private void HandleOnCaseColumnViewChanged(DatasetAttributeViewSettings settings)
        {
            this.CaseColumnViewSettings = null;

            if (settings != null)
            {
                this.CaseColumnViewSettings = settings;
            }
            SetCaseColumnRows();
        }

        /// <summary>
        /// A view change can alter which event columns exist, so the whole event table is rebuilt
        /// rather than just its rows.
        /// </summary>
        private async Task HandleOnEventColumnViewChanged(DatasetAttributeViewSettings settings)
        {
            this.EventColumnViewSettings = null;

            if (settings != null)
            {
                this.EventColumnViewSettings = settings;
            }
            await GetEventData();
        }

        /// <summary>
        /// Looks up the case by CurrentCaseIndex in CaseView rather than using CaseRow. Returns
        /// true only when that row reports at least one conformance issue, and false for a missing
        /// row, a null list or an empty list.
        /// </summary>
        public bool HasConformanceIssue()
        {
            var caseRow = this.CaseView?.Rows?.ElementAtOrDefault(this.CurrentCaseIndex);
            if (caseRow != null)
            {
                var issues = caseRow.GetConformanceIssues();
                if (issues != null)
                    return issues.Any();
            }

            return false;
        }

        /// <summary>
        /// Maps the case's "~calc~ConformanceIssueSeverity" value to a text colour class, for
        /// example "Medium" to "tw-text-yellow-500". A missing row, a non-string value, an empty
        /// value or any other text gives an empty class.
        /// </summary>
        public string GetSeverityClass()
        {
            var caseRow = this.CaseView?.Rows?.ElementAtOrDefault(this.CurrentCaseIndex);
            if (caseRow != null)
            {
                var severity = caseRow.GetValue("~calc~ConformanceIssueSeverity") as string;
                if (!string.IsNullOrEmpty(severity))
                {
                    return severity switch
                    {
                        "High" => "tw-text-danger",
                        "Medium" => "tw-text-yellow-500",
                        "Low" => "tw-text-yellow-300",
                        _ => string.Empty
                    };
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Publishes the current case's conformance issues on the session bus. No event is sent
        /// when the row or its issue list is null.
        /// </summary>
        public void ShowConformanaceIssues()
        {
            var caseRow = this.CaseView?.Rows?.ElementAtOrDefault(this.CurrentCaseIndex);
            if (caseRow != null)
            {
                var issues = caseRow.GetConformanceIssues();
                if (issues != null)
                    SessionBus?.Publish<ShowConformanceIssuesEvent>(new ShowConformanceIssuesEvent()
                    {
                        ConformanceIssues = issues
                    });
            }
        }

        /// <summary>
        /// Publishes a share-link request for the case. A null CaseId becomes an empty string, and
        /// a null InvestigationId interpolates to an empty string.
        /// </summary>
        public void HandleShareCase()
        {
            var linkParameters = new Dictionary<string, string>()
            {
                {"caseId", CaseId ?? ""},
                {"investigationId", $"{InvestigationId}"}
            };

            SessionBus?.Publish(new OpenShareLinkEvent()
            {
                IsVisible = true,
                LinkParameters = linkParameters,
                ValdetorEntityTypeName = "Case"
            });
        }

        /// <summary>
        /// Stores the exception with a generic message and raises the Error flag. It does not
        /// request a render itself, so the error appears on the next render.
        /// </summary>
        private void HandleException(Exception exception)
        {
            ErrorException = exception;
            ErrorMessage = "An error has occurred.";
            Error = true;
        }

        /// <summary>
        /// Handles a pick in the link drop-down, whose option values are column names. The
        /// placeholder option's empty value returns at once. Otherwise the matching URL is opened
        /// in a new browser tab through JS interop. Any failure is only logged.
        /// </summary>
        private async Task HandleGotToUrl(ChangeEventArgs args)
        {
            try
            {
                if (string.IsNullOrWhiteSpace($"{args.Value}"))
                {
                    return;
                }

                var columnName = $"{args.Value}";

                if (string.IsNullOrWhiteSpace(columnName))
                {
                    return;
                }

                var url = this.ColumnsWithUrls?.FirstOrDefault(x => x.Column.ColumnName == columnName)?.Url;

                if (string.IsNullOrWhiteSpace(url))
                {
                    return;
                }

                if (JSRuntime != null)
                    await JSRuntime.InvokeAsync<string>("open", url, "_blank");
            }
            catch (Exception exception)
            {
                if (Log is null)
                {
                    return;
                }

                Log.LogError(exception, $"Cannot navigate to external url.");
            }
        }

        /// <summary>
        /// Records an error when CaseView is null but still returns null. Callers that dereference
        /// the result then throw inside their own try blocks.
        /// </summary>
        private SuperCaseView GetCaseView()
        {
            if (CaseView == null)
            {
                var exception = new ArgumentNullException($"CaseView is null");
                HandleException(exception);
            }

            return CaseView;
        }

        /// <summary>
        /// Publishes an AddActivityNoteEvent for the current case. Missing CaseId, CaseRow or
        /// CaseView throws ArgumentNullException, which the catch shows through MessageService.
        /// </summary>
        private void OpenEventNotesDialog()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(CaseId, nameof(CaseId));
                ArgumentNullException.ThrowIfNull(CaseRow, nameof(CaseRow));
                ArgumentNullException.ThrowIfNull(CaseView, nameof(CaseView));

                if (DatasetId == Guid.Empty)
                {
                    this.MessageService.ShowError("A valid dataset is required.");
                    return;
                }

                var eventData = new AddActivityNoteEvent()
                {
                    CaseId = CaseId,
                    CaseRow = CaseRow,
                    CaseView = CaseView,
                    DatasetId = DatasetId.GetValueOrDefault()
                };

                // Attributes are copied only when there are more than five attribute rows, and
                // then always the first three. With 8 rows, rows 0 to 2 are copied. With 5 rows,
                // none are copied.
                if (CaseAttributeData != null && CaseAttributeData.Rows.Count > 5)
                {
                    for (var i = 0; i < 3; i += 1)
                    {
                        var key = $"{CaseAttributeData.Rows[i]["CaseField"]}";
                        var value = CaseAttributeData.Rows[i]["Value"];
                        eventData.Attributes.Add(key, value);
                    }
                }

                SessionBus.Publish(eventData);
            }
            catch (Exception e)
            {
                MessageService.ShowError("Error adding a note.", e);
            }
        }
        /// <summary>
        /// Turns the case's events into badge items. With useStartTimeForOrder set to false, the
        /// events are not ordered by their start time. A case without events gives an empty array.
        /// </summary>
        private ActivityBadgeItem[] GetProcessedActivities()
        {
            if (CaseRow?.Events == null)
            {
                return Array.Empty<ActivityBadgeItem>();
            }

            return ActivityBadgeHelpers.ProcessEvents(
                CaseRow.Events,
                useStartTimeForOrder: false,
                activityInfoList: ActivityInfoList);
        }

        /// <summary>
        /// Falls back to the raw activity name when there is no CaseView, no info entry or an empty
        /// display name.
        /// </summary>
        private string GetActivityDisplayName(string activityName)
        {
            if (CaseView != null)
            {
                var activityInfo = CaseView.Log.ActivityInfoList.FindInfo(activityName);
                if (activityInfo != null && !string.IsNullOrEmpty(activityInfo.DisplayName))
                {
                    return activityInfo.DisplayName;
                }
            }
            return activityName;
        }
        #endregion
        /// <summary>
        /// Asks, through the session bus, for the activity info editor for the clicked badge's
        /// activity. It passes the log and its dataset id, and nothing is sent without a log or
        /// bus.
        /// </summary>
        private void HandleActivityClick(string activityName)
        {
            if (CaseView?.Log != null && SessionBus != null)
            {
                SessionBus.Publish(new EditActivityInfoEvent
                {
                    Log = CaseView.Log,
                    ActivityName = activityName,
                    DatasetId = CaseView.Log.DatasetId
                });
            }
        }

        #region Rendering

        /// <summary>
        /// SVG path data for the Calculated column icon, drawn by RenderCalculatedIcon inside the
        /// 15 by 15 viewBox set in AddIconAttributes.
        /// </summary>
        private static readonly string[] CalculatedIconPaths =
        {
            "M5.99687 0H0.986426C0.442529 0 0 0.442529 0 0.986426V5.99687C0 6.54079 0.442529 6.98329 0.986426 6.98329H5.99687C6.54079 6.98329 6.98329 6.54076 6.98329 5.99687V0.986426C6.98329 0.442529 6.54079 0 5.99687 0ZM6.51357 5.99687C6.51357 6.28178 6.28178 6.51357 5.99687 6.51357H0.986426C0.701514 6.51357 0.469717 6.28178 0.469717 5.99687V0.986426C0.469717 0.701514 0.701514 0.469717 0.986426 0.469717H5.99687C6.28178 0.469717 6.51357 0.701514 6.51357 0.986426V5.99687Z",
            "M14.0135 0H9.00303C8.4591 0 8.0166 0.442529 8.0166 0.986426V5.99687C8.0166 6.54079 8.4591 6.98329 9.00303 6.98329H14.0135C14.5574 6.98329 14.9999 6.54076 14.9999 5.99687V0.986426C14.9999 0.442529 14.5574 0 14.0135 0ZM14.5302 5.99687C14.5302 6.28178 14.2984 6.51357 14.0135 6.51357H9.00303C8.71812 6.51357 8.48632 6.28178 8.48632 5.99687V0.986426C8.48632 0.701514 8.71812 0.469717 9.00303 0.469717H14.0135C14.2984 0.469717 14.5302 0.701514 14.5302 0.986426V5.99687Z",
            "M5.99687 8.0166H0.986426C0.4425 8.0166 0 8.45913 0 9.00303V14.0135C0 14.5574 0.442529 14.9999 0.986426 14.9999H5.99687C6.54079 14.9999 6.98329 14.5574 6.98329 14.0135V9.00303C6.98329 8.4591 6.54079 8.0166 5.99687 8.0166ZM6.51357 14.0135C6.51357 14.2984 6.28178 14.5302 5.99687 14.5302H0.986426C0.701514 14.5302 0.469717 14.2984 0.469717 14.0135V9.00303C0.469717 8.71812 0.701514 8.48632 0.986426 8.48632H5.99687C6.28178 8.48632 6.51357 8.71812 6.51357 9.00303V14.0135Z",
            "M14.0135 8.0166H9.00303C8.4591 8.0166 8.0166 8.45913 8.0166 9.00303V14.0135C8.0166 14.5574 8.4591 14.9999 9.00303 14.9999H14.0135C14.5574 14.9999 14.9999 14.5574 14.9999 14.0135V9.00303C14.9999 8.4591 14.5574 8.0166 14.0135 8.0166ZM14.5302 14.0135C14.5302 14.2984 14.2984 14.5302 14.0135 14.5302H9.00303C8.71812 14.5302 8.48632 14.2984 8.48632 14.0135V9.00303C8.48632 8.71812 8.71812 8.48632 9.00303 8.48632H14.0135C14.2984 8.48632 14.5302 8.71812 14.5302 9.00303V14.0135Z",
            "M4.99505 3.25655H3.72679V1.98829C3.72679 1.85859 3.62164 1.75342 3.49191 1.75342C3.36219 1.75342 3.25704 1.85856 3.25704 1.98829V3.25655H1.98878C1.85908 3.25655 1.75391 3.3617 1.75391 3.49143C1.75391 3.62115 1.85905 3.7263 1.98878 3.7263H3.25704V4.99456C3.25704 5.12426 3.36219 5.22943 3.49191 5.22943C3.62164 5.22943 3.72679 5.12429 3.72679 4.99456V3.7263H4.99505C5.12475 3.7263 5.22992 3.62115 5.22992 3.49143C5.22992 3.3617 5.12475 3.25655 4.99505 3.25655Z",
            "M13.0117 3.25684H10.0054C9.87568 3.25684 9.77051 3.36198 9.77051 3.49171C9.77051 3.62144 9.87565 3.72658 10.0054 3.72658H13.0117C13.1413 3.72658 13.2465 3.62144 13.2465 3.49171C13.2465 3.36198 13.1414 3.25684 13.0117 3.25684Z",
            "M13.0117 11.2734H10.0054C9.87568 11.2734 9.77051 11.3786 9.77051 11.5083C9.77051 11.638 9.87565 11.7432 10.0054 11.7432H13.0117C13.1413 11.7432 13.2465 11.638 13.2465 11.5083C13.2465 11.3786 13.1414 11.2734 13.0117 11.2734Z",
            "M3.82351 11.5085L4.91005 10.4219C5.00177 10.3302 5.00177 10.1815 4.91005 10.0898C4.81832 9.99806 4.66961 9.99806 4.57791 10.0898L3.49137 11.1763L2.40484 10.0898C2.31311 9.99806 2.1644 9.99806 2.0727 10.0898C1.98097 10.1815 1.98097 10.3302 2.0727 10.4219L3.15924 11.5085L2.0727 12.595C1.98097 12.6867 1.98097 12.8354 2.0727 12.9271C2.11855 12.973 2.17867 12.9959 2.23876 12.9959C2.29885 12.9959 2.35896 12.973 2.40481 12.9271L3.49135 11.8406L4.57788 12.9271C4.62373 12.973 4.68385 12.9959 4.74393 12.9959C4.80402 12.9959 4.86414 12.973 4.90999 12.9271C5.00172 12.8354 5.00172 12.6867 4.90999 12.595L3.82351 11.5085Z",
            "M11.5095 9.77051C11.3798 9.77051 11.2734 9.87691 11.2734 10.0066C11.2734 10.1363 11.3798 10.2427 11.5095 10.2427C11.6392 10.2427 11.7456 10.1363 11.7456 10.0066C11.7457 9.87691 11.6393 9.77051 11.5095 9.77051Z",
            "M11.5095 12.7744C11.3798 12.7744 11.2734 12.8808 11.2734 13.0105C11.2734 13.1402 11.3798 13.2466 11.5095 13.2466C11.6392 13.2466 11.7456 13.1402 11.7456 13.0105C11.7457 12.8808 11.6393 12.7744 11.5095 12.7744Z"
        };

        /// <summary>
        /// SVG path data for the Derived column icon, drawn clipped inside the same 15 by 15
        /// viewBox.
        /// </summary>
        private static readonly string[] DerivedIconPaths =
        {
            "M15 7.5C15 3.35791 11.6421 -1.46779e-07 7.5 -3.27835e-07C3.35791 -5.08892e-07 -1.46779e-07 3.35791 -3.27835e-07 7.5C-5.08892e-07 11.6421 3.35791 15 7.5 15C11.6401 14.9954 14.9954 11.6401 15 7.5ZM0.5 7.5C0.5 3.63403 3.63403 0.5 7.5 0.5C11.366 0.5 14.5 3.63403 14.5 7.5C14.5 11.366 11.366 14.5 7.5 14.5C3.63586 14.4956 0.504394 11.3641 0.5 7.5Z",
            "M9.75327 9.38525L9.75327 8.82276C9.75327 8.66744 9.62734 8.54151 9.47202 8.54151L8.90952 8.54151C8.7542 8.54151 8.62827 8.66744 8.62827 8.82276L7.08923 8.82276L6.5454 7.69776L10.3158 7.69776L10.3158 8.01581C10.3156 8.11963 10.3728 8.21508 10.4642 8.2641C10.5557 8.31313 10.6668 8.30777 10.7532 8.2501L11.6531 7.65052C11.7314 7.59833 11.7783 7.51058 11.7783 7.41651C11.7783 7.32244 11.7314 7.23469 11.6531 7.1825L10.7532 6.58293C10.6668 6.52525 10.5557 6.51989 10.4642 6.56892C10.3728 6.61794 10.3156 6.71339 10.3158 6.81721L10.3158 7.13526L5.57284 7.13526L6.51025 6.01026L7.58114 6.01026C7.70844 6.23081 7.96799 6.33821 8.21395 6.27229C8.45977 6.20651 8.63088 5.98362 8.63088 5.72902C8.63088 5.47441 8.45977 5.25152 8.21395 5.18574C7.96799 5.11983 7.70844 5.22722 7.58114 5.44777L6.37828 5.44777C6.29478 5.44763 6.21554 5.48457 6.16198 5.5487L4.84006 7.13526L4.05014 7.13526C3.92284 6.91471 3.66328 6.80732 3.41733 6.87324C3.17151 6.93902 3.0004 7.1619 3.0004 7.41651C3.0004 7.67112 3.17151 7.894 3.41733 7.95978C3.66328 8.0257 3.92284 7.91831 4.05014 7.69776L5.9207 7.69776L6.65952 9.22664C6.70649 9.32359 6.80482 9.38525 6.91262 9.38525L8.62827 9.38525C8.62827 9.54057 8.7542 9.6665 8.90952 9.6665L9.47202 9.6665C9.62734 9.6665 9.75327 9.54057 9.75327 9.38525Z"
        };

        /// <summary>
        /// Inline icon markup placed before the label of the single-link button in RenderUrlLinks.
        /// </summary>
        private const string LinkIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M6.188 8.719c.439-.439.926-.801 1.444-1.087 2.887-1.591 6.589-.745 8.445 2.069l-2.246 2.245c-.644-1.469-2.243-2.305-3.834-1.949-.599.134-1.168.433-1.633.898l-4.304 4.306c-1.307 1.307-1.307 3.433 0 4.74 1.307 1.307 3.433 1.307 4.74 0l1.327-1.327c1.207.479 2.501.67 3.779.575l-2.929 2.929c-2.511 2.511-6.582 2.511-9.093 0s-2.511-6.582 0-9.093l4.304-4.306zm6.836-6.836l-2.929 2.929c1.277-.096 2.572.096 3.779.574l1.326-1.326c1.307-1.307 3.433-1.307 4.74 0 1.307 1.307 1.307 3.433 0 4.74l-4.305 4.305c-1.311 1.311-3.44 1.3-4.74 0-.303-.303-.564-.68-.727-1.051l-2.246 2.245c.236.358.481.667.796.982.812.812 1.846 1.417 3.036 1.704 1.542.371 3.194.166 4.613-.617.518-.286 1.005-.648 1.444-1.087l4.304-4.305c2.512-2.511 2.512-6.582.001-9.093-2.511-2.51-6.581-2.51-9.092 0z\"></path></svg>";

        /// <summary>
        /// A static fragment shared by both Share buttons, so the two show identical content.
        /// </summary>
        private static readonly RenderFragment ShareButtonContent = content =>
            content.AddMarkupContent(0, "<div class=\"tw-flex tw-justify-center tw-space-x-2 tw-items-center\"><i class=\"fas fa-share\"></i><span>Share</span></div>");

        /// <summary>
        /// Wraps the main content in an ErrorBoundary. An exception thrown while rendering
        /// RenderContent is then shown through GeneralErrorComponent with the current ErrorMessage
        /// instead of breaking the page. The process map dialog is rendered outside that boundary.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-h-full tw-flex-col tw-overflow-hidden tw-space-y-2");
            builder.OpenComponent<ErrorBoundary>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderContent);
            builder.AddAttribute(4, "ErrorContent", (RenderFragment<Exception>)(exception => content =>
            {
                content.OpenComponent<GeneralErrorComponent>(0);
                content.AddComponentParameter(1, "AdditionalMessage", ErrorMessage);
                content.AddComponentParameter(2, "Exception", exception);
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // The dialog appears only when requested and when a one-case view exists. Its close
            // callback clears the flag, and the EventCallback then re-renders the component.
            if (ExpandedProcessMapVisible && CurrentProcessMapCaseView != null)
            {
                builder.OpenComponent<SuperDialog>(5);
                builder.AddComponentParameter(6, "Width", "95%");
                builder.AddComponentParameter(7, "Height", "95%");
                builder.AddComponentParameter(8, "IsDialogShown", true);
                builder.AddComponentParameter(9, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ExpandedProcessMapVisible = false; }));
                builder.AddAttribute(10, "Body", (RenderFragment)(body =>
                {
                    body.OpenComponent<ValdetorProcessMap>(0);
                    body.AddComponentParameter(1, "InputCaseView", CurrentProcessMapCaseView);
                    body.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Chooses what fills the main area, checking the cases in order: an error first, then the
        /// loading state, then a missing case. Only after those does it draw the navigation, the
        /// case-field panel and the event area.
        /// </summary>
        private void RenderContent(RenderTreeBuilder builder)
        {
            if (Error)
            {
                builder.OpenComponent<GeneralErrorComponent>(0);
                builder.AddComponentParameter(1, "AdditionalMessage", ErrorMessage);
                builder.AddComponentParameter(2, "Exception", ErrorException);
                builder.CloseComponent();
                return;
            }

            if (IsLoading)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "tw-flex tw-w-full tw-h-full tw-justify-center tw-items-center");
                builder.OpenComponent<LoadingComponent>(5);
                builder.AddComponentParameter(6, "Text", "Loading...");
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            if (CaseRow == null)
            {
                builder.AddMarkupContent(7, "<div>Not a valid caseId</div>");
                return;
            }

            // Navigation needs a row list to move through, so it is drawn only with a CaseView and
            // when the view is not in single-case mode.
            if (CaseView != null && !IsSingleCase)
            {
                RenderCaseNavigation(builder);
            }

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-space-x-4 tw-w-full tw-overflow-hidden tw-h-full");

            // The expanded activity layout hides the case-field panel so the event grid takes the
            // full width.
            if (!IsActivityGridExpanded)
            {
                RenderCaseFields(builder);
            }

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex-1 tw-h-full tw-overflow-y-auto tw-flex tw-flex-col tw-space-y-2");

            if (EventGridLoaded)
            {
                RenderEventFields(builder);
            }
            else
            {
                builder.OpenComponent<SuperLoadingComponent>(12);
                builder.AddComponentParameter(13, "Text", "Loading");
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws the previous/next bar and the "Case n of m" label. For 5 rows at index 0 the label
        /// reads "Case 1 of 5" and Previous is disabled. At index 4 Next is disabled instead. Each
        /// Render helper uses its own numeric range of sequence numbers, so frames from different
        /// helpers never share one.
        /// </summary>
        private void RenderCaseNavigation(RenderTreeBuilder builder)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-w-full tw-flex");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-flex-1");
            builder.AddAttribute(24, "style", "flex: 1");
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "btn tw-font-bold");
            builder.AddAttribute(27, "disabled", CurrentCaseIndex == 0);
            builder.AddAttribute(28, "style", "padding: 6px 12px");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClickPreviousCase));
            builder.AddMarkupContent(30, "<i class=\"fa fa-chevron-left\"></i> Previous Case");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-flex-1 tw-flex tw-justify-center tw-items-center tw-font-bold");
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "style", "font-size: 0.9rem");
            builder.AddContent(35, $"Case {CurrentCaseIndex + 1} of {CaseView.Rows.Count}");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "tw-flex-1 tw-flex tw-justify-end");
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "class", "btn tw-font-bold");
            builder.AddAttribute(40, "disabled", CurrentCaseIndex == CaseView.Rows.Count - 1);
            builder.AddAttribute(41, "style", "padding: 6px 12px");
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClickNextCase));
            builder.AddMarkupContent(43, "Next Case <i class=\"fa fa-chevron-right\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Draws the left panel. Its header shows the "Case Fields" title, a severity-coloured
        /// warning icon when the case has conformance issues, the case view selector and a Share
        /// button. Below the header is the case attribute grid, with filtering and sorting
        /// disabled.
        /// </summary>
        private void RenderCaseFields(RenderTreeBuilder builder)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-w-1/4 tw-h-full tw-overflow-y-auto tw-flex tw-flex-col tw-space-y-2");

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "tw-flex tw-justify-between tw-items-center tw-h-10");

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "tw-flex tw-items-center tw-space-x-4");
            builder.AddMarkupContent(56, "<p class=\"tw-font-bold tw-text-lg\">Case Fields</p>");
            if (HasConformanceIssue())
            {
                builder.OpenElement(57, "i");
                builder.AddAttribute(58, "class", "fas fa-exclamation-triangle tw-cursor-pointer hover:tw-text-opacity-75 " + GetSeverityClass());
                builder.AddAttribute(59, "title", "Severity");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowConformanaceIssues));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "tw-flex tw-space-x-4");

            builder.OpenComponent<ViewManagementComponent>(63);
            builder.AddComponentParameter(64, "CaseView", CaseView);
            builder.AddComponentParameter(65, "DatasetId", DatasetId.GetValueOrDefault());
            builder.AddComponentParameter(66, "UserId", UserId);
            builder.AddComponentParameter(67, "OnAdd", EventCallback.Factory.Create(this, () => { HandleOnAddEventColumnView(EDataViewType.Case); }));
            builder.AddComponentParameter(68, "OnViewChanged", EventCallback.Factory.Create<DatasetAttributeViewSettings>(this, HandleOnCaseColumnViewChanged));
            builder.AddComponentParameter(69, "ViewType", EDataViewType.Case);
            builder.AddComponentParameter(70, "ButtonTextCss", "tw-text-xs");
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(71);
            builder.AddComponentParameter(72, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShareCase));
            builder.AddComponentParameter(74, "ButtonSize", ButtonSize.Small);
            builder.AddAttribute(75, "ChildContent", ShareButtonContent);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<ValdetorDataTableGrid>(76);
            builder.AddComponentParameter(77, "GridData", CaseAttributeData);
            builder.AddComponentParameter(78, "RowHeader", CaseRowHeader);
            builder.AddComponentParameter(79, "DisableFilter", true);
            builder.AddComponentParameter(80, "DisableSorting", true);
            builder.AddAttribute(81, "ColumnTemplate", (RenderFragment<(DataRow Row, DataColumn Column)>)(context => cell =>
            {
                // Only the CaseField column gets custom content. For any other column this
                // fragment writes nothing.
                if (!context.Column.ColumnName.Equals("CaseField"))
                    return;

                cell.OpenElement(0, "div");
                cell.AddAttribute(1, "class", "tw-flex");
                cell.OpenElement(2, "div");
                cell.AddAttribute(3, "class", "tw-w-7");
                // Rows of ordinary columns never set Type, so the cell reads as DBNull. The
                // as-cast turns that into null, and RenderTypeIcon draws nothing for it.
                RenderTypeIcon(cell, context.Row["Type"] as string);
                cell.CloseElement();
                cell.OpenElement(4, "span");
                cell.AddAttribute(5, "class", "tw-font-Roboto tw-text-xs tw-text-secondary");
                cell.AddContent(6, context.Row[context.Column]);
                cell.CloseElement();
                cell.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Draws the event area. Its header holds the optional Share button, the export button, the
        /// URL links, the Add Note button, the event view selector, the process map button and the
        /// expand toggle. Below it come the event grid and the badge sequence.
        /// </summary>
        private void RenderEventFields(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "tw-flex tw-justify-start tw-items-center tw-space-x-2");
            builder.AddMarkupContent(102, "<p class=\"tw-font-bold tw-text-lg tw-shrink-0\">Activity Fields</p>");

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "tw-flex tw-space-x-4 tw-justify-between tw-w-full");

            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "tw-flex tw-space-x-4");
            // The case-field panel with its own Share button is hidden while expanded, so a Share
            // button is added here instead.
            if (IsActivityGridExpanded)
            {
                builder.OpenComponent<SuperButton>(107);
                builder.AddComponentParameter(108, "ButtonStyle", ButtonStyle.Outline);
                builder.AddComponentParameter(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShareCase));
                builder.AddComponentParameter(110, "ButtonSize", ButtonSize.Small);
                builder.AddAttribute(111, "ChildContent", ShareButtonContent);
                builder.CloseComponent();
            }

            // The export button appears only for users who meet the ExportDataPolicy. It receives
            // the event table and the names of the columns actually shown.
            builder.OpenComponent<AuthorizeView>(112);
            builder.AddComponentParameter(113, "Policy", "ExportDataPolicy");
            builder.AddAttribute(114, "Authorized", (RenderFragment<AuthenticationState>)(state => content =>
            {
                content.OpenComponent<ValdetorDataTableGridExportButton>(0);
                content.AddComponentParameter(1, "Data", EventAttributeData);
                content.AddComponentParameter(2, "ValidColumns", DisplayedColumnNames);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            RenderUrlLinks(builder);
            builder.CloseElement();

            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "tw-flex tw-items-center tw-space-x-4");

            // The Add Note button appears only for users who meet the IsDevelopmentPolicy.
            builder.OpenComponent<AuthorizeView>(117);
            builder.AddComponentParameter(118, "Policy", "IsDevelopmentPolicy");
            builder.AddAttribute(119, "ChildContent", (RenderFragment<AuthenticationState>)(state => content =>
            {
                content.OpenComponent<SuperButton>(0);
                content.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEventNotesDialog));
                content.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Outline);
                content.AddComponentParameter(3, "ButtonSize", ButtonSize.Small);
                content.AddAttribute(4, "ChildContent", (RenderFragment)(label => label.AddContent(0, "Add Note")));
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<ViewManagementComponent>(120);
            builder.AddComponentParameter(121, "CaseView", CaseView);
            builder.AddComponentParameter(122, "DatasetId", DatasetId.GetValueOrDefault());
            builder.AddComponentParameter(123, "UserId", UserId);
            builder.AddComponentParameter(124, "OnAdd", EventCallback.Factory.Create(this, () => { HandleOnAddEventColumnView(EDataViewType.Event); }));
            builder.AddComponentParameter(125, "OnViewChanged", EventCallback.Factory.Create<DatasetAttributeViewSettings>(this, HandleOnEventColumnViewChanged));
            builder.AddComponentParameter(126, "ViewType", EDataViewType.Event);
            builder.AddComponentParameter(127, "ButtonTextCss", "tw-text-xs");
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(128);
            // Opening the dialog only sets the flag. BuildRenderTree adds the dialog on the next
            // render when a one-case view exists.
            builder.AddComponentParameter(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ExpandedProcessMapVisible = true; }));
            builder.AddComponentParameter(130, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(131, "ButtonSize", ButtonSize.Small);
            builder.AddAttribute(132, "ChildContent", (RenderFragment)(label => label.AddContent(0, "Show Process Map")));
            builder.CloseComponent();

            builder.OpenElement(133, "button");
            builder.AddAttribute(134, "class", "tw-rounded-lg tw-border tw-p-2 tw-text-primary tw-border-primary focus:tw-outline-none");
            builder.AddAttribute(135, "type", "button");
            builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExpandActivityGrid));
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "tw-text-secondary tw-text-sm tw-flex tw-justify-center tw-space-x-1 tw-items-center");
            builder.AddAttribute(139, "type", "button");
            // The chevrons point inward while expanded and outward while collapsed.
            builder.AddMarkupContent(140, IsActivityGridExpanded
                ? "<i class=\"fas fa-chevron-right tw-text-primary\"></i><i class=\"fas fa-chevron-left tw-text-primary\"></i>"
                : "<i class=\"fas fa-chevron-left tw-text-primary\"></i><i class=\"fas fa-chevron-right tw-text-primary\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<SuperDataTableGrid>(141);
            builder.AddComponentParameter(142, "EnableFooter", true);
            builder.AddComponentParameter(143, "EnableSearch", true);
            builder.AddComponentParameter(144, "GridData", EventAttributeData);
            builder.AddComponentParameter(145, "SelectionMode", GridSelectionMode.None);
            builder.AddComponentParameter(146, "FreezeColumnStyles", FreezeColumnStyles);
            builder.AddComponentParameter(147, "ShowHeaderIcon", true);
            // Only columns that AddColumn tagged with a Type property get a header icon. Frozen
            // and ordinary columns get none.
            builder.AddAttribute(148, "HeaderIconContent", (RenderFragment<DataColumn>)(column => header =>
            {
                if (column.ExtendedProperties.ContainsKey("Type"))
                    RenderTypeIcon(header, column.ExtendedProperties["Type"] as string);
            }));
            builder.CloseComponent();

            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "tw-h-20 tw-w-full tw-overflow-hidden");
            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "tw-overflow-y-auto tw-p-4 ");
            // The badge sequence is left out while IsLoading is set. Otherwise it uses the colour
            // map and display names computed for the log's activities.
            if (!IsLoading)
            {
                builder.OpenComponent<ActivityBadgeSequence>(153);
                builder.AddComponentParameter(154, "ProcessedActivities", GetProcessedActivities());
                builder.AddComponentParameter(155, "ActivityColors", ActivityColors);
                builder.AddComponentParameter(156, "ShowActivityNames", true);
                builder.AddComponentParameter(157, "GetDisplayName", (Func<string, string>)GetActivityDisplayName);
                builder.AddComponentParameter(158, "OnActivityClick", EventCallback.Factory.Create<string>(this, HandleActivityClick));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws nothing while the link list is being rebuilt or is empty. With exactly one URL it
        /// draws a link button that opens in a new tab. With two or more it draws a drop-down
        /// handled by HandleGotToUrl.
        /// </summary>
        private void RenderUrlLinks(RenderTreeBuilder builder)
        {
            if (RefreshUrl || ColumnsWithUrls == null || !ColumnsWithUrls.Any())
                return;

            if (ColumnsWithUrls.Count == 1)
            {
                var urlColumn = ColumnsWithUrls.First();
                builder.OpenComponent<SuperButton>(170);
                builder.AddComponentParameter(171, "IsLink", true);
                builder.AddComponentParameter(172, "ButtonClassColor", "primary");
                builder.AddComponentParameter(173, "href", urlColumn.Url);
                builder.AddComponentParameter(174, "target", "_blank");
                builder.AddAttribute(175, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2");
                    content.AddMarkupContent(2, LinkIconMarkup);
                    content.OpenElement(3, "span");
                    content.AddContent(4, "Go To ");
                    content.AddContent(5, urlColumn.Column.DisplayName);
                    content.CloseElement();
                    content.CloseElement();
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(176, "select");
            builder.AddAttribute(177, "class", "tw-rounded-lg focus:tw-ring-0 focus:tw-border-primary tw-border-primary tw-w-max tw-min-w-max tw-p-2 tw-text-sm tw-text-primary");
            builder.AddAttribute(178, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleGotToUrl));
            // The placeholder option carries an empty value, which HandleGotToUrl ignores, so
            // choosing it opens nothing.
            builder.OpenElement(179, "option");
            builder.AddAttribute(180, "value", string.Empty);
            builder.AddContent(181, "Select a value...");
            builder.CloseElement();
            foreach (var item in ColumnsWithUrls)
            {
                builder.OpenElement(182, "option");
                builder.AddAttribute(183, "value", item?.Column?.ColumnName);
                builder.AddContent(184, "Go To " + item?.Column?.DisplayName);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Draws the icon for a column kind marker. SVG icons are used for Calculated and Derived,
        /// and font icons for ConformanceIssue and Performance. Null or any other text draws
        /// nothing.
        /// </summary>
        private static void RenderTypeIcon(RenderTreeBuilder builder, string type)
        {
            switch (type)
            {
                case "Calculated":
                    RenderCalculatedIcon(builder);
                    break;
                case "Derived":
                    RenderDerivedIcon(builder);
                    break;
                case "ConformanceIssue":
                    builder.AddMarkupContent(300, "<i class=\"fas fa-exclamation-triangle\"></i>");
                    break;
                case "Performance":
                    builder.AddMarkupContent(301, "<i class=\"fas fa-clock\"></i>");
                    break;
            }
        }

        /// <summary>
        /// Sizes the icon at 20 by 20 while its path data uses a 15 by 15 coordinate space, so the
        /// paths are scaled up.
        /// </summary>
        private static void AddIconAttributes(RenderTreeBuilder builder)
        {
            builder.AddAttribute(310, "width", "20");
            builder.AddAttribute(311, "height", "20");
            builder.AddAttribute(312, "viewBox", "0 0 15 15");
            builder.AddAttribute(313, "fill", "none");
            builder.AddAttribute(314, "xmlns", "http://www.w3.org/2000/svg");
        }

        /// <summary>
        /// Every path is filled with the theme's secondary colour, looked up once per icon. The
        /// same sequence numbers repeat across loop iterations, which Blazor's diffing accepts for
        /// elements produced in a loop.
        /// </summary>
        private static void RenderIconPaths(RenderTreeBuilder builder, string[] paths)
        {
            var fill = ApplicationTheme.GetHexColorFromName("secondary");
            foreach (var path in paths)
            {
                builder.OpenElement(320, "path");
                builder.AddAttribute(321, "d", path);
                builder.AddAttribute(322, "fill", fill);
                builder.CloseElement();
            }
        }

        private static void RenderCalculatedIcon(RenderTreeBuilder builder)
        {
            builder.OpenElement(330, "svg");
            AddIconAttributes(builder);
            RenderIconPaths(builder, CalculatedIconPaths);
            builder.CloseElement();
        }

        /// <summary>
        /// The Derived icon's paths sit in a group clipped by the clipPath with id clip0. That
        /// clipPath is a 15 by 15 rectangle defined in the defs markup added after the group.
        /// </summary>
        private static void RenderDerivedIcon(RenderTreeBuilder builder)
        {
            builder.OpenElement(340, "svg");
            AddIconAttributes(builder);
            builder.OpenElement(341, "g");
            builder.AddAttribute(342, "clip-path", "url(#clip0)");
            RenderIconPaths(builder, DerivedIconPaths);
            builder.CloseElement();
            builder.AddMarkupContent(343, "<defs><clipPath id=\"clip0\"><rect width=\"15\" height=\"15\" fill=\"white\"></rect></clipPath></defs>");
            builder.CloseElement();
        }
        #endregion
    }

}
