/*
 * Shows a fixed-size SuperDialog whose body hosts ColumnFormatComponent and whose footer holds a
 * Save button. The body edits the per-column display settings that are held in DisplaySettings.
 * The working DisplaySettings comes from ExistingDisplaySettings when one is passed, and otherwise
 * starts empty. Save marks the dialog as saving, lets a render show the button's loading state,
 * then hands DisplaySettings to OnSubmit. Closing the dialog raises OnClose with true. Showing and
 * hiding the dialog is left to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Extensions;
using valdetor.Studio.DatasetAttributeView.ColumnFormat;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;

namespace valdetor.Studio.DatasetAttributeView.ColumnFormat;

public class ColumnFormatDialog : ComponentBase
{
    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    [Parameter]
    public EventCallback<DatasetAttributeViewSettings> OnSubmit { get; set; }

    [Parameter]
    public DatasetAttributeViewSettings ExistingDisplaySettings { get; set; }

    /// <summary>
    /// Working settings that the body edits and Save submits; the child's DisplaySettingsChanged
    /// callback can replace it.
    /// </summary>
    DatasetAttributeViewSettings DisplaySettings {  get; set; }

    [Parameter]
    public Dictionary<string, Type> ColumnMap { get; set; }

    public bool IsSaving { get; private set; }

    /// <summary>
    /// Runs once, so a later change to ExistingDisplaySettings is not picked up by this component.
    /// </summary>
    protected override void OnInitialized()
    {
        DisplaySettings = new DatasetAttributeViewSettings();
        if (ExistingDisplaySettings != null)
        {
            DisplaySettings = ExistingDisplaySettings;
        }
    }

    /// <summary>
    /// Builds a setting from a ColumnMap entry: the key becomes the column name and a title-cased
    /// display name, and Format takes the first valid format for the entry's type, or the default
    /// DisplayFormat if the type has none.
    /// </summary>
    private SuperDataTableColumnFormatter GenerateColumnSetting(KeyValuePair<string, Type> columnData)
    {
        var item = new SuperDataTableColumnFormatter()
        {
            ColumnName = columnData.Key,
            DisplayName = columnData.Key.ToTitleCases(" "),
            Format = GetValidFormats(columnData.Value).FirstOrDefault()
        };
        return item;
    }

    private List<DisplayFormat> GetValidFormats(Type dataType)
    {
        return DisplayFormatterFactory.GetValidFormats(dataType);
    }

    /// <summary>
    /// Returns an empty list when the name is empty or is not a ColumnMap key, because
    /// GetValueOrDefault yields null for a missing key.
    /// </summary>
    private List<DisplayFormat> GetValidFormats(string columnName)
    {
        if(!string.IsNullOrEmpty(columnName))
        {
            var columnType = ColumnMap.GetValueOrDefault(columnName);
            if(columnType != null)
            {
                return DisplayFormatterFactory.GetValidFormats(columnType);
            }
        }
        return [];
    }

    /// <summary>
    /// Appends a formatter whose properties are not set, for the user to fill in.
    /// </summary>
    private void AddNewSetting()
    {
        DisplaySettings.DataColumnSettings.Add(new SuperDataTableColumnFormatter());
    }

    /// <summary>
    /// Interpolation turns a null value into an empty name; Format is reset to the first format
    /// valid for the newly chosen column.
    /// </summary>
    private void HandleInitialSettingChange(SuperDataTableColumnFormatter setting, object columnValue)
    {
        setting.ColumnName = $"{columnValue}";
        setting.DisplayName = $"{columnValue}".ToTitleCases(" ");
        setting.Format = GetValidFormats(setting.ColumnName).FirstOrDefault();
    }

    /// <summary>
    /// Returns the ColumnMap keys that no setting uses yet; for example, keys A, B and C with a
    /// setting for A give B and C.
    /// </summary>
    private List<string> GetColumnNames()
    {
        var result = ColumnMap.Keys.ToList();
        if (result != null)
        {
            foreach (var item in DisplaySettings.DataColumnSettings)
            {
                if(result.Contains(item.ColumnName))
                {
                    result.Remove(item.ColumnName);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// List removal is a no-op when the setting is not present.
    /// </summary>
    private void RemoveColumn(SuperDataTableColumnFormatter setting)
    {
        if(DisplaySettings.DataColumnSettings != null)
        {
            DisplaySettings.DataColumnSettings.Remove(setting);
        }
    }

    /// <summary>
    /// True when the setting count equals the column count, even if some of those settings are
    /// blank, or when no unused column name remains; for example, 3 columns and 2 settings with one
    /// name left gives false.
    /// </summary>
    private bool DisableAddSettings()
    {
        if(DisplaySettings.DataColumnSettings.Count == ColumnMap.Count)
        {
            return true;
        }
        var columnNames = GetColumnNames();
        if (columnNames != null && columnNames.Any())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The one-millisecond delay yields control so that the render showing Loading runs before
    /// OnSubmit is awaited.
    /// </summary>
    async Task SaveSettings()
    {
        IsSaving = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);

        await OnSubmit.InvokeAsync(DisplaySettings);
    }

    /// <summary>
    /// The sequence numbers are fixed per call site so Blazor's diffing can match frames between
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "60%");
        builder.AddComponentParameter(2, "Height", "70%");
        builder.AddComponentParameter(3, "IsDialogShown", true);
        builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(true)));
        builder.AddAttribute(5, "Header", (RenderFragment)(header =>
        {
            header.AddMarkupContent(6, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-xl\">Column Format Settings</div>");
        }));
        builder.AddAttribute(7, "Body", (RenderFragment)(body =>
        {
            body.OpenComponent<ColumnFormatComponent>(8);
            body.AddComponentParameter(9, "ColumnMap", ColumnMap);
            body.AddComponentParameter(10, "DisplaySettings", DisplaySettings);
            // Stores any replacement settings object from the child, so Save submits the latest
            // one.
            body.AddComponentParameter(11, "DisplaySettingsChanged", EventCallback.Factory.Create<DatasetAttributeViewSettings>(this, value =>
            {
                DisplaySettings = value;
            }));
            body.CloseComponent();
        }));
        builder.AddAttribute(12, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(13, "div");
            footer.AddAttribute(14, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
            footer.OpenComponent<SuperButton>(15);
            footer.AddComponentParameter(16, "ButtonType", ButtonType.Primary);
            // Shows the button's loading state while IsSaving is true.
            footer.AddComponentParameter(17, "Loading", IsSaving);
            footer.AddComponentParameter(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
            footer.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(20, "<span>Save</span>");
            }));
            footer.CloseComponent();
            footer.CloseElement();
        }));
        builder.CloseComponent();
    }
}
