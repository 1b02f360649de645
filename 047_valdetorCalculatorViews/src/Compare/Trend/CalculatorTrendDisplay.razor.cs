/*
 * Drives a Blazor panel that shows a trend calculator's result, either inside its block or on a
 * dashboard. On first render it pulls the calculator and its output from the existing block, then
 * builds display settings from saved JSON or from defaults. User changes to the display type or
 * format land in the Current* properties. UpdateCurrentDisplaySettings copies those properties
 * into DisplaySettings, sizes the panel and writes the JSON back to the block. A subscription to
 * the block's ExecutedEvent, removed in Dispose, refetches the data after each run. Clicks on
 * values, grid rows or cells publish a ShowDataDialogEvent carrying the matching group's case
 * view.
 */
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculator.Compare;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents;
using valdetor.Super.Components.Grid.SuperDataTable;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Compare.Trend
{
    public partial class CalculatorTrendDisplay
        : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// HandleOnCellClicked compares the clicked column against these two names; clicks in any
        /// other column publish nothing.
        /// </summary>
        private const string Group1ColumnName = "group1";
        private const string Group2ColumnName = "group2";

        /// <summary>
        /// Set only by SetLinkStyle, for a single-value trend that also has multiple items;
        /// otherwise it stays null.
        /// </summary>
        private List<SuperDataTableLinkColumnStyle> ValidLinkColumns { get; set; }

        /// <summary>
        /// Built from the runtime type of the second aggregate value. It stays null for a
        /// multiple-value trend that has no items.
        /// </summary>
        private Dictionary<string, string> ValidDisplayFormats { get; set; }

        /// <summary>
        /// SetData assigns this through an `as` cast, so it is null if the block's calculator is
        /// not a CalculatorTrend.
        /// </summary>
        public CalculatorTrend Calculator { get; set; }

        /// <summary>
        /// Holds the output as assigned from outside the component. SetData fills OutputData, not
        /// this property.
        /// </summary>
        public CalculatorTrendOutput Output { get; set; }

        public bool Ready { get; private set; }

        /// <summary>
        /// SetData assigns this through an `as` cast, so it is null if the block's output is not a
        /// CalculatorTrendOutput.
        /// </summary>
        public CalculatorTrendOutput OutputData { get; private set; }

        /// <summary>
        /// Set as a side effect of GetTrendColor, so it reflects the last value passed to that
        /// method.
        /// </summary>
        public string TrendIcon { get; private set; }

        public CalculatorTrendDisplaySettings DisplaySettings { get; set; }

        /// <summary>
        /// CurrentDisplay, CurrentFormat and CurrentIncreaseGoodFlag are working copies.
        /// UpdateCurrentDisplaySettings writes them into DisplaySettings.
        /// </summary>
        public TrendDisplayType CurrentDisplay { get; private set; }

        public string CurrentFormat { get; private set; }

        public bool CurrentIncreaseGoodFlag { get; private set; }

        protected override void OnInitialized()
        {
            if (ExistingBlock != null)
            {
                try
                {
                    // Subscribing lets a rerun of the block refresh this panel; Dispose removes
                    // the handler again.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                }
                catch (Exception error)
                {
                    RaiseException(error);
                }
            }
        }

        private void OnBlockExecuted(valdetor.Engine.Blocks.BaseBlock block)
        {
            // Refreshes Calculator and OutputData only; display settings are not rebuilt after a
            // run.
            SetData();
        }

        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                // Unsubscribing stops the block from keeping a reference to this component and
                // calling it after disposal.
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
            }
        }

        private string ShowTimespanAggregateDurationType(TrendValues trendValues)
        {
            // Yields the duration-type text only for a single value whose named column in the
            // block's output log is TimeSpan. Every other case returns null.
            if (trendValues.SingleValue != null && Calculator.ValueColumnName != null)
            {
                var valueColumn = ExistingBlock.OutputCaseView.Log.GetColumn(Calculator.ValueColumnName);
                if (valueColumn != null && valueColumn.DataType == valdetor.Engine.Model.TypeEnum.TimeSpan)
                {
                    return $"{Calculator.TimespanAggregateDurationType}";
                }
            }
            return null;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Setup runs once. SetData comes first because SetDisplaySettings reads
            // Calculator.TrendType and OutputData.
            if (firstRender == false)
            {
                return;
            }
            try
            {
                SetData();
                if (IsDisplayingOnDashboard)
                {
                    SetDisplaySettings(FullCalculatorSelector.JsonText);
                }
                else
                {
                    SetDisplaySettings(ExistingBlock?.DisplaySettings);
                }
                // Ready is set only after SetDisplaySettings. The block JSON written during that
                // call is therefore stored but not published.
                Ready = true;

                // The one-millisecond delay yields before the rerender, so markup that depends on
                // Ready picks up the new value.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Sets values needed to initialize the calculator component
        /// </summary>
        public void SetData()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    // If ExistingBlock is not a CalculatorBlock, block is null and the next line
                    // throws. The catch below then routes the error to RaiseException.
                    var block = ExistingBlock as valdetor.Engine.Blocks.CalculatorBlock;
                    Calculator = block.Calculator as valdetor.Engine.FilterAndCalculator.Calculator.Compare.CalculatorTrend;
                    OutputData = block.OutputData as valdetor.Engine.FilterAndCalculator.Calculator.Compare.CalculatorTrendOutput;

                    // Not awaited: the rerender is queued through the dispatcher and SetData
                    // returns before it happens.
                    InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        public void SetDisplaySettings(string jsonDisplaySettings)
        {
            // Requires Calculator and OutputData to be set. The format list follows the runtime
            // type of AggregateValue2; for example, a double value yields the formats
            // GetFormatHelper offers for double.
            switch (Calculator.TrendType)
            {
                case TrendTypeEnum.SingleValue:
                    {
                        // SingleTrendItem is read without a null check.
                        ValidDisplayFormats = GetFormatHelper.GetValidFormats(OutputData.SingleTrendItem.AggregateValue2.GetType());
                        break;
                    }
                case TrendTypeEnum.MultipleValues:
                    {
                        // With no items the previous ValidDisplayFormats is left as it was.
                        if (HasMultipleTrendItems())
                        {
                            ValidDisplayFormats = GetFormatHelper.GetValidFormats(OutputData.MultipleTrendItems.First().AggregateValue2.GetType());
                        }
                        break;
                    }
            }

            if (!string.IsNullOrEmpty(jsonDisplaySettings))
            {
                DisplaySettings = JsonSerializer.Deserialize<CalculatorTrendDisplaySettings>(jsonDisplaySettings);
            }
            else
            {
                // Used when no JSON is supplied: show the Trend view with format F.
                DisplaySettings = new CalculatorTrendDisplaySettings(Calculator.TrendType)
                {
                    DisplayType = TrendDisplayType.Trend,
                    DisplayFormat = $"{EFormatTextFloating.F}"
                };
            }

            CurrentDisplay = DisplaySettings.DisplayType;
            CurrentFormat = DisplaySettings.DisplayFormat;
            CurrentIncreaseGoodFlag = DisplaySettings.IsIncreaseGood;

            // Inside the block view the calculator's own flag wins over the saved one; on a
            // dashboard the saved flag is kept.
            if (!IsDisplayingOnDashboard)
            {
                CurrentIncreaseGoodFlag = Calculator.IsIncreaseGood;
            }

            UpdateCurrentDisplaySettings();
        }

        private void SetLinkStyle()
        {
            // Runs only for a single-value trend that also has multiple items. It needs the first
            // table to have at least two columns, since index 1 becomes the clickable column.
            if (Calculator.TrendType == TrendTypeEnum.SingleValue && HasMultipleTrendItems())
            {
                var table = OutputData.GetFirstTable();

                ValidLinkColumns =
                [
                    new SuperDataTableLinkColumnStyle()
                    {
                        ColumnName = table.Columns[1].ColumnName,
                        StlyeCSS = "tw-underline tw-cursor-pointer"
                    }
                ];
            }
        }

        private void UpdateBlockDisplaySettings()
        {
            try
            {
                if (DisplaySettings != null)
                {
                    // The block stores its settings as serialized JSON. Publishing happens only
                    // once Ready is true, so the initial setup never publishes.
                    string json = JsonSerializer.Serialize(DisplaySettings);
                    ExistingBlock.DisplaySettings = json;
                    if (Ready)
                    {
                        PublishDisplaySettings();
                    }
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private string GetTrendColor(double value)
        {
            // The sign picks the icon, and the flag picks the colour. For example, 5 with
            // increase-not-good gives fa-caret-up and tw-text-danger. Zero, and NaN (both
            // comparisons false), give fa-minus and gray.
            if (value > 0)
            {
                TrendIcon = "fa-caret-up";
                if (!CurrentIncreaseGoodFlag)
                {
                    return "tw-text-danger";
                }
                return "tw-text-green-500";
            }
            else if (value < 0)
            {
                TrendIcon = "fa-caret-down";
                if (!CurrentIncreaseGoodFlag)
                {
                    return "tw-text-green-500";
                }
                return "tw-text-danger";
            }
            TrendIcon = "fa-minus";
            return "tw-text-gray-500";
        }

        private async Task HandleChangeDisplayFormat(ChangeEventArgs args)
        {
            // Ready is cleared with a rerender before the change and set again afterwards, so
            // Ready-dependent markup is redrawn with the new format.
            Ready = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            if (args != null && args.Value != null)
            {
                CurrentFormat = $"{args.Value}";
            }
            else
            {
                // A missing value falls back to format F.
                CurrentFormat = $"{EFormatTextFloating.F}";
            }

            Ready = true;
            UpdateCurrentDisplaySettings();

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleChangeDisplayType(ChangeEventArgs args)
        {
            Ready = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // A null value or an unparseable name selects Grid, unlike the Trend default used in
            // SetDisplaySettings.
            if (args != null && args.Value != null && Enum.TryParse($"{args.Value}", out TrendDisplayType trendDisplayType))
            {
                CurrentDisplay = trendDisplayType;
            }
            else
            {
                CurrentDisplay = TrendDisplayType.Grid;
            }

            Ready = true;
            UpdateCurrentDisplaySettings();

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private void UpdateCurrentDisplaySettings()
        {
            if (DisplaySettings != null)
            {
                DisplaySettings.DisplayType = CurrentDisplay;
                DisplaySettings.DisplayFormat = CurrentFormat;
                DisplaySettings.IsIncreaseGood = CurrentIncreaseGoodFlag;

                var displayType = DisplaySettings.DisplayType;
                // Grid, Trend and TrendLine size the panel 2x1 for a single value and 3x4 for
                // multiple values; any other type gets 6x3. A TrendType that matches neither case
                // leaves the size unchanged.
                if (displayType == TrendDisplayType.Grid || displayType == TrendDisplayType.Trend || displayType == TrendDisplayType.TrendLine)
                {
                    switch (Calculator.TrendType)
                    {
                        case TrendTypeEnum.SingleValue:
                            DisplaySettings.PanelSizeX = 2;
                            DisplaySettings.PanelSizeY = 1;
                            break;

                        case TrendTypeEnum.MultipleValues:
                            DisplaySettings.PanelSizeX = 3;
                            DisplaySettings.PanelSizeY = 4;
                            break;
                    }
                }
                else
                {
                    DisplaySettings.PanelSizeX = 6;
                    DisplaySettings.PanelSizeY = 3;
                }

                UpdateBlockDisplaySettings();
            }
        }

        private void HandleOnSingleDataSelected(Super.Components.Grid.SuperDataTable.GridSelectionResult gridResult)
        {
            if (gridResult != null)
            {
                // The row's Name cell must hold a string, or the cast throws. A name matching
                // neither group publishes nothing but still rerenders.
                var groupName = (string)gridResult.Row["Name"];

                if (groupName == Calculator.TrendGroupName1)
                {
                    SessionBus.Publish(new ShowDataDialogEvent() { CaseView = OutputData.SingleTrendItem.CaseView1, InvestigationId = InvestigationId });
                }
                else if (groupName == Calculator.TrendGroupName2)
                {
                    SessionBus.Publish(new ShowDataDialogEvent() { CaseView = OutputData.SingleTrendItem.CaseView2, InvestigationId = InvestigationId });
                }

                StateHasChanged();
            }
        }

        private void HandleOnValue1Clicked()
        {
            // Opens the first group's case view from the single-value display, titled with that
            // group's name.
            SessionBus.Publish(new ShowDataDialogEvent() { CaseView = OutputData.SingleTrendItem.CaseView1, InvestigationId = InvestigationId, Title = Calculator.TrendGroupName1 });
        }

        private void HandleOnValue2Clicked()
        {
            SessionBus.Publish(new ShowDataDialogEvent() { CaseView = OutputData.SingleTrendItem.CaseView2, InvestigationId = InvestigationId, Title = Calculator.TrendGroupName2 });
        }

        private void HandleOnCellClicked(Super.Components.Grid.CellSelectionResult<TrendValues> selectionResult)
        {
            // RowData supplies the case view for the row that was clicked, so each row opens its
            // own group data.
            if (selectionResult.ColumnName == Group1ColumnName)
            {
                SessionBus.Publish(new ShowDataDialogEvent() { CaseView = selectionResult.RowData.CaseView1, InvestigationId = InvestigationId, Title = Calculator.TrendGroupName1 });
            }
            else if (selectionResult.ColumnName == Group2ColumnName)
            {
                SessionBus.Publish(new ShowDataDialogEvent() { CaseView = selectionResult.RowData.CaseView2, InvestigationId = InvestigationId, Title = Calculator.TrendGroupName2 });
            }
        }

        public List<string> GetDashboardPanelDisplayTypes()
        {
            // Only the Trend view is offered for dashboard panels.
            return
            [
                $"{TrendDisplayType.Trend}"
            ];
        }

        public string GetCurrentDisplaySettings()
        {
            if (DisplaySettings != null)
            {
                return JsonSerializer.Serialize(DisplaySettings);
            }
            // Null signals that no settings have been built yet.
            return null;
        }

        public string GetCurrentDisplayType()
        {
            // Yields an empty string when DisplaySettings is null, because interpolating null
            // gives "".
            return $"{DisplaySettings?.DisplayType}";
        }

        public string GetDisplayWidth()
        {
            // Block view keeps its natural width; a dashboard panel fills its container.
            if (!IsDisplayingOnDashboard)
            {
                return "";
            }
            return "tw-w-full";
        }

        public string GetDisplayHeight()
        {
            if (!IsDisplayingOnDashboard)
            {
                // The dashboard height subtracts 60px from the panel, while the block view uses a
                // fixed 24rem.
                return "height: 24rem";
            }
            return "height: calc(100% - 60px)";
        }

        public string GetGridHeight()
        {
            if (!IsDisplayingOnDashboard)
            {
                return "tw-h-96";
            }
            return "tw-h-full";
        }

        public string GetDisplayType(TrendDisplayType? type)
        {
            if (type != null)
            {
                // Trend and TrendLine both map to "Trend"; null and every other type map to
                // "Grid".
                switch (type.GetValueOrDefault())
                {
                    case TrendDisplayType.Trend:
                    case TrendDisplayType.TrendLine:
                        {
                            return $"{TrendDisplayType.Trend}";
                        }
                }
            }
            return $"{TrendDisplayType.Grid}";
        }

        private bool HasMultipleTrendItems()
        {
            // Guards against both a null list and an empty list.
            return OutputData.MultipleTrendItems != null && OutputData.MultipleTrendItems.Any();
        }

        private List<TrendValues> GetSortedMultiTrendValues()
        {
            // Largest PercentChange first. ToList builds a new list, so the order held in
            // OutputData is left untouched.
            return OutputData.MultipleTrendItems.OrderByDescending(t => t.PercentChange).ToList();
        }

        private string GetFormattedPreviewValue(dynamic value, string formatKey)
        {
            // A null value renders as an empty string.
            if (value == null)
            {
                return string.Empty;
            }

            var valueType = value.GetType();
            // Decimal, double and float are cast so the tenant-aware overloads are chosen. Any
            // other type goes through dynamic dispatch without the tenant id.
            if (valueType == typeof(decimal))
            {
                return GetFormatHelper.GetFormattedValue((decimal)value, formatKey, TenantId);
            }

            if (valueType == typeof(double))
            {
                return GetFormatHelper.GetFormattedValue((double)value, formatKey, TenantId);
            }

            if (valueType == typeof(float))
            {
                return GetFormatHelper.GetFormattedValue((float)value, formatKey, TenantId);
            }

            return GetFormatHelper.GetFormattedValue(value, formatKey);
        }
    }
}
