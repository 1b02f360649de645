/*
 * Edits or shows a tenant setting whose value is a plain string, reading and writing through the
 * inherited TenantSetting. For Add or Update actions it renders a text input bound to StringValue;
 * for any other action it shows the value as read-only text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public class StringSettingTypeComponent : BaseSettingTypeComponent
    {
        /// <summary>
        /// Has no field of its own; every get and set goes straight to TenantSetting's string
        /// value.
        /// </summary>
        public string? StringValue
        {
            get => TenantSetting.GetValueAsString();
            set => TenantSetting.SetValueAsString(value);
        }

        protected override void OnInitialized()
        {
            if (TenantSettingAction ==
                valdetor.Studio.SettingService.Settings.TenantSettingActions.Add)
            {
                // Sets a new setting's value to an empty string before the first render.
                TenantSetting.SetValueAsString(string.Empty);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var isEditable =
                TenantSettingAction == valdetor.Studio.SettingService.Settings.TenantSettingActions.Add ||
                TenantSettingAction == valdetor.Studio.SettingService.Settings.TenantSettingActions.Update;

            if (isEditable)
            {
                builder.OpenElement(0, "div");
                builder.OpenElement(1, "input");
                builder.AddAttribute(2, "type", "text");
                builder.AddAttribute(3, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(4, "id", "Value");
                builder.AddAttribute(5, "placeholder", "Enter value");
                builder.AddAttribute(6, "value", BindConverter.FormatValue(StringValue));
                // On change, the binder writes the typed text to StringValue, which updates
                // TenantSetting. SetUpdatesAttributeName tells the renderer that this event
                // updates "value".
                builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => StringValue = value, StringValue));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(8, "div");
            builder.AddContent(9, StringValue);
            builder.CloseElement();
        }
    }
}
