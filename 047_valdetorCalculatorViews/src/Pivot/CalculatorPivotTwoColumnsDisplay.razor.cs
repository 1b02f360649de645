/*
 * Renders the output of a pivot calculator block as a treemap, a grid, a layered vertical grid, or
 * a single-series bar or pie chart, and lets the user drill from a clicked category into the
 * matching cases. On initialization, and again each time the block executes, SetData copies the
 * output's first table into three separate DataTables. It also takes the tree and pivot layers
 * from the output and loads display settings from the dashboard selector JSON or from the block's
 * own JSON. Toolbar handlers change DisplaySettings, write the serialized settings back onto the
 * block, and raise ResetChartUI so that one render drops the chart before the next render rebuilds
 * it. BuildRenderTree picks a builder from SelectedChartType, and each chart's click callback
 * turns the selected category values into a filtered case view, which is published as a
 * ShowDataDialogEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.SuperCharts;
using System.Data;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.AMCharts.Components;
using valdetor.BlockViews;
using valdetor.DotNet.Extensions;
using valdetor.Engine.SuperMath;
using valdetor.Shared;
using valdetor.Studio.DashboardComponents.PivotSummaryGrid;
using valdetor.Studio.Blazor.Grid;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types;

namespace valdetor.CalculatorViews.Pivot;

/// <summary>
/// Implements the dashboard panel members further down (display types, current type and serialized
/// settings), and implements IDisposable so that the block-executed subscription made in
/// OnInitialized is removed again.
/// </summary>
public class CalculatorPivotTwoColumnsDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
{
    // Properties
    public TreeList TreeData { get; private set; }
    public EnumAggregateFunction CalculatorFunction { get; set; }
    public CalculatorBlock Block { get; private set; }
    /// <summary>
    /// Set in SetData by casting the block's calculator. It supplies the aggregate function, the
    /// input column names and the value column name that titles, drill-down filters and the treemap
    /// all read.
    /// </summary>
    public CalculatorPivotTwoColumns Calculator { get; set; }
    public ValdetorChartType ChartType { get; set; }
    /// <summary>
    /// Maps the label shown in the chart-type select to the enum value used as that option's value.
    /// SetChartSelector rebuilds it whenever output is loaded.
    /// </summary>
    public Dictionary<string, PivotChartType> SupportedCharts { get; set; }
    /// <summary>
    /// Set to 1 in OnInitialized and passed unchanged to the treemap.
    /// </summary>
    public int MaxLevels { get; set; }
    public bool ShowDialogChart { get; private set; }
    public bool ShowDialog { get; private set; }
    public TimeSpanDurationTypeEnum DurationType { get; set; }
    /// <summary>
    /// Working copy of the output table, used by the single-series chart and the sort selector.
    /// CreateBulletColumn adds a label column to it, and a grid sort replaces it with the grid's
    /// sorted table.
    /// </summary>
    public DataTable ChartData { get; private set; }
    /// <summary>
    /// The grid's own copy of the output table. FilterGridData toggles "Hidden" entries in its
    /// columns' ExtendedProperties, so the other copies keep their columns unflagged.
    /// </summary>
    public DataTable NewGridChartData { get; set; }
    /// <summary>
    /// Copy of the output table that is never modified here. A chart-type change restores ChartData
    /// from it, so an earlier sort or bullet column does not carry over.
    /// </summary>
    private DataTable OriginalChartData { get; set; }
    /// <summary>
    /// Names of the grid columns whose cells drill into cases. For one-column output this is the
    /// first column. Otherwise it is every column after the first.
    /// </summary>
    private List<string> LinkColumn { get; set; }
    private PivotChartType SelectedPivotChartType { get; set; }
    /// <summary>
    /// Column count reported by the output. A value of 1 selects the one-column chart choices,
    /// defaults, formatter and click handling, and any other value selects the two-column
    /// behaviour.
    /// </summary>
    private int NumberOfColumns { get; set; }
    private SuperCaseView FilteredData { get; set; }
    private IGridFormatter GridFormatter { get; set; }
    /// <summary>
    /// Layered rows for the vertical grid, taken from the output only when it has more than one
    /// column. It is replaced when the grid reports a new sort.
    /// </summary>
    private PivotLayer[] PivotLayers { get; set; }
    /// <summary>
    /// Layer numbers whose rows the vertical grid renders as links. Layer 2 rows carry both
    /// category levels that HandleOnVerticalGridLinkClicked needs.
    /// </summary>
    private List<int> LinkEnabledLayers { get; set; }
    private List<PivotLayeredRowStyle> PivotLayeredRowStyles { get; set; }
    private CalculatorPivotTwoColumnsDisplaySettings DisplaySettings { get; set; }
    /// <summary>
    /// While true, BuildRenderTree stops after the toolbar, so the chart component leaves the
    /// render tree. Clearing it before the following render creates a fresh chart with the new
    /// parameters instead of updating the old one.
    /// </summary>
    private bool ResetChartUI { get; set; }
    /// <summary>
    /// False until the first render finishes. Before that, BuildRenderTree outputs nothing and
    /// UpdateBlockDisplaySettings stores settings on the block without publishing them.
    /// </summary>
    public bool Ready { get; private set; } = false;
    /// <summary>
    /// All column names of ChartData, captured after the bullet column is added. The toolbar
    /// filters out the bullet label column when it lists sort options.
    /// </summary>
    private List<string> ValidSortColumns { get; set; }
    public string XAxisTitle { get; private set; } = null;
    private SuperBulletSettings BulletSettings { get; set; }
    /// <summary>
    /// Passed to the chart as its value axis minimum. It is 0 when every value is positive and null
    /// otherwise, so that negative or zero values are not cut off.
    /// </summary>
    public int? MinimumValue { get; private set; }
    /// <summary>
    /// Chart time unit derived from the output's duration type. It is passed as both the base unit
    /// and the resulting unit of the chart, so values are shown in the unit they were aggregated
    /// in.
    /// </summary>
    private TimeUnit ChartTimeUnit { get; set; } = TimeUnit.None;
    /// <summary>
    /// Appended to "Value", this gives "ValueBulletLabel", the column CreateBulletColumn fills and
    /// the chart finds through BulletTextColumnNameSuffix. The toolbar and GetValidColumns skip the
    /// literal "ValueBulletLabel", so changing the suffix means changing those strings too.
    /// </summary>
    private const string CHART_BULLET_LABEL_COLUMNNAME_SUFFIX = "BulletLabel";

    // Initialize the display
    protected override void OnInitialized()
    {
        // Any failure during setup is reported through RaiseException, and the component stays
        // alive with whatever state was set before the failure.
        try
        {
            MaxLevels = 1; // Default value
            SupportedCharts = new Dictionary<string, PivotChartType>();

            // Subscribing here lets a re-execution of the block reload this view. Dispose removes
            // the same handler.
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent += HandleOnBlockExecuted;
            }

            // SetData must run before SetChartType, because it creates DisplaySettings. If the
            // block has no pivot output, DisplaySettings stays null and SetChartType reports an
            // error instead of picking a type.
            SetData();
            SetChartType();

            // Setup for Vertical Grid chart
            SetVerticalGridStyle();
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// Detaches the handler, so the block's event no longer refers to this component after it is
    /// removed.
    /// </summary>
    public void Dispose()
    {
        if (ExistingBlock != null)
            ExistingBlock.ExecutedEvent -= HandleOnBlockExecuted;
    }

    /// <summary>
    /// An async void event handler, so every exception has to be caught here; nothing awaits this
    /// method. It runs a two-render cycle: first with ResetChartUI set, so the old chart is
    /// removed, then with it cleared after the data and settings have been reloaded.
    /// </summary>
    private async void HandleOnBlockExecuted(BaseBlock block)
    {
        try
        {
            ResetChartUI = true;
            // The short delay yields so the render that removes the chart can happen before the
            // reload starts.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            // This must run before SetData. It compares the new output's column count with
            // NumberOfColumns while that field still holds the old count, and Calc overwrites the
            // field during SetData.
            ResetDisplaySettings(block);
            SetData();
            // Writes the loaded or defaulted settings back onto the block, and publishes them if
            // the component has already rendered.
            UpdateBlockDisplaySettings();
            ResetChartUI = false;
            await Task.Delay(1);
            // The second render runs with ResetChartUI cleared, so the chart is built anew from
            // the reloaded data.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// The first render produces nothing because Ready is false. Setting Ready and asking for
    /// another render makes the second pass draw the real content.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            Ready = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// If the new output has a different column count, the saved chart type and sort column no
    /// longer fit it. Clearing the block's settings string makes SetDisplaySettings fall back to
    /// defaults for the new shape.
    /// </summary>
    private void ResetDisplaySettings(BaseBlock block)
    {
        try
        {
            if (block != null)
            {
                CalculatorPivotOutput output = ((CalculatorBlock)block).OutputData as CalculatorPivotOutput;
                if (output != null && output.NumberOfColumns != NumberOfColumns)
                {
                    // Coloum count changed, need to rest the display settings
                    block.DisplaySettings = string.Empty;
                }
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// The tree and the tables are reset to empty first, so a block without pivot output leaves
    /// every view with empty data, and the builders then show "Invalid Chart".
    /// </summary>
    public void SetData()
    {
        try
        {
            Calculator = (CalculatorPivotTwoColumns)((CalculatorBlock)ExistingBlock).Calculator;
            TreeData = new TreeList();
            ChartData = new DataTable();
            NewGridChartData = new DataTable();
            CalculatorBlock calculatorBlock = ExistingBlock as CalculatorBlock;
            if (calculatorBlock != null)
            {
                CalculatorPivotOutput output = calculatorBlock.OutputData as CalculatorPivotOutput;
                if (output != null)
                {
                    Calc(output);
                    // Runs after Calc, so the sort options list the columns of the freshly copied
                    // ChartData, including the bullet label column.
                    SetValidSortedColumns();

                    // On a dashboard the settings come from the selector's JSON rather than from
                    // the block, so a panel can show the same block with its own chart type and
                    // sort.
                    if (IsDisplayingOnDashboard)
                    {
                        SetDisplaySettings(FullCalculatorSelector.JsonText);
                    }
                    else
                    {
                        SetDisplaySettings(ExistingBlock?.DisplaySettings);
                    }
                }
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// Collects every ChartData column name. An empty or column-less table gives an empty list,
    /// which leaves the sort select without options.
    /// </summary>
    private void SetValidSortedColumns()
    {
        ValidSortColumns = new List<string>();
        if (ChartData != null && ChartData.Columns.Count > 0)
        {
            foreach (DataColumn column in ChartData.Columns)
            {
                ValidSortColumns.Add(column.ColumnName);
            }
        }
    }

    /// <summary>
    /// DisplaySettings is given a new object before parsing, so if deserialization throws, a blank
    /// settings object remains and later code does not meet a null. An empty or null string fills
    /// in the defaults instead, which read ChartData and NumberOfColumns set earlier by Calc.
    /// </summary>
    private void SetDisplaySettings(string jsonSettings)
    {
        try
        {
            DisplaySettings = new CalculatorPivotTwoColumnsDisplaySettings();
            if (string.IsNullOrEmpty(jsonSettings))
            {
                SetDefaultDisplaySettings();
            }
            else
            {
                 // A JSON literal null deserializes to null, and in that case DisplaySettings ends
                 // up null.
                 DisplaySettings = JsonSerializer.Deserialize<CalculatorPivotTwoColumnsDisplaySettings>(jsonSettings);
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// Only tables with a "Percent" column are affected. The chosen GridColumnDisplayed value
    /// decides which of Value and Percent carries a "Hidden" extended property.
    /// </summary>
    private void FilterGridData(DataTable data)
    {
        // On the first load this runs inside Calc, before any settings exist, so nothing is
        // hidden. On a reload it applies whatever settings were kept from the previous load.
        if (IsCountFunction(data) && DisplaySettings != null)
        {
            switch (DisplaySettings.GridColumnDisplayed)
            {
                // "Value" clears any flag on the Value column and flags Percent.
                case "Value":
                    // Only display Value
                    if (data.Columns["Value"].ExtendedProperties.ContainsKey("Hidden"))
                    {
                        data.Columns["Value"].ExtendedProperties.Remove("Hidden");
                    }
                    data.Columns["Percent"].ExtendedProperties.Add("Hidden", true);
                    break;
                // "Percent" clears any flag on the Percent column and flags Value.
                case "Percent":
                    // Only display Percent
                    if (data.Columns["Percent"].ExtendedProperties.ContainsKey("Hidden"))
                    {
                        data.Columns["Percent"].ExtendedProperties.Remove("Hidden");
                    }
                    data.Columns["Value"].ExtendedProperties.Add("Hidden", true);
                    break;
                // An empty string, or any other value, clears the flags on both columns, which
                // shows Count and Percent together.
                default:
                    if (data.Columns["Value"].ExtendedProperties.ContainsKey("Hidden"))
                    {
                        data.Columns["Value"].ExtendedProperties.Remove("Hidden");
                    }
                    if (data.Columns["Percent"].ExtendedProperties.ContainsKey("Hidden"))
                    {
                        data.Columns["Percent"].ExtendedProperties.Remove("Hidden");
                    }
                    // Count + Percent by not adding the "Hidden" ExtendedProperty
                    break;
            }
        }
    }

    private List<string> GetValidColumns(DataTable table)
    {
        if (table == null)
        {
            return new List<string>();
        }
        List<string> result = new List<string>();
        foreach (DataColumn column in table.Columns)
        {
            if (column.ColumnName == "ValueBulletLabel")
            {
                continue;
            }
            result.Add(column.ColumnName);
        }

        if (IsCountFunction(table) && DisplaySettings != null)
        {
            switch (DisplaySettings.GridColumnDisplayed)
            {
                case "Value":
                    result.Remove("Percent");
                    break;
                case "Percent":
                    result.Remove("Value");
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Judges a count-style output by its shape, by the presence of a "Percent" column, rather than
    /// by the calculator's function.
    /// </summary>
    private bool IsCountFunction(DataTable table)
    {
        return table.Columns.Contains("Percent");
    }

    // Update SuperData Block json string
    private void UpdateBlockDisplaySettings()
    {
        // The block's settings string is written only when it is empty or differs from the new
        // JSON, so an unchanged selection does not publish again.
        try
        {
            if (DisplaySettings != null)
            {
                var jsonString = JsonSerializer.Serialize(DisplaySettings);
                if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings) || (ExistingBlock.DisplaySettings != null && !ExistingBlock.DisplaySettings.Equals(jsonString)))
                {
                    ExistingBlock.DisplaySettings = jsonString;

                    // Before the first render, the settings are only stored on the block.
                    // Publishing starts once Ready is true.
                    if (Ready)
                    {
                        PublishDisplaySettings();
                    }
                }
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// Clear comes first because Dictionary.Add throws on a duplicate key when this runs again on
    /// reload. One-column output offers Grid, Bar and Pie; any other count offers Tree, Vertical
    /// Grid and Grid.
    /// </summary>
    private void SetChartSelector(int columnCount)
    {
        SupportedCharts.Clear();
        if (columnCount == 1)
        {
            SupportedCharts.Add("Grid", PivotChartType.Grid);
            SupportedCharts.Add("Horizontal Bar Chart", PivotChartType.Bar);
            SupportedCharts.Add("Pie Chart", PivotChartType.Pie);
        }
        else
        {
            SupportedCharts.Add("Tree Map", PivotChartType.Tree);
            SupportedCharts.Add("Vertical Grid", PivotChartType.VerticalGrid);
            SupportedCharts.Add("Grid", PivotChartType.Grid);
        }
    }

    /// <summary>
    /// Takes three independent copies of the first output table. Sorting, the added bullet column
    /// and the hidden flags each stay on their own copy.
    /// </summary>
    private void Calc(CalculatorPivotOutput output)
    {
        if (output != null)
        {
            NumberOfColumns = output.NumberOfColumns;
            SetChartSelector(NumberOfColumns);
            ChartData = ((CalculatorOutputBase)output).GetFirstTable().Copy();
            NewGridChartData = ((CalculatorOutputBase)output).GetFirstTable().Copy();
            // Only the grid copy gets hidden flags. ChartData and OriginalChartData keep all
            // columns visible.
            FilterGridData(NewGridChartData);
            OriginalChartData = ((CalculatorOutputBase)output).GetFirstTable().Copy();
            // Adds the bullet label column to ChartData only. OriginalChartData stays without it.
            CreateBulletColumn();
            TreeData = output.Tree;
            DurationType = output.DurationType;
            // Both the time unit and the axis title depend on DurationType, so they are derived
            // after it is set.
            SetChartTimeUnit();
            XAxisTitle = SetXAxisTitle();

            if (ChartData != null && ChartData.Columns.Count > 0)
            {
                GridFormatter = new DefaultGridFormatter();
                // For one-column output, the first column holds the category, and clicking it
                // drills into cases with that value.
                if (NumberOfColumns == 1)
                {
                    // Set the Link column as the first column
                    LinkColumn = new List<string>() { ChartData.Columns[0].ColumnName };

                    // Set the one column grid formatter
                    GridFormatter = new PivotOneColumnDataFormatter();
                }
                else
                {
                    // For multi-column output, the first column holds the first category value of
                    // each row. Every other column is named after a second category value, so any
                    // cell after the first identifies both values.
                    LinkColumn = new List<string>();
                    for (var i = 1; i < ChartData.Columns.Count; i++)
                    {
                        LinkColumn.Add(ChartData.Columns[i].ColumnName);
                    }

                    // Get the pivot arrya
                    PivotLayers = output.PivotArray;
                    // Setup up for linking on the second layer only
                    LinkEnabledLayers = new List<int>() { 2 };
                }
            }
        }
    }

    private void SetChartTimeUnit()
    {
        ChartTimeUnit = TimeUnit.None;

        switch (DurationType)
        {
            case TimeSpanDurationTypeEnum.Seconds:
                ChartTimeUnit = TimeUnit.Seconds;
                break;
            case TimeSpanDurationTypeEnum.Minutes:
                ChartTimeUnit = TimeUnit.Minutes;
                break;
            case TimeSpanDurationTypeEnum.Hours:
                ChartTimeUnit = TimeUnit.Hours;
                break;
            case TimeSpanDurationTypeEnum.Days:
                ChartTimeUnit = TimeUnit.Days;
                break;
            case TimeSpanDurationTypeEnum.Weeks:
                ChartTimeUnit = TimeUnit.Weeks;
                break;
            case TimeSpanDurationTypeEnum.Months:
                ChartTimeUnit = TimeUnit.Months;
                break;
            case TimeSpanDurationTypeEnum.Years:
                ChartTimeUnit = TimeUnit.Years;
                break;
            default:
                ChartTimeUnit = TimeUnit.None;
                break;
        }
    }

    /// <summary>
    /// Bullet labels are enabled only for Count, Count_Distinct and Sum. For every other function
    /// the settings are still built, with Enabled set to false.
    /// </summary>
    private void CreateBulletColumn()
    {
        if (ChartData != null)
        {
            var bulletEnabled = Calculator.Function switch
            {
                EnumAggregateFunction.Count => true,
                EnumAggregateFunction.Count_Distinct => true,
                EnumAggregateFunction.Sum => true,
                _ => false,
            };

            BulletSettings = new SuperBulletSettings
            {
                DX = 15,
                Enabled = bulletEnabled,
                FontSize = 10,
                LocationX = -0.025
            };

            // Count-style output has a "Percent" column. Each row then gets its percent formatted
            // with "P" as the bullet text; for example, 0.256 becomes about 25.60% in the current
            // culture.
            if (ChartData.Columns.Contains("Percent"))
            {
                var bulletLabelColumnName = $"Value{CHART_BULLET_LABEL_COLUMNNAME_SUFFIX}";
                // Checking for the column lets this run again on a table that already has it, and
                // only the cell values are rewritten.
                if (!ChartData.Columns.Contains(bulletLabelColumnName))
                {
                    ChartData.Columns.Add(bulletLabelColumnName, typeof(string));
                }

                foreach (DataRow row in ChartData.Rows)
                {
                    row[bulletLabelColumnName] = row.Field<double>("Percent").ToString("P");
                }
            }
        }
    }

    // Set the chart x-axis title
    private string SetXAxisTitle()
    {
        // Plain Count always returns "Case Count" without looking up the value column.
        if (Calculator.Function == EnumAggregateFunction.Count)
        {
            return "Case Count";
        }

        if (!string.IsNullOrEmpty(Calculator.ValueColumnName))
        {
            try
            {
                // The value column is looked up in the block's output log, and its display name is
                // used. An unknown column name gives a null title.
                if (ExistingBlock.OutputCaseView.Log.HasColumn(Calculator.ValueColumnName))
                {
                    SuperColumn column = ExistingBlock.OutputCaseView.Log.GetColumn(Calculator.ValueColumnName);
                    if (column != null)
                    {
                        // Count has already returned above, so this branch is taken for
                        // Count_Distinct, giving, for example, "<display name> Count".
                        if (Calculator.Function == EnumAggregateFunction.Count || Calculator.Function == EnumAggregateFunction.Count_Distinct)
                        {
                            return $"{column.DisplayName} Count";
                        }
                        else if (DurationType != TimeSpanDurationTypeEnum.None)
                        {
                            // The duration enum prints its member name, so a column displayed as
                            // Duration with DurationType Hours gives "Duration in Hours".
                            return $"{column.DisplayName} in {DurationType}";
                        }
                        else
                        {
                            return column.DisplayName ?? "";
                        }
                    }
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }
        // A null title makes BuildAxisTitle render nothing under the chart.
        return null;
    }

    private void OpenFullscreen()
    {
        ShowDialogChart = true;
        ShowDialog = true;
    }

    /// <summary>
    /// The chart flag is cleared first and the dialog flag only after a short yield, so the chart
    /// is dropped before its dialog closes.
    /// </summary>
    private async Task CloseFullscreen()
    {
        ShowDialogChart = false;
        await Task.Delay(1);
        ShowDialog = false;
    }

    /// <summary>
    /// The option value is the enum's rendered name. Enum.TryParse also accepts a number, and an
    /// unparsable value leaves everything unchanged.
    /// </summary>
    private async Task HandleOnChartTypeChanged(ChangeEventArgs args)
    {
        try
        {
            if (Enum.TryParse(typeof(PivotChartType), args.Value?.ToString(), out var chartType))
            {
                // The pristine table is restored, so a sort applied by the grid does not carry
                // over to another chart type. The bullet column is then added again, since the
                // pristine copy lacks it.
                ChartData = OriginalChartData.Copy();
                CreateBulletColumn();
                DisplaySettings.SelectedChartType = (PivotChartType)chartType;
                // The default sort for the new type is chosen before SetChartType, and both are
                // done before the settings are written back to the block.
                SetDefaultGridSort();
                SetChartType();
                UpdateBlockDisplaySettings();
                ResetChartUI = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                // The flag is cleared without another explicit render. The EventCallback renders
                // the component once this task completes, and that render rebuilds the chart.
                ResetChartUI = false;
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    // Set the default display setting values
    private void SetDefaultDisplaySettings()
    {
        // When the table has no columns, the new settings object keeps its default chart type and
        // no sort.
        if (ChartData != null && ChartData.Columns.Count > 0)
        {
            if (NumberOfColumns > 1)
            {
                // Multi-column output opens as a treemap with no sort set. One-column output opens
                // as a grid sorted by its second column.
                DisplaySettings.SelectedChartType = PivotChartType.Tree;
            }
            else
            {
                DisplaySettings.SelectedChartType = PivotChartType.Grid;
                SetDefaultGridSort();
            }
        }
    }

    /// <summary>
    /// Chooses a sort for the selected type. For multi-column output, Grid sorts the first column
    /// ascending and shows Count and Percent together, Vertical Grid sorts "Value" descending, and
    /// every other type clears the sort.
    /// </summary>
    private void SetDefaultGridSort()
    {
        if (ChartData != null && ChartData.Columns.Count > 0 && DisplaySettings != null)
        {
            if (NumberOfColumns > 1)
            {
                switch (DisplaySettings.SelectedChartType)
                {
                    case PivotChartType.Grid:
                        DisplaySettings.SortedColumn = ChartData.Columns[0].ColumnName;
                        DisplaySettings.IsAsc = true;
                        DisplaySettings.GridColumnDisplayed = string.Empty;
                        break;
                    case PivotChartType.VerticalGrid:
                        DisplaySettings.SortedColumn = "Value";
                        DisplaySettings.IsAsc = false;
                        break;
                    default:
                        DisplaySettings.SortedColumn = null;
                        DisplaySettings.IsAsc = false;
                        break;
                }
            }
            else
            {
                // For one-column output, every chart type sorts the second column descending. The
                // table therefore needs at least two columns here.
                DisplaySettings.IsAsc = false;
                DisplaySettings.SortedColumn = ChartData.Columns[1].ColumnName;
            }
        }
    }

    // Determine the chart type from Displaysetting PivotCharType
    private void SetChartType()
    {
        // Only Tree, Bar, Pie and Column set ChartType. For Grid and Vertical Grid it keeps its
        // previous value, because only the chart builders read it.
        try
        {
            if (DisplaySettings != null)
            {
                switch (DisplaySettings.SelectedChartType)
                {
                    case PivotChartType.Tree:
                        ChartType = ValdetorChartType.Tree;
                        break;
                    case PivotChartType.Bar:
                        ChartType = ValdetorChartType.Bar;
                        break;
                    case PivotChartType.Pie:
                        ChartType = ValdetorChartType.Pie;
                        break;
                    case PivotChartType.Column:
                        ChartType = ValdetorChartType.Column;
                        break;
                }
            }
            else
            {
                RaiseError("Error determining chart type. Cannot load dispaly setting.");
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// Turns a clicked grid cell into a filtered case view and publishes it, using the table name
    /// as the dialog title.
    /// </summary>
    private void HandleOnLinkClicked((DataColumn column, DataRow row) args)
    {
        try
        {
            if (args.row != null && args.column != null)
            {
                if (NumberOfColumns == 1)
                {
                    // The cell value is converted to the input column's type before filtering. A
                    // grid cell's stored value is matched against typed case data.
                    var inputColumn = ExistingBlock.ParentBlock.OutputCaseView.Log.GetColumn(Calculator.ColumnName1);
                    dynamic selectedValue = Convert.ChangeType(args.row[args.column], inputColumn.GetLanguageType());

                    FilteredData = Calculator.GetSelectedOneColumnData(selectedValue, ExistingBlock.ParentBlock.OutputCaseView,
                        Calculator.TimespanAggregateDurationType);
                }
                else
                {
                    // The first cell of the row is the first category value, and the clicked
                    // column's name is the second category value.
                    FilteredData = ((CalculatorPivotTwoColumns)Calculator).GetSelectedTwoColumnData(args.row[0], args.column.ColumnName,
                        ExistingBlock.ParentBlock.OutputCaseView);
                }
                SessionBus.Publish(new ShowDataDialogEvent()
                {
                    CaseView = FilteredData,
                    InvestigationId = InvestigationId,
                    Title = ChartData.TableName,
                });
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// Clicks outside the link columns are ignored. Names are compared without regard to case.
    /// </summary>
    private void HandleOnLinkClicked(GridSelectionResult args)
    {
        try
        {
            if (args != null && LinkColumn != null && LinkColumn.Any(l => args.Column.ColumnName.Equals(l, StringComparison.OrdinalIgnoreCase)))
            {
                HandleOnLinkClicked((args.Column, args.Row));
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// The dictionary is keyed by layer number: key 1 holds the parent category and key 2 the
    /// child. Both keys must be present, or the lookup throws and the error is reported.
    /// </summary>
    private void HandleOnVerticalGridLinkClicked(Dictionary<int, PivotLayer> args)
    {
        try
        {
            if (args != null)
            {
                FilteredData = ((CalculatorPivotTwoColumns)Calculator).GetSelectedTwoColumnData(args[1].Category, args[2].Category, ExistingBlock.ParentBlock.OutputCaseView);

                // Show filtered data dialog
                SessionBus.Publish(new ShowDataDialogEvent()
                {
                    CaseView = FilteredData,
                    InvestigationId = InvestigationId,
                    Title = ChartData.TableName,
                });
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// ChartData is replaced with the grid's sorted copy, and the sort is saved, so it survives a
    /// reload.
    /// </summary>
    private void HandleOnGridSorted((string sortedColumn, bool isAsc, DataTable data) args)
    {
        try
        {
            ChartData = args.data.Copy();
            if (DisplaySettings != null)
            {
                DisplaySettings.SortedColumn = args.sortedColumn;
                DisplaySettings.IsAsc = args.isAsc;
                UpdateBlockDisplaySettings();
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// The grid hands back its reordered layer array, which becomes the array rendered and exported
    /// from then on.
    /// </summary>
    private void HandleOnPivotLayerSorted((string sortedColumn, bool isAsc, PivotLayer[] pivotLayer) args)
    {
        try
        {
            PivotLayers = args.pivotLayer;
            if (DisplaySettings != null)
            {
                DisplaySettings.SortedColumn = args.sortedColumn;
                DisplaySettings.IsAsc = args.isAsc;
                UpdateBlockDisplaySettings();
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// The select's option value is stored as the sort column. The ResetChartUI cycle rebuilds the
    /// chart, and SortedData applies the new order.
    /// </summary>
    private async Task HandleOnChartSortedColumnChanged(ChangeEventArgs args)
    {
        try
        {
            if (DisplaySettings != null)
            {
                DisplaySettings.SortedColumn = args?.Value?.ToString();
                UpdateBlockDisplaySettings();
                ResetChartUI = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                ResetChartUI = false;
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// The options carry "true" and "false". Any other value fails to parse and changes nothing.
    /// </summary>
    private async Task HandleOnChartSortChanged(ChangeEventArgs args)
    {
        try
        {
            if (bool.TryParse(args?.Value?.ToString(), out var isAsc))
            {
                DisplaySettings.IsAsc = isAsc;
                UpdateBlockDisplaySettings();
                ResetChartUI = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                ResetChartUI = false;
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// A checkbox change reports a boolean, which prints as "True" or "False", and bool.TryParse
    /// accepts either case. The parsed value sets the axis direction, not a sort.
    /// </summary>
    private async Task HandleOnInverseValueAxisChanged(ChangeEventArgs args)
    {
        try
        {
            if (bool.TryParse(args?.Value?.ToString(), out var isAsc))
            {
                DisplaySettings.IsValueAxisInversed = isAsc;
                UpdateBlockDisplaySettings();
                ResetChartUI = true;
                await Task.Delay(50);
                await InvokeAsync(StateHasChanged);
                ResetChartUI = false;
            }
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// An empty option value means Count and Percent together. The grid copy is filtered in place
    /// again, before the settings are saved.
    /// </summary>
    private async Task HandleColumnDisplayChanged(ChangeEventArgs args)
    {
        try
        {
            DisplaySettings.GridColumnDisplayed = args?.Value?.ToString();
            FilterGridData(NewGridChartData);
            UpdateBlockDisplaySettings();
            ResetChartUI = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            ResetChartUI = false;
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// Always lists Grid, Bar and Pie, whatever the output's column count.
    /// </summary>
    public List<string> GetDashboardPanelDisplayTypes()
    {
        return new List<string>
        {
            $"{PivotChartType.Grid}",
            $"{PivotChartType.Bar}",
            $"{PivotChartType.Pie}"
        };
    }

    /// <summary>
    /// Expects DisplaySettings to have been loaded, because it reads the selected type without a
    /// null check.
    /// </summary>
    public string GetCurrentDisplayType()
    {
        return $"{DisplaySettings.SelectedChartType}";
    }

    public string GetCurrentDisplaySettings()
    {
        if (DisplaySettings != null)
        {
            return JsonSerializer.Serialize(DisplaySettings);
        }
        return null;
    }

    /// <summary>
    /// Returns a fixed-height class on the block page and a full-height class on a dashboard, where
    /// the panel size sets the height.
    /// </summary>
    public string GetGridHeight()
    {
        if (!IsDisplayingOnDashboard)
        {
            return "tw-h-96";
        }

        return "tw-h-full";
    }

    /// <summary>
    /// Flattens the pivot layers into a Category/Value/Percentage table for the export button. It
    /// is built at render time, in the current sort order.
    /// </summary>
    private DataTable GetPivotLayersAsDatatable()
    {
        var result = new DataTable();
        DataColumn categoryColumn = new DataColumn("Category", typeof(string)) { Caption = "Category" };
        result.Columns.Add(categoryColumn);
        DataColumn valueColumn = new DataColumn("Value", typeof(float)) { Caption = "Value" };
        result.Columns.Add(valueColumn);
        DataColumn percentageColumn = new DataColumn("Percentage", typeof(decimal)) { Caption = "Group Percentage" };
        result.Columns.Add(percentageColumn);
        var pivotLayers = PivotLayers;

        if (pivotLayers != null && pivotLayers.Any())
        {
            // Sort returns a new top-level array, but it assigns the reordered SubLayers back onto
            // the same layer objects that PivotLayers holds. The sublayers in PivotLayers
            // therefore take this order too.
            pivotLayers = Sort(pivotLayers, DisplaySettings.SortedColumn, DisplaySettings.IsAsc);
        }

        var rowIndex = 1;

        foreach (PivotLayer layer in pivotLayers)
        {
            if (rowIndex > 1)
            {
                result.Rows.Add(layer.Category, layer.Value, Math.Round(layer.GroupPercentage * 100, 1, MidpointRounding.AwayFromZero));
            }
            else
            {
                result.Rows.Add(layer.Category, layer.Value, DBNull.Value);
            }
            if (layer.SubLayers != null && layer.SubLayers.Any())
            {
                foreach (PivotLayer sublayer in layer.SubLayers)
                {
                    // GroupPercentage is a fraction. Multiplying by 100 and rounding to one
                    // decimal turns 0.12345 into 12.345 and then 12.3.
                    result.Rows.Add(sublayer.Category, sublayer.Value, Math.Round(sublayer.GroupPercentage * 100, 1, MidpointRounding.AwayFromZero));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Recursive sort by "Category", "Value" or "GroupPercentage". Any other name, including null,
    /// keeps the current order but still descends into the sublayers. Recursion ends at null or
    /// empty sublayer arrays.
    /// </summary>
    private PivotLayer[] Sort(PivotLayer[] pivotLayers, string sortColumn, bool isAsc)
    {
        if (pivotLayers == null || pivotLayers.Length == 0)
        {
            return pivotLayers;
        }

        switch (sortColumn)
        {
            case "Category":
                if (isAsc)
                {
                    pivotLayers = pivotLayers.OrderBy(x => x.Category).ToArray();
                }
                else
                {
                    pivotLayers = pivotLayers.OrderByDescending(x => x.Category).ToArray();
                }
                break;
            case "Value":
                if (isAsc)
                {
                    pivotLayers = pivotLayers.OrderBy(x => x.Value).ToArray();
                }
                else
                {
                    pivotLayers = pivotLayers.OrderByDescending(x => x.Value).ToArray();
                }
                break;
            case "GroupPercentage":
                if (isAsc)
                {
                    pivotLayers = pivotLayers.OrderBy(x => x.GroupPercentage).ToArray();
                }
                else
                {
                    pivotLayers = pivotLayers.OrderByDescending(x => x.GroupPercentage).ToArray();
                }
                break;
        }

        // Sort sublayer
        foreach (var layer in pivotLayers)
        {
            // Each level is sorted by the same column and direction, so children keep their
            // parent's grouping and are only reordered within it.
            layer.SubLayers = Sort(layer.SubLayers, sortColumn, isAsc);
        }

        return pivotLayers;
    }

    /// <summary>
    /// Chart clicks report categories as text. A non-empty string is parsed back into the type of
    /// the source column in the parent block's log, so that "42" on an Int32 column becomes 42.
    /// </summary>
    private dynamic ParseCategory(dynamic value, string columnName)
    {
        var log = ExistingBlock.ParentBlock.OutputCaseView;
        if (!string.IsNullOrEmpty(columnName) && log.Log.HasColumn(columnName))
        {
            var type = log.Log.GetColumn(columnName).DataType;
            // Non-string values, empty strings and unknown columns pass through unchanged. A
            // string that fails to parse is also returned as the original text.
            if (value is string && !string.IsNullOrEmpty(value))
            {
                switch (type)
                {
                    case TypeEnum.Int32:
                        if (int.TryParse(value, out int intResult))
                        {
                            return intResult;
                        }

                        return value;
                    // DateTime and floating-point parsing uses the current culture, so the text
                    // has to match how that culture prints the value.
                    case TypeEnum.DateTime:
                        if (DateTime.TryParse(value, out DateTime dateTimeResult))
                        {
                            return dateTimeResult;
                        }

                        return value;
                    case TypeEnum.Boolean:
                        if (bool.TryParse(value, out bool boolResult))
                        {
                            return boolResult;
                        }

                        return value;
                    case TypeEnum.Single:
                        if (float.TryParse(value, out float floatResult))
                        {
                            return floatResult;
                        }

                        return value;
                    case TypeEnum.Int64:
                        if (long.TryParse(value, out long longResult))
                        {
                            return longResult;
                        }

                        return value;
                    case TypeEnum.Double:
                        if (double.TryParse(value, out double doubleResult))
                        {
                            return doubleResult;
                        }

                        return value;
                    case TypeEnum.TimeSpan:
                        if (TimeSpan.TryParse(value, out TimeSpan timeSpanResult))
                        {
                            return timeSpanResult;
                        }

                        return value;
                    case TypeEnum.Guid:
                        if (Guid.TryParse(value, out Guid guidResult))
                        {
                            return guidResult;
                        }

                        return value;
                    case TypeEnum.String:
                    default:
                        return value;
                }
            }
        }
        return value;
    }

    /// <summary>
    /// Reads the "Name" of the node stored under the key. The label "(blank)" maps back to an empty
    /// string, and a missing key, a missing name or a null name gives null.
    /// </summary>
    private object CategoryDataChecker(Dictionary<string, object> categoryData, string key)
    {
        try
        {
            if (categoryData.ContainsKey(key))
            {
                Dictionary<string, object> categoryValue = categoryData[key] as Dictionary<string, object>;
                if (categoryValue.ContainsKey("Name") && categoryValue["Name"] != null)
                {
                    return categoryValue["Name"].ToString().Equals("(blank)") ? "" : categoryValue["Name"];
                }
            }
            return null;
        }
        catch (Exception error)
        {
            RaiseException(error);
            return null;
        }
    }

    /// <summary>
    /// FilteredData is cleared first, so a click that selects no filter publishes the dialog event
    /// with a null case view.
    /// </summary>
    private void OnDataSelected(Dictionary<string, object> categoryData)
    {
        try
        {
            FilteredData = null;
            // One-column charts report the value under "Category". Without that key, even
            // one-column output falls through to the parent/target branch.
            if (NumberOfColumns == 1 && categoryData.ContainsKey("Category"))
            {
                var columnValue = ParseCategory(categoryData["Category"], Calculator.ColumnName1);

                if (columnValue != null)
                {
                    FilteredData = Calculator.GetSelectedOneColumnData(columnValue, ExistingBlock.ParentBlock.OutputCaseView,
                        Calculator.TimespanAggregateDurationType);
                }
            }
            else
            {
                // Treemap clicks report the node as "target" and its parent as "parent".
                dynamic firstParam = CategoryDataChecker(categoryData, "parent");
                dynamic secondParam = CategoryDataChecker(categoryData, "target");
                // A named parent means a second-level node, which is filtered on both columns.
                // Without a parent, the target is a top-level node and is filtered on the first
                // column alone.
                if (firstParam != null)
                {
                    var category1 = ParseCategory(firstParam, Calculator.ColumnName1);
                    var category2 = ParseCategory(secondParam, Calculator.ColumnName2);

                    // A node labelled "Other" in either position selects no cases, so FilteredData
                    // stays null.
                    if (!firstParam.ToString().Equals("Other") && !secondParam.ToString().Equals("Other"))
                    {
                        FilteredData = Calculator.GetSelectedTwoColumnData(
                            category1,
                            category2,
                            ExistingBlock.ParentBlock.OutputCaseView);
                    }
                }
                else
                {
                    var category = ParseCategory(secondParam, Calculator.ColumnName1);

                    if (!secondParam.ToString().Equals("Other"))
                    {
                        FilteredData = Calculator.GetSelectedOneColumnData(category, ExistingBlock.ParentBlock.OutputCaseView,
                            Calculator.TimespanAggregateDurationType);
                    }
                }
            }
            SessionBus.Publish(new ShowDataDialogEvent()
            {
                CaseView = FilteredData,
                InvestigationId = InvestigationId,
                Title = ChartData.TableName,
            });
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    }

    /// <summary>
    /// Sets DefaultView.Sort on the passed table, which is ChartData itself, and returns a new
    /// table in that order. For example, IsAsc true on "Value" gives "Value DESC" for a Bar chart
    /// and "Value ASC" for any other type.
    /// </summary>
    private DataTable SortedData(DataTable chartData)
    {
        try
        {
            if (chartData != null)
            {
                if (DisplaySettings != null && !string.IsNullOrEmpty(DisplaySettings.SortedColumn))
                {
                    if (chartData.Columns.Contains(DisplaySettings.SortedColumn))
                    {
                        switch (ChartType)
                        {
                            case ValdetorChartType.Bar:
                                // Bar which is flipped the Y-Axis, means to sort in reversed.
                                chartData.DefaultView.Sort = DisplaySettings.SortedColumn + " " + (DisplaySettings.IsAsc ? "DESC" : "ASC");
                                break;
                            default:
                                chartData.DefaultView.Sort = DisplaySettings.SortedColumn + " " + (DisplaySettings.IsAsc ? "ASC" : "DESC");
                                break;
                        }
                    }
                    else
                    {
                        // A saved sort column that this table lacks clears the sort instead of
                        // letting DataView reject the name.
                        chartData.DefaultView.Sort = null;
                    }
                }
                else
                {
                    // With no saved column, the chart falls back to Value, largest first: DESC for
                    // most charts, ASC for Bar.
                    if (chartData.Columns.Contains("Value"))
                    {
                        switch (ChartType)
                        {
                            case ValdetorChartType.Bar:
                                // Bar which is flipped the Y-Axis, means to sort in reversed.
                                chartData.DefaultView.Sort = "Value ASC";
                                break;
                            default:
                                chartData.DefaultView.Sort = "Value DESC";
                                break;
                        }
                    }
                    else
                    {
                        chartData.DefaultView.Sort = null;
                    }
                }

                // This runs while the Data parameter is evaluated, which happens before
                // AxisMinValue is read in BuildSingleSeriesChart, so the chart receives the
                // minimum of the same data.
                SetChartMinimumValue(chartData);
                return chartData.DefaultView.ToTable();
            }
            return new DataTable();
        }
        catch (Exception error)
        {
            RaiseException(error);
            return new DataTable();
        }
    }

    /// <summary>
    /// Values from 5 to 20 pin the axis at 0. Values from -3 to 20, or a minimum of exactly 0, give
    /// null and leave the axis range to the chart.
    /// </summary>
    private void SetChartMinimumValue(DataTable table)
    {
        try
        {
            if (!table.Columns.Contains("Value"))
            {
                MinimumValue = null;
                return;
            }

            var minValue = table.GetMinValue("Value");

            if (minValue > 0)
            {
                MinimumValue = 0;
            }
            else
            {
                MinimumValue = null;
            }
        }
        catch (Exception ex)
        {
            MinimumValue = null;
            RaiseException(ex);
        }
    }

    // Set Vertical Grid chart CSS style
    private void SetVerticalGridStyle()
    {
        // Initialize with default styles
        PivotLayeredRowStyles = new List<PivotLayeredRowStyle>
        {
            new PivotLayeredRowStyle
            {
                Layer = 1, // Apply styles to layer 1 rows
                StyleClass = "tw-font-bold" // Default style: bold font
            },
        };
    }

    /// <summary>
    /// Routes errors raised by the export button into the same reporting path as the rest of this
    /// view.
    /// </summary>
    private void HandleOnException(Exception ex)
    {
        RaiseException(ex);
    }

    /// <summary>
    /// Each builder uses its own fixed block of sequence numbers. Blazor's diff matches frames by
    /// these numbers, so they stay constant literals and are not shared between builders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Ready)
        {
            return;
        }

        if (ExistingBlock == null)
        {
            // Without a block, a plain message is rendered and no toolbar or chart is built.
            builder.AddMarkupContent(0, "<div>Invalid Data</div>");
            return;
        }

        if (!IsDisplayingOnDashboard)
        {
            builder.OpenComponent<BlockDescription>(1);
            builder.AddComponentParameter(2, "Description", ExistingBlock.Description);
            builder.CloseComponent();
        }

        // The toolbar appears only on the block page outside export mode, so dashboards and
        // exports show the chart alone.
        if (!IsDisplayingOnDashboard && !IsExportMode)
        {
            BuildToolbar(builder);
        }

        // During a reset cycle, the description and toolbar stay on screen while the chart is
        // omitted.
        if (ResetChartUI)
        {
            return;
        }

        // Bar, Pie, Column and a null settings object all fall to the single-series builder. With
        // null settings, that builder shows "Invalid Chart".
        switch (DisplaySettings?.SelectedChartType)
        {
            case PivotChartType.Tree:
                BuildTreeChart(builder);
                break;
            case PivotChartType.Grid:
                BuildGrid(builder);
                break;
            case PivotChartType.VerticalGrid:
                BuildVerticalGrid(builder);
                break;
            default:
                BuildSingleSeriesChart(builder);
                break;
        }
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-w-full tw-justify-between");

        // The export button is shown only for the vertical grid, and only to users who pass the
        // export policy. Its data is rebuilt from the pivot layers on every render.
        if (DisplaySettings?.SelectedChartType == PivotChartType.VerticalGrid)
        {
            builder.OpenComponent<AuthorizeView>(12);
            builder.AddComponentParameter(13, "Policy", "ExportDataPolicy");
            builder.AddComponentParameter(14, "Authorized", (RenderFragment<AuthenticationState>)(context => exportBuilder =>
            {
                exportBuilder.OpenComponent<valdetor.Studio.Blazor.Grid.DataTable.ValdetorDataTableGridExportButton>(15);
                exportBuilder.AddComponentParameter(16, "Data", GetPivotLayersAsDatatable());
                exportBuilder.AddComponentParameter(17, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnException));
                exportBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // The selectors appear only when there is a choice to make. Calc always fills three chart
        // types, while before any output is loaded the dictionary is empty.
        if (SupportedCharts.Count > 1)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            // Chart type selector
            builder.OpenElement(22, "select");
            builder.AddAttribute(23, "value", DisplaySettings?.SelectedChartType);
            builder.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnChartTypeChanged));
            builder.AddAttribute(25, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
            foreach (var supportedChart in SupportedCharts)
            {
                builder.OpenElement(26, "option");
                builder.AddAttribute(27, "value", supportedChart.Value);
                builder.AddContent(28, supportedChart.Key);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Grid column selector
            if (DisplaySettings?.SelectedChartType == PivotChartType.Grid && IsCountFunction(ChartData))
            {
                builder.OpenElement(30, "select");
                builder.AddAttribute(31, "value", DisplaySettings?.GridColumnDisplayed);
                builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleColumnDisplayChanged));
                builder.AddAttribute(33, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                builder.OpenElement(34, "option");
                builder.AddAttribute(35, "value");
                builder.AddContent(36, "Count + Percent");
                builder.CloseElement();
                builder.OpenElement(37, "option");
                builder.AddAttribute(38, "value", "Value");
                builder.AddContent(39, "Count");
                builder.CloseElement();
                builder.OpenElement(40, "option");
                builder.AddAttribute(41, "value", "Percent");
                builder.AddContent(42, "Percent");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Flip value axis
            if (DisplaySettings?.SelectedChartType == PivotChartType.Bar)
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "tw-self-center tw-pt-2");
                builder.OpenElement(52, "input");
                builder.AddAttribute(53, "id", "inverseValueAxis");
                builder.AddAttribute(54, "type", "checkbox");
                builder.AddAttribute(55, "checked", DisplaySettings.IsValueAxisInversed);
                builder.AddAttribute(56, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnInverseValueAxisChanged));
                builder.CloseElement();
                builder.AddMarkupContent(57, "<label for=\"inverseValueAxis\" class=\"tw-text-primary\">Flip x-axis</label>");
                builder.CloseElement();
            }

            // Chart sorting
            if (DisplaySettings?.SelectedChartType == PivotChartType.Bar || DisplaySettings?.SelectedChartType == PivotChartType.Pie)
            {
                builder.OpenElement(60, "select");
                builder.AddAttribute(61, "value", DisplaySettings?.SortedColumn);
                builder.AddAttribute(62, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnChartSortedColumnChanged));
                builder.AddAttribute(63, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                foreach (string sortColumn in ValidSortColumns)
                {
                    if (sortColumn != "ValueBulletLabel")
                    {
                        builder.OpenElement(64, "option");
                        builder.AddAttribute(65, "value", sortColumn);
                        builder.AddContent(66, sortColumn);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();

                builder.OpenElement(70, "select");
                // IsAsc is lowercased to match the "true" and "false" option values, so the select
                // shows the current direction.
                builder.AddAttribute(71, "value", DisplaySettings?.IsAsc.ToString().ToLower());
                builder.AddAttribute(72, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnChartSortChanged));
                builder.AddAttribute(73, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                builder.OpenElement(74, "option");
                builder.AddAttribute(75, "value", "true");
                builder.AddContent(76, "Ascending");
                builder.CloseElement();
                builder.OpenElement(77, "option");
                builder.AddAttribute(78, "value", "false");
                builder.AddContent(79, "Descending");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildTreeChart(RenderTreeBuilder builder)
    {
        // A missing or empty tree list shows "Invalid Chart" instead of the treemap.
        if (TreeData != null && TreeData.List != null && TreeData.List.Any())
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "id", $"block-display-{ExistingBlock.BlockId}");
            builder.AddAttribute(102, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2");
            builder.OpenComponent<TreemapChart>(103);
            builder.AddComponentParameter(104, "Data", TreeData);
            builder.AddComponentParameter(105, "Height", "700px");
            // The treemap is told which input columns form its two levels and which column holds
            // the value. Its clicks go to OnDataSelected as parent/target pairs.
            builder.AddComponentParameter(106, "CategoryColumnName", Calculator.ColumnName1);
            builder.AddComponentParameter(107, "ChildColumnName", Calculator.ColumnName2);
            builder.AddComponentParameter(108, "ValueColumnName", Calculator.ValueColumnName);
            builder.AddComponentParameter(109, "MaxLevels", MaxLevels);
            builder.AddComponentParameter(110, "BreadcrumbHomeText", Calculator.ColumnName1);
            builder.AddComponentParameter(111, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, OnDataSelected));
            builder.AddComponentParameter(112, "BaseTimeUnit", ChartTimeUnit);
            builder.AddComponentParameter(113, "ChartColors", Colors);
            builder.AddComponentParameter(114, "ResultingTimeUnit", ChartTimeUnit);
            builder.CloseComponent();
            BuildAxisTitle(builder);
            builder.CloseElement();
        }
        else
        {
            BuildInvalidChart(builder);
        }
    }

    /// <summary>
    /// The grid is given NewGridChartData, which carries the hidden-column flags, rather than
    /// ChartData. Its cell selections go to the GridSelectionResult overload of
    /// HandleOnLinkClicked.
    /// </summary>
    private void BuildGrid(RenderTreeBuilder builder)
    {
        if (ChartData != null && ChartData.Columns.Count > 0 && DisplaySettings != null)
        {
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "id", $"block-display-{ExistingBlock.BlockId}");
            builder.AddAttribute(122, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2");
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "tw-pt-4 " + GetGridHeight() + " tw-flex tw-flex-col");
            builder.OpenComponent<SuperDataTableGrid>(125);
            builder.AddComponentParameter(126, "GridData", NewGridChartData);
            builder.AddComponentParameter(127, "EnableSearch", true);
            builder.AddComponentParameter(128, "EnableSort", true);
            builder.AddComponentParameter(129, "EnableFooter", true);
            builder.AddComponentParameter(130, "EnableExport", true);
            builder.AddComponentParameter(131, "SelectionMode", GridSelectionMode.Cell);
            builder.AddComponentParameter(132, "OnDataSelected", EventCallback.Factory.Create<GridSelectionResult>(this, HandleOnLinkClicked));
            builder.CloseComponent();
            BuildAxisTitle(builder);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            BuildInvalidChart(builder);
        }
    }

    private void BuildVerticalGrid(RenderTreeBuilder builder)
    {
        // PivotLayers is set only for multi-column output, so this builder shows "Invalid Chart"
        // when the layers are missing.
        if (PivotLayers != null && PivotLayers.Length != 0 && DisplaySettings != null)
        {
            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "id", $"block-display-{ExistingBlock.BlockId}");
            builder.AddAttribute(142, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2");
            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "tw-w-full " + (IsDisplayingOnDashboard ? "tw-h-full" : "tw-h-96"));
            builder.OpenComponent<ValdetorPivotSummaryGrid>(145);
            builder.AddComponentParameter(146, "PivotLayers", PivotLayers);
            builder.AddComponentParameter(147, "SortedColumn", DisplaySettings.SortedColumn);
            builder.AddComponentParameter(148, "IsAsc", DisplaySettings.IsAsc);
            builder.AddComponentParameter(149, "LinkEnabledLayers", LinkEnabledLayers);
            builder.AddComponentParameter(150, "PivotLayeredRowStyles", PivotLayeredRowStyles);
            builder.AddComponentParameter(151, "OnLinkClicked", EventCallback.Factory.Create<Dictionary<int, PivotLayer>>(this, HandleOnVerticalGridLinkClicked));
            builder.AddComponentParameter(152, "Sorted", EventCallback.Factory.Create<(string sortedColumn, bool isAsc, PivotLayer[] pivotLayer)>(this, HandleOnPivotLayerSorted));
            builder.CloseComponent();
            builder.CloseElement();
            BuildAxisTitle(builder);
            builder.CloseElement();
        }
        else
        {
            BuildInvalidChart(builder);
        }
    }

    /// <summary>
    /// The chart reads fixed "Category" and "Value" columns from the sorted copy of ChartData. Its
    /// bullet text comes from the column named with the bullet suffix.
    /// </summary>
    private void BuildSingleSeriesChart(RenderTreeBuilder builder)
    {
        if (ChartData != null && ChartData.Columns.Count > 0 && DisplaySettings != null)
        {
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "id", $"block-display-{ExistingBlock.BlockId}");
            builder.AddAttribute(162, "class", "tw-h-full tw-w-full tw-flex tw-flex-col");
            builder.OpenComponent<SingleSeriesChart>(163);
            builder.AddComponentParameter(164, "Data", SortedData(ChartData));
            builder.AddComponentParameter(165, "ChartType", ChartType);
            builder.AddComponentParameter(166, "Height", "550px");
            builder.AddComponentParameter(167, "Width", "100%");
            builder.AddComponentParameter(168, "CategoryColumnName", "Category");
            builder.AddComponentParameter(169, "ValueColumnName", "Value");
            builder.AddComponentParameter(170, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, OnDataSelected));
            builder.AddComponentParameter(171, "ValueAxisInversedDirection", DisplaySettings.IsValueAxisInversed);
            builder.AddComponentParameter(172, "BulletSettings", BulletSettings);
            builder.AddComponentParameter(173, "BulletTextColumnNameSuffix", CHART_BULLET_LABEL_COLUMNNAME_SUFFIX);
            builder.AddComponentParameter(174, "AxisMinValue", MinimumValue);
            builder.AddComponentParameter(175, "ChartColors", Colors);
            builder.AddComponentParameter(176, "BaseTimeUnit", ChartTimeUnit);
            builder.AddComponentParameter(177, "ResultingTimeUnit", ChartTimeUnit);
            builder.CloseComponent();
            BuildAxisTitle(builder);
            builder.CloseElement();
        }
        else
        {
            BuildInvalidChart(builder);
        }
    }

    /// <summary>
    /// Renders the axis title under the chart only when one was derived. A null or empty title adds
    /// nothing.
    /// </summary>
    private void BuildAxisTitle(RenderTreeBuilder builder)
    {
        if (!string.IsNullOrEmpty(XAxisTitle))
        {
            builder.OpenElement(180, "p");
            builder.AddAttribute(181, "class", "tw-text-center tw-font-Poppins tw-font-semibold tw-text-lg tw-text-secondary");
            builder.AddContent(182, XAxisTitle);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Uses the same block-display id as the real charts, so the placeholder takes the chart's
    /// place in the page.
    /// </summary>
    private void BuildInvalidChart(RenderTreeBuilder builder)
    {
        builder.OpenElement(190, "div");
        builder.AddAttribute(191, "id", $"block-display-{ExistingBlock.BlockId}");
        builder.AddAttribute(192, "class", "tw-font-Poppins tw-font-medium tw-text-secondary tw-flex tw-items-center tw-justify-center tw-h-48");
        builder.AddContent(193, "Invalid Chart");
        builder.CloseElement();
    }
}
