/*
 * A Blazor code-behind for one layer of rows in a pivot summary grid. On init it picks the row's
 * CSS class from the styles for its layer. It formats cell values through a percentage formatter
 * or a culture-aware formatter. Link clicks bubble upward as a dictionary keyed by layer number.
 * Each parent row adds the pivot that holds the clicked child, then raises OnLinkClicked again, so
 * the dictionary builds up the path from the clicked layer to the top.
 */
using valdetor.Studio.Blazor.SimpleComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;

namespace valdetor.Studio.DashboardComponents.PivotSummaryGrid
{
    public partial class ValdetorPivotLayeredRow : ComponentBase
    {
        [Parameter]
        public PivotLayer[]? PivotLayers { get; set; }
        [Parameter]
        public int Layer { get; set; }
        [Parameter]
        public List<int>? LinkEnabledLayers { get; set; }
        [Parameter]
        public EventCallback<Dictionary<int, PivotLayer>> OnLinkClicked { get; set; }
        [Parameter]
        public List<PivotLayeredRowStyle>? PivotLayeredRowStyles { get; set; }
        [Parameter]
        public required valdetor.Super.Components.SharedComponentData ComponentData { get; set; }
        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }
        private string RowDataCssClass { get; set; }
        public valdetor.Types.Formatters.IDisplayFormatter DisplayFormatter { get; set; }
        protected override void OnInitialized()
        {
            // The first style whose Layer matches is used; with no styles or no match the class is
            // empty. OnInitialized runs once, so later changes to Layer or the styles leave the
            // class as it was.
            if (PivotLayeredRowStyles != null && PivotLayeredRowStyles.Any(x => x.Layer == Layer))
            {
                this.RowDataCssClass = PivotLayeredRowStyles.Where(x => x.Layer == Layer).First().StyleClass;
            }
            else
            {
                this.RowDataCssClass = string.Empty;
            }
        }
        /// <summary>
        /// Returns empty text for a blank column name, a null value or an unmapped type. Any
        /// exception while formatting is logged and also gives empty text.
        /// </summary>
        private string FormatValue(object? value = null, Engine.Model.TypeEnum? typeEnum = null, string? columnName = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(columnName))
                {
                    return string.Empty;
                }
                if (value == null)
                {
                    return string.Empty;
                }
                // Maps the engine type to a CLR type for the formatter factory. typeof(Nullable)
                // marks a null or unmapped typeEnum.
                var clrType = typeEnum switch
                {
                    Engine.Model.TypeEnum.Double => typeof(double),
                    Engine.Model.TypeEnum.String => typeof(string),
                    Engine.Model.TypeEnum.Int32 => typeof(int),
                    Engine.Model.TypeEnum.DateTime => typeof(DateTime),
                    Engine.Model.TypeEnum.Boolean => typeof(bool),
                    Engine.Model.TypeEnum.Single => typeof(float),
                    Engine.Model.TypeEnum.Int64 => typeof(long),
                    Engine.Model.TypeEnum.Guid => typeof(Guid),
                    Engine.Model.TypeEnum.TimeSpan => typeof(TimeSpan),
                    _ => typeof(Nullable)
                };
                if (clrType == null || clrType == typeof(Nullable))
                {
                    return string.Empty;
                }
                // A column whose name contains "percent" in any case, such as "Percent Change",
                // gets the percentage formatter whatever ComponentData holds.
                if (columnName.Contains("percent", StringComparison.CurrentCultureIgnoreCase))
                {
                    DisplayFormatter = new valdetor.Types.Formatters.Percentage.PercentageDisplayFormatter();
                }
                else
                {
                    DisplayFormatter = null;
                    if (ComponentData != null)
                    {
                        // The culture comes from ComponentData.BrowserLocal; an invalid culture
                        // name throws and ends in the catch block.
                        DisplayFormatter = valdetor.Types.Formatters.DisplayFormatterFactory.CreateFormatter(valdetor.Types.Formatters.DisplayFormat.AutoByDataType, new valdetor.Types.Formatters.DisplayFormatterOption() { Culture = new System.Globalization.CultureInfo(ComponentData.BrowserLocal) }, clrType);
                    }
                }
                // DisplayFormatter is a property shared across calls, so each call sets it again.
                // Without ComponentData an ordinary cell has none and shows the plain value.
                if (DisplayFormatter == null)
                {
                    return $"{value}";
                }
                else
                {
                    // The dynamic cast lets the runtime pick the Format overload that matches the
                    // value's actual type.
                    return DisplayFormatter.Format((dynamic)value);
                }
            }
            catch (Exception ex)
            {
                this.MessageService.LogError($"Error formatting value: {value}, type {typeEnum}, column name {columnName}. ValdetorPivotLayeredRow", ex);
                return string.Empty;
            }
        }
        private async Task HandleOnLinkClicked(PivotLayer layer)
        {
            // Starts the chain by keying the clicked layer under this row's own Layer number.
            await OnLinkClicked.InvokeAsync(new Dictionary<int, PivotLayer>() { { Layer, layer } });
        }
        private async Task HandleLinkClickedEvent(Dictionary<int, PivotLayer> args)
        {
            // Handles a child row's event, which must hold the child's entry under Layer + 1, or
            // this lookup throws.
            PivotLayer pivotLayer = args[Layer + 1];
            if (PivotLayers != null)
            {
                // Records under Layer the first pivot whose SubLayers contain the child's layer.
                // For example, {2: c} arrives at layer 1 and leaves as {2: c, 1: p}. Add throws if
                // Layer is already a key.
                foreach (PivotLayer pivot in PivotLayers)
                {
                    if (pivot.SubLayers != null && pivot.SubLayers.Contains(pivotLayer))
                    {
                        args.Add(Layer, pivot);
                        break;
                    }
                }
                // The event is forwarded even when no parent pivot matched; when PivotLayers is
                // null nothing is forwarded.
                await OnLinkClicked.InvokeAsync(args);
            }
        }
    }
}
