/*
 * Edits a tenant setting as a checkbox. The component holds no value of its own: every read and
 * write goes through the boolean accessors of the setting the parent passes in. It renders a
 * disabled, labelled box in View mode and an editable one otherwise.
 */
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Shared.Pages.Settings.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.Settings.Components;

public class BooleanSettingTypeComponent : BaseSettingTypeComponent
{
    /// <summary>
    /// The checkbox binds here, so a toggle calls SetValueAsBoolean on the parameter's setting
    /// right away.
    /// </summary>
    public bool BooleanValue
    {
        get => TenantSetting.GetValueAsBoolean();
        set => TenantSetting.SetValueAsBoolean(value);
    }

    protected override void OnInitialized()
    {
        // A setting being added starts as true before the first render.
        if (TenantSettingAction == TenantSettingActions.Add)
        {
            TenantSetting.SetValueAsBoolean(true);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Read-only mode adds the "Value" label and renders the checkbox below it disabled.
        if (TenantSettingAction == TenantSettingActions.View)
        {
            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, "<label>Value</label>");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "checkbox");
            builder.AddAttribute(4, "aria-disabled", "true");
            builder.AddAttribute(4, "disabled", true);
            builder.AddAttribute(5, "checked", BindConverter.FormatValue(BooleanValue));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, value => BooleanValue = value, BooleanValue));
            // Tells the renderer the browser changes "checked" itself, so the value the user
            // toggled stays in sync with later diffs.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // Edit mode shows no label, and the box is not disabled.
        builder.OpenElement(7, "div");
        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "type", "checkbox");
        builder.AddAttribute(10, "aria-disabled", "true");
        builder.AddAttribute(11, "checked", BindConverter.FormatValue(BooleanValue));
        builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, value => BooleanValue = value, BooleanValue));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.CloseElement();
    }
}
