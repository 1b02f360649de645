/*
 * Renders a DataTable as a heat-map grid: X names pick data columns, Y names are matched against
 * the string value in FirstColumnName to pick rows, and each crossing becomes a cell. Data is
 * built only after the first render. GenerateData validates the parameters, builds one item per
 * X×Y pair, and converts the smallest and largest cell values to decimal bounds. It then colours
 * each cell by interpolating between MinColor and MaxColor. Formatted min/max labels, the axis
 * label style and the hovered item's percentage are derived from the finished list and the bounds,
 * so they must be computed after GenerateData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.AMCharts.Components;
using valdetor.Types.Formatters;
using valdetor.Super.Components;

namespace valdetor.SuperCharts
{
    public partial class ValdetorHeatMap : ComponentBase
    {
        #region Parameters
        /// <summary>
        /// Exceptions caught inside data building, colouring and value lookup are reported here and
        /// not rethrown; the failing cell falls back to null or DefaultColor.
        /// </summary>
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        [Parameter]
        public EventCallback<ValdetorHeatMapItem> OnItemClicked { get; set; }

        [Parameter]
        public DataTable Data { get; set; }

        /// <summary>
        /// Column whose string value identifies each row; every Y axis name is compared against it,
        /// and the first equal row wins.
        /// </summary>
        [Parameter]
        public string FirstColumnName { get; set; }

        /// <summary>
        /// Suffix appended to an X column name to read the secondary value, so X "Jan" with suffix
        /// "Prev" reads column "JanPrev"; null or empty means no secondary values.
        /// </summary>
        [Parameter]
        public string SecondaryValueColumnPostFix { get; set; }

        [Parameter]
        public List<string> XAxisColumnNames { get; set; }

        [Parameter]
        public List<string> YAxisColumnNames { get; set; }

        /// <summary>
        /// Null lets GenerateData decide from the X column count; an explicit true or false is kept
        /// as given.
        /// </summary>
        [Parameter]
        public bool? DisableLables { get; set; } = null;

        [Parameter]
        public bool DisableLegend { get; set; } = false;

        /// <summary>
        /// Threshold for automatic label hiding, default 12: 13 X columns hide labels, 12 keep
        /// them.
        /// </summary>
        [Parameter]
        public int? MinimumColumnsBeforeHide { get; set; }

        /// <summary>
        /// Threshold for rotated X labels, default 8: with 9 or more X columns the vertical style
        /// is used.
        /// </summary>
        [Parameter]
        public int? MinimumColumnsBeforeRotate { get; set; }

        [Parameter]
        public DisplayFormat? ValueDisplayFormat { get; set; }

        [Parameter]
        public string MinColor { get; set; } = "#fffa76";

        [Parameter]
        public string MaxColor { get; set; } = "#fe141a";

        [Parameter]
        public string DefaultColor { get; set; } = "#D3D3D3";

        /// <summary>
        /// More X columns than this, default 50, sets Disabled and skips building any cells.
        /// </summary>
        [Parameter]
        public int DisableChartCount { get; set; } = 50;

        [Parameter]
        public EventCallback<MouseEventArgs> OnSingleClick { get; set; }

        [Parameter]
        public Colors ChartColors { get; set; }
        #endregion

        #region Injections
        [Inject]
        public required SharedComponentData ComponentData { get; set; }
        #endregion

        /*Variables*/

        public List<ValdetorHeatMapItem> HeatMapData { get; private set; }

        /// <summary>
        /// Same list instance as XAxisColumnNames once GenerateData passes validation; stays null
        /// when validation fails or the chart is disabled.
        /// </summary>
        public List<string> XList { get; private set; } = null;

        public List<string> YList { get; private set; } = null;

        /// <summary>
        /// Lower and upper decimal bounds used to clamp cell values and to feed the colour
        /// interpolation and the percentage; both are zero until GenerateData sets them.
        /// </summary>
        public decimal MinValue { get; private set; }

        public decimal MaxValue { get; private set; }

        public ValdetorHeatMapItem CurrentHeatItem { get; private set; } = null;

        private CancellationTokenSource SetItemCancellationToken = new CancellationTokenSource();

        public bool Error { get; set; } = false;

        public string ErrorMessage { get; set; } = string.Empty;

        public string XAxisLabelTextStyle { get; private set; } = string.Empty;

        public string MinDataValue { get; private set; } = string.Empty;

        public string MaxDataValue { get; private set; } = string.Empty;

        /// <summary>
        /// Position of the hovered value between the bounds, 100 at MinValue and 0 at MaxValue.
        /// </summary>
        public decimal MaxMinPercentage { get; private set; } = Decimal.Zero;

        public bool Loading { get; private set; } = false;

        public List<DataRow> Rows { get; private set; } = null;

        public bool Disabled { get; private set; } = false;


        protected override void OnInitialized()
        {
            Loading = true; //Ensuring we start in a loading state before anything is rendered.
        }

        /// <summary>
        /// Building waits for the first render so the initial render shows the loading state set in
        /// OnInitialized. Because Error starts false, the check only skips work if a parameter or
        /// earlier code set it.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (!Error)
                {
                    await GenerateData();

                    // These derived values read HeatMapData, XList and the bounds, so they only
                    // make sense after GenerateData has finished.
                    this.XAxisLabelTextStyle = GetXAxisLabelTextStyle();
                    this.MinDataValue = GetMinValue();
                    this.MaxDataValue = GetMaxValue();
                    this.MaxMinPercentage = GetMaxMinPercentage();
                }

                Loading = false;

                await Task.Delay(1); //We need this to ensure the loading finishes a process.

                await InvokeAsync(() => this.StateHasChanged());
            }
        }

        /// <summary>
        /// Returns the fill colour for one cell. Nulls and types outside the listed time and
        /// numeric types get DefaultColor. Time values are compared by Ticks, matching
        /// GetValueAsdecimal, so they share the same bounds.
        /// </summary>
        private async Task<string> GetHeatStyle(ValdetorHeatMapItem heatMapItem)
        {

            try
            {
                if (heatMapItem?.Value == null)
                {
                    return this.DefaultColor;
                }

                decimal value = 0m;

                var raw = heatMapItem.Value;
                Type type = raw.GetType();

                if (type == typeof(TimeSpan))
                {
                    value = ((TimeSpan)raw).Ticks;
                }
                else if (type == typeof(DateTime))
                {
                    value = ((DateTime)raw).Ticks;
                }
                else if (type == typeof(DateTimeOffset))
                {
                    value = ((DateTimeOffset)raw).Ticks;
                }
                else if (type == typeof(int) || type == typeof(short) || type == typeof(long) || type == typeof(decimal) || type == typeof(Double) || type == typeof(Single))
                {
                    value = Convert.ToDecimal(raw);
                }
                else
                {
                    return this.DefaultColor;
                }


                // Clamping keeps the interpolation input inside [MinValue, MaxValue] even when the
                // bounds came from a conversion that fell back to zero.
                value = Math.Max(MinValue, Math.Min(MaxValue, value));

                return await HeatMapColor(value, MinValue, MaxValue);
            }
            catch (Exception exce)
            {
                await OnException.InvokeAsync(exce);
                return this.DefaultColor;
            }
        }

        /// <summary>
        /// Picks white or black text for a cell using a weighted luma of the hex colour. For the
        /// default MaxColor #fe141a: 254*0.2126 + 20*0.7152 + 26*0.0722 ≈ 70, below 127, so it is
        /// dark. For #fffa76 the result is about 241, so it is light. Unparsable colours count as
        /// light.
        /// </summary>
        private bool IsDarkHeatStyle(string color)
        {

            try
            {
                var parsedColor = System.Drawing.ColorTranslator.FromHtml(color);

                var brightness = parsedColor.R * 0.2126 + parsedColor.G * 0.7152 + parsedColor.B * 0.0722;
                if (brightness < 127)
                {
                    return true;
                }
                return false;
            }
            catch (Exception exce)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the validation checks in order and stops at the first failure, leaving Error and
        /// ErrorMessage set and HeatMapData unchanged.
        /// </summary>
        private async Task GenerateData()
        {
            //First we do some small validation of our inputs.
            try
            {
                this.Error = false;
                this.ErrorMessage = string.Empty;

                if (this.Data == null)
                {
                    this.Error = true;
                    this.ErrorMessage = $"Data N/A";
                    return;
                }

                if (string.IsNullOrEmpty(this.FirstColumnName))
                {
                    this.Error = true;
                    this.ErrorMessage = $"First column doesn't not have a valid value.";
                    return;
                }

                if (this.XAxisColumnNames?.Any() != true)
                {
                    this.Error = true;
                    this.ErrorMessage = "X Axis Column names cannot be empty.";
                    return;
                }

                if (this.YAxisColumnNames?.Any() != true)
                {
                    this.Error = true;
                    this.ErrorMessage = "Y Axis Column names cannot be empty.";
                    return;
                }


                // An empty DefaultColor would leave null and unsupported cells uncoloured, so it
                // is reset here.
                if (string.IsNullOrEmpty(this.DefaultColor))
                {
                    this.DefaultColor = "#D3D3D3";
                }

                // Disabled returns before HeatMapData is assigned, so the later min/max labels
                // come out empty and the X label style falls back to the unrotated one.
                if (XAxisColumnNames?.Count > DisableChartCount)
                {
                    this.Disabled = true;
                    return;
                }
                

                this.HeatMapData = new List<ValdetorHeatMapItem>();
                this.XList = XAxisColumnNames;
                this.YList = YAxisColumnNames;

                // Only decided while the parameter is null; once assigned here it is no longer
                // null and keeps this value.
                if (DisableLables == null)
                {
                    if (this.XList.Count > this.MinimumColumnsBeforeHide.GetValueOrDefault(12))
                    {
                        this.DisableLables = true;
                    }
                    else
                    {
                        this.DisableLables = false;
                    }
                }

               // Rows are copied to a list once so GetHeatValue and GetSecondaryValue can search
               // them for every cell.
               this.Rows = this.Data.Rows.OfType<DataRow>().ToList();

                // Cells are added X-major: for X [A,B] and Y [r1,r2] the order is A/r1, A/r2,
                // B/r1, B/r2.
                foreach (var xitem in this.XList)
                {
                    foreach (var yitem in this.YList)
                    {
                        var item = new ValdetorHeatMapItem()
                        {
                            Column1 = xitem,
                            Column2 = yitem,
                        };

                        // Positions are 1-based indexes into the name lists, shifted by one more
                        // when labels are shown, so X index 0 lands at column 2 instead of 1.
                        // IndexOf returns the first match, so a repeated name maps to the same
                        // position as its first use.
                        if (DisableLables.GetValueOrDefault())
                        {
                            item.Column = this.XList.IndexOf(xitem) + 1;
                            item.Row = this.YList.IndexOf(yitem) + 1;
                        }
                        else
                        {
                            item.Column = this.XList.IndexOf(xitem) + 2;
                            item.Row = this.YList.IndexOf(yitem) + 2;
                        }

                       
                        item.Value = await GetHeatValue(xitem, yitem);
                        item.SecondaryValue = await GetSecondaryValue(xitem, yitem);
                        item.DisplayValue = GenerateDisplayValue(item.Value);

                        // First matching row, or null when no row holds this Y name.
                        item.DataRow = this.Rows.FirstOrDefault(x => x.Field<string>(this.FirstColumnName) == yitem);
                        item.DataColumn = Data.Columns[xitem]; //A little dodgy but we should only need the column name anyway so should be fine.

                        this.HeatMapData.Add(item);
                    }
                }

                if (this.HeatMapData != null)
                {
                    // Min and Max compare the raw objects and skip nulls. If every value is null,
                    // both bounds become zero, because GetValueAsdecimal returns zero for null.
                    // Mixed value types can make the comparison throw, which the outer catch
                    // reports.
                    MinValue = GetValueAsdecimal(this.HeatMapData.Min(x => x.Value), minValue: decimal.MinValue, maxValue: decimal.MaxValue);
                    MaxValue = GetValueAsdecimal(this.HeatMapData.Max(x => x.Value), minValue: decimal.MinValue, maxValue: decimal.MaxValue);

                    foreach (var item in this.HeatMapData)
                    {
                        // Colouring needs both bounds, so it runs in a second pass after every
                        // cell value is known.
                        item.HeatColor = await GetHeatStyle(item);
                        item.TextColorClass = IsDarkHeatStyle(item.HeatColor) ? "tw-text-white" : "tw-text-black";
                    }

                    this.Loading = false;
                    await Task.Delay(1);
                    await InvokeAsync(() => this.StateHasChanged());
                }


            }
            catch (Exception exce)
            {
                await OnException.InvokeAsync(exce);
            }
        }

        /// <summary>
        /// Reads the column named X name plus suffix from the matching row. A missing row yields
        /// null, and lookup failures are reported through OnException and return null.
        /// </summary>
        private async Task<object> GetSecondaryValue(string xitem, string yitem)
        {

            try
            {
                if (Rows == null)
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(this.SecondaryValueColumnPostFix))
                {
                    var row = Rows.FirstOrDefault(x => x.Field<string>(this.FirstColumnName) == yitem);
                    return row?.Field<object>(xitem + this.SecondaryValueColumnPostFix);
                }

                return null;
            }
            catch (Exception exce)
            {
                await OnException.InvokeAsync(exce);
                return null;
            }
        }

        /// <summary>
        /// Formats a value with the configured DisplayFormat, or AutoByDataType, using the browser
        /// culture from ComponentData. A formatter is created per value from its runtime type, and
        /// null shows as "N/A".
        /// </summary>
        private string GenerateDisplayValue(object value)
        {
            if (value != null)
                {

                var format = this.ValueDisplayFormat.GetValueOrDefault(DisplayFormat.AutoByDataType);
                 
                var displayValueFormatter = (IDisplayFormatter<object>)DisplayFormatterFactory.CreateFormatter(format, new DisplayFormatterOption()
                { 
                    Culture = new System.Globalization.CultureInfo(this.ComponentData.BrowserLocal)
                }, value.GetType());
 
                return displayValueFormatter.Format(value);

            }

            return "N/A";
        }


        /// <summary>
        /// The primary cell value is the X column of the first row whose FirstColumnName equals the
        /// Y name. Field&lt;object&gt; turns DBNull into null, so empty cells become null and get
        /// DefaultColor.
        /// </summary>
        private async Task<object> GetHeatValue(string xitem, string yitem)
        {
            try
            {
                if (Rows == null)
                {
                    return null;
                }

                var row = Rows.FirstOrDefault(x => x.Field<string>(this.FirstColumnName) == yitem);
                return row?.Field<object>(xitem);
            }
            catch (Exception exce)
            {
                await OnException.InvokeAsync(exce);
                return null;
            }
        }

        private async Task HandleShowContextMenu(MouseEventArgs args)
        {
        }

        private async Task HandleItemClicked(ValdetorHeatMapItem heatItem)
        {
            await this.OnItemClicked.InvokeAsync(heatItem);
        }

        /// <summary>
        /// Creating Linear Interpolation Algorithm which will compare and find value between minimum and maximum and create the heatmap color accordingly.
        /// </summary>
        private async Task<string> HeatMapColor(decimal value , decimal min , decimal max)
        {
            try
            {
                var color = ColorInterpolator.GetColor(value, min, max, MinColor, MaxColor);
                Console.WriteLine($"Value: {value}, Min: {min}, Max: {max}, Color: {color}");
                return color;
            }

            catch (Exception exce)
            {
                await this.OnException.InvokeAsync(exce);
                return this.DefaultColor;
            }
        }
        /// <summary>
        /// Formats the largest raw cell value for display. The result is empty when HeatMapData is
        /// null or every value is null.
        /// </summary>
        private string GetMaxValue()
        {
            var target = this.HeatMapData?.Max(x => x.Value);
            var maxValue = string.Empty;

            if (target != null)
            {
                maxValue = ((IDisplayFormatter<object>)DisplayFormatterFactory.CreateFormatter(this.ValueDisplayFormat.GetValueOrDefault(DisplayFormat.AutoByDataType), new DisplayFormatterOption()
                {
                    Culture = new System.Globalization.CultureInfo(this.ComponentData.BrowserLocal)
                }, target.GetType())).Format(target);
            }

            return maxValue;
        }

        /// <summary>
        /// Formats the smallest raw cell value for display. The result is empty when HeatMapData is
        /// null or every value is null.
        /// </summary>
        private string GetMinValue()
        {
            var target = this.HeatMapData?.Min(x => x.Value);
            var minValue = string.Empty;

            if (target != null)
            {
                minValue = ((IDisplayFormatter<object>)DisplayFormatterFactory.CreateFormatter(this.ValueDisplayFormat.GetValueOrDefault(DisplayFormat.AutoByDataType), new DisplayFormatterOption()
                {
                    Culture = new System.Globalization.CultureInfo(this.ComponentData.BrowserLocal)
                }, target.GetType())).Format(target);
            }

            return minValue;
        }

        /// <summary>
        /// Maps the hovered value so MaxValue gives 0 and MinValue gives 100. With min 10, max 50
        /// and value 20: (20-50)*100/(10-50) = 75. Equal bounds divide by zero, and the catch
        /// returns zero.
        /// </summary>
        private decimal GetMaxMinPercentage()
        {
            try
            {
                if (this.CurrentHeatItem != null && this.CurrentHeatItem.Value != null)
                {
                    var heatValue = GetValueAsdecimal(this.CurrentHeatItem?.Value, minValue: decimal.MinValue, maxValue: decimal.MaxValue);

                    return (heatValue - this.MaxValue) * 100 / (this.MinValue - this.MaxValue);
                }
                return Decimal.Zero;
            }
            catch (Exception ex)
            {
                return Decimal.Zero;
            }
        }

        /// <summary>
        /// Picks the rotated vertical label classes when there are more X columns than the rotate
        /// threshold; otherwise, or before XList exists, it uses the horizontal style.
        /// </summary>
        private string GetXAxisLabelTextStyle()
        {
            if (this.XList != null)
            {

                if (this.XList.Count > this.MinimumColumnsBeforeRotate.GetValueOrDefault(8))
                {
                    return "tw-flex tw-items-center tw-justify-start tw-break-all tw-text-tiny tw-font-bold tw-vertical-rl tw-transform tw-rotate-180" ;
                }
            }

            return "tw-flex tw-items-end tw-justify-center tw-break-all tw-text-tiny tw-font-bold" ;
        }

        /// <summary>
        /// Converts a cell value to decimal the same way GetHeatStyle does for time types. Other
        /// IConvertible values, including numeric strings, are converted with the invariant
        /// culture. The result is clamped to the given range, and null, unsupported or
        /// unconvertible input returns zero.
        /// </summary>
        private decimal GetValueAsdecimal(object heatValue,
            decimal minValue = decimal.MinValue,
            decimal maxValue = decimal.MaxValue)
        {
            decimal value;

            try
            {
                if (heatValue == null)
                    throw new NullReferenceException("heatValue is null");

                var type = heatValue.GetType();

                value = heatValue switch
                {
                    TimeSpan time => time.Ticks,
                    DateTime dt => dt.Ticks,
                    DateTimeOffset dto => dto.Ticks,
                    decimal d => d,
                    IConvertible conv => conv.ToDecimal(System.Globalization.CultureInfo.InvariantCulture),

                    _ => throw new InvalidOperationException($"Unsupported type of {nameof(heatValue)}")
                };

                return Math.Max(minValue, Math.Min(maxValue, value));
            }
            catch (Exception)
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Hover changes are ignored while loading, because the bounds are not ready. Passing null
        /// clears the hovered item and resets the percentage to zero.
        /// </summary>
        private async Task SetTargetHeatItem(ValdetorHeatMapItem heatMapItem = null)
        {
            if (!Loading) //Escaped.
            {

                this.CurrentHeatItem = heatMapItem;
                this.MaxMinPercentage = this.GetMaxMinPercentage();
                await Task.CompletedTask;
            }
        }
    }
}
