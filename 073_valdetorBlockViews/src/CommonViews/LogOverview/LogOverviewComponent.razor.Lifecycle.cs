/*
 * Drives the log overview panel. On the left is a list of tabs: one for each special column found
 * (activity, time, case id, start time, resource), then Statistics and Variant entries, then the
 * remaining attributes. On the right is a grid, histogram, line chart or variant grid for the
 * chosen tab. Initialization fills the period and activity choices. The first render builds the
 * tab list and opens the activity view. Each tab click then goes through SwitchTab, which picks a
 * calculator by tab kind and stores its result in shared fields such as CurrentOutputDatatable,
 * SelectedTab and CurrentTabColumnType. The render tree reads those fields back to decide what to
 * draw, so every Init or Set method must leave exactly the fields its render branch expects.
 */
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using System.Collections.Generic;
using System;
using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Engine.FilterAndCalculator.Calculators;
using System.Threading.Tasks;
using valdetor.Super.Components.Grid.SuperDataTable;
using System.Reflection;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using System.Linq;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Helpers;
using valdetor.Shared.Events;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Shared.Models;
using valdetor.Super.Components.Status;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews.CommonViews.CaseFrequencyByVariant;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.SuperCharts;
using valdetor.Studio.DashboardComponents.ValdetorGenericGrid;
using valdetor.Studio.DashboardComponents.ValdetorHistogram;
using valdetor.Studio.DashboardComponents.ValdetorPercentGrid;
using valdetor.Studio.DashboardComponents.ValdetorOverviewGrid;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Studio.DatasetAttributeView;
using valdetor.Super.Components.Button;

namespace valdetor.BlockViews.CommonViews.LogOverview
{
    public partial class LogOverviewComponent
    {
        /// <summary>
        /// Runs once before the first render and only prepares defaults. Tabs are not built here
        /// but after the first render, so the first paint shows an empty tab list because Tabs is
        /// still null. An exception in any setup step is logged and shown as a message, and the
        /// component renders with whatever was assigned before the failure.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // A blank hover target gives the tooltip code a non-null TabDetails before any tab
                // has been hovered.
                HoverTarget = new TabDetails(string.Empty, string.Empty, SpecialColumnType.Statistics);

                // A new GUID per instance keeps the root element id distinct when more than one
                // overview panel is on the page; GetContainerId hands this id to callers.
                OverviewId = $"log-overview-{Guid.NewGuid()}";

                // The period list must exist before the render binds the Over Time Period dropdown
                // to it.
                this.SetValidTimePeriod();
                this.SetValidActivityNames();
                // This runs after SetValidActivityNames, so the activity that method picked is set
                // back to empty here. The time and double-valued chart paths pick an activity
                // again when their tab opens.
                this.ResetDateTimeParameters();

