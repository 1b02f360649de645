/*
 * Code-behind for a Blazor editor that lets a user change a block template's title, description,
 * default-selection flag and format settings. OnInitialized copies the template into editable
 * properties, parses the JSON FormatSettings into a dictionary, and loads the panel types and
 * preview formats that fit the runtime type of the block's output value. UpdateTemplate writes the
 * edits back into that same dictionary, serializes it onto Template and raises OnUpdateTemplate
 * with the changed template.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;

namespace valdetor.Studio.Shared.Components.TemplateEditors;

public partial class SingleValueTemplateSelectorEditor : ComponentBase
{
    [Parameter]
    public DashboardBlock DashboardBlock { get; set; }

    [Parameter]
    public TblBlockTemplate Template { get; set; }

    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required ValdetorDbService DBService { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    private ILogger<SingleValueTemplateSelectorEditor> Log { get; set; }

    [Inject]
    public required IStringLocalizer<Resources.SharedResources> L { get; set; }

    [Inject]
    public required ISessionBus SessionBus { get; set; }

    [Parameter]
    public EventCallback<TblBlockTemplate> OnUpdateTemplate { get; set; }

    public string TemplateTitle { get; set; }
    public string TemplateDescription { get; set; }
    /// <summary>
    /// Parsed from Template.FormatSettings during initialization and shared with UpdateTemplate,
    /// which reserializes it.
    /// </summary>
    public Dictionary<string, object> FormatSettings { get; private set; }
    public string TemplateDefaultPanelType { get; set; }
    public string TemplateDefaultFormat { get; set; }
    public bool DefaultCalculatorPanel { get; set; }
    public Dictionary<string, string> PreviewFormats { get; private set; }
    public DashboardPanelBase[] DashboardPanelTypes { get; private set; }
    public bool SelectedByDefault { get; set; }

    protected override void OnInitialized()
    {
        TemplateTitle = Template.BlockTitle;
        TemplateDescription = Template.BlockDescription;

        FormatSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(Template.FormatSettings);

        // A stored value that is not a string becomes null through the as cast.
        if (FormatSettings.TryGetValue("FormatText", out object format))
            TemplateDefaultFormat = format as string;

        if (FormatSettings.TryGetValue("DefaultPanelType", out object panelType))
            TemplateDefaultPanelType = panelType as string;

        SelectedByDefault = Template.SelectedByDefault;

        GetValidPanelTypes();
        GetValidFormats();
    }

    private void GetValidPanelTypes()
    {
        try
        {
            // If the factory's result is not a DashboardPanelBase array, the as cast leaves this
            // null; on an exception the error is logged and shown, and the property keeps its
            // prior value.
            DashboardPanelTypes = DashboardPanelFactory.Instance.GetValidPanels(DashboardBlock.Output.OutputValue) as DashboardPanelBase[];
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex);
        }
    }

    private void GetValidFormats()
    {
        // A null output value passes a null type to the helper.
        PreviewFormats = GetFormatHelper.GetValidFormats(DashboardBlock.Output.OutputValue?.GetType());
    }

    public async Task UpdateTemplate()
    {
        // Only keys already in the dictionary are rewritten, so an edited format or panel type is
        // not saved if the stored JSON lacked that key.
        foreach (var key in FormatSettings.Keys)
        {
            switch (key)
            {
                case "FormatText":
                    // Always overwritten, even when the edited format is null or empty.
                    FormatSettings[key] = TemplateDefaultFormat;
                    break;

                case "DefaultPanelType":
                    // An empty selection keeps the stored panel type.
                    if (!String.IsNullOrEmpty(TemplateDefaultPanelType))
                        FormatSettings[key] = TemplateDefaultPanelType;
                    break;
            }
        }

        Template.FormatSettings = JsonConvert.SerializeObject(FormatSettings);

        // An empty title keeps the existing one, while the description below is copied even when
        // empty.
        if (!String.IsNullOrEmpty(TemplateTitle))
            Template.BlockTitle = TemplateTitle;

        Template.BlockDescription = TemplateDescription;
        Template.SelectedByDefault = SelectedByDefault;

        await OnUpdateTemplate.InvokeAsync(Template);
    }

    /// <summary>
    /// Generic function to try to get a formatted value.
    /// </summary>
    private string GetFormattedPreviewValue(dynamic value, string formatKey)
    {
        if (value == null)
            return string.Empty;

        // Null when no application state is cascaded.
        var tenandId = ApplicationState?.GetCurrentTenantId();

        switch (value?.GetType())
        {
            // Casting the dynamic value to decimal, double or float selects the tenant-aware
            // overload; for example, 3.5m goes to the decimal overload with the tenant id.
            case Type t when t == typeof(decimal):
                return GetFormatHelper.GetFormattedValue((decimal)value, formatKey, tenandId);

            case Type t when t == typeof(double):
                return GetFormatHelper.GetFormattedValue((double)value, formatKey, tenandId);

            case Type t when t == typeof(float):
                return GetFormatHelper.GetFormattedValue((float)value, formatKey, tenandId);

            default:
                // Any other type uses the overload without a tenant id.
                return GetFormatHelper.GetFormattedValue(value, formatKey);
        }
    }
}
