/*
 * Renders one grid cell for a single row and column. OnInitialized reads the row's value, picks a
 * display formatter, formats the value and estimates the text width. The formatter is the one the
 * parent supplied, or one built from the column's display format (scaled to the duration for
 * TimeSpan columns), or one chosen from the value's runtime type. BuildRenderTree emits a td that
 * shows the formatted text, or the raw value when formatting produced nothing. A click reports the
 * row, column, value and width through OnSelected. OnInitialized runs once per instance, so later
 * parameter changes do not recompute these values.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DisplayMapper;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Super.Components;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types;
using valdetor.Types.Formatters;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace valdetor.Studio.ShowDataGrid.SuperCase
{
    public class SuperCaseGridCellTemplate : ComponentBase
    {
        [Parameter]
        public SuperColumn Column { get; set; }

        [Parameter]
        public SuperCaseRow Row { get; set; }

        [Parameter]
        public GridSelectionMode SelectionMode { get; set; }
        [Parameter]
        public EventCallback<SuperGridSelectionResult> OnSelected { get; set; }
        [Parameter]
        public IDisplayFormatter DisplayFormatter { get; set; }
        [Parameter]
        public bool Frozen { get; set; }
        [Parameter]
        public SuperDataTableLinkColumnStyle LinkedColumnStyle { get; set; }

        public object Value { get; set; }

        public string DisplayValue { get; set; }

        /// <summary>
        /// Approximate text width passed to selection handlers. It holds one character's width
        /// until EstimateCellSize runs, and it is not reset when initialization throws.
        /// </summary>
        public double EstimatedCellSize { get; set; } = BaseTextWidth;

        private const double BaseTextWidth = 6.65;

        [Inject]
        public required SharedComponentData ComponentData { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // A null Row yields a null Value. A null Column throws here, and the catch then
                // shows "Error N/A".
                Value = Row?.GetValue(Column.ColumnName);
                var formatType = valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(Column.DisplayFormat);
                if (Column.DataType == TypeEnum.TimeSpan && Value != null)
                {
                    // TimeSpan columns ignore the configured format and scale the unit to the
                    // duration; for example, 3 days picks TimeSpanDays.
                    formatType = GetProperTime((TimeSpan)Value);
                }
                if (DisplayFormatter == null)
                {
                    if (formatType != null)
                    {
                        DisplayFormatter = DisplayFormatterFactory.CreateFormatter((DisplayFormat)formatType, new DisplayFormatterOption { Culture = new CultureInfo(ComponentData.BrowserLocal) });
                    }
                    else if (Value != null)
                    {
                        // With no display format, the formatter is chosen from the value's runtime
                        // type. If Value is also null, DisplayFormatter stays null, but the next
                        // line never calls it.
                        DisplayFormatter = DisplayFormatterFactory.CreateFormatter(DisplayFormat.AutoByDataType, new DisplayFormatterOption { Culture = new CultureInfo(ComponentData.BrowserLocal) }, Value.GetType());
                    }
                }
                DisplayValue = Value != null ? DisplayFormatter.Format(Value) : string.Empty;
                // Uses the raw value's string length when the formatted text is empty, so the
                // width is zero only when both are empty.
                EstimateCellSize(DisplayValue.Length > 0 ? DisplayValue.Length : $"{Value}".Length);
            }
            catch (Exception ex)
            {
                Value = null;
                // Any failure while reading or formatting replaces the cell's content with a fixed
                // error text instead of breaking the grid render.
                DisplayValue = "Error N/A";
            }
        }
        /// <summary>
        /// Width grows with the character count, using a slightly smaller per-character width for
        /// longer text: 10 chars give 66.5, 30 chars give 30 × 6.05 = 181.5, and 60 chars give 60 ×
        /// 6.15 = 369.
        /// </summary>
        private void EstimateCellSize(int length)
        {
            double singleCharacterSize = BaseTextWidth;
            if (length > 50)
            {
                singleCharacterSize -= 0.5;
            }
            else if (length > 25)
            {
                singleCharacterSize -= 0.6;
            }
            EstimatedCellSize = length * singleCharacterSize;
        }

        /// <summary>
        /// Picks a unit from the total days. Values between the bands, such as 6.5 or 28.5 days,
        /// match no range check and reach the final else, which uses TimeSpanDays.
        /// </summary>
        private DisplayFormat? GetProperTime(TimeSpan? time)
        {
            if (time == null)
            {
                return null;
            }
            var timeInDate = time?.TotalDays;
            if (timeInDate < 1)
            {
                return GetProperTimeLessThanADay(time);
            }
            else if (timeInDate >= 1 && timeInDate <= 6) // 1 to 6 days => day and time
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanDays);
            }
            else if (timeInDate >= 7 && timeInDate <= 28) // one week up to 28 days => Weeks
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanWeeks);
            }
            else if (timeInDate >= 29 && timeInDate <= 364) // 4 weeks up to a year => Months
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanMonths);
            }
            else if (timeInDate >= 365) // >= 1 year => Year
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanYears);
            }
            else
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanDays);
            }
        }
        /// <summary>
        /// Bands by total minutes: under 1 uses seconds, 1–59 uses minutes and 60 or more uses
        /// hours. A value such as 59.5 falls to the final else and uses minutes.
        /// </summary>
        private DisplayFormat? GetProperTimeLessThanADay(TimeSpan? time)
        {
            if (time == null)
            {
                return null;
            }
            var timeInMinute = time?.TotalMinutes;
            if (timeInMinute < 1) // < 1 minute
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanSeconds);
            }
            else if (timeInMinute >= 1 && timeInMinute <= 59) // 1 to 59 minutes
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanMinutes);
            }
            else if (timeInMinute >= 60) // more than an hour
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanHours);
            }
            else
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanMinutes);
            }
        }

        public async Task HandleSelected(MouseEventArgs args)
        {
            await OnSelected.InvokeAsync(new SuperGridSelectionResult
            {
                CaseRow = Row,
                Column = Column,
                Value = Value,
                MouseArgs = args,
                CellSize = EstimatedCellSize
            });
        }

        public string GetSelectionModeCssClass()
        {
            // Cell mode highlights only the hovered cell. Row mode uses group-hover, which reacts
            // to hovering an ancestor marked tw-group, as the frozen group's row is.
            return SelectionMode switch
            {
                GridSelectionMode.Cell => "hover:tw-bg-containerwrapper-alternate",
                GridSelectionMode.Row => "group-hover:tw-bg-containerwrapper-alternate",
                _ => string.Empty
            };
        }

        public string GetCellColorBackground()
        {
            if (Frozen)
            {
                return "tw-bg-containerwrapper-alternate";
            }
            return "tw-bg-background";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", "tw-overflow-ellipsis tw-overflow-hidden tw-whitespace-nowrap tw-py-2 tw-px-2 tw-text-secondary tw-font-Roboto tw-font-normal tw-cursor-pointer " + GetCellColorBackground() + " " + GetSelectionModeCssClass());
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSelected));
            builder.AddAttribute(3, "style", "min-width:200px;max-width:45vw;");
            // The tooltip shows the full text that the ellipsis classes may cut off, or the raw
            // value when there is no formatted text.
            builder.AddAttribute(4, "title", string.IsNullOrEmpty(DisplayValue) ? Value : DisplayValue);
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", LinkedColumnStyle == null ? "" : LinkedColumnStyle.StlyeCSS);
            // Each branch has its own sequence number, so the render diff treats raw and formatted
            // content as distinct frames.
            if (string.IsNullOrEmpty(DisplayValue))
            {
                builder.AddContent(7, Value);
            }
            else
            {
                builder.AddContent(8, DisplayValue);
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
