/*
 * Renders a chair-usage panel for a calculator block, either inside the block view or on a
 * dashboard. The panel shows a loading indicator, a toolbar, a chart or grid, and a summary of
 * times, utilization and visit counts. SetData is the single loading path: it resolves the block
 * and its CalculatorChairUsage and loads the display settings. On a dashboard it then recalculates
 * a private copy of the calculator against the parent block's case view; otherwise it takes the
 * block's stored output. Toolbar handlers change day, zone or display type: on a dashboard they
 * rerun SetData, otherwise they update the block's calculator and settings, re-execute the block
 * and leave reloading to the ExecutedEvent handler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using valdetor.AMCharts.Components;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage;
using valdetor.Engine.Model.Super;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Types;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Super.Components.Status;
using valdetor.SuperCharts;

namespace valdetor.CalculatorViews.Hospital.ChairUsage
{
    /// <summary>
    /// Calculator Chair Usage Display.
    /// </summary>
    /// <seealso cref="ValdetorViewBase" />
    /// <seealso cref="ICalculatorDashboardPanel" />
    public class CalculatorChairUsageDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// Multi-series multi-type chart.
        /// </summary>
        public ValdetorMultiSeriesMultiTypeChart MultiChart { get; set; }

        /// <summary>
        /// List of valid zone names.
        /// </summary>
        public List<string> ValidZones { get; private set; } = new List<string>();

        /// <summary>
        /// Block
        /// </summary>
        private CalculatorBlock Block { get; set; }

        /// <summary>
        /// Chart type combobox types
        /// </summary>
        public List<CalculatorChairUsageDisplayType> ValidDisplayTypes { get; private set; }

        /// <summary>
        /// Chart data
        /// </summary>
        public DataTable ChartData { get; private set; }

        /// <summary>
        /// Gets the output data.
        /// </summary>
        /// <value>
        /// The output data.
        /// </value>
        public CalculatorChairUsageOutput OutputData { get; private set; }

        /// <summary>
        /// Column name for Category Axis
        /// </summary>
        public string CategoryColumnName { get; private set; }

        /// <summary>
        /// Two axis column names and chart type
        /// </summary>
        public Dictionary<string, ValdetorChartType> AxisTwoColumns { get; private set; } = new Dictionary<string, ValdetorChartType>();

        /// <summary>
        /// Calculator
        /// </summary>
        public CalculatorChairUsage Calculator { get; private set; }

        /// <summary>
        /// Grid loading flag
        /// </summary>
        public bool Loading { get; private set; }

        /// <summary>
        /// Flag when view is ready
        /// </summary>
        public bool Ready { get; private set; } = false;

        /// <summary>
        /// Display Settings
        /// </summary>
        public CalculatorChairUsageDisplaySettings DisplaySettings { get; private set; } = new CalculatorChairUsageDisplaySettings();

        /// <summary>
        /// Selected Case Row for display.
        /// </summary>
        public SuperCaseRow SelectedCaseRow { get; private set; }

        /// <summary>
        /// Show the case row dialgoue
        /// </summary>
        public bool ShowCaseRow { get; private set; }

        /// <summary>
        /// Selected Case View for display.
        /// </summary>
        public SuperCaseView SelectedCaseView { get; private set; }

        /// <summary>
        /// Called when initialized.
        /// </summary>
        protected override void OnInitialized()
        {
            // When no block is set at initialization, nothing is subscribed, and Dispose skips the
            // detach for the same reason.
            if (ExistingBlock != null)
            {
                // Every block execution reloads the view. The handler is attached once and
                // detached at Dispose.
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }
        }

        /// <summary>
        /// Handler for the block's ExecutedEvent. It ignores the block argument and reloads from
        /// the view's own ExistingBlock, so after a block-view day or zone change the block's fresh
        /// OutputData is picked up here.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }

        /// <summary>
        /// Detaches from the same ExistingBlock that was checked at initialization, so the block's
        /// event no longer holds a reference to this component.
        /// </summary>
        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
            }
        }

        /// <summary>
        /// Called when [after render asynchronous].
        /// </summary>
        /// <param name="firstRender">if set to <c>true</c> [first render].</param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading starts only on the first render; later renders reuse the loaded data until a
            // handler or the executed event calls SetData again.
            if (firstRender)
            {
                // SetData is async void, so it runs synchronously only up to its first await and
                // then returns. Ready is therefore set while the load is still in progress, and
                // from then on UpdateBlockDisplaySettings also publishes changes.
                SetData();
                Ready = true;

                // We wait briefly before we refresh the view. This ensures a proper width for the chart
                // on the first view.
                await Task.Delay(1);
                await InvokeAsync(() => StateHasChanged());
            }
        }

        /// <summary>
        /// Sets the data.
        /// </summary>
        public async void SetData()
        {
            // There is a problem with the refresh and rendering of the chart. We set this timeout which runs after the initial render.
            try
            {
                // Loading makes BuildRenderTree draw only the loading placeholder and return
                // early, hiding the toolbar, chart and summary while the data is rebuilt.
                Loading = true;
                await Task.Delay(1);

                // trigger a render of the Wait text
                await InvokeAsync(() => StateHasChanged());

                // The display-type dropdown lists every value of the enum, rebuilt on each load.
                ValidDisplayTypes = Enum.GetValues<CalculatorChairUsageDisplayType>().ToList();

                // Cleared before loading so that if a later step throws or yields no rows, the
                // chart area shows No Data instead of stale rows.
                ChartData = null;

                // Colors comes from the base view; it is created here when unset so the list check
                // below can run.
                if (Colors == null)
                    Colors = new Colors();

                // With fewer than three colors the list is replaced wholesale by the theme
                // defaults, because the next line writes index 2. A list of three or more is kept
                // as given, and only its index 2 changes.
                if (Colors.List == null || Colors.List.Count < 3)
                {
                    var completeListOfDefaultData = Studio.ApplicationThemeManager.ApplicationTheme.GetDefaultChartColors();
                    Colors.List = new List<string>(completeListOfDefaultData.Count);
                    Colors.List.AddRange(completeListOfDefaultData);
                }

                // The third chart color is overwritten with a fixed value, whatever list was
                // supplied.
                Colors.List[2] = "#2d2d2d";

                // Each check throws ArgumentNullException into the catch below, which reports it
                // through RaiseException. Because of the as-casts, a block or calculator of
                // another type fails the same way as a missing one.
                ArgumentNullException.ThrowIfNull(ExistingBlock, "ExistingBlock");
                Block = ExistingBlock as CalculatorBlock;
                ArgumentNullException.ThrowIfNull(Block, "Block");
                Calculator = Block.Calculator as CalculatorChairUsage;
                ArgumentNullException.ThrowIfNull(Calculator, "Calculator");

                // Zones are refreshed only when both an output case view and a zone column exist.
                // Otherwise ValidZones keeps its previous contents, which start as an empty list.
                if (Block.OutputCaseView != null)
                {
                    if (!string.IsNullOrWhiteSpace(Calculator.ZoneColumnName))
                    {
                        // The collection expression copies the names returned for the zone column
                        // into a new list for the Zone dropdown.
                        ValidZones = [.. CalculatorChairUsage.GetValidZoneNames(Block.OutputCaseView, Calculator.ZoneColumnName)];
                    }
                }

                // Must run after Calculator is resolved, because LoadDisplaySettings falls back to
                // the calculator's SelectedDay and SelectedZone.
                LoadDisplaySettings();

                // Only recalculate the chart if displaying on dashboard, otherwise we can retrieve the output from the block
                if (IsDisplayingOnDashboard)
                {
                    // A fresh calculator is built from the block's configuration, so the dashboard
                    // can show a different day or zone without changing the block's own
                    // calculator. Day and zone come from the display settings when set, else from
                    // the block calculator. For example, a dashboard set to the day after the
                    // block's SelectedDay calculates that later day here, while the block keeps
                    // its own SelectedDay.
                    var innerCalculator = new CalculatorChairUsage()
                    {
                        FilterList = Calculator.FilterList,
                        FilterListSettings = Calculator.FilterListSettings,
                        CapacityGroups = Calculator.CapacityGroups,
                        AppointmentDateTimeColumnName = Calculator.AppointmentDateTimeColumnName,
                        BinSize = Calculator.BinSize,
                        DemoMode = Calculator.DemoMode,
                        ScheduledTimeColumnName = Calculator.ScheduledTimeColumnName,
                        ScheduledTimeDataType = Calculator.ScheduledTimeDataType,
                        SelectedDay = DisplaySettings.SelectedDay ?? Calculator.SelectedDay,
                        SelectedZone = string.IsNullOrWhiteSpace(DisplaySettings.Zone) ? Calculator.SelectedZone : DisplaySettings.Zone,
                        TreatmentStartDateTimeColumnName = Calculator.TreatmentStartDateTimeColumnName,
                        TreatmentEndDateTimeColumnName = Calculator.TreatmentEndDateTimeColumnName,
                        ZoneColumnName = Calculator.ZoneColumnName,
                    };

                    // The dashboard calculation needs the parent block's case view as input;
                    // without one there is nothing to compute, and the panel shows No Data with no
                    // summary.
                    if (ExistingBlock?.ParentBlock?.OutputCaseView != null)
                    {
                        OutputData = innerCalculator.Calculate(ExistingBlock.ParentBlock.OutputCaseView);
                    }
                    else
                    {
                        OutputData = null;
                    }
                }
                else
                {
                    // Outside the dashboard the block's last computed output is reused; output of
                    // any other type becomes null.
                    var output = Block?.OutputData as CalculatorChairUsageOutput;

                    if (output != null)
                    {
                        OutputData = output;
                    }
                    else
                    {
                        OutputData = null;
                    }
                }

                if (OutputData != null)
                {
                    // Only the first table of the output feeds the chart and grid. A table with
                    // zero rows is treated like no table, so the chart area shows No Data.
                    ChartData = OutputData.GetFirstTable();

                    if (ChartData != null && ChartData.Rows.Count < 1)
                        ChartData = null;
                }

                // The chart is told to use a Time column for categories and to plot Scheduled,
                // Actual and Capacity on the second axis, as a line, variable columns and an
                // assistant line respectively.
                CategoryColumnName = "Time";
                AxisTwoColumns = new Dictionary<string, ValdetorChartType>()
                {
                    { "Scheduled", ValdetorChartType.Line },
                    { "Actual", ValdetorChartType.VariableColumn },
                    { "Capacity", ValdetorChartType.AssistantLine },
                };

                // Clearing Loading before the re-render lets BuildRenderTree draw the toolbar,
                // chart area and summary.
                Loading = false;

                // Sleep before refresh the chart - we sometimes see an error that the chart was rendered without goaxes div being present, let's try to 
                // help it and sleep slightly
                await Task.Delay(1);

                await InvokeAsync(() => StateHasChanged());
            }
            catch (Exception ex)
            {
                // The error is reported and Loading is still cleared, so the panel leaves the
                // loading state instead of staying on the placeholder.
                RaiseException(ex);
                Loading = false;

                // Sleep before refresh the chart - we sometimes see an error that the chart was rendered without goaxes div being present, let's try to 
                // help it and sleep slightly
                await Task.Delay(1);
                await InvokeAsync(() => StateHasChanged());
            }
        }

        /// <summary>
        /// Gets the height of the chart.
        /// </summary>
        /// <returns></returns>
        private string GetChartHeight()
        {
            // The height applies only to the loading placeholder: block views get a fixed height,
            // while dashboard panels fill their container.
            if (!IsDisplayingOnDashboard)
            {
                return "550px";
            }
            else
            {
                return "100%";
            }
        }

        /// <summary>
        /// Gets the time in Hours:Minutes format.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        private static string GetTimeFormatted(TimeSpan time)
        {
            // Only the hour and minute components are used, and hours are not padded. For example,
            // 9 h 5 min gives 9:05, and 1 day 2 h 30 min gives 2:30 because the days are dropped.
            return $"{time.Hours}:{time.Minutes:D2}";
        }

        /// <summary>
        /// Sets the next day.
        /// </summary>
        private void SetNextDay()
        {
            // With no day selected, the step starts from the current UTC date-time, so the result
            // keeps the current time of day. A selected day of the 10th becomes the 11th.
            DisplaySettings.SelectedDay = (DisplaySettings.SelectedDay ?? DateTime.UtcNow).AddDays(1);

            // Called before the dashboard check; UpdateBlockDisplaySettings does nothing on a
            // dashboard, so the effect matches SetPreviousDay.
            UpdateBlockDisplaySettings();

            if (IsDisplayingOnDashboard)
            {
                SetData();
            }
            else
            {
                // Outside the dashboard the block's own calculator takes the new day. The block is
                // re-executed only when its parent has a case view to calculate from, and SetData
                // is left to OnBlockExecuted.
                Calculator.SelectedDay = DisplaySettings.SelectedDay.Value;

                if (Block != null)
                {
                    if (Block?.ParentBlock?.OutputCaseView != null)
                    {
                        Block.Execute(Guid.NewGuid());
                    }
                }
            }
        }

        /// <summary>
        /// Sets the previous day.
        /// </summary>
        private void SetPreviousDay()
        {
            // Mirrors SetNextDay with a step of minus one day, using the same UTC fallback when no
            // day is selected.
            DisplaySettings.SelectedDay = (DisplaySettings.SelectedDay ?? DateTime.UtcNow).AddDays(-1);

            if (IsDisplayingOnDashboard)
            {
                SetData();
            }
            else
            {
                // Here the calculator is updated before the settings are saved. The saved JSON
                // holds only the display settings, so the order does not change what is stored.
                Calculator.SelectedDay = DisplaySettings.SelectedDay.Value;
                UpdateBlockDisplaySettings();
                
                if (Block != null)
                {
                    if (Block?.ParentBlock?.OutputCaseView != null)
                    {
                        Block.Execute(Guid.NewGuid());
                    }
                }
            }
        }

        /// <summary>
        /// Sets the date.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        private void SetDate(DateTime dateTime)
        {
            // The picked value replaces the selected day directly; no time of day is stripped or
            // added.
            DisplaySettings.SelectedDay = dateTime;

            if (IsDisplayingOnDashboard)
            {
                SetData();
            }
            else
            {
                Calculator.SelectedDay = DisplaySettings.SelectedDay.Value;
                UpdateBlockDisplaySettings();
                
                if (Block != null)
                {
                    if (Block?.ParentBlock?.OutputCaseView != null)
                    {
                        Block.Execute(Guid.NewGuid());
                    }
                }
            }
        }

        /// <summary>
        /// Sets the type of the chart.
        /// </summary>
        /// <param name="displayType">Display of display</param>
        private void SetChartType(CalculatorChairUsageDisplayType displayType)
        {
            // A display-type change needs no recalculation by the block. Outside the dashboard the
            // setting is saved and SetData rereads the block's existing output; on a dashboard,
            // SetData recalculates with the unchanged day and zone.
            DisplaySettings.DisplayType = displayType;

            if (!IsDisplayingOnDashboard)
            {
                UpdateBlockDisplaySettings();
            }

            SetData();
        }

        /// <summary>
        /// Sets the zone.
        /// </summary>
        /// <param name="zoneName">Name of the zone.</param>
        private void SetZone(string zoneName)
        {
            // SetZone is wired only to the zone dropdown, which is rendered outside the dashboard.
            // On a dashboard the zone would only be held in DisplaySettings and fed to the inner
            // calculator by SetData.
            DisplaySettings.Zone = zoneName;

            if (IsDisplayingOnDashboard)
            {
                SetData();
            }
            else
            {
                Calculator.SelectedZone = DisplaySettings.Zone;
                UpdateBlockDisplaySettings();
                
                if (Block != null)
                {
                    if (Block?.ParentBlock?.OutputCaseView != null)
                    {
                        Block.Execute(Guid.NewGuid());
                    }
                }
            }
        }

        /// <summary>
        /// Gets the dashboard panel display types.
        /// </summary>
        /// <returns></returns>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            // The panel offers no named display types to the dashboard; its display type travels
            // inside the settings JSON instead.
            return new List<string>();
        }

        /// <summary>
        /// Gets the type of the current display.
        /// </summary>
        /// <returns></returns>
        public string GetCurrentDisplayType()
        {
            // Returns an empty string, consistent with the empty display-type list above.
            return string.Empty;
        }

        /// <summary>
        /// Gets the display settings json data.
        /// </summary>
        /// <returns></returns>
        public string GetCurrentDisplaySettings()
        {
            if (DisplaySettings != null)
            {
                // The serialized settings include the selected day, zone and display type, the
                // same type that LoadDisplaySettings deserializes.
                return JsonSerializer.Serialize<CalculatorChairUsageDisplaySettings>(DisplaySettings);
            }

            return string.Empty;
        }

        /// <summary>
        /// Loads the display settings.
        /// </summary>
        private void LoadDisplaySettings()
        {
            string json = default;

            // On a dashboard, settings that already carry a day are kept as they are, and the zone
            // fallback at the end is skipped too. Otherwise the dashboard selector's JSON text is
            // read.
            if (IsDisplayingOnDashboard)
            {
                // If the DisplaySettings.SelectedDay has a value we already set it from the dashboard component.
                if (DisplaySettings.SelectedDay.HasValue)
                {
                    return;
                }

                json = FullCalculatorSelector.JsonText;
            }
            else
            {
                // Outside the dashboard the settings persisted on the block are used, the same
                // JSON that UpdateBlockDisplaySettings writes.
                json = ExistingBlock.DisplaySettings;
            }

            if (!string.IsNullOrWhiteSpace(json))
            {
                // The JSON literal null deserializes to null and falls back to defaults. Malformed
                // JSON throws a JsonException that propagates to the catch in SetData.
                var ret = JsonSerializer.Deserialize<CalculatorChairUsageDisplaySettings>(json);

                if (ret != null)
                {
                    DisplaySettings = ret;
                }
                else
                {
                    DisplaySettings = new CalculatorChairUsageDisplaySettings();
                }
            }
            else
            {
                DisplaySettings = new CalculatorChairUsageDisplaySettings();
            }

            // Missing fields fall back to the calculator: settings without a day take
            // Calculator.SelectedDay, and a blank zone takes Calculator.SelectedZone. Saved values
            // always win over the calculator's.
            if (!DisplaySettings.SelectedDay.HasValue)
            {
                DisplaySettings.SelectedDay = Calculator.SelectedDay;
            }

            if (string.IsNullOrWhiteSpace(DisplaySettings.Zone))
            {
                DisplaySettings.Zone = Calculator.SelectedZone;
            }
        }

        /// <summary>
        /// Updates the block display settings.
        /// </summary>
        private void UpdateBlockDisplaySettings()
        {
            try
            {
                // Only block views persist settings. The JSON is written to the block on every
                // change, but publishing waits until Ready, which is set once the first render has
                // started loading.
                if (!IsDisplayingOnDashboard && DisplaySettings != null)
                {
                    var json = JsonSerializer.Serialize<CalculatorChairUsageDisplaySettings>(DisplaySettings);
                    ExistingBlock.DisplaySettings = json;

                    if (Ready)
                    {
                        PublishDisplaySettings();
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Handles a grid cell click. A CaseRow column takes precedence: its value opens the
        /// case-row dialog, and a null value keeps the dialog closed. Otherwise a CaseView column's
        /// value is sent on the session bus as a data dialog titled with the table name. Both
        /// columns are hidden in the grid, so they carry only the payload for these clicks.
        /// </summary>
        private void HandleOnLinkClicked(GridSelectionResult selectionResult)
        {
            try
            {
                if (ChartData != null && selectionResult.Row != null && selectionResult.Column != null)
                {
                    if (ChartData.Columns.Contains("CaseRow"))
                    {
                        SelectedCaseRow = selectionResult.Row.Field<SuperCaseRow>("CaseRow");

                        // Show the case row dialogue
                        ShowCaseRow = SelectedCaseRow != null;
                    }
                    else if (ChartData.Columns.Contains("CaseView"))
                    {
                        SelectedCaseView = selectionResult.Row.Field<SuperCaseView>("CaseView");

                        // Show the case view dialogue
                        SessionBus.Publish(new valdetor.Shared.Events.ShowDataDialogEvent() { CaseView = SelectedCaseView, InvestigationId = InvestigationId, Title = ChartData.TableName });
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Builds the view.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a block nothing is rendered at all, which matches SetData throwing for a
            // missing block.
            if (ExistingBlock == null)
            {
                return;
            }

            if (!IsDisplayingOnDashboard)
            {
                builder.OpenComponent<BlockDescription>(0);
                builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
                builder.CloseComponent();
            }

            // While loading, only the placeholder is rendered, sized by GetChartHeight. The method
            // then returns before the toolbar, chart and summary.
            if (Loading)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-w-full tw-flex tw-items-center tw-justify-center");
                builder.AddAttribute(4, "style", $"height:{GetChartHeight()};");
                builder.OpenComponent<SuperLoadingComponent>(5);
                builder.AddComponentParameter(6, "Text", "Loading...");
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex-1 tw-p-4 " + (IsDisplayingOnDashboard ? "tw-overflow-hidden" : ""));
            // A new Guid is generated on every render, so this id differs from one render to the
            // next.
            builder.AddAttribute(12, "id", $"block-display-{Guid.NewGuid()}");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-3 tw-overflow-hidden");

            // The call order fixes the vertical order of the three sections in the column layout.
            BuildToolbar(builder);
            BuildChartArea(builder);
            BuildSummary(builder);

            // A zero-height spacer closes the column after the summary.
            builder.AddMarkupContent(400, "<div class=\"tw-h-0\">&nbsp;</div>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the zone, display type and date selectors.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        private void BuildToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "tw-text-sm tw-text-bodytext tw-font-medium tw-flex tw-space-x-3 tw-justify-between tw-items-center tw-px-4");

            // Block views get an editable zone dropdown; dashboards show the zone as read-only
            // text. On a dashboard the zone therefore comes only from the loaded settings or the
            // calculator.
            if (!IsDisplayingOnDashboard)
            {
                builder.OpenComponent<ValdetorDropdownTextSingle>(102);
                builder.AddComponentParameter(103, "LabelText", "Zone");
                builder.AddComponentParameter(104, "Items", ValidZones);
                builder.AddComponentParameter(105, "SelectedItem", DisplaySettings.Zone);
                builder.AddComponentParameter(106, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, SetZone));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "tw-flex tw-flex-col tw-space-y-2");
                builder.AddMarkupContent(109, "<div>Zone</div>");
                builder.OpenElement(110, "div");
                builder.AddContent(111, DisplaySettings.Zone);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-3");

            // The display-type dropdown appears only outside the dashboard; a dashboard keeps the
            // type from its loaded settings.
            if (!IsDisplayingOnDashboard)
            {
                builder.OpenComponent<ValdetorDropdownEnumSingle<CalculatorChairUsageDisplayType>>(114);
                builder.AddComponentParameter(115, "LabelText", "Display");
                builder.AddComponentParameter(116, "Items", ValidDisplayTypes);
                builder.AddComponentParameter(117, "SelectedItem", DisplaySettings.DisplayType);
                builder.AddComponentParameter(118, "OnSelectedItemChanged", EventCallback.Factory.Create<CalculatorChairUsageDisplayType>(this, SetChartType));
                builder.CloseComponent();
            }

            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "tw-flex tw-space-x-2 tw-items-end");

            // The day arrows and date picker are rendered in both modes, so a dashboard panel can
            // still change its day through SetData.
            BuildDayArrow(builder, SetPreviousDay, "Previous Day", "M15.75 19.5 8.25 12l7.5-7.5");

            builder.OpenComponent<ValdetorSimpleInputDate>(130);
            builder.AddComponentParameter(131, "LabelText", "Date");
            // Shows the same UTC fallback the arrow handlers use when no day is selected.
            builder.AddComponentParameter(132, "Value", DisplaySettings.SelectedDay ?? DateTime.UtcNow);
            builder.AddComponentParameter(133, "OnValueChanged", EventCallback.Factory.Create<DateTime>(this, SetDate));
            builder.CloseComponent();

            BuildDayArrow(builder, SetNextDay, "Next Day", "m8.25 4.5 7.5 7.5-7.5 7.5");

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds an arrow icon that moves the selected day.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        /// <param name="onClick">The click action.</param>
        /// <param name="title">The icon title.</param>
        /// <param name="path">The svg path.</param>
        private void BuildDayArrow(RenderTreeBuilder builder, Action onClick, string title, string path)
        {
            builder.OpenElement(140, "svg");
            // The callback is created with this component as receiver, so Blazor re-renders the
            // component after the Action runs.
            builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(142, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(143, "fill", "none");
            builder.AddAttribute(144, "viewBox", "0 0 24 24");
            builder.AddAttribute(145, "stroke-width", "1.5");
            builder.AddAttribute(146, "stroke", "currentColor");
            builder.AddAttribute(147, "class", "tw-w-6 tw-h-6 tw-mb-2 tw-cursor-pointer hover:tw-text-headertext-hover");
            builder.AddMarkupContent(148, $"<title>{title}</title><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"{path}\"></path>");
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the chart or grid.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        private void BuildChartArea(RenderTreeBuilder builder)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "tw-w-full " + (IsDisplayingOnDashboard ? "tw-h-full tw-flex-1 tw-overflow-hidden" : "tw-h-96"));

            // ChartData is null both when no output exists and when the first table has no rows.
            if (ChartData == null)
            {
                builder.AddMarkupContent(202, "<div class=\"tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center\">No Data</div>");
            }
            else if (DisplaySettings.DisplayType == CalculatorChairUsageDisplayType.Chart)
            {
                builder.OpenComponent<ValdetorMultiSeriesMultiTypeChart>(210);
                builder.AddComponentParameter(211, "Data", ChartData);
                builder.AddComponentParameter(212, "CategoryAxisLabelMaxWidth", (int?)3);
                builder.AddComponentParameter(213, "CategoryColumnName", CategoryColumnName);
                builder.AddComponentParameter(214, "AxisTwoColumnNamesAndType", AxisTwoColumns);
                builder.AddComponentParameter(215, "CategoryAxisTitle", "Time Of Day");
                builder.AddComponentParameter(216, "SecondaryAxisTitle", "Number Of Chairs");
                builder.AddComponentParameter(217, "CategoryAxisRotation", (int?)-90);
                builder.AddComponentParameter(218, "ShowLegend", true);
                builder.AddComponentParameter(219, "Height", "100%");
                builder.AddComponentParameter(220, "Width", "100%");
                builder.AddComponentParameter(221, "ChartColors", Colors);
                // The secondary axis values are formatted as whole numbers of chairs.
                builder.AddComponentParameter(222, "AxisTwoNumberFormat", "#.");
                // MultiChart receives the rendered chart instance through this reference capture;
                // it stays unset while the grid or No Data is shown.
                builder.AddComponentReferenceCapture(223, value => MultiChart = (ValdetorMultiSeriesMultiTypeChart)value);
                builder.CloseComponent();
            }
            else if (DisplaySettings.DisplayType == CalculatorChairUsageDisplayType.Grid)
            {
                builder.OpenComponent<SuperDataTableGrid>(230);
                builder.AddComponentParameter(231, "GridData", ChartData);
                builder.AddComponentParameter(232, "EnableSearch", true);
                builder.AddComponentParameter(233, "EnableSort", true);
                builder.AddComponentParameter(234, "EnableFooter", true);
                builder.AddComponentParameter(235, "EnableExport", true);
                // Both capitalizations of the case columns are hidden, but the columns stay in the
                // row data that HandleOnLinkClicked reads.
                builder.AddComponentParameter(236, "HiddenColumns", new List<string>() { "Caseview", "CaseView", "caserow", "CaseRow" });
                // Cell selection passes the clicked row and column, and HandleOnLinkClicked needs
                // both to be non-null before it acts.
                builder.AddComponentParameter(237, "SelectionMode", GridSelectionMode.Cell);
                builder.AddComponentParameter(238, "OnDataSelected", EventCallback.Factory.Create<GridSelectionResult>(this, HandleOnLinkClicked));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Builds the time, utilization and visit count summary.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        private void BuildSummary(RenderTreeBuilder builder)
        {
            // The summary depends only on OutputData, so it still appears when the chart area
            // shows No Data because the first table was empty.
            if (OutputData == null)
            {
                return;
            }

            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "class", "tw-text-sm tw-text-bodytext tw-font-medium tw-flex tw-space-x-3 tw-justify-between tw-items-center tw-px-4 tw-py-2 tw-rounded-xl  tw-bg-containerwrapper-alternate");

            BuildSummaryColumn(builder, "Start Time: ", GetTimeFormatted(OutputData.StartTime), "End Time: ", GetTimeFormatted(OutputData.EndTime));
            // The P format multiplies by 100 and applies the current culture's percent pattern, so
            // 0.85 shows as 85.00 with a percent sign under the usual two decimals.
            BuildSummaryColumn(builder, "Schedule utilization: ", $"{OutputData.ScheduledUtilization:P}", "Actual utilization: ", $"{OutputData.ActualUtilization:P}");
            BuildSummaryColumn(builder, "Scheduled visit count: ", OutputData.ScheduledVisitCount.ToString(), "Completed visit count: ", OutputData.ActualVisitCount.ToString());

            builder.CloseElement();
        }

        /// <summary>
        /// Builds one column of the summary with two labelled values.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        /// <param name="firstLabel">The first label.</param>
        /// <param name="firstValue">The first value.</param>
        /// <param name="secondLabel">The second label.</param>
        /// <param name="secondValue">The second value.</param>
        private static void BuildSummaryColumn(RenderTreeBuilder builder, string firstLabel, string firstValue, string secondLabel, string secondValue)
        {
            // Each column stacks two label-value lines. Label and value are added as separate text
            // nodes, so each label carries its own trailing space.
            builder.OpenElement(310, "div");
            builder.AddAttribute(311, "class", "tw-flex tw-flex-col tw-space-y-1 tw-px-2");

            builder.OpenElement(312, "div");
            builder.AddContent(313, firstLabel);
            builder.AddContent(314, firstValue);
            builder.CloseElement();

            builder.OpenElement(315, "div");
            builder.AddContent(316, secondLabel);
            builder.AddContent(317, secondValue);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
