/*
 * Lets a user pick columns from ColumnMap and give each a display name and a display format, then
 * hands the edited settings back through OnSubmit. On initialization it works on a JSON copy of
 * ExistingDisplaySettings, so the caller's object is untouched until save. A new setting row
 * starts blank with a dropdown of columns not yet used. Choosing one fills the name, a title-cased
 * display name and the first format valid for the column's type. The row then shows a read-only
 * name, an editable display name, a format dropdown and a delete icon, and the add button disables
 * itself once no unused column remains.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Shared.Extensions;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;

namespace valdetor.MiscellaneousViews;

public class CalculatorDataColumnFormatDialog : ComponentBase
{
    /// <summary>
    /// Raised with true when the dialog's own close control fires; saving does not raise it.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    [Parameter]
    public EventCallback<DataColumnDisplaySettings> OnSubmit { get; set; }

    [Parameter]
    public DataColumnDisplaySettings ExistingDisplaySettings { get; set; }

    private DataColumnDisplaySettings DisplaySettings { get; set; }

    /// <summary>
    /// Maps each selectable column name to its data type, which decides the formats offered.
    /// GetValidFormats, GetColumnNames and DisableAddSettings read it without a null check, so it
    /// must be set.
    /// </summary>
    [Parameter]
    public Dictionary<string, Type> ColumnMap { get; set; }

    protected override void OnInitialized()
    {
        // Starts from an empty settings object so DisplaySettings is never null, even when no
        // existing settings are passed.
        DisplaySettings = new DataColumnDisplaySettings();

        if (ExistingDisplaySettings is not null)
        {
            // The dialog edits a copy of the caller's settings object, so changes made here are
            // dropped if the dialog is closed without saving.
            DisplaySettings = JsonSerializer.Deserialize<DataColumnDisplaySettings>(JsonSerializer.Serialize(ExistingDisplaySettings));
        }
    }

    /// <summary>
    /// Builds a formatter for one ColumnMap entry the same way HandleInitialSettingChange fills a
    /// row; if no format is valid for the type, FirstOrDefault leaves Format at
    /// default(DisplayFormat).
    /// </summary>
    private SuperDataTableColumnFormatter GenerateColumnSetting(KeyValuePair<string, Type> columnData)
    {
        return new SuperDataTableColumnFormatter
        {
            ColumnName = columnData.Key,
            DisplayName = columnData.Key.ToTitleCases(),
            Format = GetValidFormats(columnData.Value).FirstOrDefault()
        };
    }

    private List<DisplayFormat> GetValidFormats(Type dataType)
    {
        return DisplayFormatterFactory.GetValidFormats(dataType);
    }

    /// <summary>
    /// A null or empty name, or a name missing from ColumnMap (GetValueOrDefault yields null for a
    /// Type), gives an empty list, so the format dropdown shows no choices instead of throwing.
    /// </summary>
    private List<DisplayFormat> GetValidFormats(string columnName)
    {
        if (string.IsNullOrEmpty(columnName))
        {
            return new List<DisplayFormat>();
        }

        var dataType = ColumnMap.GetValueOrDefault(columnName);
        if (dataType is not null)
        {
            return GetValidFormats(dataType);
        }

        return new List<DisplayFormat>();
    }

    private void AddNewSetting()
    {
        // The new formatter has no ColumnName, which makes RenderSettingRow show the column
        // dropdown for it.
        DisplaySettings.DataColumnSettings.Add(new SuperDataTableColumnFormatter());
    }

    private void HandleInitialSettingChange(SuperDataTableColumnFormatter setting, object columnValue)
    {
        // A null selection becomes an empty string through interpolation, leaving the row blank.
        setting.ColumnName = $"{columnValue}";
        setting.DisplayName = $"{columnValue}".ToTitleCases();
        // ColumnName must be set first because the format lookup reads it; on the next render the
        // non-empty name switches the row to the read-only input and format dropdown.
        setting.Format = GetValidFormats(setting.ColumnName).FirstOrDefault();
    }

    /// <summary>
    /// Returns the ColumnMap keys not yet claimed by a setting, so one column cannot be formatted
    /// twice. Example: keys A, B, C with settings for A and a blank row give B and C; a blank name
    /// matches no key and removes nothing.
    /// </summary>
    private List<string> GetColumnNames()
    {
        var tempColumnNames = ColumnMap.Keys.ToList();

        if (tempColumnNames is not null)
        {
            foreach (var setting in DisplaySettings.DataColumnSettings)
            {
                if (tempColumnNames.Contains(setting.ColumnName))
                {
                    tempColumnNames.Remove(setting.ColumnName);
                }
            }
        }

        return tempColumnNames;
    }

    private void RemoveColumn(SuperDataTableColumnFormatter setting)
    {
        if (DisplaySettings.DataColumnSettings is not null)
        {
            DisplaySettings.DataColumnSettings.Remove(setting);
        }
    }

    /// <summary>
    /// The button is disabled if there are as many settings as columns, or if no unused name is
    /// left. Example: ColumnMap A, B with settings A and B gives 2 = 2, disabled; with only A set,
    /// B is still free, so it stays enabled.
    /// </summary>
    private bool DisableAddSettings()
    {
        if (DisplaySettings.DataColumnSettings.Count == ColumnMap.Count)
        {
            return true;
        }

        var tempColumnNames = GetColumnNames();
        if (tempColumnNames is not null && tempColumnNames.Any())
        {
            return false;
        }

        return true;
    }

    private async Task SaveSettings()
    {
        // Passes the edited copy, not ExistingDisplaySettings; nothing here closes the dialog or
        // raises OnClose.
        await OnSubmit.InvokeAsync(DisplaySettings);
    }

    /// <summary>
    /// Sequence numbers are fixed literals per call site, which Blazor's diffing relies on; new
    /// frames need numbers not already taken by the header, body, add-button and footer fragments.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "60%");
        builder.AddComponentParameter(2, "Height", "70%");
        builder.AddComponentParameter(3, "IsDialogShown", true);
        builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(true)));
        builder.AddAttribute(5, "Header", (RenderFragment)RenderHeader);
        builder.AddAttribute(7, "Body", (RenderFragment)RenderBody);
        builder.AddAttribute(62, "Footer", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(6, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-xl\">Column Format Settings</div>");
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        // With no settings, the path below shows an empty-state message with its own add button
        // instead of the column list.
        if (DisplaySettings.DataColumnSettings.Any())
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-w-full tw-h-full tw-overflow-hidden tw-flex tw-flex-col");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-justify-end");
            // RenderAddButton uses the numbers from the one passed up to five more, here 12 to 17,
            // which is why the next literal is 18; the empty-state call passing 56 likewise uses
            // 56 to 61.
            RenderAddButton(builder, 12);
            builder.CloseElement();

            builder.AddMarkupContent(18, "\r\n                ");
            builder.AddMarkupContent(19, "<div class=\"tw-grid tw-grid-cols-3 tw-gap-4 tw-pb-4\"><div class=\"tw-space-y-1\"><div for=\"dataColumn\">Column</div></div>\r\n                    <div class=\"tw-space-y-1\"><div for=\"displayName\">Display Name</div></div>\r\n                    <div class=\"tw-space-y-1\"><div for=\"displayFormat\">Format</div></div></div>\r\n                ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-flex-1 tw-overflow-y-auto");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-grid tw-grid-cols-3 tw-gap-4");

            if (DisplaySettings is not null && DisplaySettings.DataColumnSettings is not null)
            {
                // Each setting adds its column cell and display-name cell to the three-column
                // grid, and adds a format cell only after a column has been chosen.
                foreach (var setting in DisplaySettings.DataColumnSettings)
                {
                    RenderSettingRow(builder, setting);
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "tw-text-center tw-font-Poppins tw-flex tw-flex-col tw-h-full tw-w-full tw-items-center tw-justify-center");
        builder.AddMarkupContent(52, "<h3 class=\"tw-mt-2 tw-text-sm tw-font-medium tw-text-gray-900\">No selection</h3>\r\n                ");
        builder.AddMarkupContent(53, "<p class=\"tw-mt-1 tw-text-sm tw-text-gray-500\">Get started by adding a column to format.</p>\r\n                ");
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "tw-mt-6 tw-text-left");
        RenderAddButton(builder, 56);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderAddButton(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenComponent<SuperButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "ButtonType", ButtonType.Primary);
        builder.AddComponentParameter(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewSetting));
        // Evaluated at each render, so the disabled state follows picks and removals.
        builder.AddComponentParameter(sequence + 3, "Disabled", DisableAddSettings());
        builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(sequence + 5, "<span>Add Column Format</span>");
        }));
        builder.CloseComponent();
    }

    private void RenderSettingRow(RenderTreeBuilder builder, SuperDataTableColumnFormatter setting)
    {
        if (string.IsNullOrEmpty(setting.ColumnName))
        {
            // Shown only while the row has no column; its items leave out columns used by other
            // rows.
            builder.OpenComponent<ValdetorDropdownTextSingle>(24);
            builder.AddComponentParameter(25, "Items", GetColumnNames());
            builder.AddComponentParameter(26, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, (string x) => HandleInitialSettingChange(setting, x)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<ValdetorSimpleInputText>(27);
            builder.AddComponentParameter(28, "disable", true);
            builder.AddComponentParameter(29, "readonly", true);
            builder.AddComponentParameter(30, "Value", setting.ColumnName);
            builder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { setting.ColumnName = value; }));
            builder.CloseComponent();
        }

        builder.OpenElement(32, "div");
        builder.OpenElement(33, "input");
        builder.AddAttribute(34, "type", "text");
        builder.AddAttribute(35, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
        builder.AddAttribute(36, "value", BindConverter.FormatValue(setting.DisplayName));
        // CreateBinder with SetUpdatesAttributeName gives two-way binding: a change writes
        // DisplayName and the renderer keeps the DOM value attribute in step.
        builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { setting.DisplayName = value; }, setting.DisplayName));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrEmpty(setting.ColumnName))
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-flex tw-items-center tw-space-x-4");

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "tw-flex-1");
            builder.OpenComponent<ValdetorDropdownEnumSingle<DisplayFormat>>(42);
            builder.AddComponentParameter(43, "Items", GetValidFormats(setting.ColumnName));
            builder.AddComponentParameter(44, "SelectedItem", setting.Format);
            builder.AddComponentParameter(45, "SelectedItemChanged", EventCallback.Factory.Create<DisplayFormat>(this, (DisplayFormat value) => { setting.Format = value; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(46, "\r\n                                        ");
            builder.OpenElement(47, "i");
            builder.AddAttribute(48, "class", "fas fa-trash tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
            // Removing the setting frees its column, which reappears in GetColumnNames and can
            // re-enable the add button.
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveColumn(setting)));
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
        builder.OpenComponent<SuperButton>(65);
        builder.AddComponentParameter(66, "ButtonType", ButtonType.Primary);
        builder.AddComponentParameter(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
        builder.AddAttribute(68, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(69, "<span>Save</span>");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
