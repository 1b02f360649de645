/*
 * Shows a dialog for editing per-column display settings, where each row maps one column from
 * ColumnMap to a display name and a display format. The dialog edits a working copy,
 * DisplaySettings, which is built from ExistingDisplaySettings when the component starts. The Add
 * button appends a blank row, and a blank row offers a dropdown of the columns not yet used.
 * Picking a column fills in that row's name, its title-cased display name and the first format
 * valid for the column's type. After that the row shows a read-only column box, an editable
 * display name, a format dropdown and a delete icon. Save passes the working copy to OnSubmit, and
 * the header close action invokes OnClose(true).
 */
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Shared.Extensions;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json;

namespace valdetor.CalculatorViews.Info
{
    public class CalculatorDataColumnFormatDialog : ComponentBase
    {
        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        [Parameter]
        public EventCallback<DataColumnDisplaySettings> OnSubmit { get; set; }

        [Parameter]
        public DataColumnDisplaySettings ExistingDisplaySettings { get; set; }

        DataColumnDisplaySettings DisplaySettings { get; set; }

        [Parameter]
        public Dictionary<string, Type> ColumnMap { get; set; }

        /// <summary>
        /// Uses a copy of the passed-in settings object as the working copy when one is given, otherwise
        /// starts empty. BuildBody calls Any() on DataColumnSettings, so that list must never be
        /// null.
        /// </summary>
        protected override void OnInitialized()
        {
            // Starts from a new settings object, so the dialog has a working copy even when no
            // existing settings are passed in.
            DisplaySettings = new DataColumnDisplaySettings();
            if (ExistingDisplaySettings != null)
            {
                // The JSON round trip builds a new object graph, so edits change only this copy.
                // If the dialog is closed without saving, ExistingDisplaySettings stays as it was.
                DisplaySettings = JsonSerializer.Deserialize<DataColumnDisplaySettings>(JsonSerializer.Serialize(ExistingDisplaySettings));
            }
        }

        /// <summary>
        /// Builds a filled row for one ColumnMap entry. Format is the first valid format for the
        /// entry's type, or default(DisplayFormat) when the factory returns an empty list.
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
        /// Looks up the column's type in ColumnMap, so ColumnMap must not be null. An empty name,
        /// or a name that is not in the map, gets an empty list, and FirstOrDefault on that list
        /// yields default(DisplayFormat).
        /// </summary>
        private List<DisplayFormat> GetValidFormats(string columnName)
        {
            if (!string.IsNullOrEmpty(columnName))
            {
                var dataType = ColumnMap.GetValueOrDefault(columnName);
                if (dataType != default)
                {
                    return DisplayFormatterFactory.GetValidFormats(dataType);
                }
            }

            return new List<DisplayFormat>();
        }

        /// <summary>
        /// Appends a row with no column name. BuildBody renders such a row with a column-picker
        /// dropdown instead of the read-only box.
        /// </summary>
        private void AddNewSetting()
        {
            DisplaySettings.DataColumnSettings.Add(new SuperDataTableColumnFormatter());
        }

        /// <summary>
        /// Runs when the dropdown of a blank row picks a column. Once ColumnName is set, the next
        /// render shows the read-only box, the format dropdown and the delete icon for this row,
        /// and the column drops out of GetColumnNames.
        /// </summary>
        private void HandleInitialSettingChange(SuperDataTableColumnFormatter setting, object columnValue)
        {
            setting.ColumnName = $"{columnValue}";
            setting.DisplayName = $"{columnValue}".ToTitleCases();
            setting.Format = GetValidFormats(setting.ColumnName).FirstOrDefault();
        }

        /// <summary>
        /// Returns a fresh list of the ColumnMap keys with every column already used by a row
        /// removed, so each column can be chosen once. For example, map keys [a, b, c] with rows
        /// for a and a blank row give [b, c]; the blank row's empty name matches no key.
        /// </summary>
        private List<string> GetColumnNames()
        {
            List<string> validColumns = ColumnMap.Keys.ToList();
            if(validColumns != null)
            {
                foreach(var item in DisplaySettings.DataColumnSettings)
                {
                    if (validColumns.Contains(item.ColumnName))
                    {
                        validColumns.Remove(item.ColumnName);
                    }
                }
            }

            return validColumns;
        }

        private void RemoveColumn(SuperDataTableColumnFormatter setting)
        {
            if (DisplaySettings.DataColumnSettings != null)
            {
                DisplaySettings.DataColumnSettings.Remove(setting);
            }
        }

