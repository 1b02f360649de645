/*
 * Renders one editing row for a single column setting. The first cell is a column picker while the
 * setting has no column name, and read-only text once it has one. The row then has a display name
 * input, a format select limited to the formats valid for the column's type, and a trash icon. All
 * edits are written straight into the Setting parameter. The trash icon takes Setting out of the
 * shared DisplaySettings.DataColumnSettings list. The picker offers only the ColumnMap keys that
 * no other setting in that list uses yet.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Extensions;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.DatasetAttributeView.ColumnFormat;

public class ColumnFormatLine : ComponentBase
{
    private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

    /// <summary>
    /// Owns the list of settings that this row reads to exclude used columns, and that it removes
    /// itself from.
    /// </summary>
    [Parameter]
    public DatasetAttributeViewSettings DisplaySettings { get; set; }

    [Parameter]
    public SuperDataTableColumnFormatter Setting { get; set; }

    [Parameter]
    public Dictionary<string, Type> ColumnMap { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    /// <summary>
    /// After a column is picked, the next render takes the read-only branch because ColumnName is
    /// no longer empty; Format is reset to the first valid format for that column.
    /// </summary>
    private void HandleInitialSettingChange(SuperDataTableColumnFormatter setting, object columnValue)
    {
        setting.ColumnName = $"{columnValue}";
        setting.DisplayName = $"{columnValue}".ToTitleCases(" ");
        setting.Format = GetValidFormats(setting.ColumnName).FirstOrDefault();
    }

    /// <summary>
    /// An empty or unknown column name yields an empty list, so the format select then shows only
    /// its placeholder.
    /// </summary>
    private List<DisplayFormat> GetValidFormats(string columnName)
    {
        if (!string.IsNullOrEmpty(columnName))
        {
            var columnType = ColumnMap.GetValueOrDefault(columnName);
            if (columnType != null)
            {
                return DisplayFormatterFactory.GetValidFormats(columnType);
            }
        }
        return [];
    }

    /// <summary>
    /// Returns the keys not yet claimed by any setting; the loop is skipped when ColumnMap has no
    /// keys.
    /// </summary>
    private List<string> GetColumnNames()
    {
        var result = ColumnMap.Keys.ToList();
        if (result.Any())
        {
            foreach (var item in DisplaySettings.DataColumnSettings)
            {
                if (result.Contains(item.ColumnName))
                {
                    result.Remove(item.ColumnName);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Mutates the list shared with the parent and with the sibling rows.
    /// </summary>
    private void RemoveColumn(SuperDataTableColumnFormatter setting)
    {
        if (DisplaySettings.DataColumnSettings != null)
        {
            DisplaySettings.DataColumnSettings.Remove(setting);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A setting without a column name still needs a column, so the picker is shown instead of
        // the fixed name.
        if (string.IsNullOrEmpty(Setting.ColumnName))
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", InputClass);
            builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args =>
            {
                HandleInitialSettingChange(Setting, args.Value);
            }));
            // The placeholder option is disabled and selected, so the first real pick always
            // raises onchange.
            builder.OpenElement(3, "option");
            builder.AddAttribute(4, "disabled");
            builder.AddAttribute(5, "selected");
            builder.AddContent(6, "Select a column");
            builder.CloseElement();
            foreach (var columnName in GetColumnNames())
            {
                builder.OpenElement(7, "option");
                builder.AddAttribute(8, "value", columnName);
                builder.AddContent(9, columnName);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(10, "div");
            // Once the column is set it cannot be changed here, so the input is disabled and
            // read-only.
            builder.OpenElement(11, "input");
            builder.AddAttribute(12, "type", "text");
            builder.AddAttribute(13, "class", InputClass);
            builder.AddAttribute(14, "disabled");
            builder.AddAttribute(15, "readonly");
            builder.AddAttribute(16, "value", BindConverter.FormatValue(Setting.ColumnName));
            builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, value =>
            {
                Setting.ColumnName = value;
            }, Setting.ColumnName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(18, "div");
        builder.OpenElement(19, "input");
        builder.AddAttribute(20, "type", "text");
        builder.AddAttribute(21, "class", InputClass);
        // The binder writes DisplayName on the change event, not on each keystroke.
        builder.AddAttribute(22, "value", BindConverter.FormatValue(Setting.DisplayName));
        builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, value =>
        {
            Setting.DisplayName = value;
        }, Setting.DisplayName));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "tw-flex tw-items-center tw-space-x-4");
        builder.OpenElement(26, "select");
        builder.AddAttribute(27, "class", InputClass);
        // The select value is formatted from Setting.Format, and the binder parses the chosen
        // option back into a DisplayFormat.
        builder.AddAttribute(28, "value", BindConverter.FormatValue<DisplayFormat>(Setting.Format));
        builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder<DisplayFormat>(this, value =>
        {
            Setting.Format = value;
        }, Setting.Format));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(30, "option");
        builder.AddAttribute(31, "disabled");
        builder.AddAttribute(32, "selected");
        builder.AddContent(33, "Select a format");
        builder.CloseElement();
        // The options depend on the column's type from ColumnMap, so they change once a column is
        // picked.
        foreach (var format in GetValidFormats(Setting.ColumnName))
        {
            builder.OpenElement(34, "option");
            builder.AddAttribute(35, "value", format);
            builder.AddContent(36, $"{format}");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(37, "i");
        builder.AddAttribute(38, "class", "fas fa-trash tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
        // Removes this row's setting from the shared list through RemoveColumn.
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            RemoveColumn(Setting);
        }));
        builder.CloseElement();
        builder.CloseElement();
    }
}
