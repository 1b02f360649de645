/*
 * Renders one clickable table cell of an event grid. The cell reads its value from either the case
 * side or the event side of a row and turns it into display text. OnInitialized does the lookup,
 * the formatter choice and the width estimate once. BuildRenderTree then only reads Value and
 * DisplayValue, and HandleSelected reports them with the estimated width through OnSelected. A
 * formatter passed in by the parent wins. Otherwise one is built in the browser locale from the
 * column's display format, from the size of a TimeSpan, or from the value's runtime type.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DisplayMapper;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Studio.DatasetAttributeView;
using valdetor.Super.Components;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;

namespace  valdetor.Studio.ShowDataGrid.SuperEvent;

public class SuperEventGridCellTemplate : ComponentBase
{
    [Parameter]
    public SuperColumn Column { get; set; }

    [Parameter]
    public SuperEventRow Row { get; set; }

    [Parameter]
    public SuperLog Log { get; set; }

    [Parameter]
    public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.None;

    /// <summary>
    ///     when the grid value is selected
    /// </summary>
    [Parameter]
    public EventCallback<SuperGridSelectionResult> OnSelected { get; set; }

    [Parameter]
    public IDisplayFormatter DisplayFormatter { get; set; }

    [Parameter]
    public SuperDataTableLinkColumnStyle LinkedColumnStyle { get; set; }

    [Parameter]
    public bool Frozen { get; set; } = false;

    [Inject]
    public required SharedComponentData ComponentData { get; set; }

    public object Value { get; set; }

    public string DisplayValue { get; set; }
    /// <summary>
    /// Set by EstimateCellSize. It starts at one character's width, so a cell whose initialisation
    /// is skipped still reports a non-zero size.
    /// </summary>
    public double EstimatedCellSize { get; set; } = BaseTextWidth;

    private const double BaseTextWidth = 8.35;

    /// <summary>
    /// This runs once per component instance, so later parameter changes on the same instance do
    /// not recompute Value or DisplayValue. When Log or Column is missing, nothing is set and
    /// DisplayValue stays null.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Log != null && Column != null)
        {
            // The case table is checked first, so a column name present in both tables takes the
            // case value. A name found in neither table leaves Value null.
            if (Log.CaseTable.HasColumn(Column.ColumnName))
            {
                Value = Row?.Case.GetValue(Column.ColumnName);
            }
            else if (Log.EventTable.HasColumn(Column.ColumnName))
            {
                Value = Row?.GetValue(Column.ColumnName);
            }

            var displayType = valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(Column.DisplayFormat);
            // A TimeSpan value replaces the column's configured format with a unit picked from its
            // size. For example, 90 minutes is under a day and at least 60 minutes, so it gets
            // hours.
            if (Column.DataType == TypeEnum.TimeSpan && Value != null)
            {
                displayType = GetProperTime(((TimeSpan)Value));
            }

            // A parent-supplied formatter is kept as it is. With no display type and a null value,
            // no formatter is built, and the null value then skips formatting below.
            if (DisplayFormatter is null)
            {
                if (displayType != null)
                {
                    DisplayFormatter = DisplayFormatterFactory.CreateFormatter(displayType.Value,
                        new DisplayFormatterOption
                        {
                            Culture = new CultureInfo(ComponentData.BrowserLocal)
                        }
                    );
                }
                else if(Value != null)
                {
                    DisplayFormatter = DisplayFormatterFactory.CreateFormatter(DisplayFormat.AutoByDataType,
                        new DisplayFormatterOption
                        {
                            Culture = new CultureInfo(ComponentData.BrowserLocal)
                        }, Value.GetType()
                    );
                }
            }
            DisplayValue = Value != null ? DisplayFormatter.Format(Value) : string.Empty;



            // Multiplies the character count by a per-character width, trimmed for longer text.
            // For example, 10 chars give 10 × 8.35 = 83.5, 30 chars give 30 × 7.85 = 235.5, and 60
            // chars give 60 × 7.95 = 477.
            void EstimateCellSize(int length)
            {
                var size = BaseTextWidth;

                if (length > 50)
                    size -= .4;
                else if (length > 25)
                    size -= .5;

                EstimatedCellSize = length * size;
            }

            // Falls back to the length of the raw value's text when formatting produced an empty
            // string.
            EstimateCellSize(DisplayValue.Length > 0 ? DisplayValue.Length : $"{Value}".Length);
        }
    }

    /// <summary>
    /// Picks a TimeSpan unit by whole-day ranges. Fractional counts in the gaps, such as 6.5 or
    /// 28.5 days, match no range and reach the final days format.
    /// </summary>
    private DisplayFormat? GetProperTime(TimeSpan? time)
            {
        if (time == null) return null;

        var days = time?.TotalDays;

        if (days < 1) return GetProperTimeLessThanADay(time);
        if (days >= 1 && days <= 6) return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanDays);
        if (days >= 7 && days <= 28) return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanWeeks);
        if (days >= 29 && days <= 364) return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanMonths);
        if (days >= 365) return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanYears);

        return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanDays);
    }

    /// <summary>
    /// Under a minute maps to seconds, 1–59 minutes to minutes, and 60 minutes or more to
    /// hours.
    /// </summary>
    private DisplayFormat? GetProperTimeLessThanADay(TimeSpan? time)
            {
        if (time == null) return null;

        // Negative spans also count as under a minute and get seconds. A value such as 59.5
        // minutes matches no range and reaches the final minutes format.
        var minutes = time?.TotalMinutes;

        if (minutes < 1) return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanSeconds);
        if (minutes >= 1 && minutes <= 59) return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanMinutes);
        if (minutes >= 60) return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanHours);

        return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanMinutes);
    }

    /// <summary>
    /// Packs the click, the row, its case, the column, the unformatted Value and EstimatedCellSize
    /// into one result for OnSelected.
    /// </summary>
    public async Task HandleSelected(MouseEventArgs args)
    {
        // I assume that the cell will always be on an event row.
        await OnSelected.InvokeAsync(new SuperGridSelectionResult
        {
            CaseRow = Row?.Case,
            EventRow = Row, 
            Column = Column,
            Value = Value, 
            MouseArgs = args,
            CellSize = EstimatedCellSize
        });
    }

    /// <summary>
    /// Row mode highlights the cell on its own hover. Cell mode uses Tailwind's group-hover, which
    /// reacts to hover on an ancestor marked tw-group, such as the inner row the frozen cell group
    /// renders.
    /// </summary>
    public string GetSelectionModeCssClass()
    {
        return SelectionMode switch
        {
            GridSelectionMode.None => string.Empty,
            GridSelectionMode.Row => "hover:tw-bg-containerwrapper-alternate",
            GridSelectionMode.Cell => "group-hover:tw-bg-containerwrapper-alternate",
            _ => string.Empty
        };
    }

    private string GetCellColorBackground()
    {
        if (Frozen) return "tw-bg-containerwrapper-alternate";
        return "tw-bg-background";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "class",
            "tw-overflow-ellipsis tw-overflow-hidden tw-whitespace-nowrap tw-py-3 tw-px-2 tw-text-secondary tw-font-Roboto tw-font-normal tw-cursor-pointer "
            + GetCellColorBackground() + " " + GetSelectionModeCssClass());
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSelected));
        builder.AddAttribute(3, "style", "min-width:200px;max-width:45vw;");
        // The tooltip and the content fall back to the raw Value when DisplayValue is null or
        // empty. That happens when OnInitialized skipped its work or the formatter returned
        // nothing.
        builder.AddAttribute(4, "title", string.IsNullOrEmpty(DisplayValue) ? Value : DisplayValue);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", LinkedColumnStyle == null ? string.Empty : LinkedColumnStyle.StlyeCSS);
        // The two branches use different sequence numbers, so the renderer's diff treats formatted
        // and raw content as separate frames.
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