                // When either the case view or its log is missing, ActiveTabClass and the grid
                // options stay null, and the component still renders with an empty tab list.
                if (CaseView != null && CaseView.CaseTable?.Log != null)
                {
                    // The render appends these classes to the base tab classes of whichever tab's
                    // column name equals CurrentTab. The result is a bold, tinted row that also
                    // keeps its tint on hover.
                    ActiveTabClass = "tw-bg-containerwrapper tw-bg-opacity-70 group-hover:tw-bg-containerwrapper group-hover:tw-bg-opacity-70 tw-font-bold";

                    var id = CaseView.CaseTable.Log.CaseTable.CaseIdColumnName;

                    // These are options for a plain summary grid. Paging, filtering, grouping,
                    // search and Excel export are all off, and the height follows the content.
                    GeneralGridOptions = new ValdetorGenericGridOptions()
                    {
                        Id = "caseIdSummaryGrid",
                        AllowPaging = false,
                        EnableFiltering = false,
                        EnableGrouping = false,
                        EnableSearch = false,
                        ExportExcel = false,
                        AutoFit = false,
                        Height = "auto"
                    };

                    
                }
            }
            catch (Exception ex)
            {
                // The log entry pairs the runtime type name with the current method so entries
                // from different methods can be told apart. The user sees the same exception
                // through MessageService.
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Fills the choices for the Over Time Period dropdown, and the list order is the dropdown
        /// order, so Week appears after Quarter. The default selection, Month, is set in
        /// ResetDateTimeParameters as a separately created object, not taken from this list.
        /// </summary>
        private void SetValidTimePeriod()
        {
            ValidOverTimePeriod = new List<DatePeriodSelectionObject>() 
            {
                new() { DisplayName = "Day", DatePeriod = DatePeriodEnum.PeriodDay },
                new() { DisplayName = "Month", DatePeriod = DatePeriodEnum.PeriodMonth },
                new() { DisplayName = "Quarter", DatePeriod = DatePeriodEnum.PeriodQuarter },
                new() { DisplayName = "Week", DatePeriod = DatePeriodEnum.PeriodWeek },
                new() { DisplayName = "Year", DatePeriod = DatePeriodEnum.PeriodYear }
            };
        }

        /// <summary>
        /// Asks the value-over-time calculator which activities the case view can offer and copies
        /// them into a list for the Activity dropdowns. With no case view, nothing changes.
        /// </summary>
        private void SetValidActivityNames()
        {
            if (CaseView != null) 
            {
                this.ValidActivityNames = CalculatorValueOverTime.GetValidActivities(CaseView)?.ToList();                

                // The null-conditional count gives null for a null list, and null > 0 is false. So
                // a null list and an empty list both leave ActivityName unchanged.
                if(this.ValidActivityNames?.Count() > 0) 
                {
                    this.ActivityName = ValidActivityNames.First();
                }
            }
        }

        /// <summary>
        /// Puts the line-chart inputs back to their defaults: Month as the period, at most 100
        /// periods, and no activity. SwitchTab calls this on every tab change, so a period or limit
        /// chosen on one tab does not carry over to the next. Because 100 lies inside the 1 to
        /// 10000 range that HasValidDateTimeParameters accepts, the Apply button starts enabled.
        /// </summary>
        private void ResetDateTimeParameters() 
        {
            CurrentDatePeriod = new DatePeriodSelectionObject() { DisplayName = "Month", DatePeriod = DatePeriodEnum.PeriodMonth };
            MaxTimePeriod = 100;
            ActivityName = string.Empty;
        }

        /// <summary>
        /// Rebuilds the tab list from the case table. It runs after the first render and again
        /// whenever the column view settings change. With no case view it returns early and leaves
        /// Tabs as it was.
        /// </summary>
        private void LoadTabs()
        {
            if(CaseView == null) 
            {
                return;
            }

            PopulateTabNames(CaseView.CaseTable);
        }

        /// <summary>
        /// Builds Tabs in a fixed order: activity, time, case id, start time and resource, then
        /// Statistics and Variant, then the remaining attributes. A special tab appears only when
        /// its configured column name matches an existing column, compared ignoring case.
        /// Attributes come from the saved column view settings when there are any, in their saved
        /// order with their display names. Without settings, every visible case and event column
        /// not already shown becomes an attribute, sorted by type and then name.
        /// </summary>
        private void PopulateTabNames(SuperCaseTable superCaseTable)
        {
            var tabs = new List<TabDetails>();

            // The case id tab is looked up in the case table, while the other special tabs come
            // from the event table. FirstOrDefault yields null when no column matches, and that
            // null is how an absent column drops out of the list below.
            var id = superCaseTable.ColumnList
                .Where(x => x.ColumnName.Equals(superCaseTable.CaseIdColumnName, StringComparison.OrdinalIgnoreCase))
                .Select(x => new TabDetails(x, SpecialColumnType.CaseId)).FirstOrDefault();

            // superCaseTable.Log must be set here. The event table supplies the activity, time,
            // start time and resource columns as well as the event attributes.
            var superEventTable = superCaseTable.Log.EventTable;

            // When the event table has no column list, no special tab is added at all, not even
            // case id, Statistics or Variant. The list then holds only attributes.
            if (superEventTable.ColumnList != null)
            {
                var activityName = superEventTable.GetColumn(superEventTable.ActivityColumnName);

                var activity = superEventTable.ColumnList
                    .Where(x => x.ColumnName.Equals(superEventTable.ActivityColumnName, StringComparison.OrdinalIgnoreCase))
                    .Select(x => new TabDetails(x, SpecialColumnType.Activity)).FirstOrDefault();

                var time = superEventTable.ColumnList
                    .Where(x => x.ColumnName.Equals(superEventTable.TimeColumnName, StringComparison.OrdinalIgnoreCase))
                    .Select(x => new TabDetails(x, SpecialColumnType.Time)).FirstOrDefault();

                var startTime = superEventTable.ColumnList
                    .Where(x => x.ColumnName.Equals(superEventTable.StartTimeColumnName, StringComparison.OrdinalIgnoreCase))
                    .Select(x => new TabDetails(x, SpecialColumnType.StartTime)).FirstOrDefault();

                var resource = superEventTable.ColumnList
                    .Where(x => x.ColumnName.Equals(superEventTable.ResourceColumnName, StringComparison.OrdinalIgnoreCase))
                    .Select(x => new TabDetails(x, SpecialColumnType.Resource)).FirstOrDefault();

                // Adding in this sequence fixes the top of the list: activity, time, case id,
                // start time, resource. Each is added only when its column was found.
                if (activity != null)
                {
                    tabs.Add(activity);
                }
                if (time != null)
                {
                    tabs.Add(time);
                }                
                if (id != null)
                {
                    tabs.Add(id);
                }
                if (startTime != null)
                {
                    tabs.Add(startTime);
                }
                if (resource != null)
                { 
                    tabs.Add(resource);
                }
                

                // These two entries carry fixed names instead of a data column. SwitchTab handles
                // them by their kind alone and never looks them up as columns.
                tabs.Add(new TabDetails("statistics", "Statistics", SpecialColumnType.Statistics));
                tabs.Add(new TabDetails("variant", "Variant", SpecialColumnType.Variant));
            }

            // Populate remaining columns
            var attributes = new List<TabDetails>();

            // Saved view settings decide which extra columns appear and in what order. When there
            // are none, the else branch offers every visible column.
            if (ColumnViewSettings != null)
            {
                foreach (var columnSettings in ColumnViewSettings.DataColumnSettings)
                {
                    // This is an exact, case-sensitive name comparison. It stops a column already
                    // shown as a special tab from appearing again as an attribute.
                    var isTabAdded = tabs.Any(c => c.ColumnName == columnSettings.ColumnName);

                    // CaseView.HasColumn drops settings for columns the current case view does not
                    // contain, so stale settings from another view add no tabs.
                    if (!isTabAdded && CaseView.HasColumn(columnSettings.ColumnName))
                    {
                        // The case id column is skipped here even when it was not added as a
                        // special tab. It therefore never shows up as a plain attribute through
                        // the settings path.
                        if (superCaseTable.CaseIdColumnName == columnSettings.ColumnName)
                        {
                            continue;
                        }

                        // A column that the log reports as neither a case column nor an event
                        // column keeps this empty SuperColumn. The tab is still added, with the
                        // display name from the settings.
                        var column = new SuperColumn();
                        if (CaseView.Log.IsCaseColumn(columnSettings.ColumnName))
                        {
                            column = superCaseTable.GetColumn(columnSettings.ColumnName);
                        }
                        else if (CaseView.Log.IsEventColumn(columnSettings.ColumnName))
                        {
                            column = superEventTable.GetColumn(columnSettings.ColumnName);
                        }
                        // The tab carries the display name given in the view settings for that
                        // column.
                        attributes.Add(new TabDetails(column, columnSettings.DisplayName));
                    }
                }
            }
            else
            {
                // A case column qualifies when it is not hidden, is not already a tab, and is not
                // the case id column. All name checks ignore case.
                if (superCaseTable.ColumnList != null)
                {
                    attributes.AddRange(superCaseTable.ColumnList.Where(x => x.Hidden == false && !tabs.Any(tab => tab.ColumnName.Equals(x.ColumnName, StringComparison.OrdinalIgnoreCase))
                    && !x.ColumnName.Equals(superCaseTable.CaseIdColumnName, StringComparison.OrdinalIgnoreCase))
                    .Select(x => new TabDetails(x,SpecialColumnType.None)));
                }
                // Event columns pass the same hidden and already-a-tab checks. There is no case id
                // exclusion for them.
                if (superEventTable.ColumnList != null)
                {
                    attributes.AddRange(superEventTable.ColumnList.Where(x => x.Hidden == false && !tabs.Any(tab => tab.ColumnName.Equals(x.ColumnName, StringComparison.OrdinalIgnoreCase)))
                    .Select(x => new TabDetails(x, SpecialColumnType.None)));
                }

                // OrderBy on a bool puts false before true, so each key pushes its type toward the
                // end, and each later key only orders within the ties of earlier keys. The result
                // is other types first, then Case, Text, Time, ValueList and Integer, each group
                // sorted by DisplayName. For example, Amount (Integer), Region (Text) and Status
                // (ValueList) come out as Region, Status, Amount.
                attributes = attributes.OrderBy(c => c.ColumnType == SuperColumnType.Integer)
                    .ThenBy(c => c.ColumnType == SuperColumnType.ValueList)
                    .ThenBy(c => c.ColumnType == SuperColumnType.Time)
                    .ThenBy(c => c.ColumnType == SuperColumnType.Text)
                    .ThenBy(c => c.ColumnType == SuperColumnType.Case)
                    .ThenBy(c => c.DisplayName).ToList();
            }
            // Attributes always follow the special tabs, whichever branch produced them.
            tabs.AddRange(attributes);
            // Setting Tabs does not render by itself. SwitchTab's SetLoader call or the
            // view-change event callback brings about the render that shows the new list.
            Tabs = tabs ?? Enumerable.Empty<TabDetails>();

        }

        /// <summary>
        /// Tabs and the first view are loaded after the first render so the empty layout appears
        /// first and SwitchTab's loader can be seen. Later renders do nothing here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if(CaseView != null) 
                {
                    LoadTabs();

                    if (CaseView != null)
                    {
                        // Opens the activity view by default, passing the event table's activity
                        // column name as the tab value so CurrentTab and CurrentTabColumnType are
                        // set from the start.
                        await SwitchTab(CaseView.Log.EventTable.ActivityColumnName, SpecialColumnType.Activity);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the Statistics view. It runs the data-information calculator on the case view and
        /// keeps its first table. Each cell in the column named value is replaced by whatever
        /// GetFormattedValue returns for it. A table without that column throws on the first
        /// access, and the catch reports it.
        /// </summary>
        private void InitCaseId()
        {
            try
            {
                var calculator = new CalculatorDataInformation();
                var output = calculator.Calculate(CaseView);

                var table = output.GetFirstTable();

                foreach (DataRow row in table.Rows)
                {
                    // The cast to dynamic makes the call choose a GetFormattedValue overload at
                    // run time from the cell's actual type rather than from object.
                    row["value"] = GetFormatHelper.GetFormattedValue((dynamic)row.Field<object>("value"));
                }

                this.CurrentOutputDatatable = new DataTable();

                // The calculator's own table is kept, so the grid shows the formatted cells
                // written above.
                this.CurrentOutputDatatable = table;
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Fills the Activity view from the activity-info calculator's first table. It captures the
        /// column captions as grid headers and sets a default sort for the overview grid.
        /// </summary>
        private void InitActivity()
        {
            try
            {
                var calculator = new CalculatorActivityInfo();
                var output = calculator.Calculate(CaseView);
                this.CurrentOutputDatatable = output.GetFirstTable();

                // Headers come from each column's Caption in column order. DataTable falls back to
                // the column name when no caption was set.
                this.CustomColumnHeaders = PopulateColumnHeader(this.CurrentOutputDatatable);

                // A new sort object per load keeps the previous view's sort column from pointing
                // into a table that has since been replaced.
                this.CurrentSortOption = new GridSortResult();
                // Tables that have a CaseCount column open with the highest counts first. Other
                // tables fall back to the first column ascending. A table with no columns throws
                // on Columns[0] and ends in the catch.
                if (this.CurrentOutputDatatable.Columns.Contains("CaseCount"))
                {
                    // Set current table to be sorted by "CaseCount"
                    this.CurrentSortOption.Column = this.CurrentOutputDatatable.Columns["CaseCount"];
                    this.CurrentSortOption.SortOrder = GridSortOrder.Descending;
                }
                else
                {
                    // Set current table to be sorted by first column if nothing has value
                    this.CurrentSortOption.Column = this.CurrentOutputDatatable.Columns[0];
                    this.CurrentSortOption.SortOrder = GridSortOrder.Ascending;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Prepares the time tab. It picks the first valid activity, points SelectedTab at the
        /// column, then computes the line chart through the same handler the Apply button uses. If
        /// the column lookup returns null, SelectedTab keeps its previous value and the chart is
        /// built from that.
        /// </summary>
        private void InitActivityTime(string columnName)
        {
            this.ActivityName = ValidActivityNames.FirstOrDefault();
            var column = this.GetSuperColumn(columnName);

            if(column != null)
            {
                this.SelectedTab = column;
            }

            // The handler is async void, so control returns here at its first await and the chart
            // finishes later. Meanwhile BarChartLoading shows a spinner in the chart area, even
            // after SwitchTab has hidden its own loader.
            this.HandleOnApplyBarChartChanges();
        }

        /// <summary>
        /// Fills the Variant view. The whole calculator output is handed to the variant grid, and a
        /// null result makes the render show No Data.
        /// </summary>
        private void InitVariant()
        {
            var calculator = new CalculatorCaseFrequencyByVariant();
            VariantsOutput = calculator.Calculate(CaseView);
        }

        /// <summary>
        /// Handles the case id, start time, resource and attribute tabs according to the column's
        /// data type. Text, booleans and whole numbers get a frequency grid, dates and durations a
        /// histogram, doubles a line chart over time, and any other type a Coming Soon notice. The
        /// render's default branch switches on the same DataType, so these two switches must stay
        /// in step.
        /// </summary>
        private void InitDefault(string columnName) 
        {
            var column = this.GetSuperColumn(columnName);
            // GetSuperColumn has already reported the missing column. Returning leaves SelectedTab
            // and the output as they were.
            if(column == null)
            {
                return;
            }

            this.SelectedTab = column;

            switch (SelectedTab.DataType)
            {
                case TypeEnum.String:
                case TypeEnum.Boolean:
                case TypeEnum.Int32:
                case TypeEnum.Int64:
                    this.SetDefaultData(SelectedTab);
                    break;
                case TypeEnum.DateTime:
                case TypeEnum.TimeSpan:
                    this.SetHistogramData(SelectedTab);
                    break;
                case TypeEnum.Double:
                    // Picks the first activity for the chart. With no activities, ActivityName
                    // stays empty from the reset that SwitchTab ran just before.
                    if (this.ValidActivityNames != null && this.ValidActivityNames.Count() > 0)
                    {
                        this.ActivityName = this.ValidActivityNames.First();
                    }
                    
                    // This is the same unawaited chart path as the time tab. For case columns the
                    // render hides the activity dropdown, because SwitchTab set
                    // CurrentColumnSource from the column's source.
                    this.HandleOnApplyBarChartChanges();
                    break;
                default:
                    // The render checks ComingSoonFlag before looking at any table, so the notice
                    // shows regardless of this empty table. SwitchTab clears the flag on the next
                    // tab change.
                    this.CurrentOutputDatatable = new DataTable();
                    this.ComingSoonFlag = true;
                    break;
            }
        }

        /// <summary>
        /// Builds a frequency table for one attribute with the frequency-by-attribute calculator.
        /// It then sets headers and the default sort the same way InitActivity does, so the grid
        /// opens sorted by case count when that column exists. A failure is logged and shown, and
        /// the previous table stays in place.
        /// </summary>
        private void SetDefaultData(SuperColumn column)
        {
            try
            {
                var calculator = new CalculatorFrequencyByAttribute(column.ColumnName);

                var output = calculator.Calculate(CaseView);

                this.CurrentOutputDatatable = output.GetFirstTable();

                this.CustomColumnHeaders = PopulateColumnHeader(this.CurrentOutputDatatable);

                this.CurrentSortOption = new GridSortResult();
                // CaseCount descending when present, otherwise the first column ascending; a
                // column-less table throws on Columns[0] and is caught below.
                if (this.CurrentOutputDatatable.Columns.Contains("CaseCount"))
                {
                    // Set current table to be sorted by "CaseCount"
                    this.CurrentSortOption.Column = this.CurrentOutputDatatable.Columns["CaseCount"];
                    this.CurrentSortOption.SortOrder = GridSortOrder.Descending;
                }
                else
                {
                    // Set current table to be sorted by first column if nothing has value
                    this.CurrentSortOption.Column = this.CurrentOutputDatatable.Columns[0];
                    this.CurrentSortOption.SortOrder = GridSortOrder.Ascending;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Computes a histogram for a date or duration column. A column with no value in any row
        /// skips the calculator and sets the table to null, which the render shows as No Data.
        /// Otherwise the first output table feeds the chart, and the second supplies the statistics
        /// strip under it, one cell per row.
        /// </summary>
        private void SetHistogramData(SuperColumn column)
        {
            try
            {
                if (IsNotEmptyColumn(column, CaseView))
                {
                    // Clearing first means an error before the result arrives leaves an empty
                    // table and an empty statistics list, rather than the previous column's
                    // results.
                    this.CurrentOutputDatatable = new DataTable();
                    this.HistogramStatsRows = new List<DataRow>();

                    // Auto mode leaves the range and the number of bins to the calculator, except
                    // for the time-of-day column handled below.
                    var calculator = new CalculatorHistogram()
                    {
                        CalculationMode = CalculationModeEnum.Auto,
                        ColumnName = column.ColumnName,
                        Function = EnumAggregateFunction.Undefined
                    };
                    
                    // The time-of-day column uses exactly 24 bins over 0 to 24 in place of a range
                    // worked out from its values, so each bin covers one hour.
                    if(column.ColumnName == "~calc~TimeOfDay")
                    {
                        calculator.CalculationMode = CalculationModeEnum.Manual;
                        calculator.MinValue = 0;
                        calculator.MaxValue = 24;
                        calculator.NumberOfBins = 24;
                    }
                    

                    // The as-cast yields null when the output is some other type. The next line
                    // would then throw, and the catch would report it.
                    var outputFrequency = calculator.Calculate(CaseView) as CalculatorOutputHistogram;

                    // A failed result is shown through MessageService and the method returns with
                    // the empty table set above. The render then draws an empty histogram rather
                    // than No Data.
                    if (!outputFrequency.Result.IsOk)
                    {
                        this.MessageService.ShowError(outputFrequency.Result.GetFullMessage());
                        return;
                    }

                    this.CurrentOutputDatatable = outputFrequency.Tables[0];

                    
                    // Both the category label and the title start as the column's display name.
                    // Only the title gets the unit suffix below.
                    HistogramCategoryLabel = column.DisplayName;
                    HistogramTitle = column.DisplayName;

                    // The duration unit is added to the title when the calculator reports one. For
                    // a column shown as Wait Time with an XDurationType of Hour, the title reads
                    // Wait Time in Hour.
                    if (outputFrequency.XDurationType != TimeSpanDurationTypeEnum.NotSet)
                    {
                        HistogramTitle += $" in {outputFrequency.XDurationType}";
                    }                    

                    // The chart id is built from the column name, so each column gets its own
                    // element id. Height and axis titles come from the same display name as the
                    // title.
                    HistogramOptions = new ValdetorHistogramComponentOptions()
                    {
                        Id = "OverviewHistogram_" + column.ColumnName,
                        Height = "40vh",
                        XName = column.DisplayName,
                        YName = "Count",
                        XAxisTitle = column.DisplayName,
                        XAxisTitleSize = "2em",
                        
                    };

                    // Each statistics row holds a label in column 0 and a number in column 1. Kept
                    // rows are the same DataRow objects as in the output table, so the number
                    // rewritten here is what the render later prints.
                    foreach (DataRow dataRow in outputFrequency.Tables[1].Rows)
                    {
                        if (dataRow[1] != null)
                        {
                            // A null reading becomes 0 through GetValueOrDefault and is then
                            // formatted like any other number.
                            var value = dataRow.Field<double?>(1).GetValueOrDefault();
                            // NaN skips the fixed-point formatting, so the cell keeps its raw
                            // value.
                            if (!double.IsNaN(value))
                            {
                                dataRow[1] = GetFormatHelper.GetFormattedValue(value, "F");
                            }

                            HistogramStatsRows.Add(dataRow);
                        }
                    }
                }
                else
                {
                    // Null makes the render fall through to No Data.
                    CurrentOutputDatatable = null;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Builds the line chart over time for SelectedTab. It configures the value-over-time
        /// calculator with the chosen period, MaxTimePeriod, the selected activity and the Mean
        /// function. The first output column becomes the chart category, and every other column
        /// except Year and SubYear becomes a series. The dropdown values are read when this runs,
        /// so changes take effect only on Apply or on opening the tab.
        /// </summary>
        private void SetBarChart(SuperColumn column) 
        {
            try
            {
                if (IsNotEmptyColumn(column, CaseView))
                {
                    // Only the date column, period, period limit and activity vary between runs.
                    // The value column stays empty and the timespan unit stays Hour.
                    var calculator = new CalculatorValueOverTime() 
                    {
                        DateAttributeName = column.ColumnName,
                        MaxTimePeriods = this.MaxTimePeriod,
                        OverTimePeriod = this.CurrentDatePeriod.DatePeriod,
                        Function = EnumAggregateFunction.Mean,
                        DateActivityName = this.ActivityName,
                        ActivitySelectionType = EventSelectionType.All,
                        TimespanAggregateDurationType = TimeSpanDurationTypeEnum.Hour,
                        ValueColumnName = string.Empty
                    };

                    var outputValueOverTime = calculator.Calculate(CaseView) as OutputValueOverTime;

                    this.CurrentOutputDatatable = outputValueOverTime.GetFirstTable();

                    // The category is whichever column the calculator puts first, and it is
                    // excluded from the series in the loop below.
                    this.CategoryColumn = this.CurrentOutputDatatable.Columns[0].ColumnName;

                    this.ValueColumns = new List<string>();

                    foreach (DataColumn dataColumn in this.CurrentOutputDatatable.Columns) 
                    {
                        // For example, output columns Period, Year, SubYear and Count give a
                        // single series, Count. Year and SubYear stay in the table but are not
                        // plotted.
                        if (!dataColumn.ColumnName.Equals(this.CategoryColumn) && !dataColumn.ColumnName.Equals("Year") && !dataColumn.ColumnName.Equals("SubYear")) 
                        {
                            this.ValueColumns.Add(dataColumn.ColumnName);
                        }
                    }
                }
                else
                {
                    CurrentOutputDatatable = null;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Returns true as soon as one value for the column is non-null. Case columns are checked
        /// on the case rows. Any other source is checked on the events of all cases, flattened into
        /// one sequence. An empty case view, or one in which every value for the column is null,
        /// gives false.
        /// </summary>
        private static bool IsNotEmptyColumn(SuperColumn column, SuperCaseView caseView)
        {
            if (column.Source == SourceEnum.Case)
            {
                return caseView.Rows.Where(p => p.GetValue(column.ColumnName) != null).Any();
            }

            return caseView.Rows.SelectMany(p => p.Events)
                .Where(p => p.GetValue(column.ColumnName) != null).Any();
        }

        /// <summary>
        /// Copies each column's Caption in column order. The list lines up with the table's columns
        /// by index, so it has to be rebuilt whenever the table is replaced.
        /// </summary>
        private static List<string> PopulateColumnHeader(DataTable output)
        {
            var result = new List<string>();

            foreach (DataColumn column in output.Columns)
            {
                result.Add(column.Caption);
            }

            return result;
        }

        /// <summary>
        /// Looks the name up across the log's columns. A missing column and an exception both
        /// return null after logging and showing a message, so callers need only a null check. A
        /// missing column gets a plain message that names it.
        /// </summary>
        private SuperColumn GetSuperColumn(string columnName) 
        {
            try
            {
                var column = this.CaseView.Log.GetColumn(columnName);

                if (column == null)
                {
                    var message = "Column " + columnName + " not found in CaseView";
                    Log.LogError(message);
                    this.MessageService.ShowError(message);
                    return null;
                }
                else
                {
                    return column;
                }
            }
            catch(Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
                return null;
            }
        }

        /// <summary>
        /// Central tab handler. It hides any tooltip, clears the Coming Soon state, records the
        /// tab, shows the loader, resets the chart inputs and then dispatches on the tab kind. An
        /// empty tab name keeps the previous CurrentTab and CurrentTabColumnType but still
        /// dispatches on the kind passed in. The loader is turned on and off by two SetLoader
        /// calls, so every path through the switch must reach the second one.
        /// </summary>
        private async Task SwitchTab(string tab, SpecialColumnType columnType)
        {
            TooltipVisible = false;

            ComingSoonFlag = false;
            if (!string.IsNullOrEmpty(tab))
            {
                CurrentTab = tab;
                CurrentTabColumnType = columnType;
            }
            // SetLoader flips Loading instead of setting it, so this first call shows the loader
            // only when Loading was false as the switch began.
            await SetLoader();
            // Resetting before the Init methods means the time and double-valued paths always
            // start from Month and 100 and pick their activity afresh.
            this.ResetDateTimeParameters();

            switch (columnType)
            {
                case SpecialColumnType.Statistics:
                    // Statistics needs no column lookup; it summarises the whole case view.
                    InitCaseId();
                    break;
                case SpecialColumnType.Activity:
                    // CurrentColumnSource tells the render whether a double-valued chart offers an
                    // activity dropdown. The activity and time tabs are always treated as event
                    // columns.
                    CurrentColumnSource = SourceEnum.Event;
                    InitActivity();
                    break;
                case SpecialColumnType.Time:
                    CurrentColumnSource = SourceEnum.Event;
                    InitActivityTime(tab);
                    break;
                case SpecialColumnType.Variant:
                    // Variant also needs no column lookup and leaves CurrentColumnSource as it
                    // was.
                    InitVariant();
                    break;
                default:
                    // The column is looked up here to learn its source, and again inside
                    // InitDefault.
                    var column = this.GetSuperColumn(tab);
                    if (column == null)
                    {
                        // The default case is reached for the case id, start time, resource and
                        // attribute tabs. A missing column shows No Data, and the loader is still
                        // turned off below.
                        CurrentOutputDatatable = null;
                        break;
                    }
                    CurrentColumnSource = column.Source;
                    InitDefault(tab);
                    break;
            }
            
            // The second toggle hides the loader and renders again with the new data.
            await SetLoader();

            // Listeners on the session bus hear that loading has finished only after the local
            // loader is off.
            SessionBus.Publish(new LoadingEvent() { IsLoading = false });
            // A short delay yields once more before the click handler completes.
            await Task.Delay(10);
        }

        /// <summary>
        /// Flips Loading and sets the text the loading component shows. It then yields for one
        /// millisecond and requests a render through InvokeAsync, so the change reaches the screen
        /// before the caller's synchronous calculator work runs.
        /// </summary>
        private async Task SetLoader()
        {
            Loading = !Loading;

            if (Loading)
            {
                LoadingStatus = "Loading...";
            }
            else
            {
                LoadingStatus = "Loaded";
            }

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Lays out two panes. A quarter-width column holds the Overview header, the view
        /// management component and the tab list. A three-quarter-width area shows either the
        /// loader or the view for CurrentTabColumnType. The numeric first arguments are sequence
        /// numbers the renderer uses to match elements between renders. Each stays tied to its own
        /// call site, and inside the tab loop the same numbers repeat for every tab.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", OverviewId);
            __builder.AddAttribute(2, "class", "tw-flex tw-h-full tw-w-full tw-overflow-hidden tw-space-x-2");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "tw-w-1/4 tw-h-full tw-flex tw-flex-col tw-rounded-lg tw-bg-background");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "tw-flex tw-w-full tw-justify-between tw-items-center tw-py-2 tw-px-4 tw-space-x-2 tw-border-b");
            __builder.AddMarkupContent(7, "<div class=\"tw-text-xl tw-font-bold\"><div class=\"tw-text-headertext\">Overview</div></div>\r\n            ");
            // The view management component reports column view changes through
            // HandleOnColumnViewChanged, which stores the settings and rebuilds the tabs.
            __builder.OpenComponent<valdetor.Studio.DatasetAttributeView.ViewManagementComponent>(8);
            __builder.AddComponentParameter(9, "CaseView", CaseView);
            __builder.AddComponentParameter(10, "DatasetId", DatasetId);
            __builder.AddComponentParameter(11, "UserId", UserId);
            __builder.AddComponentParameter(12, "OnViewChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DatasetAttributeViewSettings>(this, HandleOnColumnViewChanged));
            __builder.AddComponentParameter(13, "ViewType", EDataViewType.CaseEvent);
            __builder.AddComponentParameter(14, "ButtonTextCss", "tw-text-xs");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\r\n        ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "id", "tablist");
            __builder.AddAttribute(18, "class", "tw-w-full tw-h-full tw-overflow-x-hidden tw-overflow-y-auto tw-bg-background tw-divide-y tw-text-xs tw-shadow-inner");

            // Until the first render has loaded tabs, Tabs is null and the list stays empty.
            if (Tabs != null && Tabs.Any())
            {
                foreach (var tab in Tabs)
                {
                    // The element id is the tab's column name, and the hover tooltip code finds
                    // the element by this id.
                    __builder.OpenElement(19, "div");
                    __builder.AddAttribute(20, "id", tab.ColumnName);
                    __builder.AddAttribute(21, "class", "tw-flex tw-group");
                    // A C# foreach variable is a new variable on each iteration, so each tab's
                    // click handler captures its own name and kind.
                    __builder.AddAttribute(22, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, async () => {
            await SwitchTab(tab.ColumnName, tab.SpecialColumnType);
            }
            ));
            __builder.OpenElement(23, "div");
            // The active classes are appended only when CurrentTab equals this tab's column name
            // exactly.
            __builder.AddAttribute(24, "class", "tw-py-2 tw-space-x-2 tw-flex tw-items-center tw-w-full cursor-pointer tw-px-3 group-hover:tw-text-opacity-75 " + (CurrentTab == tab.ColumnName ? ActiveTabClass : ""));
            __builder.OpenElement(25, "div");

                    // Special tabs get an icon chosen by their kind; plain attribute tabs get one
                    // chosen by their column type.
                    if (tab.SpecialColumnType != SpecialColumnType.None)
                    {
                        switch (tab.SpecialColumnType)
                        {
                            case SpecialColumnType.CaseId:
                                // Inline icon for the case id tab, filled with the theme's
                                // bodytext color so it follows the current theme.
                                __builder.OpenElement(26, "svg");
                                __builder.AddAttribute(27, "class", "tw-h-4 tw-w-4");
                                __builder.AddAttribute(28, "viewBox", "0 0 15 15");
                                __builder.AddAttribute(29, "fill", "none");
                                __builder.AddAttribute(30, "xmlns", "http://www.w3.org/2000/svg");
                                __builder.OpenElement(31, "g");
                                __builder.AddAttribute(32, "clip-path", "url(#clip0)");
                                __builder.OpenElement(33, "path");
                                __builder.AddAttribute(34, "d", "M14.5 8.50021H13.377L11.4805 1.86321C11.4212 1.65459 11.2342 1.508 11.0175 1.50021C10.7999 1.48858 10.6009 1.62264 10.53 1.82872L7.0205 11.4787L4.4745 3.8422C4.38748 3.58013 4.10447 3.43823 3.84241 3.52528C3.70242 3.57178 3.5901 3.67768 3.53552 3.81472L1.6615 8.50021H0.500004C0.223871 8.50021 0 8.72405 0 9.00021C0 9.27635 0.223871 9.50022 0.500004 9.50022H2.00001C2.2046 9.5003 2.3886 9.3757 2.46453 9.18573L3.95751 5.4532L6.5255 13.1582C6.5927 13.36 6.78029 13.4973 6.99299 13.5002H7C7.21026 13.5002 7.3981 13.3688 7.47 13.1712L10.943 3.6212L12.5195 9.1382C12.5811 9.35249 12.7771 9.50016 13 9.50019H14.5C14.7762 9.50019 15 9.27632 15 9.00019C15 8.72405 14.7761 8.50021 14.5 8.50021Z");
                                __builder.AddAttribute(35, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.AddMarkupContent(36, "\r\n                                                ");
                                __builder.AddMarkupContent(37, "<defs><clipPath id=\"clip0\"><rect width=\"15\" height=\"15\" fill=\"white\"></rect></clipPath></defs>");
                                __builder.CloseElement();
                                break;
                            case SpecialColumnType.Statistics:
                                // Statistics icon, built from two paths in the same theme color.
                                __builder.OpenElement(38, "svg");
                                __builder.AddAttribute(39, "class", "tw-h-4 tw-w-4");
                                __builder.AddAttribute(40, "viewBox", "0 0 15 15");
                                __builder.AddAttribute(41, "fill", "none");
                                __builder.AddAttribute(42, "xmlns", "http://www.w3.org/2000/svg");
                                __builder.OpenElement(43, "g");
                                __builder.AddAttribute(44, "clip-path", "url(#clip0)");
                                __builder.OpenElement(45, "path");
                                __builder.AddAttribute(46, "d", "M14.6484 0.951172H0.351562C0.258322 0.951172 0.168901 0.988211 0.10297 1.05414C0.0370395 1.12007 0 1.20949 0 1.30273L0 11.0246C0 11.1178 0.0370395 11.2072 0.10297 11.2731C0.168901 11.3391 0.258322 11.3761 0.351562 11.3761H5.85185V13.3459H3.94318C3.84994 13.3459 3.76052 13.383 3.69459 13.4489C3.62866 13.5148 3.59162 13.6042 3.59162 13.6975C3.59162 13.7907 3.62866 13.8801 3.69459 13.9461C3.76052 14.012 3.84994 14.049 3.94318 14.049H11.0568C11.1501 14.049 11.2395 14.012 11.3054 13.9461C11.3713 13.8801 11.4084 13.7907 11.4084 13.6975C11.4084 13.6042 11.3713 13.5148 11.3054 13.4489C11.2395 13.383 11.1501 13.3459 11.0568 13.3459H9.1481V11.3761H14.6484C14.7417 11.3761 14.8311 11.3391 14.897 11.2731C14.963 11.2072 15 11.1178 15 11.0246V1.30273C15 1.20949 14.963 1.12007 14.897 1.05414C14.8311 0.988211 14.7417 0.951172 14.6484 0.951172V0.951172ZM8.44497 13.346H6.55497V11.3761H8.44497V13.346ZM14.2969 10.673H0.703125V1.6543H14.2969V10.673Z");
                                __builder.AddAttribute(47, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(48, "\r\n                                                    ");
                                __builder.OpenElement(49, "path");
                                __builder.AddAttribute(50, "d", "M2.86084 9.05779H12.1395C12.2328 9.05779 12.3222 9.02075 12.3881 8.95482C12.4541 8.88889 12.4911 8.79946 12.4911 8.70622C12.4911 8.61298 12.4541 8.52356 12.3881 8.45763C12.3222 8.3917 12.2328 8.35466 12.1395 8.35466H11.33V3.62061C11.33 3.52737 11.293 3.43794 11.2271 3.37201C11.1611 3.30608 11.0717 3.26904 10.9785 3.26904H9.7236C9.63036 3.26904 9.54094 3.30608 9.47501 3.37201C9.40908 3.43794 9.37204 3.52737 9.37204 3.62061V8.35466H8.47919V4.6138C8.47919 4.52056 8.44215 4.43114 8.37622 4.36521C8.31029 4.29928 8.22087 4.26224 8.12763 4.26224H6.87272C6.77948 4.26224 6.69006 4.29928 6.62413 4.36521C6.5582 4.43114 6.52116 4.52056 6.52116 4.6138V8.35466H5.62831V5.69486C5.62831 5.60162 5.59127 5.51219 5.52534 5.44626C5.45941 5.38033 5.36999 5.34329 5.27675 5.34329H4.0219C3.92866 5.34329 3.83924 5.38033 3.77331 5.44626C3.70738 5.51219 3.67034 5.60162 3.67034 5.69486V8.35466H2.86084C2.7676 8.35466 2.67818 8.3917 2.61225 8.45763C2.54632 8.52356 2.50928 8.61298 2.50928 8.70622C2.50928 8.79946 2.54632 8.88889 2.61225 8.95482C2.67818 9.02075 2.7676 9.05779 2.86084 9.05779V9.05779ZM10.0752 3.97217H10.6269V8.35466H10.0752V3.97217ZM7.22429 4.96533H7.77606V8.35466H7.22429V4.96533ZM4.37347 6.04639H4.92519V8.35463H4.37347V6.04639Z");
                                __builder.AddAttribute(51, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.AddMarkupContent(52, "\r\n                                                ");
                                __builder.AddMarkupContent(53, "<defs><clipPath id=\"clip0\"><rect width=\"15\" height=\"15\" fill=\"white\"></rect></clipPath></defs>");
                                __builder.CloseElement();
                                break;
                            case SpecialColumnType.Activity:
                                // Activity icon, filled with the theme's bodytext color.
                                __builder.OpenElement(54, "svg");
                                __builder.AddAttribute(55, "class", "tw-h-4 tw-w-4");
                                __builder.AddAttribute(56, "viewBox", "0 0 15 15");
                                __builder.AddAttribute(57, "fill", "none");
                                __builder.AddAttribute(58, "xmlns", "http://www.w3.org/2000/svg");
                                __builder.OpenElement(59, "g");
                                __builder.AddAttribute(60, "clip-path", "url(#clip0)");
                                __builder.OpenElement(61, "path");
                                __builder.AddAttribute(62, "d", "M14.5 8.50021H13.377L11.4805 1.86321C11.4212 1.65459 11.2342 1.508 11.0175 1.50021C10.7999 1.48858 10.6009 1.62264 10.53 1.82872L7.0205 11.4787L4.4745 3.8422C4.38748 3.58013 4.10447 3.43823 3.84241 3.52528C3.70242 3.57178 3.5901 3.67768 3.53552 3.81472L1.6615 8.50021H0.500004C0.223871 8.50021 0 8.72405 0 9.00021C0 9.27635 0.223871 9.50022 0.500004 9.50022H2.00001C2.2046 9.5003 2.3886 9.3757 2.46453 9.18573L3.95751 5.4532L6.5255 13.1582C6.5927 13.36 6.78029 13.4973 6.99299 13.5002H7C7.21026 13.5002 7.3981 13.3688 7.47 13.1712L10.943 3.6212L12.5195 9.1382C12.5811 9.35249 12.7771 9.50016 13 9.50019H14.5C14.7762 9.50019 15 9.27632 15 9.00019C15 8.72405 14.7761 8.50021 14.5 8.50021Z");
                                __builder.AddAttribute(63, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.AddMarkupContent(64, "\r\n                                                ");
                                __builder.AddMarkupContent(65, "<defs><clipPath id=\"clip0\"><rect width=\"15\" height=\"15\" fill=\"white\"></rect></clipPath></defs>");
                                __builder.CloseElement();
                                break;
                            // Time and start time tabs share one icon.
                            case SpecialColumnType.Time:
                            case SpecialColumnType.StartTime:
                                __builder.OpenElement(66, "svg");
                                __builder.AddAttribute(67, "class", "tw-h-4 tw-w-4");
                                __builder.AddAttribute(68, "viewBox", "0 0 15 15");
                                __builder.AddAttribute(69, "fill", "none");
                                __builder.AddAttribute(70, "xmlns", "http://www.w3.org/2000/svg");
                                __builder.OpenElement(71, "path");
                                __builder.AddAttribute(72, "d", "M7.5 0C3.3646 0 0 3.36442 0 7.5C0 11.6356 3.3646 15 7.5 15C11.6356 15 15 11.6356 15 7.5C15 3.36442 11.6354 0 7.5 0ZM7.5 13.9051C3.96826 13.9051 1.09488 11.0317 1.09488 7.5C1.09488 3.96826 3.96826 1.09488 7.5 1.09488C11.0317 1.09488 13.9051 3.96823 13.9051 7.49982C13.9051 11.0317 11.0317 13.9051 7.5 13.9051Z");
                                __builder.AddAttribute(73, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(74, "\r\n                                                ");
                                __builder.OpenElement(75, "path");
                                __builder.AddAttribute(76, "d", "M10.0545 7.50009H7.68229V4.21541C7.68229 3.91304 7.43722 3.66797 7.13484 3.66797C6.83247 3.66797 6.5874 3.91304 6.5874 4.21541V8.04753C6.5874 8.3499 6.83247 8.59497 7.13484 8.59497H10.0545C10.3569 8.59497 10.602 8.3499 10.602 8.04753C10.602 7.74516 10.3569 7.50009 10.0545 7.50009Z");
                                __builder.AddAttribute(77, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                break;
                            // Resource icon, filled with the theme's bodytext color.
                            case SpecialColumnType.Resource:
                                __builder.OpenElement(78, "svg");
                                __builder.AddAttribute(79, "class", "tw-h-4 tw-w-4");
                                __builder.AddAttribute(80, "viewBox", "0 0 15 15");
                                __builder.AddAttribute(81, "fill", "none");
                                __builder.AddAttribute(82, "xmlns", "http://www.w3.org/2000/svg");
                                __builder.OpenElement(83, "path");
                                __builder.AddAttribute(84, "d", "M12.6012 5.25663C13.4024 4.80367 13.9446 3.94387 13.9446 2.95961C13.9446 1.50593 12.7621 0.323242 11.3083 0.323242C9.75836 0.323242 8.52027 1.66718 8.6868 3.24232C7.94201 2.86533 7.05842 2.86519 6.31334 3.24232C6.47989 1.67063 5.24494 0.323242 3.69186 0.323242C2.23835 0.323242 1.05549 1.50593 1.05549 2.95961C1.05549 3.9439 1.59772 4.80367 2.39913 5.25663C1.09864 5.77278 0.176758 7.04333 0.176758 8.52549V11.7477C0.176758 11.9095 0.307803 12.0407 0.469727 12.0407H3.98482V14.384C3.98482 14.5458 4.11613 14.677 4.27779 14.677H10.7223C10.8842 14.677 11.0152 14.5458 11.0152 14.384V12.0407H14.5306C14.6923 12.0407 14.8233 11.9095 14.8233 11.7477V8.52549C14.8233 7.04333 13.9014 5.77278 12.6012 5.25663ZM11.3082 0.909033C12.439 0.909033 13.3586 1.82893 13.3586 2.95958C13.3586 4.09035 12.439 5.01024 11.3082 5.01024C10.7534 5.01024 10.2364 4.79248 9.8478 4.39735C9.74017 4.18732 9.60517 3.99391 9.44781 3.82108C9.32222 3.55041 9.25756 3.26087 9.25756 2.95958C9.25756 1.82895 10.1775 0.909033 11.3082 0.909033ZM9.54939 5.64546C9.51306 6.79126 8.58599 7.64664 7.50016 7.64664C6.36537 7.64664 5.44949 6.72144 5.44949 5.59598C5.44949 4.46547 6.36936 3.54558 7.50016 3.54558C8.64092 3.54558 9.57742 4.48577 9.54939 5.64546ZM1.6414 2.95961C1.6414 1.82895 2.56129 0.909062 3.69177 0.909062C4.82257 0.909062 5.74243 1.82895 5.74243 2.95961C5.74243 3.2609 5.67807 3.55044 5.55218 3.82111C5.39482 3.99394 5.25977 4.18735 5.15219 4.39738C4.76362 4.79251 4.24689 5.01027 3.69177 5.01027C2.56132 5.01027 1.6414 4.09035 1.6414 2.95961ZM0.762432 11.4547V8.52549C0.762432 6.91014 2.0766 5.59598 3.69177 5.59598C4.10582 5.59598 4.50294 5.67979 4.87548 5.84491C4.95815 6.72388 5.47407 7.47871 6.20711 7.893C4.90665 8.40915 3.9848 9.67984 3.9848 11.1619V11.4547H0.762432ZM10.4296 14.0912H4.57079V11.1619C4.57079 9.54654 5.88496 8.23255 7.50016 8.23255C9.11538 8.23255 10.4296 9.54663 10.4296 11.1619V14.0912ZM14.2376 11.4547H11.0152V11.1619C11.0152 9.67984 10.0933 8.40915 8.79291 7.893C9.52595 7.47868 10.0419 6.72388 10.1245 5.84491C10.4971 5.67979 10.8945 5.59598 11.3083 5.59598C12.9234 5.59598 14.2376 6.91014 14.2376 8.52549V11.4547H14.2376Z");
                                __builder.AddAttribute(85, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                break;
                            case SpecialColumnType.Variant:
                                // Variant icon, drawn on a 15 by 13 view box instead of the 15 by
                                // 15 used by the others.
                                __builder.OpenElement(86, "svg");
                                __builder.AddAttribute(87, "class", "tw-h-4 tw-w-4");
                                __builder.AddAttribute(88, "viewBox", "0 0 15 13");
                                __builder.AddAttribute(89, "fill", "none");
                                __builder.AddAttribute(90, "xmlns", "http://www.w3.org/2000/svg");
                                __builder.OpenElement(91, "path");
                                __builder.AddAttribute(92, "d", "M12.7723 9.22381L12.2472 9.92854L12.9539 10.4551H11.3995C11.2039 9.69782 10.5148 9.13672 9.69727 9.13672H5.30273C4.48517 9.13672 3.79612 9.69782 3.60054 10.4551H2.63672C1.6674 10.4551 0.878906 9.66658 0.878906 8.69727C0.878906 7.72795 1.6674 6.93945 2.63672 6.93945H3.60054C3.79612 7.69671 4.48517 8.25781 5.30273 8.25781H9.69727C10.5148 8.25781 11.2039 7.69671 11.3995 6.93945H12.334C13.0386 6.93945 13.7049 6.66617 14.2102 6.16995C14.7195 5.66996 15 5.00677 15 4.30273C15 3.59869 14.7195 2.93551 14.2102 2.43552C13.7049 1.9393 13.0386 1.66602 12.334 1.66602H11.3995C11.2039 0.90876 10.5148 0.347656 9.69727 0.347656H5.30273C4.48517 0.347656 3.79612 0.90876 3.60054 1.66602H3.25195L1.61133 0.435547L1.08398 1.13867L1.78711 1.66602H0V2.54492H1.78711L1.08398 3.07227L1.61133 3.77539L3.25195 2.54492H3.60054C3.79612 3.30218 4.48517 3.86328 5.30273 3.86328H9.69727C10.5148 3.86328 11.2039 3.30218 11.3995 2.54492H12.334C13.3194 2.54492 14.1211 3.33342 14.1211 4.30273C14.1211 5.27205 13.3194 6.06055 12.334 6.06055H11.3995C11.2039 5.30329 10.5148 4.74219 9.69727 4.74219H5.30273C4.48517 4.74219 3.79612 5.30329 3.60054 6.06055H2.63672C1.18286 6.06055 0 7.24341 0 8.69727C0 10.1511 1.18286 11.334 2.63672 11.334H3.60054C3.79612 12.0912 4.48517 12.6523 5.30273 12.6523H9.69727C10.5148 12.6523 11.2039 12.0912 11.3995 11.334H12.9539L12.2472 11.8605L12.7723 12.5653L15 10.8945L12.7723 9.22381ZM9.69727 2.98438H5.30273C4.81808 2.98438 4.42383 2.59013 4.42383 2.10547C4.42383 1.62081 4.81808 1.22656 5.30273 1.22656H9.69727C10.1819 1.22656 10.5762 1.62081 10.5762 2.10547C10.5762 2.59013 10.1819 2.98438 9.69727 2.98438ZM5.30273 5.62109H9.69727C10.1819 5.62109 10.5762 6.01534 10.5762 6.5C10.5762 6.98466 10.1819 7.37891 9.69727 7.37891H5.30273C4.81808 7.37891 4.42383 6.98466 4.42383 6.5C4.42383 6.01534 4.81808 5.62109 5.30273 5.62109ZM9.69727 11.7734H5.30273C4.81808 11.7734 4.42383 11.3792 4.42383 10.8945C4.42383 10.4099 4.81808 10.0156 5.30273 10.0156H9.69727C10.1819 10.0156 10.5762 10.4099 10.5762 10.8945C10.5762 11.3792 10.1819 11.7734 9.69727 11.7734Z");
                                __builder.AddAttribute(93, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Attribute tabs: Case columns get no icon, Time and ValueList use Font
                        // Awesome glyphs, and Text, Integer and WholeNumber use inline graphics.
                        // Any other type shows no icon.
                        switch (tab.ColumnType)
                        {
                            case SuperColumnType.Case:
                                break;
                            case SuperColumnType.Text:
                                __builder.OpenElement(94, "svg");
                                __builder.AddAttribute(95, "class", "tw-h-4 tw-w-4");
                                __builder.AddAttribute(96, "viewBox", "0 0 15 15");
                                __builder.AddAttribute(97, "fill", "none");
                                __builder.AddAttribute(98, "xmlns", "http://www.w3.org/2000/svg");
                                __builder.OpenElement(99, "path");
                                __builder.AddAttribute(100, "d", "M5.99687 0H0.986426C0.442529 0 0 0.442529 0 0.986426V5.99687C0 6.54079 0.442529 6.98329 0.986426 6.98329H5.99687C6.54079 6.98329 6.98329 6.54076 6.98329 5.99687V0.986426C6.98329 0.442529 6.54079 0 5.99687 0ZM6.51357 5.99687C6.51357 6.28178 6.28178 6.51357 5.99687 6.51357H0.986426C0.701514 6.51357 0.469717 6.28178 0.469717 5.99687V0.986426C0.469717 0.701514 0.701514 0.469717 0.986426 0.469717H5.99687C6.28178 0.469717 6.51357 0.701514 6.51357 0.986426V5.99687Z");
                                __builder.AddAttribute(101, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(102, "\r\n                                                ");
                                __builder.OpenElement(103, "path");
                                __builder.AddAttribute(104, "d", "M14.0135 0H9.00303C8.4591 0 8.0166 0.442529 8.0166 0.986426V5.99687C8.0166 6.54079 8.4591 6.98329 9.00303 6.98329H14.0135C14.5574 6.98329 14.9999 6.54076 14.9999 5.99687V0.986426C14.9999 0.442529 14.5574 0 14.0135 0ZM14.5302 5.99687C14.5302 6.28178 14.2984 6.51357 14.0135 6.51357H9.00303C8.71812 6.51357 8.48632 6.28178 8.48632 5.99687V0.986426C8.48632 0.701514 8.71812 0.469717 9.00303 0.469717H14.0135C14.2984 0.469717 14.5302 0.701514 14.5302 0.986426V5.99687Z");
                                __builder.AddAttribute(105, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(106, "\r\n                                                ");
                                __builder.OpenElement(107, "path");
                                __builder.AddAttribute(108, "d", "M5.99687 8.0166H0.986426C0.4425 8.0166 0 8.45913 0 9.00303V14.0135C0 14.5574 0.442529 14.9999 0.986426 14.9999H5.99687C6.54079 14.9999 6.98329 14.5574 6.98329 14.0135V9.00303C6.98329 8.4591 6.54079 8.0166 5.99687 8.0166ZM6.51357 14.0135C6.51357 14.2984 6.28178 14.5302 5.99687 14.5302H0.986426C0.701514 14.5302 0.469717 14.2984 0.469717 14.0135V9.00303C0.469717 8.71812 0.701514 8.48632 0.986426 8.48632H5.99687C6.28178 8.48632 6.51357 8.71812 6.51357 9.00303V14.0135Z");
                                __builder.AddAttribute(109, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(110, "\r\n                                                ");
                                __builder.OpenElement(111, "path");
                                __builder.AddAttribute(112, "d", "M14.0135 8.0166H9.00303C8.4591 8.0166 8.0166 8.45913 8.0166 9.00303V14.0135C8.0166 14.5574 8.4591 14.9999 9.00303 14.9999H14.0135C14.5574 14.9999 14.9999 14.5574 14.9999 14.0135V9.00303C14.9999 8.4591 14.5574 8.0166 14.0135 8.0166ZM14.5302 14.0135C14.5302 14.2984 14.2984 14.5302 14.0135 14.5302H9.00303C8.71812 14.5302 8.48632 14.2984 8.48632 14.0135V9.00303C8.48632 8.71812 8.71812 8.48632 9.00303 8.48632H14.0135C14.2984 8.48632 14.5302 8.71812 14.5302 9.00303V14.0135Z");
                                __builder.AddAttribute(113, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(114, "\r\n                                                ");
                                __builder.OpenElement(115, "path");
                                __builder.AddAttribute(116, "d", "M4.99505 3.25655H3.72679V1.98829C3.72679 1.85859 3.62164 1.75342 3.49191 1.75342C3.36219 1.75342 3.25704 1.85856 3.25704 1.98829V3.25655H1.98878C1.85908 3.25655 1.75391 3.3617 1.75391 3.49143C1.75391 3.62115 1.85905 3.7263 1.98878 3.7263H3.25704V4.99456C3.25704 5.12426 3.36219 5.22943 3.49191 5.22943C3.62164 5.22943 3.72679 5.12429 3.72679 4.99456V3.7263H4.99505C5.12475 3.7263 5.22992 3.62115 5.22992 3.49143C5.22992 3.3617 5.12475 3.25655 4.99505 3.25655Z");
                                __builder.AddAttribute(117, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(118, "\r\n                                                ");
                                __builder.OpenElement(119, "path");
                                __builder.AddAttribute(120, "d", "M13.0117 3.25684H10.0054C9.87568 3.25684 9.77051 3.36198 9.77051 3.49171C9.77051 3.62144 9.87565 3.72658 10.0054 3.72658H13.0117C13.1413 3.72658 13.2465 3.62144 13.2465 3.49171C13.2465 3.36198 13.1414 3.25684 13.0117 3.25684Z");
                                __builder.AddAttribute(121, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(122, "\r\n                                                ");
                                __builder.OpenElement(123, "path");
                                __builder.AddAttribute(124, "d", "M13.0117 11.2734H10.0054C9.87568 11.2734 9.77051 11.3786 9.77051 11.5083C9.77051 11.638 9.87565 11.7432 10.0054 11.7432H13.0117C13.1413 11.7432 13.2465 11.638 13.2465 11.5083C13.2465 11.3786 13.1414 11.2734 13.0117 11.2734Z");
                                __builder.AddAttribute(125, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(126, "\r\n                                                ");
                                __builder.OpenElement(127, "path");
                                __builder.AddAttribute(128, "d", "M3.82351 11.5085L4.91005 10.4219C5.00177 10.3302 5.00177 10.1815 4.91005 10.0898C4.81832 9.99806 4.66961 9.99806 4.57791 10.0898L3.49137 11.1763L2.40484 10.0898C2.31311 9.99806 2.1644 9.99806 2.0727 10.0898C1.98097 10.1815 1.98097 10.3302 2.0727 10.4219L3.15924 11.5085L2.0727 12.595C1.98097 12.6867 1.98097 12.8354 2.0727 12.9271C2.11855 12.973 2.17867 12.9959 2.23876 12.9959C2.29885 12.9959 2.35896 12.973 2.40481 12.9271L3.49135 11.8406L4.57788 12.9271C4.62373 12.973 4.68385 12.9959 4.74393 12.9959C4.80402 12.9959 4.86414 12.973 4.90999 12.9271C5.00172 12.8354 5.00172 12.6867 4.90999 12.595L3.82351 11.5085Z");
                                __builder.AddAttribute(129, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(130, "\r\n                                                ");
                                __builder.OpenElement(131, "path");
                                __builder.AddAttribute(132, "d", "M11.5095 9.77051C11.3798 9.77051 11.2734 9.87691 11.2734 10.0066C11.2734 10.1363 11.3798 10.2427 11.5095 10.2427C11.6392 10.2427 11.7456 10.1363 11.7456 10.0066C11.7457 9.87691 11.6393 9.77051 11.5095 9.77051Z");
                                __builder.AddAttribute(133, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(134, "\r\n                                                ");
                                __builder.OpenElement(135, "path");
                                __builder.AddAttribute(136, "d", "M11.5095 12.7744C11.3798 12.7744 11.2734 12.8808 11.2734 13.0105C11.2734 13.1402 11.3798 13.2466 11.5095 13.2466C11.6392 13.2466 11.7456 13.1402 11.7456 13.0105C11.7457 12.8808 11.6393 12.7744 11.5095 12.7744Z");
                                __builder.AddAttribute(137, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                break;
                            case SuperColumnType.Time:
                                __builder.AddMarkupContent(138, "<i class=\"fas fa-clock\"></i>");
                                break;
                            case SuperColumnType.ValueList:
                                __builder.AddMarkupContent(139, "<i class=\"fa-solid fa-list-check\"></i>");
                                break;
                            case SuperColumnType.Integer:
                                __builder.OpenElement(140, "svg");
                                __builder.AddAttribute(141, "class", "tw-h-4 tw-w-4");
                                __builder.AddAttribute(142, "viewBox", "0 0 15 15");
                                __builder.AddAttribute(143, "fill", "none");
                                __builder.AddAttribute(144, "xmlns", "http://www.w3.org/2000/svg");
                                __builder.OpenElement(145, "g");
                                __builder.AddAttribute(146, "clip-path", "url(#clip0)");
                                __builder.OpenElement(147, "path");
                                __builder.AddAttribute(148, "d", "M15 7.5C15 3.35791 11.6421 -1.46779e-07 7.5 -3.27835e-07C3.35791 -5.08892e-07 -1.46779e-07 3.35791 -3.27835e-07 7.5C-5.08892e-07 11.6421 3.35791 15 7.5 15C11.6401 14.9954 14.9954 11.6401 15 7.5ZM0.5 7.5C0.5 3.63403 3.63403 0.5 7.5 0.5C11.366 0.5 14.5 3.63403 14.5 7.5C14.5 11.366 11.366 14.5 7.5 14.5C3.63586 14.4956 0.504394 11.3641 0.5 7.5Z");
                                __builder.AddAttribute(149, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(150, "\r\n                                                    ");
                                __builder.OpenElement(151, "path");
                                __builder.AddAttribute(152, "d", "M9.75327 9.38525L9.75327 8.82276C9.75327 8.66744 9.62734 8.54151 9.47202 8.54151L8.90952 8.54151C8.7542 8.54151 8.62827 8.66744 8.62827 8.82276L7.08923 8.82276L6.5454 7.69776L10.3158 7.69776L10.3158 8.01581C10.3156 8.11963 10.3728 8.21508 10.4642 8.2641C10.5557 8.31313 10.6668 8.30777 10.7532 8.2501L11.6531 7.65052C11.7314 7.59833 11.7783 7.51058 11.7783 7.41651C11.7783 7.32244 11.7314 7.23469 11.6531 7.1825L10.7532 6.58293C10.6668 6.52525 10.5557 6.51989 10.4642 6.56892C10.3728 6.61794 10.3156 6.71339 10.3158 6.81721L10.3158 7.13526L5.57284 7.13526L6.51025 6.01026L7.58114 6.01026C7.70844 6.23081 7.96799 6.33821 8.21395 6.27229C8.45977 6.20651 8.63088 5.98362 8.63088 5.72902C8.63088 5.47441 8.45977 5.25152 8.21395 5.18574C7.96799 5.11983 7.70844 5.22722 7.58114 5.44777L6.37828 5.44777C6.29478 5.44763 6.21554 5.48457 6.16198 5.5487L4.84006 7.13526L4.05014 7.13526C3.92284 6.91471 3.66328 6.80732 3.41733 6.87324C3.17151 6.93902 3.0004 7.1619 3.0004 7.41651C3.0004 7.67112 3.17151 7.894 3.41733 7.95978C3.66328 8.0257 3.92284 7.91831 4.05014 7.69776L5.9207 7.69776L6.65952 9.22664C6.70649 9.32359 6.80482 9.38525 6.91262 9.38525L8.62827 9.38525C8.62827 9.54057 8.7542 9.6665 8.90952 9.6665L9.47202 9.6665C9.62734 9.6665 9.75327 9.54057 9.75327 9.38525Z");
                                __builder.AddAttribute(153, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("bodytext"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.AddMarkupContent(154, "\r\n                                                ");
                                __builder.AddMarkupContent(155, "<defs><clipPath id=\"clip0\"><rect width=\"15\" height=\"15\" fill=\"white\"></rect></clipPath></defs>");
                                __builder.CloseElement();
                                break;
                            case SuperColumnType.WholeNumber:
                                __builder.AddMarkupContent(156, "<svg class=\"tw-h-4 tw-w-4\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m11.25 6c.398 0 .75.352.75.75 0 .414-.336.75-.75.75-1.505 0-7.75 0-7.75 0v12h17v-8.749c0-.414.336-.75.75-.75s.75.336.75.75v9.249c0 .621-.522 1-1 1h-18c-.48 0-1-.379-1-1v-13c0-.481.38-1 1-1zm1.521 9.689 9.012-9.012c.133-.133.217-.329.217-.532 0-.179-.065-.363-.218-.515l-2.423-2.415c-.143-.143-.333-.215-.522-.215s-.378.072-.523.215l-9.027 8.996c-.442 1.371-1.158 3.586-1.264 3.952-.126.433.198.834.572.834.41 0 .696-.099 4.176-1.308zm-2.258-2.392 1.17 1.171c-.704.232-1.274.418-1.729.566zm.968-1.154 7.356-7.331 1.347 1.342-7.346 7.347z\" fill-rule=\"nonzero\"></path></svg>");
                                break;
                            default:
                                break;
                        }
                    }
                    // Closes the icon holder, so the label that follows sits beside the icon.
                    __builder.CloseElement();
                    // Activity, time and start time tabs use fixed labels. Every other tab,
                    // including Statistics and Variant, shows its DisplayName.
                    switch (tab.SpecialColumnType)
                    {
                        case SpecialColumnType.Activity:
                            __builder.AddMarkupContent(157, "<span>Activity Name</span>");
                            break;
                        case SpecialColumnType.Time:
                            // When the log has separate start times, the main time column is
                            // labeled End Time; otherwise it is labeled Activity Time.
                            if (CaseView.Log.HasActivityStartTime)
                            {
                                __builder.AddMarkupContent(158, "<span>End Time</span>");
                            }
                            else
                            {
                                __builder.AddMarkupContent(159, "<span>Activity Time</span>");
                            }
                            break;
                        case SpecialColumnType.StartTime:
                            __builder.AddMarkupContent(160, "<span>Start Time</span>");
                            break;
                        default:
                            __builder.OpenElement(161, "span");
                            __builder.AddContent(162, tab.DisplayName);
                            __builder.CloseElement();
                            break;
                    }
                    __builder.CloseElement();
                    // Tabs for case-level columns get a small case badge. The badge shares the
                    // active highlight, and its hover tint is lighter when the tab is not active.
                    if (tab.IsCaseColumn)
                    {
                        __builder.OpenElement(163, "div");
                        __builder.AddAttribute(164, "class", "tw-flex tw-items-center tw-cursor-pointer " + (CurrentTab == tab.ColumnName ? "tw-bg-containerwrapper tw-bg-opacity-70 group-hover:tw-bg-containerwrapper group-hover:tw-bg-opacity-70" : "group-hover:tw-bg-containerwrapper group-hover:tw-bg-opacity-30"));
                        __builder.AddMarkupContent(165, "<span class=\"tw-text-tiny tw-mr-2 tw-border tw-rounded-lg tw-px-1 tw-bg-primary tw-bg-opacity-20 tw-font-Roboto\">case</span>");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(166, "\r\n    ");
            __builder.OpenElement(167, "div");
            __builder.AddAttribute(168, "class", "tw-w-3/4 tw-overflow-y-auto");
            // While Loading is true, the whole right pane shows the loader with LoadingStatus as
            // its text.
            if (Loading)
            {
                __builder.OpenElement(169, "div");
                __builder.AddAttribute(170, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-bg-background tw-rounded-lg tw-py-6");
                __builder.OpenComponent<valdetor.Super.Components.Status.SuperLoadingComponent>(171);
                __builder.AddComponentParameter(172, "Text", LoadingStatus);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(173, "div");
                __builder.AddAttribute(174, "class", "tw-h-full tw-rounded-lg tw-bg-background tw-flex tw-flex-col");

                // The view follows the kind of the last clicked tab. The default branch then
                // switches on SelectedTab.DataType to match what InitDefault computed.
                switch (CurrentTabColumnType)
                {
                    case SpecialColumnType.Statistics:
                        // The Statistics grid allows export and no row selection; a null table
                        // shows No Data.
                        if (CurrentOutputDatatable != null)
                        {

                            __builder.OpenElement(175, "div");
                            __builder.AddAttribute(176, "class", "tw-h-full tw-w-full");
                            __builder.OpenComponent<valdetor.Super.Components.Grid.SuperDataTable.SuperDataTableGrid>(177);
                            __builder.AddComponentParameter(178, "GridData", CurrentOutputDatatable);
                            __builder.AddComponentParameter(179, "EnableExport", true);
                            __builder.AddComponentParameter(180, "SelectionMode", GridSelectionMode.None);
                            __builder.CloseComponent();
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.AddMarkupContent(181, "<div class=\"tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center\"><h3>No Data</h3></div>");
                        }
                        break;
                    case SpecialColumnType.Activity:
                        {
                            if (CurrentOutputDatatable != null)
                            {
                                // The activity grid receives the notebook, the case view and the
                                // tab name along with the data, and it opens with the sort
                                // InitActivity chose.
                                __builder.OpenComponent<valdetor.Studio.DashboardComponents.ValdetorOverviewGrid.ValdetorOverviewGrid>(182);
                                __builder.AddComponentParameter(183, "Data", CurrentOutputDatatable);
                                __builder.AddComponentParameter(184, "ColumnHeaders", CustomColumnHeaders);
                                __builder.AddComponentParameter(185, "OverviewTitle", "Activity");
                                __builder.AddComponentParameter(186, "Notebook", Notebook);
                                __builder.AddComponentParameter(187, "CaseView", CaseView);
                                __builder.AddComponentParameter(188, "AttributeName", CurrentTab);
                                __builder.AddComponentParameter(189, "SortOption", CurrentSortOption);
                                __builder.CloseComponent();
                            }
                            else
                            {
                                __builder.AddMarkupContent(190, "<div class=\"tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center\"><h3>No Data</h3></div>");
                            }
                            break;
                        }

                    // The time view has three inputs that feed SetBarChart only when Apply is
                    // pressed: the activity dropdown, the maximum period count and the period
                    // dropdown. Their two-way bindings write straight into ActivityName,
                    // MaxTimePeriod and CurrentDatePeriod.
                    case SpecialColumnType.Time:
                        {
                            __builder.OpenElement(191, "div");
                            __builder.AddAttribute(192, "class", "tw-flex tw-flex-col tw-h-full");
                            
                            __builder.OpenElement(193, "div");
                            __builder.AddAttribute(194, "class", "tw-flex tw-justify-end tw-space-x-2 tw-items-end tw-p-4");
                            
                            __builder.OpenElement(195, "div");
                            __builder.AddAttribute(196, "class", "tw-flex tw-flex-col");
                            __builder.OpenComponent<ValdetorDropdownTextSingle>(197);
                            __builder.AddComponentParameter(198, "LabelText", "Activity");
                            __builder.AddComponentParameter(199, "Items", ValidActivityNames);
                            __builder.AddComponentParameter(200, "ItemsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => ValidActivityNames = __value, ValidActivityNames));
                            __builder.AddComponentParameter(201, "SelectedItem", ActivityName);
                            __builder.AddComponentParameter(202, "SelectedItemChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => ActivityName = __value, ActivityName));
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            
                            __builder.AddMarkupContent(203, "\r\n                                ");
                            __builder.OpenElement(204, "div");
                            __builder.AddAttribute(205, "class", "tw-flex tw-flex-col");
                            // The number input both binds MaxTimePeriod and calls
                            // HandleOnMaxTimePeriodChanged, which refreshes the error text used as
                            // the Apply wrapper's tooltip.
                            __builder.OpenComponent<ValdetorSimpleInputNumber<int>>(206);
                            __builder.AddComponentParameter(207, "LabelText", "Max Time Period");
                            __builder.AddComponentParameter(208, "OnValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, HandleOnMaxTimePeriodChanged));
                            __builder.AddComponentParameter(209, "Value", MaxTimePeriod);
                            __builder.AddComponentParameter(210, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => MaxTimePeriod = __value, MaxTimePeriod));
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            
                            __builder.AddMarkupContent(211, "\r\n                                ");
                            __builder.OpenElement(212, "div");
                            __builder.AddAttribute(213, "class", "tw-flex tw-flex-col");
                            __builder.OpenComponent<ValdetorDropdownObjectSingle<DatePeriodSelectionObject>>(214);
                            __builder.AddComponentParameter(215, "LabelText", "Over Time Period");
                            __builder.AddComponentParameter(216, "DisplayNameFieldSelector", (Func<DatePeriodSelectionObject, string>)((DatePeriodSelectionObject x) => x.DisplayName));
                            __builder.AddComponentParameter(217, "Items", ValidOverTimePeriod);
                            __builder.AddComponentParameter(218, "ItemsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => ValidOverTimePeriod = __value, ValidOverTimePeriod));
                            __builder.AddComponentParameter(219, "SelectedItem", CurrentDatePeriod);
                            __builder.AddComponentParameter(220, "SelectedItemChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => CurrentDatePeriod = __value, CurrentDatePeriod));
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            
                            __builder.AddMarkupContent(221, "\r\n                                ");
                            __builder.OpenElement(222, "div");
                            __builder.AddAttribute(223, "class", "tw-max-h-content tw-max-w-content");
                            __builder.AddAttribute(224, "title", DateTimeParameterErrorMessage);
                            __builder.OpenComponent<SuperButton>(225);
                            // Apply is disabled while MaxTimePeriod lies outside 1 to 10000, and
                            // the wrapper's title explains why.
                            __builder.AddComponentParameter(226, "Disabled", !this.HasValidDateTimeParameters());
                            __builder.AddComponentParameter(227, "Loading", BarChartLoading);
                            __builder.AddComponentParameter(228, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnApplyBarChartChanges));
                            __builder.AddAttribute(229, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                            {
                                __builder2.AddMarkupContent(230, "<span>Apply</span>");
                            }));
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            __builder.CloseElement();
                            
                            // While the chart is recomputing, a loading indicator takes its place.
                            if (!BarChartLoading)
                            {
                                // The category and series names come from SetBarChart, and the
                                // chart draws one line for each entry in ValueColumns.
                                __builder.OpenComponent<MultiSeriesChart>(231);
                                __builder.AddComponentParameter(232, "Data", CurrentOutputDatatable);
                                __builder.AddComponentParameter(233, "Height", "95%");
                                __builder.AddComponentParameter(234, "SortColumnDescending", false);
                                __builder.AddComponentParameter(235, "CategoryColumnName", CategoryColumn);
                                __builder.AddComponentParameter(236, "ValueColumnNames", ValueColumns);
                                __builder.AddComponentParameter(237, "ChartType", ValdetorChartType.Line);
                                __builder.AddComponentParameter(238, "ShowLegend", true);
                                __builder.CloseComponent();
                            }
                            else
                            {
                                __builder.OpenElement(239, "div");
                                __builder.AddAttribute(240, "class", "tw-flex tw-items-center tw-justify-center tw-h-full tw-w-full");
                                __builder.OpenComponent<LoadingComponent>(241);
                                __builder.AddComponentParameter(242, "Text", "Loading...");
                                __builder.CloseComponent();
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            break;
                        }
                    case SpecialColumnType.Variant:
                        {
                            // VariantsOutput is set only by InitVariant; the variant grid receives
                            // it together with the case view.
                            if (VariantsOutput != null)
                            {
                                __builder.OpenElement(243, "div");
                                __builder.AddAttribute(244, "class", "tw-w-full tw-h-full");
                                __builder.OpenComponent<CaseFrequencyByVariantGrid>(245);
                                __builder.AddComponentParameter(246, "VariantsOutput", VariantsOutput);
                                __builder.AddComponentParameter(247, "CaseView", CaseView);
                                __builder.CloseComponent();
                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.AddMarkupContent(248, "<div class=\"tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center\"><h3>No Data</h3></div>");
                            }
                            break;
                        }
                            
                    default:
                        {
                            // Coming Soon takes priority over any table. It is set for columns
                            // whose data type InitDefault does not handle.
                            if (ComingSoonFlag)
                            {
                                __builder.AddMarkupContent(249, "<div class=\"tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center\"><h3>valdetor - Coming Soon</h3></div>");
                            }
                            else
                            {
                                if (CurrentOutputDatatable != null)
                                {
                                    // SelectedTab is set by InitDefault before any of these views
                                    // is built, and its DataType chooses the same view that
                                    // InitDefault prepared data for.
                                    switch (SelectedTab.DataType)
                                    {
                                        case TypeEnum.DateTime:
                                        case TypeEnum.TimeSpan:
                                            __builder.OpenElement(250, "div");
                                            __builder.AddAttribute(251, "class", "tw-flex tw-flex-col tw-h-full tw-space-y-4 tw-py-4");
                                            
                                            __builder.OpenElement(252, "div");
                                            __builder.AddAttribute(253, "class", "tw-flex-1");
                                            __builder.OpenComponent<valdetor.SuperCharts.ValdetorHistogram>(254);
                                            __builder.AddComponentParameter(255, "Data", CurrentOutputDatatable);
                                            __builder.AddComponentParameter(256, "Height", "95%");
                                            __builder.AddComponentParameter(257, "ValueColumnName", "Count");
                                            __builder.CloseComponent();
                                            __builder.AddMarkupContent(258, "\r\n                                                ");
                                            
                                            __builder.OpenElement(259, "p");
                                            __builder.AddAttribute(260, "class", "tw-text-center tw-font-Poppins tw-font-semibold tw-text-lg tw-text-headertext");
                                            __builder.AddContent(261, HistogramTitle);
                                            __builder.CloseElement();
                                            
                                            __builder.CloseElement();
                                            
                                            __builder.AddMarkupContent(262, "\r\n                                            ");
                                            
                                            __builder.OpenElement(263, "div");
                                            __builder.AddAttribute(264, "class", "tw-flex tw-flex-col tw-ml-16 tw-mr-4 tw-space-y-1");
                                            
                                            __builder.AddMarkupContent(265, "<div class=\"tw-font-Poppins tw-text-tiny tw-uppercase tw-ml-2\">Statistics</div>\r\n                                                ");
                                            
                                            __builder.OpenElement(266, "div");
                                            __builder.AddAttribute(267, "class", "tw-flex tw-bg-containerwrapper tw-bg-opacity-20 tw-rounded-lg");
                                            // One cell per statistics row, laid out side by side
                                            // with equal widths.
                                            foreach (var row in this.HistogramStatsRows)
                                            {
                                                __builder.OpenElement(268, "div");
                                                __builder.AddAttribute(269, "class", "tw-flex tw-flex-col tw-p-3 tw-flex-1");
                                                
                                                __builder.OpenElement(270, "p");
                                                __builder.AddAttribute(271, "class", "tw-font-Poppins tw-font-light tw-text-xs");
                                                // Standard Deviation is shortened to STDEV; every
                                                // other label is shown as given.
                                                __builder.AddContent(272, row[0].ToString().Equals("Standard Deviation") ? "STDEV" : row[0]);
                                                __builder.CloseElement();
                                                
                                                __builder.AddMarkupContent(273, "\r\n                                                            ");
                                                
                                                __builder.OpenElement(274, "p");
                                                __builder.AddAttribute(275, "class", "tw-font-Poppins tw-font-medium tw-text-sm");
                                                __builder.AddContent(276, row[1]);
                                                __builder.CloseElement();
                                                
                                                __builder.CloseElement();
                                            }
                                            __builder.CloseElement();
                                            
                                            __builder.CloseElement();
                                            
                                            __builder.CloseElement();
                                            break;
                                        case TypeEnum.String:
                                        case TypeEnum.Boolean:
                                        case TypeEnum.Int32:
                                        case TypeEnum.Int64:
                                            __builder.OpenComponent<valdetor.Studio.DashboardComponents.ValdetorOverviewGrid.ValdetorOverviewGrid>(277);
                                            __builder.AddComponentParameter(278, "Data", CurrentOutputDatatable);
                                            __builder.AddComponentParameter(279, "ColumnHeaders", CustomColumnHeaders);
                                            __builder.AddComponentParameter(280, "OverviewTitle", SelectedTab.DisplayName);
                                            __builder.AddComponentParameter(281, "CaseView", CaseView);
                                            __builder.AddComponentParameter(282, "Notebook", Notebook);
                                            __builder.AddComponentParameter(283, "AttributeName", CurrentTab);
                                            __builder.AddComponentParameter(284, "SortOption", CurrentSortOption);
                                            __builder.CloseComponent();
                                            break;
                                        case TypeEnum.Double:
                                            __builder.OpenElement(285, "div");
                                            __builder.AddAttribute(286, "class", "tw-flex tw-flex-col tw-h-full");
                                            
                                            __builder.OpenElement(287, "div");
                                            __builder.AddAttribute(288, "class", "tw-flex tw-justify-end tw-space-x-2 tw-items-end tw-p-4");

                                            // Only event columns get the activity dropdown. For
                                            // case columns the chart keeps the activity picked
                                            // when the tab opened.
                                            if (CurrentColumnSource == SourceEnum.Event)
                                            {
                                                __builder.OpenComponent<ValdetorDropdownTextSingle>(289);
                                                __builder.AddComponentParameter(290, "LabelText", "Activity");
                                                __builder.AddComponentParameter(291, "Items", ValidActivityNames);
                                                __builder.AddComponentParameter(292, "ItemsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => ValidActivityNames = __value, ValidActivityNames));
                                                __builder.AddComponentParameter(293, "SelectedItem", ActivityName);
                                                __builder.AddComponentParameter(294, "SelectedItemChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => ActivityName = __value, ActivityName));
                                                __builder.CloseComponent();
                                            }

                                            __builder.OpenElement(295, "div");
                                            __builder.AddAttribute(296, "class", "tw-flex tw-flex-col");
                                            __builder.OpenComponent<ValdetorSimpleInputNumber<int>>(297);
                                            __builder.AddComponentParameter(298, "LabelText", "Max Time Period");
                                            __builder.AddComponentParameter(299, "OnValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, HandleOnMaxTimePeriodChanged));
                                            __builder.AddComponentParameter(300, "Value", MaxTimePeriod);
                                            __builder.AddComponentParameter(301, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => MaxTimePeriod = __value, MaxTimePeriod));
                                            __builder.CloseComponent();
                                            __builder.CloseElement();
                                            
                                            __builder.AddMarkupContent(302, "\r\n                                                ");
                                            
                                            __builder.OpenElement(303, "div");
                                            __builder.AddAttribute(304, "class", "tw-flex tw-flex-col");
                                            __builder.OpenComponent<ValdetorDropdownObjectSingle<DatePeriodSelectionObject>>(305);
                                            __builder.AddComponentParameter(306, "LabelText", "Over Time Period");
                                            __builder.AddComponentParameter(307, "DisplayNameFieldSelector", (Func<DatePeriodSelectionObject, string>)((DatePeriodSelectionObject x) => x.DisplayName));
                                            __builder.AddComponentParameter(308, "Items", ValidOverTimePeriod);
                                            __builder.AddComponentParameter(309, "ItemsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => ValidOverTimePeriod = __value, ValidOverTimePeriod));
                                            __builder.AddComponentParameter(310, "SelectedItem", CurrentDatePeriod);
                                            __builder.AddComponentParameter(311, "SelectedItemChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => CurrentDatePeriod = __value, CurrentDatePeriod));
                                            __builder.CloseComponent();
                                            __builder.CloseElement();
                                            
                                            __builder.AddMarkupContent(312, "\r\n                                                ");
                                            
                                            __builder.OpenElement(313, "div");
                                            __builder.AddAttribute(314, "class", "tw-max-h-content tw-max-w-content");
                                            __builder.AddAttribute(315, "title", DateTimeParameterErrorMessage);
                                            __builder.OpenComponent<SuperButton>(316);
                                            // Same range check as the time view: Apply stays
                                            // disabled outside 1 to 10000.
                                            __builder.AddComponentParameter(317, "Disabled", !this.HasValidDateTimeParameters());
                                            __builder.AddComponentParameter(318, "Loading", BarChartLoading);
                                            __builder.AddComponentParameter(319, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnApplyBarChartChanges));
                                            __builder.AddAttribute(320, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                                            {
                                                __builder2.AddMarkupContent(321, "<span>Apply</span>");
                                            }));
                                            __builder.CloseComponent();
                                            __builder.CloseElement();
                                            __builder.CloseElement();
                                            
                                            if (!BarChartLoading)
                                            {
                                                __builder.OpenComponent<MultiSeriesChart>(322);
                                                __builder.AddComponentParameter(323, "Data", CurrentOutputDatatable);
                                                __builder.AddComponentParameter(324, "Height", "95%");
                                                __builder.AddComponentParameter(325, "SortColumnDescending", false);
                                                __builder.AddComponentParameter(326, "CategoryColumnName", CategoryColumn);
                                                __builder.AddComponentParameter(327, "ValueColumnNames", ValueColumns);
                                                __builder.AddComponentParameter(328, "ChartType", ValdetorChartType.Line);
                                                __builder.AddComponentParameter(329, "ShowLegend", true);
                                                __builder.CloseComponent();
                                            }
                                            else
                                            {
                                                __builder.OpenElement(330, "div");
                                                __builder.AddAttribute(331, "class", "tw-flex tw-items-center tw-justify-center tw-h-full tw-w-full");
                                                __builder.OpenComponent<LoadingComponent>(332);
                                                __builder.AddComponentParameter(333, "Text", "Loading...");
                                                __builder.CloseComponent();
                                                __builder.CloseElement();
                                            }
                                            __builder.CloseElement();
                                            break;
                                        // Other types fall back to a percent grid with paging and
                                        // resizing. A new GUID id is generated for it on each
                                        // render.
                                        default:
                                            __builder.OpenComponent<ValdetorPercentGrid>(334);
                                            __builder.AddComponentParameter(335, "Data", CurrentOutputDatatable);
                                            __builder.AddComponentParameter(336, "ColumnHeaders", CustomColumnHeaders);
                                            __builder.AddComponentParameter(337, "Options", new ValdetorPercentGridOptions() { Id = Guid.NewGuid().ToString(), EnablePaging = true, AllowResizing = true, Height = "auto"});
                                            __builder.CloseComponent();
                                            break;
                                    }
                                }
                                else
                                {
                                    // A null table, from an empty column or a failed lookup, shows
                                    // No Data.
                                    __builder.AddMarkupContent(338, "<div class=\"tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center\"><h3>No Data</h3></div>");
                                }
                            }
                            break;
                        }
                        
                }

                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
