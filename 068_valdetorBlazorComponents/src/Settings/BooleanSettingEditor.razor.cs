using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Studio.SettingService.Settings;

namespace valdetor.Blazor.Components.Settings;

/// <summary>
/// A reusable component for editing boolean/enable-disable settings.
/// Displays a dropdown with configurable enabled/disabled text options.
/// </summary>
public class BooleanSettingEditor : ComponentBase
{
    /// <summary>
    /// The settings data source to use for loading and saving.
    /// </summary>
    [Parameter]
    public ISettingsDataSource DataSource { get; set; }

    /// <summary>
    /// The setting key to load and save.
    /// </summary>
    [Parameter]
    public string SettingKey { get; set; } = string.Empty;

    /// <summary>
    /// The label displayed above the dropdown.
    /// </summary>
    [Parameter]
    public string Label { get; set; } = "Setting";

    /// <summary>
    /// The text displayed for the true/enabled value.
    /// </summary>
    [Parameter]
    public string EnabledText { get; set; } = "Enable";

    /// <summary>
    /// The text displayed for the false/disabled value.
    /// </summary>
    [Parameter]
    public string DisabledText { get; set; } = "Disable";

    /// <summary>
    /// The category for the setting when saving.
    /// </summary>
    [Parameter]
    public string Category { get; set; } = "General";

    /// <summary>
    /// Help text displayed below the dropdown.
    /// </summary>
    [Parameter]
    public string HelpText { get; set; }

    /// <summary>
    /// Description text saved with the setting.
    /// </summary>
    [Parameter]
    public string Description { get; set; }

    /// <summary>
    /// Callback when the value changes.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnValueChanged { get; set; }

    /// <summary>
    /// Callback when setting is reverted to default.
    /// </summary>
    [Parameter]
    public EventCallback OnRevertedToDefault { get; set; }

    /// <summary>
    /// The current setting info (loaded from data source).
    /// </summary>
    public SettingInfo SettingInfo { get; private set; }

    /// <summary>
    /// The current selected value as a string ("true" or "false").
    /// </summary>
    public string CurrentValue { get; private set; }

    /// <summary>
    /// Sequence numbers are tied to source positions and must stay unique and constant, because the
    /// renderer diffs by them across renders and branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-2");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "tw-text-sm tw-font-Poppins tw-font-medium tw-text-headertext tw-pb-1");
        builder.AddContent(4, Label);
        builder.CloseElement();

        // The indicator appears only for layered data sources, and only after a setting has been
        // loaded.
        if ((DataSource?.ShowInheritanceIndicator ?? false) && SettingInfo != null)
        {
            builder.OpenComponent<SettingInheritanceIndicator>(5);
            builder.AddAttribute(6, "Source", SettingInfo.Source);
            builder.AddAttribute(7, "InheritedDisplayValue", GetDisplayValue(SettingInfo.InheritedValue));
            builder.AddAttribute(8, "DefaultDisplayValue", GetDisplayValue(SettingInfo.DefaultValue));
            builder.AddAttribute(9, "OnRevertToDefault", EventCallback.Factory.Create(this, HandleRevertToDefault));
            builder.CloseComponent();
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-flex tw-flex-col tw-w-3/5");

        builder.OpenElement(12, "select");
        builder.AddAttribute(13, "class", "tw-font-Poppins tw-text-headertext tw-rounded-lg tw-p-2 tw-border tw-border-gray-300");
        builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleValueChanged));
        // The options use bool.TrueString and bool.FalseString ("True" and "False"), so a stored
        // value selects an option only if it matches that casing exactly.
        builder.AddAttribute(15, "value", CurrentValue);

        builder.OpenElement(16, "option");
        builder.AddAttribute(17, "class", "tw-px-2 tw-py-4");
        builder.AddAttribute(18, "value", bool.TrueString);
        builder.AddContent(19, EnabledText);
        builder.CloseElement();

        builder.OpenElement(20, "option");
        builder.AddAttribute(21, "class", "tw-px-2 tw-py-4");
        builder.AddAttribute(22, "value", bool.FalseString);
        builder.AddContent(23, DisabledText);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrEmpty(HelpText))
        {
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "tw-text-xs tw-text-gray-500");
            builder.AddContent(26, HelpText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private ISettingsDataSource _loadedDataSource;
    private string _loadedSettingKey;

    protected override void OnParametersSet()
    {
        // The first set loads the setting. Reloading only when DataSource or SettingKey changes
        // picks up a new source or key while keeping an unsaved selection when the parent
        // re-renders.
        if (!ReferenceEquals(DataSource, _loadedDataSource) || SettingKey != _loadedSettingKey)
        {
            _loadedDataSource = DataSource;
            _loadedSettingKey = SettingKey;
            LoadSetting();
        }
    }

    private void LoadSetting()
    {
        // When there is nothing to load, the previous SettingInfo and CurrentValue are kept.
        if (DataSource == null || string.IsNullOrEmpty(SettingKey))
        {
            return;
        }

        SettingInfo = DataSource.GetSettingInfo(SettingKey);
        // A missing setting or missing value shows as False.
        CurrentValue = SettingInfo?.Value ?? bool.FalseString;
    }

    private string GetDisplayValue(string value)
    {
        // Null or empty is shown as "Not set" and is not mapped to the disabled text.
        if (string.IsNullOrEmpty(value))
        {
            return "Not set";
        }

        // Any value other than exactly "True", for example "true" or "1", displays as the disabled
        // text.
        return value == bool.TrueString ? EnabledText : DisabledText;
    }

    private async Task HandleValueChanged(ChangeEventArgs args)
    {
        // Only the local selection changes here; nothing is stored until SaveAsync runs.
        CurrentValue = args.Value?.ToString() ?? bool.FalseString;
        await OnValueChanged.InvokeAsync(CurrentValue);
    }

    private async Task HandleRevertToDefault()
    {
        if (DataSource == null || string.IsNullOrEmpty(SettingKey))
        {
            return;
        }

        // The override is deleted before reloading, so the value that is read back and the
        // indicator reflect what remains after the revert.
        await DataSource.DeleteSettingAsync(SettingKey);
        LoadSetting();
        await OnRevertedToDefault.InvokeAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Saves the current value using the data source.
    /// </summary>
    public async Task SaveAsync()
    {
        // CurrentValue is null only before the first successful load, so a save is skipped until
        // then.
        if (DataSource == null || string.IsNullOrEmpty(SettingKey) || CurrentValue == null)
        {
            return;
        }

        // No encryption flag is passed, so newly created settings are saved unencrypted. Reloading
        // afterwards updates the source shown by the indicator.
        await DataSource.SaveSettingAsync(SettingKey, CurrentValue, Category, Description);
        LoadSetting();
    }

    /// <summary>
    /// Gets the current bool value.
    /// </summary>
    public bool GetCurrentBoolValue()
    {
        // The comparison is case-sensitive: only "True" counts as enabled.
        return CurrentValue == bool.TrueString;
    }
}
