/*
 * Shows a modal dialog where the user builds a list of per-column display settings and hands that
 * list back to the parent. OnInitialized takes the parent's existing list, or an empty one if
 * there is none. The Add button adds blank rows, and each blank row offers only the ColumnMap
 * names that no other row uses yet. Picking a name fills in the row's column name, its display
 * name and the first format the formatter factory allows for that column's mapped type. Save
 * passes the list to OnSubmit, and the dialog's close action calls OnClose with true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Extensions;
using valdetor.Types.Formatters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Blazor.SimpleComponents.Format;

public class DataColumnFormatDialog : ComponentBase
{
	/// <summary>
	/// Raised with true when the dialog reports a close. This component never closes itself, so the
	/// parent decides whether to stop rendering it.
	/// </summary>
	[Parameter] public EventCallback<bool> OnClose { get; set; }
	/// <summary>
	/// Receives the same list object the dialog edits (DisplaySettings), not a copy of it.
	/// </summary>
	[Parameter] public EventCallback<List<DataTableColumnFormatSettings>> OnSubmit { get; set; }
	/// <summary>
	/// When supplied, this list is the one the dialog edits. Adding, removing or editing rows
	/// therefore changes the caller's list even if Save is never pressed.
	/// </summary>
	[Parameter] public List<DataTableColumnFormatSettings>? ExistingDisplaySettings { get; set; }
	/// <summary>
	/// Maps each column name to its data type. The keys fill the column picker, and the type
	/// decides which formats a column may use.
	/// </summary>
	[Parameter] public Dictionary<string, Type>? ColumnMap { get; set; }

	/// <summary>
	/// The rows being edited. After OnInitialized it is never null, because it holds either the
	/// empty list or the parent's list.
	/// </summary>
	private List<DataTableColumnFormatSettings>? DisplaySettings { get; set; }

	protected override void OnInitialized()
	{
		// Starts from an empty list so that Add works when the parent passes no existing settings.
		DisplaySettings = new List<DataTableColumnFormatSettings>();

		// Takes the reference itself, so the dialog and the parent share one list.
		if (ExistingDisplaySettings != null)
			DisplaySettings = ExistingDisplaySettings;
	}

	/// <summary>
	/// Builds a fully filled row from one map entry. If the factory returns no formats for the
	/// type, FirstOrDefault leaves Format at its default value.
	/// </summary>
	private DataTableColumnFormatSettings GenerateColumnSetting(KeyValuePair<string, Type> columnData)
	{
		return new DataTableColumnFormatSettings()
		{
			ColumnName = columnData.Key,
			DisplayName = columnData.Key.ToTitleCases(" "),
			Format = GetValidFormats(columnData.Value).FirstOrDefault()
		};
	}

	private List<DisplayFormat> GetValidFormats(Type dataType)
	{
		return DisplayFormatterFactory.GetValidFormats(dataType);
	}

	/// <summary>
	/// Looks up the column's type in ColumnMap and asks the factory for that type's formats. It
	/// returns an empty list when the name is null or empty, when ColumnMap is null, or when the
	/// name is not a key. For example, with ColumnMap {"Amount": typeof(decimal)}, "Amount" gives
	/// the decimal formats and "Other" gives an empty list.
	/// </summary>
	private List<DisplayFormat> GetValidFormats(string? columnName)
	{
		if (!string.IsNullOrEmpty(columnName))
		{
			var columnDataType = ColumnMap?.GetValueOrDefault(columnName);

			if (columnDataType != null)
				return DisplayFormatterFactory.GetValidFormats(columnDataType);
		}

		return new List<DisplayFormat>();
	}

	/// <summary>
	/// Adds a blank setting. Because its ColumnName is empty, it renders as a column picker until
	/// the user chooses a name.
	/// </summary>
	private void AddNewSetting()
	{
		DisplaySettings?.Add(new DataTableColumnFormatSettings());
	}

	/// <summary>
	/// Runs when a blank row's column picker changes. String interpolation turns a null value into
	/// "", which keeps the row in picker mode. Any other value becomes the column name, its
	/// ToTitleCases form becomes the display name, and the first valid format for the mapped type
	/// is preselected.
	/// </summary>
	private void HandleInitialSettingChange(DataTableColumnFormatSettings setting, object? columnValue)
	{
		setting.ColumnName = $"{columnValue}";
		setting.DisplayName = $"{columnValue}".ToTitleCases(" ");
		setting.Format = GetValidFormats(setting.ColumnName).FirstOrDefault();
	}

	/// <summary>
	/// Copies the ColumnMap keys with ToList, then removes every name a row already uses, so the
	/// map itself is never changed. For example, keys {A, B, C} with rows A and one blank row give
	/// {B, C}. Returns null when ColumnMap is null.
	/// </summary>
	private List<string>? GetColumnNames()
	{
		var columns = ColumnMap?.Keys.ToList();

		if (columns != null && DisplaySettings != null)
		{
			foreach (var setting in DisplaySettings)
			{
				if (!string.IsNullOrEmpty(setting.ColumnName) && columns.Contains(setting.ColumnName))
					columns.Remove(setting.ColumnName);
			}
		}

		return columns;
	}

	/// <summary>
	/// Removes the row by reference from the shared list. The next render drops it, and its column
	/// name becomes pickable again.
	/// </summary>
	private void RemoveColumn(DataTableColumnFormatSettings setting)
	{
		DisplaySettings?.Remove(setting);
	}

	/// <summary>
	/// The first test counts rows, blank ones included, against the number of map keys. Both counts
	/// being null also compares equal. For example, with keys {A, B, C} and rows A plus two blank
	/// rows, 3 == 3 disables Add even though B and C are still unused. Otherwise Add stays enabled
	/// while GetColumnNames has at least one name, and is disabled when ColumnMap is null.
	/// </summary>
	private bool DisableAddSettings()
	{
		if (DisplaySettings?.Count == ColumnMap?.Count) return true;

		var columns = GetColumnNames();

		if (columns != null && columns.Any())
			return false;

		return true;
	}

	/// <summary>
	/// Passes the working list to the parent. Closing the dialog is left to the parent.
	/// </summary>
	private async Task SaveSettings()
	{
		await OnSubmit.InvokeAsync(DisplaySettings);
	}

	/// <summary>
	/// Renders a SuperDialog with a fixed header, a body that lists the rows or shows an
	/// empty-state prompt, and a footer holding the Save button.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<valdetor.Super.Components.Dialog.SuperDialog>(0);
		__builder.AddComponentParameter(1, "Width", "60%");
		__builder.AddComponentParameter(2, "Height", "70%");
		// The dialog is shown whenever this component renders, so whoever renders it controls
		// whether it is visible.
		__builder.AddComponentParameter(3, "IsDialogShown", true);
		__builder.AddComponentParameter(4, "OnCloseDialog", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(true)));
		__builder.AddAttribute(5, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
			__builder2.AddMarkupContent(6, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-xl\">Column Format Settings</div>");
		}
		));
		__builder.AddAttribute(7, "Body", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
			// Lists rows only when at least one exists. An empty or null list falls through to the
			// "No selection" prompt below.
			if (DisplaySettings?.Any() == true)
			{
				__builder2.OpenElement(8, "div");
				__builder2.AddAttribute(9, "class", "tw-w-full tw-h-full tw-overflow-hidden tw-flex tw-flex-col");
				__builder2.OpenElement(10, "div");
				__builder2.AddAttribute(11, "class", "tw-flex tw-items-center tw-justify-end");
				__builder2.OpenComponent<valdetor.Super.Components.Button.SuperButton>(12);
				__builder2.AddComponentParameter(13, "ButtonType", global::valdetor.Super.Components.Button.ButtonType.Primary);
				__builder2.AddComponentParameter(14, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, AddNewSetting));
				// Recomputed on every render, so the button re-enables once a row is removed and
				// disables once enough rows exist.
				__builder2.AddComponentParameter(15, "Disabled", DisableAddSettings());
				__builder2.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
					__builder3.AddMarkupContent(17, "<span>Add Column Format</span>");
				}
				));
				__builder2.CloseComponent();
				__builder2.CloseElement();
				__builder2.AddMarkupContent(18, "\r\n                ");
				__builder2.AddMarkupContent(19, "<div class=\"tw-grid tw-grid-cols-3 tw-gap-4 tw-pb-4\"><div class=\"tw-space-y-1\"><div for=\"dataColumn\">Column</div></div>\r\n                    <div class=\"tw-space-y-1\"><div for=\"displayName\">Display Name</div></div>\r\n                    <div class=\"tw-space-y-1\"><div for=\"displayFormat\">Format</div></div></div>\r\n                ");
				__builder2.OpenElement(20, "div");
				__builder2.AddAttribute(21, "class", "tw-flex-1 tw-overflow-y-auto");
				__builder2.OpenElement(22, "div");
				__builder2.AddAttribute(23, "class", "tw-grid tw-grid-cols-3 tw-gap-4");
				if (DisplaySettings != null)
				{
					foreach (var setting in DisplaySettings)
					{
						if (setting != null)
						{
							// A row with no column yet shows a picker instead of the read-only
							// name, and the format and remove controls further down are skipped
							// for it.
							if (string.IsNullOrEmpty(setting.ColumnName))
							{
								__builder2.OpenComponent<valdetor.Blazor.SimpleComponents.Dropdown.Text.ValdetorDropdownTextSingle>(24);
								// Computed per row at render time. Names taken by filled rows are
								// left out, but two blank rows offer the same names until one of
								// them is filled.
								__builder2.AddComponentParameter(25, "Items", GetColumnNames());
								// Each loop iteration captures its own setting, so a choice in
								// this picker updates only this row.
								__builder2.AddComponentParameter(26, "OnSelectedItemChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, (x) => HandleInitialSettingChange(setting, x)));
								__builder2.CloseComponent();
							}
							else
							{
								// Shows the chosen column name read-only. Changing the column
								// means removing the row and adding a new one.
								__builder2.OpenComponent<valdetor.Blazor.SimpleComponents.Inputs.ValdetorSimpleInputText>(27);
								__builder2.AddComponentParameter(28, "disable", true);
								__builder2.AddComponentParameter(29, "readonly", true);
								__builder2.AddComponentParameter(30, "Value", setting.ColumnName);
								__builder2.AddComponentParameter(31, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, new System.Action<string>(__value => setting.ColumnName = __value), setting.ColumnName)));
								__builder2.CloseComponent();
							}

							__builder2.OpenElement(32, "div");
							__builder2.OpenElement(33, "input");
							__builder2.AddAttribute(34, "type", "text");
							__builder2.AddAttribute(35, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
							__builder2.AddAttribute(36, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(setting.DisplayName));
							// Writes the edited display name into this row's setting when the
							// input's change event fires, not on every keystroke.
							__builder2.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(37, "onchange", Microsoft.AspNetCore.Components.EventCallbackFactoryBinderExtensions.CreateBinder(Microsoft.AspNetCore.Components.EventCallback.Factory, this, new System.Action<string>((string __value) => { setting.DisplayName = __value; }), setting.DisplayName, null));
							__builder2.SetUpdatesAttributeName("value");
							__builder2.CloseElement();
							__builder2.CloseElement();

							// The format picker and the trash icon need a column name, because the
							// valid formats depend on that column's mapped type.
							if (!string.IsNullOrEmpty(setting.ColumnName))
							{
								__builder2.OpenElement(38, "div");
								__builder2.AddAttribute(39, "class", "tw-flex tw-items-center tw-space-x-4");
								__builder2.OpenElement(40, "div");
								__builder2.AddAttribute(41, "class", "tw-flex-1");
								__builder2.OpenComponent<valdetor.Blazor.SimpleComponents.Dropdown.Enum.ValdetorDropdownEnumSingle<valdetor.Types.Formatters.DisplayFormat>>(42);
								// The options come from the column's mapped type. If the column is
								// no longer in ColumnMap, the list is empty.
								__builder2.AddComponentParameter(43, "Items", GetValidFormats(setting.ColumnName));
								__builder2.AddComponentParameter(44, "SelectedItem", setting.Format);
								__builder2.AddComponentParameter(45, "SelectedItemChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<valdetor.Types.Formatters.DisplayFormat>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<valdetor.Types.Formatters.DisplayFormat>(this, new System.Action<valdetor.Types.Formatters.DisplayFormat>(__value => setting.Format = __value), setting.Format)));
								__builder2.CloseComponent();
								__builder2.CloseElement();
								__builder2.AddMarkupContent(46, "\r\n                                            ");
								__builder2.OpenElement(47, "i");
								__builder2.AddAttribute(48, "class", "fas fa-trash tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
								// Captures this row so that clicking the icon removes exactly this
								// setting from the shared list.
								__builder2.AddAttribute<MouseEventArgs>(49, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveColumn(setting)));
								__builder2.CloseElement();
								__builder2.CloseElement();
							}
						}
					}
				}
				__builder2.CloseElement();
				__builder2.CloseElement();
				__builder2.CloseElement();
			}
			else
			{
				// Empty state: the same Add button and disable rule as the populated view, so the
				// first row can be created from here.
				__builder2.OpenElement(50, "div");
				__builder2.AddAttribute(51, "class", "tw-text-center tw-font-Poppins tw-flex tw-flex-col tw-h-full tw-w-full tw-items-center tw-justify-center");
				__builder2.AddMarkupContent(52, "<h3 class=\"tw-mt-2 tw-text-sm tw-font-medium tw-text-gray-900\">No selection</h3>\r\n                ");
				__builder2.AddMarkupContent(53, "<p class=\"tw-mt-1 tw-text-sm tw-text-gray-500\">Get started by adding a column to format.</p>\r\n                ");
				__builder2.OpenElement(54, "div");
				__builder2.AddAttribute(55, "class", "tw-mt-6 tw-text-left");
				__builder2.OpenComponent<valdetor.Super.Components.Button.SuperButton>(56);
				__builder2.AddComponentParameter(57, "ButtonType", global::valdetor.Super.Components.Button.ButtonType.Primary);
				__builder2.AddComponentParameter(58, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, AddNewSetting));
				__builder2.AddComponentParameter(59, "Disabled", DisableAddSettings());
				__builder2.AddAttribute(60, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
					__builder3.AddMarkupContent(61, "<span>Add Column Format</span>");
				}
				));
				__builder2.CloseComponent();
				__builder2.CloseElement();
				__builder2.CloseElement();
			}
		}
		));
		__builder.AddAttribute(62, "Footer", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
			__builder2.OpenElement(63, "div");
			__builder2.AddAttribute(64, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
			__builder2.OpenComponent<valdetor.Super.Components.Button.SuperButton>(65);
			__builder2.AddComponentParameter(66, "ButtonType", global::valdetor.Super.Components.Button.ButtonType.Primary);
			// Save only raises OnSubmit and does not close the dialog.
			__builder2.AddComponentParameter(67, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
			__builder2.AddAttribute(68, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
				__builder3.AddMarkupContent(69, "<span>Save</span>");
			}
			));
			__builder2.CloseComponent();
			__builder2.CloseElement();
		}
		));
		__builder.CloseComponent();
	}
}
