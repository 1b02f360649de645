/*
 * Renders the first table of a calculator block's output as two four-cell heat maps: one from the
 * row whose "Conformance Issue" flag is false and one from the row where it is true. OnInitialized
 * sets the two colour palettes and subscribes to the block's ExecutedEvent. After the first
 * render, and after each later execution, SetData validates the output, SetCurrentGrid picks the
 * table, and GenerateData builds the items and colours each one through GetHeatStyle and
 * HeatMapColor. Clicking a cell publishes a ShowDataDialogEvent for that cell's case view.
 * Failures are reported through RaiseError or RaiseException instead of propagating to the
 * renderer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Process;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.BlockViews;
using valdetor.Types.Formatters;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using valdetor.SuperCharts;

namespace valdetor.CalculatorViews.Process.ProcessPerformance
{
    public partial class CalculatorProcessPerformanceMatrixDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        internal CalculatorProcessPerformanceMatrixDisplaySettings DisplaySettings { get; private set; }
        private bool IsExportEnabled { get; set; }
        public bool InitalRender { get; set; }
        public bool Refresh { get; private set; }
        /// <summary>
        /// The NoIssues pair colours the conformant row and the Issues pair colours the
        /// non-conformant row; OnInitialized assigns all four.
        /// </summary>
        public string MinColorNoIssues { get; set; }
        public string MaxColorNoIssues { get; set; }
        public string MinColorIssues { get; set; }
        public string MaxColorIssues { get; set; }
        public string DefaultColor { get; set; }
        public DisplayFormat Format { get; set; }

        /// <summary>
        /// Rebuilt from scratch on every GenerateData call, always in the order Fast, Normal, Slow,
        /// Extreme, which is the order the items are added.
        /// </summary>
        public List<CalculatorProcessPerformanceMatrixHeatItem> HeatMapDataNoIssues { get; private set; }
        public List<CalculatorProcessPerformanceMatrixHeatItem> HeatMapDataIssues { get; private set; }
        public IDisplayFormatter DisplayFormatter { get; set; }

        public bool Error { get; private set; }
        public string ErrorMessage { get; private set; }
        public CalculatorProcessPerformanceMatrix ProcessPerformanceMatrixCalculator { get; set; }
        private DataTable CurrentGrid { get; set; }
        private bool ShowCaseRow { get; set; }
        private SuperCaseRow SelectedCaseRow { get; set; }
        private SuperCaseView SelectedCaseView { get; set; }
        public bool ShowPercentage { get; set; }

        /// <summary>
        /// The subscription made here has to be paired with the unsubscription in Dispose, or the
        /// block would keep calling into this component after it is gone.
        /// </summary>
        protected override void OnInitialized()
        {
            DisplaySettings = new CalculatorProcessPerformanceMatrixDisplaySettings();
            IsExportEnabled = true;
            MinColorIssues = "#f87171";
            MaxColorIssues = "#7f1d1d";
            MinColorNoIssues = "#4ade80";
            MaxColorNoIssues = "#14532d";

            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }
        }

        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }

        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
            }
        }

        /// <summary>
        /// Data is loaded only after the first render. The short delay yields once, and the
        /// explicit StateHasChanged then makes the markup render again with the heat map lists
        /// filled in.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    this.SetData();
                    this.InitalRender = true;
                    await Task.Delay(1);
                    await this.InvokeAsync(StateHasChanged);
                }
                catch (Exception error)
                {
                    RaiseException(error);
                }
            }
        }

        private bool IsObjectNull(object item)
        {
            if (item == null)
            {
                return true;
            }
            if (item.GetType() == typeof(System.DBNull))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The checks run in order: OutputData, then Tables, then TableCount. Any failure reports
        /// an error and returns before CurrentGrid is touched, so the previously loaded grid and
        /// heat maps stay as they were.
        /// </summary>
        private void SetData()
        {
            try
            {
                var block = ExistingBlock as CalculatorBlock;
                if (ExistingBlock != null)
                {
                    if (block.OutputData == null)
                    {
                        RaiseError("OutputData cannot be null");
                        return;
                    }
                    if (block.OutputData.Tables == null)
                    {
                        RaiseError(
                            $"{block.GetOperatorTypeName()} OutputData doesn't have a table");
                        return;
                    }

                    if (block.OutputData.TableCount == 0)
                    {
                        RaiseError(
                            $"{block.GetOperatorTypeName()} OutputData doesn't have a table");
                        return;
                    }

                    SetCurrentGrid(block);
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private void SetCurrentGrid(CalculatorBlock block)
        {
            // Only the first table of the output is used. If it is null, GenerateData is skipped
            // and the existing heat map lists are not replaced.
            CurrentGrid = block.OutputData.GetFirstTable();

            // render the table
            if (CurrentGrid != null)
            {
                GenerateData();
            }
        }

        private void HandleOnItemClicked(object caseView)
        {
            try
            {
                // The exact type is compared, so a subclass of SuperCaseView or any other object
                // is ignored and no dialog is opened. The dialog takes its title from the current
                // table's name.
                if (caseView != null && caseView.GetType() == typeof(SuperCaseView))
                {
                    SelectedCaseView = (SuperCaseView) caseView;
                    SessionBus.Publish(
                        new ShowDataDialogEvent()
                        {
                            CaseView = SelectedCaseView, InvestigationId = InvestigationId,
                            Title = CurrentGrid.TableName
                        });
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Reduces the cell value and the group bounds to decimals and clamps the value into the
        /// bounds before interpolating between the two colours. For example, with counts 5, 10, 20
        /// and 40, min is 5 and max is 40, so 20 passes through unchanged. A null or
        /// non-convertible value falls back to DefaultColor.
        /// </summary>
        private string GetHeatStyle(object itemValue, object minValue, object maxValue, string minHeatColor, string maxHeatColor)
        {
            try
            {
                decimal value;
                if (itemValue == null)
                {
                    return DefaultColor;
                }
                switch (itemValue)
                {
                    // Time and date values are compared by their tick counts, so durations can be
                    // coloured on the same decimal scale.
                    case TimeSpan tsValue:
                        value = tsValue.Ticks;
                        break;
                    case DateTime dtValue:
                        value = dtValue.Ticks;
                        break;
                    case DateTimeOffset dtoValue:
                        value = dtoValue.Ticks;
                        break;
                    // This catches every other IConvertible. DBNull implements IConvertible but
                    // throws from ToDecimal, so a DBNull count reaches the catch block and gets
                    // DefaultColor.
                    case IConvertible _ when itemValue is IConvertible convertible:
                        value = convertible.ToDecimal(System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    default:
                        return DefaultColor;
                }

                // A bound that is null or not IConvertible, such as a TimeSpan, widens to the
                // decimal extreme on that side.
                var min = (minValue as IConvertible)?.ToDecimal(System.Globalization.CultureInfo.InvariantCulture) ?? decimal.MinValue;
                var max = (maxValue as IConvertible)?.ToDecimal(System.Globalization.CultureInfo.InvariantCulture) ?? decimal.MaxValue;

                value = Math.Max(min, Math.Min(max, value));
                return HeatMapColor(value, min, max, minHeatColor, maxHeatColor);
            }
            catch (Exception error)
            {
                RaiseException(error);
                return DefaultColor;
            }
        }
        
        /// <summary>
        /// Computes a weighted luminance from the RGB channels; the weights add up to 1. For
        /// example, #808080 gives 128 and counts as light, while #7f7f7f gives 127 and is still
        /// light because the test is strict. A string that cannot be parsed as a colour is treated
        /// as light.
        /// </summary>
        private bool IsDarkHeatStyle(string color)
        {
            try
            {
                var rgb = System.Drawing.ColorTranslator.FromHtml(color);
                var darkness = rgb.R * 0.2126 + rgb.G * 0.7152 + rgb.B * 0.0722;   
                return darkness < 127;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void GenerateData()
        {
            try
            {
                // DefaultColor is filled in here, before any cell is coloured, so GetHeatStyle's
                // fallback is never empty unless a caller has set it to an empty string
                // afterwards.
                if (string.IsNullOrEmpty(DefaultColor))
                {
                    DefaultColor = "#D3D3D3";
                }

                HeatMapDataNoIssues = new List<CalculatorProcessPerformanceMatrixHeatItem>();
                HeatMapDataIssues = new List<CalculatorProcessPerformanceMatrixHeatItem>();
                Format = DisplayFormat.Number;
                // Values are formatted as numbers using the browser's locale taken from
                // ComponentData.
                DisplayFormatter = DisplayFormatterFactory.CreateFormatter(Format, new DisplayFormatterOption()
                {
                    Culture = new System.Globalization.CultureInfo(ComponentData.BrowserLocal)
                });
 
                const string countSuffix = "_Count";
                const string caseViewSuffix = "_CaseView";
                // The table is expected to have a boolean "Conformance Issue" column, and for each
                // of Fast, Normal, Slow and Extreme a percent column with the bare name plus
                // "_Count" and "_CaseView" columns. Field<bool> throws if the flag cell is DBNull.
                var rowNoIssues =
                    CurrentGrid.AsEnumerable().FirstOrDefault(x => x.Field<bool>("Conformance Issue") == false);
                var fastHeatItemNoIssues = new CalculatorProcessPerformanceMatrixHeatItem()
                {
                    Count = rowNoIssues["Fast" + countSuffix], Percent = rowNoIssues["Fast"],
                    CaseView = rowNoIssues["Fast" + caseViewSuffix]
                };
                var normalHeatItemNoIssues = new CalculatorProcessPerformanceMatrixHeatItem()
                {
                    Count = rowNoIssues["Normal" + countSuffix], Percent = rowNoIssues["Normal"],
                    CaseView = rowNoIssues["Normal" + caseViewSuffix]
                };
                var slowHeatItemNoIssues = new CalculatorProcessPerformanceMatrixHeatItem()
                {
                    Count = rowNoIssues["Slow" + countSuffix], Percent = rowNoIssues["Slow"],
                    CaseView = rowNoIssues["Slow" + caseViewSuffix]
                };
                var extremeHeatItemNoIssues = new CalculatorProcessPerformanceMatrixHeatItem()
                {
                    Count = rowNoIssues["Extreme" + countSuffix], Percent = rowNoIssues["Extreme"],
                    CaseView = rowNoIssues["Extreme" + caseViewSuffix]
                };
                HeatMapDataNoIssues.Add(fastHeatItemNoIssues);
                HeatMapDataNoIssues.Add(normalHeatItemNoIssues);
                HeatMapDataNoIssues.Add(slowHeatItemNoIssues);
                HeatMapDataNoIssues.Add(extremeHeatItemNoIssues);

                // Min and max are taken only within this group, so each map is scaled on its own.
                // The same count can get different shades in the two maps.
                var valuesNoIssues = HeatMapDataNoIssues.Select(x => x.Count);
                var maxValueNoIssues = GetMax(valuesNoIssues);
                var minValueNoIssues = GetMin(valuesNoIssues);
                foreach (var item in HeatMapDataNoIssues)
                {
                    item.HeatColor = GetHeatStyle(item.Count, minValueNoIssues, maxValueNoIssues, MinColorNoIssues, MaxColorNoIssues);
                }

                // Built the same way as the conformant row, but from the first row whose flag is
                // true, and scaled with the Issues palette.
                var rowIssues =
                    CurrentGrid.AsEnumerable().FirstOrDefault(x => x.Field<bool>("Conformance Issue") == true);
                var fastHeatItemIssues = new CalculatorProcessPerformanceMatrixHeatItem()
                {
                    Count = rowIssues["Fast" + countSuffix], Percent = rowIssues["Fast"],
                    CaseView = rowIssues["Fast" + caseViewSuffix]
                };
                var normalHeatItemIssues = new CalculatorProcessPerformanceMatrixHeatItem()
                {
                    Count = rowIssues["Normal" + countSuffix], Percent = rowIssues["Normal"],
                    CaseView = rowIssues["Normal" + caseViewSuffix]
                };
                var slowHeatItemIssues = new CalculatorProcessPerformanceMatrixHeatItem()
                {
                    Count = rowIssues["Slow" + countSuffix], Percent = rowIssues["Slow"],
                    CaseView = rowIssues["Slow" + caseViewSuffix]
                };
                var extremeHeatItemIssues = new CalculatorProcessPerformanceMatrixHeatItem()
                {
                    Count = rowIssues["Extreme" + countSuffix], Percent = rowIssues["Extreme"],
                    CaseView = rowIssues["Extreme" + caseViewSuffix]
                };
                HeatMapDataIssues.Add(fastHeatItemIssues);
                HeatMapDataIssues.Add(normalHeatItemIssues);
                HeatMapDataIssues.Add(slowHeatItemIssues);
                HeatMapDataIssues.Add(extremeHeatItemIssues);

                var valuesIssues = HeatMapDataIssues.Select(x => x.Count);
                var maxValueIssues = GetMax(valuesIssues);
                var minValueIssues = GetMin(valuesIssues);
                foreach (var item in HeatMapDataIssues)
                {
                    item.HeatColor = GetHeatStyle(item.Count, minValueIssues, maxValueIssues, MinColorIssues, MaxColorIssues);
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Max and Min over boxed values use the default comparer, so all four counts must be of
        /// one mutually comparable type; otherwise the comparison throws and GenerateData reports
        /// the exception.
        /// </summary>
        private object GetMax(IEnumerable<object> objects)
        {
            return objects.Max();
        }

        private object GetMin(IEnumerable<object> objects)
        {
            return objects.Min();
        }

        /// <summary>
        /// The interpolation itself happens in ColorInterpolator. On failure the exception is
        /// reported and an empty string is returned rather than DefaultColor.
        /// </summary>
        private string HeatMapColor(decimal value, decimal min, decimal max, string minHeatColor, string maxHeatColor)
        {
            try
            {
                return ColorInterpolator.GetColor(value, min, max, minHeatColor, maxHeatColor);
            }
            catch (Exception error)
            {
                RaiseException(error);
                return string.Empty;
            }
        }

        /// <summary>
        /// Null is shown as "N/A". Anything else goes through the number formatter created in
        /// GenerateData.
        /// </summary>
        private string GetFormattedValue(object value)
        {
            if (value == null)
            {
                return "N/A";
            }
            return DisplayFormatter.Format(value);
        }

        /// <summary>
        /// Standalone, the view gets a fixed height of 500px; on a dashboard it fills its
        /// container.
        /// </summary>
        private string GetDisplayStyle()
        {
            if (IsDisplayingOnDashboard == false)
            {
                return "height:500px;";
            }

            return "height:100%";
        }

        /// <summary>
        /// An empty list means the panel offers no alternative display types on a dashboard.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            return new List<string>();
        }

        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returning an empty string means the panel has no settings to save with the dashboard.
        /// </summary>
        public string GetCurrentDisplaySettings()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// A fresh instance is created in OnInitialized for each component.
    /// </summary>
    public class CalculatorProcessPerformanceMatrixDisplaySettings
    {
        public string ValueColumnName { get; set; }
    }
}
