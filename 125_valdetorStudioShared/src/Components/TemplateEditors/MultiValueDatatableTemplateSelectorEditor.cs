/*
 * Blazor form for editing a block template's title, description, default panel type and default
 * format, with its markup built by hand in BuildRenderTree. OnInitialized copies the template's
 * fields and two entries of its JSON FormatSettings into bindable properties. It then looks up
 * which panel types and formats suit the dashboard block's current output value. The inputs write
 * back to those properties through onchange binders. UpdateTemplate copies them into the template,
 * reserializes FormatSettings and passes the template to the parent through OnUpdateTemplate.
 */
#nullable disable
namespace valdetor.Studio.Shared.Components.TemplateEditors;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.ComponentBus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

public class MultiValueDatatableTemplateSelectorEditor : ComponentBase
{
	/// <summary>
	/// Shared by the title input, the description textarea and both selects.
	/// </summary>
	private const string InputCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

	[Parameter]
	public DashboardBlock DashboardBlock { get; set; }

	[Parameter]
	public TblBlockTemplate Template { get; set; }

	[CascadingParameter]
	public ValdetorApplicationState ApplicationState { get; set; }

	[Parameter]
	public EventCallback<TblBlockTemplate> OnUpdateTemplate { get; set; }

	[Inject]
	public required ValdetorDbService DBService { get; set; }

	[Inject]
	public required MessageService MessageService { get; set; }

	[Inject]
	private ILogger<MultiValueDatatableTemplateSelectorEditor> Log { get; set; }

	[Inject]
	public required IStringLocalizer<Resources.SharedResources> L { get; set; }

	[Inject]
	public required ISessionBus SessionBus { get; set; }


	public string TemplateTitle { get; set; }
	public string TemplateDescription { get; set; }
	/// <summary>
	/// Holds every key read from Template.FormatSettings, and UpdateTemplate writes it back whole,
	/// so any keys it does not edit survive unchanged.
	/// </summary>
	public Dictionary<string, object> FormatSettings { get; private set; }
	public string TemplateDefaultPanelType { get; set; }
	public string TemplateDefaultFormat { get; set; }
	public bool DefaultCalculatorPanel { get; set; }

	public Dictionary<string, string> PreviewFormats { get; private set; }

	/// <summary>
	/// Stays null when the lookup throws or the cast fails, and BuildRenderTree then leaves out the
	/// panel type selector.
	/// </summary>
	public DashboardPanelBase[] DashboardPanelTypes { get; private set; }

	protected override void OnInitialized()
	{
		TemplateTitle = Template.BlockTitle;
		TemplateDescription = Template.BlockDescription;
		// With a Dictionary<string, object> target, Newtonsoft returns JSON strings as strings, so
		// the "as string" reads below work only for string entries.
		FormatSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(Template.FormatSettings);

		if (FormatSettings.TryGetValue("FormatText", out var foundFormat))
		{
			// A non-string stored value, such as a number, turns into null here rather than
			// throwing.
			TemplateDefaultFormat = foundFormat as string;
		}

		if (FormatSettings.TryGetValue("DefaultPanelType", out var foundDefaultPanelType))
		{
			TemplateDefaultPanelType = foundDefaultPanelType as string;
		}

		// Both lookups read DashboardBlock.Output.OutputValue, so DashboardBlock must be supplied
		// before initialization.
		GetValidPanelTypes();
		GetValidFormats();
	}

	private void GetValidPanelTypes()
	{
		try
		{
			// The "as" cast gives null, not an exception, if the factory returns some other
			// collection type.
			DashboardPanelTypes = DashboardPanelFactory.Instance.GetValidPanels(DashboardBlock.Output.OutputValue) as DashboardPanelBase[];
		}
		catch (Exception ex)
		{
			Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
			// After an error, DashboardPanelTypes keeps whatever it held before, which is null on
			// the first run.
			MessageService.ShowError(ex);
		}
	}

	private void GetValidFormats()
	{
		// The null-conditional passes a null type when there is no output value.
		PreviewFormats = GetFormatHelper.GetValidFormats(((object)DashboardBlock.Output.OutputValue)?.GetType());
	}
	public async Task UpdateTemplate()
	{
		// Only keys already in the stored JSON are visited, so a format or panel type chosen for a
		// template whose JSON lacks that key is not saved.
		foreach (var key in FormatSettings.Keys)
		{
			switch (key)
			{
				case "FormatText":
					// FormatText is always overwritten, even with null, while DefaultPanelType
					// below is replaced only when a value was chosen.
					FormatSettings[key] = TemplateDefaultFormat;
					break;
				case "DefaultPanelType":
					if (!string.IsNullOrEmpty(TemplateDefaultPanelType))
					{
						FormatSettings[key] = TemplateDefaultPanelType;
					}
					break;
				default:
					break;
			}
		}
		Template.FormatSettings = JsonConvert.SerializeObject(FormatSettings);

		// A blank title keeps the old one, but the description is always replaced, so clearing it
		// clears the template's description.
		if (!string.IsNullOrEmpty(TemplateTitle))
		{
			Template.BlockTitle = TemplateTitle;
		}
		Template.BlockDescription = TemplateDescription;

		// The parent receives the same Template instance that was just changed.
		await OnUpdateTemplate.InvokeAsync(Template);
	}