        /// <summary>
        /// The first check counts blank rows too. For example, with 3 map entries, 3 blank rows
        /// disable Add even though every column is still unused. Otherwise Add stays enabled while
        /// at least one column is not yet in use.
        /// </summary>
        private bool DisableAddSettings()
        {
            if (DisplaySettings.DataColumnSettings.Count == ColumnMap.Count)
            {
                return true;
            }

            var validColumns = GetColumnNames();
            if (validColumns != null && validColumns.Any())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hands back the working copy. IsDialogShown is always passed as true here, so hiding the
        /// dialog is left to the parent.
        /// </summary>
        private async Task SaveSettings()
        {
            await OnSubmit.InvokeAsync(DisplaySettings);
        }

        /// <summary>
        /// Renders the dialog shell, with the Body and Footer fragments built by BuildBody and
        /// BuildFooter. Sequence numbers are fixed literals for each call site, as Blazor's
        /// render-tree diffing expects.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "60%");
            builder.AddComponentParameter(2, "Height", "70%");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, new Func<Task>(() => OnClose.InvokeAsync(true))));
            builder.AddAttribute(5, "Header", (RenderFragment)(header =>
                header.AddMarkupContent(6, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-xl\">Column Format Settings</div>")));
            builder.AddAttribute(7, "Body", (RenderFragment)BuildBody);
            builder.AddAttribute(62, "Footer", (RenderFragment)BuildFooter);
            builder.CloseComponent();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            // When there are rows, this branch renders the Add toolbar, the header row and the row
            // grid, then returns early. Otherwise the empty-state block further down renders
            // instead.
            if (DisplaySettings.DataColumnSettings.Any())
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "tw-w-full tw-h-full tw-overflow-hidden tw-flex tw-flex-col");

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-justify-end");
                builder.OpenComponent<SuperButton>(12);
                builder.AddComponentParameter(13, "ButtonType", ButtonType.Primary);
                builder.AddComponentParameter(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewSetting));
                // Recomputed on every render, so the Add button updates as rows are added, picked
                // or removed.
                builder.AddComponentParameter(15, "Disabled", DisableAddSettings());
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
                    content.AddMarkupContent(17, "<span>Add Column Format</span>")));
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(19,
                    "<div class=\"tw-grid tw-grid-cols-3 tw-gap-4 tw-pb-4\">" +
                    "<div class=\"tw-space-y-1\"><div for=\"dataColumn\">Column</div></div>" +
                    "<div class=\"tw-space-y-1\"><div for=\"displayName\">Display Name</div></div>" +
                    "<div class=\"tw-space-y-1\"><div for=\"displayFormat\">Format</div></div>" +
                    "</div>");

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "tw-flex-1 tw-overflow-y-auto");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "tw-grid tw-grid-cols-3 tw-gap-4");

                // Each row fills the three-column grid in this order: the column cell, the
                // display-name input, then the format cell. The format cell is rendered only after
                // a column has been picked.
                if (DisplaySettings != null && DisplaySettings.DataColumnSettings != null)
                {
                    foreach (var setting in DisplaySettings.DataColumnSettings)
                    {
                        if (string.IsNullOrEmpty(setting.ColumnName))
                        {
                            builder.OpenComponent<ValdetorDropdownTextSingle>(24);
                            // Offers only the columns not yet used, recomputed on each render.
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
                            builder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => setting.ColumnName = value));
                            builder.CloseComponent();
                        }

                        builder.OpenElement(32, "div");
                        builder.OpenElement(33, "input");
                        builder.AddAttribute(34, "type", "text");
                        builder.AddAttribute(35, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                        // This and the next two calls are the manual form of @bind. The value is
                        // formatted for the input, and onchange writes the text back to
                        // DisplayName. SetUpdatesAttributeName tells the renderer that the browser
                        // event changes "value", so the diff stays in step with what the user
                        // typed.
                        builder.AddAttribute(36, "value", BindConverter.FormatValue(setting.DisplayName));
                        builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => setting.DisplayName = value, setting.DisplayName));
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
                            // The format choices depend on the selected column's type in
                            // ColumnMap.
                            builder.AddComponentParameter(43, "Items", GetValidFormats(setting.ColumnName));
                            builder.AddComponentParameter(44, "SelectedItem", setting.Format);
                            builder.AddComponentParameter(45, "SelectedItemChanged", EventCallback.Factory.Create<DisplayFormat>(this, (DisplayFormat value) => setting.Format = value));
                            builder.CloseComponent();
                            builder.CloseElement();
                            builder.OpenElement(47, "i");
                            builder.AddAttribute(48, "class", "fas fa-trash tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
                            // The handler runs on click, after rendering has finished, so the list
                            // is not changed while the foreach above is running.
                            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveColumn(setting)));
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // Skips the empty-state markup below.
                return;
            }

            // The empty state shows the same Add button, with the same disabled rule.
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-text-center tw-font-Poppins tw-flex tw-flex-col tw-h-full tw-w-full tw-items-center tw-justify-center");
            builder.AddMarkupContent(52, "<h3 class=\"tw-mt-2 tw-text-sm tw-font-medium tw-text-gray-900\">No selection</h3>");
            builder.AddMarkupContent(53, "<p class=\"tw-mt-1 tw-text-sm tw-text-gray-500\">Get started by adding a column to format.</p>");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "tw-mt-6 tw-text-left");
            builder.OpenComponent<SuperButton>(56);
            builder.AddComponentParameter(57, "ButtonType", ButtonType.Primary);
            builder.AddComponentParameter(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewSetting));
            builder.AddComponentParameter(59, "Disabled", DisableAddSettings());
            builder.AddAttribute(60, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(61, "<span>Add Column Format</span>")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The footer holds only the Save button.
        /// </summary>
        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
            builder.OpenComponent<SuperButton>(65);
            builder.AddComponentParameter(66, "ButtonType", ButtonType.Primary);
            builder.AddComponentParameter(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
            builder.AddAttribute(68, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(69, "<span>Save</span>")));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
