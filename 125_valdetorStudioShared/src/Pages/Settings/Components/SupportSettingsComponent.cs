/*
 * Renders a tenant's support-chat on/off setting as a Blazor component whose markup is built by
 * hand in BuildRenderTree. On initialization it subscribes to confirmation-confirmed events on the
 * session bus, then loads the tenant's resolved setting info and any tenant-level override. Save
 * Changes validates the selection, sets a pending flag and publishes a confirmation-dialog
 * request. When a confirmed event arrives while that flag is set, the value is written by updating
 * the existing override or adding a new one, and a success event is published. Reverting clears
 * the override and reloads, and Dispose drops the bus subscription.
 */
using System;
using System.Threading.Tasks;
using valdetor.Blazor.Components.Settings;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public class SupportSettingsComponent : ComponentBase, IDisposable
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Holds the selected value as a string: "True" or "False" from the select options, or the
        /// loaded SettingInfo.Value; an empty value means nothing is chosen.
        /// </summary>
        private string ChatEnabled { get; set; }

        /// <summary>
        /// Token returned by Subscribe, kept so Dispose can remove the handler.
        /// </summary>
        private Guid Subscription { get; set; }

        /// <summary>
        /// The handler receives every confirmed event on the session bus, so this flag lets it act
        /// only after this component's own Save request.
        /// </summary>
        private bool AwaitingConfirmation { get; set; }

        public TblTenant CurrentTenant { get; private set; }
        /// <summary>
        /// Null is treated as "no tenant override yet" and makes HandleApplyChanges add a new
        /// setting instead of updating one.
        /// </summary>
        public TenantSetting TenantSupportSetting { get; private set; }

        protected override void OnInitialized()
        {
            // Subscribes before loading data; the async lambda runs HandleApplyChanges for each
            // confirmed event.
            Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));
            CurrentTenant = ApplicationState.GetCurrentTenant();
            SettingInfo = TenantSettingsHelper.GetSettingInfo(CurrentTenant.TenantId, "SupportChat");
            ChatEnabled = SettingInfo.Value;
            TenantSupportSetting = TenantSettingsHelper.GetTenantSetting(CurrentTenant.TenantId, "SupportChat");

        }

        public SettingInfo SettingInfo { get; private set; } = new();

        /// <summary>
        /// Maps stored strings to labels with a case-sensitive match: "True" gives "Enabled", any
        /// other non-empty text such as "true" gives "Disabled", and null or "" gives "Not set".
        /// </summary>
        private string GetDisplayValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return "Not set";
            return value == "True" ? "Enabled" : "Disabled";
        }

        private async Task HandleRevertToDefault()
        {
            if (CurrentTenant == null) return;
            await TenantSettingsHelper.ClearTenantOverrideAsync(CurrentTenant.TenantId, "SupportChat");

            SettingInfo = TenantSettingsHelper.GetSettingInfo(CurrentTenant.TenantId, "SupportChat");
            ChatEnabled = SettingInfo.Value;
            // The override no longer exists, so clearing the reference makes the next save add a
            // fresh setting rather than update the removed one.
            TenantSupportSetting = null;

            MessageService.ShowSuccess("Setting reverted to server default.");
            StateHasChanged();
        }

        private void HandleOnSaveChangesClicked()
        {
            // Stops before the dialog opens, so no confirmation is requested without a value.
            if (string.IsNullOrWhiteSpace(ChatEnabled))
            {
                MessageService.ShowInformation("Please select a value.");
                return;
            }
            AwaitingConfirmation = true;
            SessionBus?.Publish(new ConfirmationDialogOnShowEvent()
            {
                Title = "Support",
                Body = "Are you sure you want to apply these changes?"
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            if (!AwaitingConfirmation) return;
            // Cleared before any await, so a second confirmed event arriving during the save finds
            // the flag false and returns.
            AwaitingConfirmation = false;

            // This is checked again because the value may change while the dialog is open.
            if (string.IsNullOrWhiteSpace(ChatEnabled))
            {
                MessageService.ShowInformation("Please select a value.");
                return;
            }

            if (TenantSupportSetting != null)
            {
                // An existing override is changed in place and then persisted.
                TenantSupportSetting.SetValueAsString(ChatEnabled);
                await TenantSettingsHelper.UpdateTenantSettingAsync(TenantSupportSetting);
            }
            else
            {
                // With no override, a new tenant setting is built under the same "SupportChat" key
                // used for lookups and clearing.
                TenantSupportSetting = new TenantSetting
                {
                    Category = "ProductFeature",
                    IsEncrypted = false,
                    SettingDescription = "valdetor Settings for support chat.",
                    SettingKey = "SupportChat",
                    SettingName = "valdetor SupportChat",
                    TenantId = CurrentTenant.TenantId
                };
                TenantSupportSetting.SetValueAsString(ChatEnabled);

                await TenantSettingsHelper.AddTenantSettingAsync(CurrentTenant.TenantId, TenantSupportSetting);
            }

            // Reloaded so the inheritance indicator reflects the newly saved value and its source.
            SettingInfo = TenantSettingsHelper.GetSettingInfo(CurrentTenant.TenantId, "SupportChat");

            // Only the exact string "True" counts as enabled; any other value reports disabled.
            var message = ChatEnabled == "True"
            ? "You have successfully enabled valdetor chat support."
            : "You have successfully disabled valdetor chat support.";
            SessionBus?.Publish(new ConfirmationDialogOnSucceedEvent
            {
                Message = message
            });

        }

        private void UpdateValues(ChangeEventArgs args)
        {
            // Interpolation turns a null value into an empty string, which a later save treats as
            // no selection.
            ChatEnabled = $"{args.Value}";
            StateHasChanged();
        }



        public void Dispose()
            {
                // Uses the stored token; the null-conditional skips the call when the bus is null.
                SessionBus?.Unsubscribe(Subscription);
            }

        /// <summary>
        /// Sequence numbers are fixed literals, which Blazor's diffing uses to match elements
        /// between renders, so they should stay constant per call site.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-4/5");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, "Support");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-flex tw-flex-col tw-space-y-2");

            builder.OpenElement(9, "label");
            builder.AddAttribute(10, "class", "tw-text-sm tw-font-Poppins tw-font-medium tw-text-headertext tw-pb-1");
            builder.AddContent(11, "Enable Chat Support");
            builder.CloseElement();

            builder.OpenComponent<SettingInheritanceIndicator>(12);
            builder.AddComponentParameter(13, "Source", SettingInfo.Source);
            // Raw stored values pass through GetDisplayValue so the indicator shows labels; revert
            // is wired to HandleRevertToDefault.
            builder.AddComponentParameter(14, "InheritedDisplayValue", GetDisplayValue(SettingInfo.InheritedValue));
            builder.AddComponentParameter(15, "DefaultDisplayValue", GetDisplayValue(SettingInfo.DefaultValue));
            builder.AddComponentParameter(16, "OnRevertToDefault", EventCallback.Factory.Create(this, HandleRevertToDefault));
            builder.CloseComponent();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-flex tw-flex-col tw-w-3/5 ");

            builder.OpenElement(19, "select");
            builder.AddAttribute(20, "class", "tw-font-Poppins tw-text-headertext tw-rounded-lg tw-p-2");
            builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => UpdateValues(x)));
            // Setting value to ChatEnabled preselects the option whose value matches, e.g. "True"
            // selects Enable.
            builder.AddAttribute(22, "value", ChatEnabled);

            builder.OpenElement(23, "option");
            builder.AddAttribute(24, "class", "tw-px-2 tw-py-4");
            // bool.TrueString is "True", the same string the save message and GetDisplayValue
            // compare against.
            builder.AddAttribute(25, "value", bool.TrueString);
            builder.AddContent(26, "Enable");
            builder.CloseElement();

            builder.OpenElement(27, "option");
            builder.AddAttribute(28, "class", "tw-px-2 tw-py-4");
            builder.AddAttribute(29, "value", bool.FalseString);
            builder.AddContent(30, "Disable");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-flex tw-justify-end tw-space-x-4");
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            builder.AddAttribute(36, "class", "tw-border-2 tw-border-primary tw-bg-primary tw-text-white tw-capitalize tw-tracking-wide tw-py-2 tw-px-8 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-primary/75 hover:tw-border-primary/75 focus:tw-outline-none");
            builder.AddContent(37, "Save Changes");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