	/// <summary>
	/// A null value gives an empty preview rather than a call into the helper.
	/// </summary>
	private string GetFormattedPreviewValue(dynamic value, string formatKey)
	{
		if (value == null)
		{
			return string.Empty;
		}
		// Null when no application state cascades in, and that null is then passed to the numeric
		// overloads.
		var currentTenantId = ApplicationState?.GetCurrentTenantId();
		// These are exact type checks, so only a boxed decimal, double or float gets the
		// tenant-aware overloads, and an int, for example, falls through to the final call.
		if (value.GetType() == typeof(decimal))
		{
			return GetFormatHelper.GetFormattedValue((decimal)value, formatKey, currentTenantId);
		}
		else if (value.GetType() == typeof(double))
		{
			return GetFormatHelper.GetFormattedValue((double)value, formatKey, currentTenantId);
		}
		else if (value.GetType() == typeof(float))
		{
			return GetFormatHelper.GetFormattedValue((float)value, formatKey, currentTenantId);
		}
		// Because value is dynamic, the overload is chosen at run time from the value's actual
		// type.
		return GetFormatHelper.GetFormattedValue(value, formatKey);
	}

	/// <summary>
	/// Sequence numbers are fixed per source position so the renderer can match frames between
	/// renders, and the loop bodies reuse the same numbers on each pass.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full");

		// Title
		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "form-group tw-w-full");
		builder.OpenElement(4, "label");
		builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
		builder.AddAttribute(6, "for", "templateTitle");
		builder.AddContent(7, L["Template.Title"].Value);
		builder.CloseElement();
		builder.OpenElement(9, "input");
		builder.AddAttribute(10, "id", "templateTitle");
		builder.AddAttribute(11, "class", InputCssClass);
		builder.AddAttribute(12, "type", "text");
		builder.AddAttribute(13, "placeholder", L["Template.EnterTextHere"].Value);
		builder.AddAttribute(14, "value", BindConverter.FormatValue(TemplateTitle));
		// The binder sets TemplateTitle on the change event, which fires when the field loses
		// focus, not on each keystroke.
		builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, value => TemplateTitle = value, TemplateTitle));
		// Marks "value" as the attribute this event updates, so the renderer keeps the DOM value
		// in step with TemplateTitle.
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.CloseElement();

		// Description
		builder.OpenElement(17, "div");
		builder.AddAttribute(18, "class", "tw-mb-6");
		builder.OpenElement(19, "div");
		builder.AddAttribute(20, "class", "tw-flex tw-h-5/6");
		builder.OpenElement(21, "div");
		builder.AddAttribute(22, "class", "tw-w-full");
		builder.OpenElement(23, "label");
		builder.AddAttribute(24, "class", "tw-font-Poppins tw-font-medium tw-text-sm");
		builder.AddAttribute(25, "for", "templateDescription");
		builder.AddContent(26, L["Template.Description"].Value);
		builder.CloseElement();
		builder.OpenElement(28, "textarea");
		builder.AddAttribute(29, "type", "text");
		builder.AddAttribute(30, "class", InputCssClass);
		builder.AddAttribute(31, "id", "templateDescription");
		builder.AddAttribute(32, "placeholder", L["Template.EnterDescription"].Value);
		builder.AddAttribute(33, "rows", "12");
		builder.AddAttribute(34, "value", BindConverter.FormatValue(TemplateDescription));
		builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, value => TemplateDescription = value, TemplateDescription));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		// Panel types
		if (DashboardPanelTypes != null)
		{
			// This section is rendered only when the panel lookup succeeded.
			builder.OpenElement(36, "div");
			builder.AddAttribute(37, "class", "form-group tw-w-full");
			builder.OpenElement(38, "label");
			builder.AddAttribute(39, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
			builder.AddAttribute(40, "for", "panelTypes");
			builder.AddContent(41, L["Template.PanelTypes"].Value);
			builder.CloseElement();
			builder.OpenElement(43, "select");
			builder.AddAttribute(44, "id", "panelTypes");
			builder.AddAttribute(45, "class", InputCssClass);
			builder.AddAttribute(46, "value", BindConverter.FormatValue(TemplateDefaultPanelType));
			builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, value => TemplateDefaultPanelType = value, TemplateDefaultPanelType));
			builder.SetUpdatesAttributeName("value");
			foreach (var panelType in DashboardPanelTypes)
			{
				builder.OpenElement(48, "option");
				// The option value is the panel's runtime class name, and that name is what
				// UpdateTemplate stores as DefaultPanelType.
				builder.AddAttribute(49, "value", panelType.GetType().Name);
				builder.AddContent(50, panelType.GetPanelTypeDisplayName());
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
		}

		// Formats
		if (PreviewFormats != null)
		{
			builder.OpenElement(51, "div");
			builder.AddAttribute(52, "class", "form-group tw-w-full");
			builder.OpenElement(53, "label");
			builder.AddAttribute(54, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
			builder.AddAttribute(55, "for", "panelTypes");
			builder.AddContent(56, L["Template.Format"].Value);
			builder.CloseElement();
			builder.OpenElement(58, "select");
			builder.AddAttribute(59, "id", "formatSelector");
			builder.AddAttribute(60, "class", InputCssClass);
			builder.AddAttribute(61, "value", BindConverter.FormatValue(TemplateDefaultFormat));
			builder.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, value => TemplateDefaultFormat = value, TemplateDefaultFormat));
			builder.SetUpdatesAttributeName("value");
			foreach (var format in PreviewFormats)
			{
				builder.OpenElement(63, "option");
				builder.AddAttribute(64, "value", format.Key);
				// Each option previews the block's current output in that format, so a format
				// whose preview is "1,234.50" with description "Number" reads "1,234.50 | Number".
				object previewValue = GetFormattedPreviewValue(DashboardBlock.Output.OutputValue, format.Key);
				builder.AddContent(65, string.Format("{0} | {1}", previewValue, format.Value));
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
		}

		// Closes the outer flex column opened at the start.
		builder.CloseElement();
	}
}
