/*
 * Settings panel where a user chooses whether the current tenant executes blocks in the
 * background, and pauses or resumes a shared execution queue. On initialization it loads the
 * tenant's "ExecuteInBackground" setting into a "True"/"False" string that is bound to a select
 * element. Saving takes two steps. The save button raises a flag and publishes a confirmation
 * dialog request on the session bus. The confirmed event returns through the subscription, and
 * HandleApplyChanges then writes the setting, creating it first if the tenant has none. The pause
 * and start buttons change a flag on ExecutionQueue.Instance directly, with no confirmation and
 * nothing saved.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.SettingService.Settings.Exceptions;
using System;
using System.Threading.Tasks;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.SuperLogging;
using valdetor.Studio.Helpers;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.Engine.Blocks;


namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public class ExecuteInBackgroundComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// One style string shared by the pause, start and save buttons.
        /// </summary>
        private const string ButtonClass = "tw-border-2 tw-border-primary tw-bg-primary tw-text-white tw-capitalize tw-tracking-wide tw-py-2 tw-px-8 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-primary/75 hover:tw-border-primary/75 focus:tw-outline-none";

        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject] public required ISessionBus SessionBus { get; set; }
        private Guid Subscription { get; set; }
        /// <summary>
        /// Separates confirmations this component asked for from those other components raise on
        /// the same bus. It is set in HandleOnSaveChangesClicked and cleared in HandleApplyChanges.
        /// </summary>
        private bool SaveConfirmationPending { get; set; }

        private Guid TenantId { get; set; }

        /// <summary>
        /// Null when the tenant has no stored setting, and it stays null until a confirmed save
        /// creates one.
        /// </summary>
        private TenantSetting ExecuteInBackgroundSetting { get; set; }

        /// <summary>
        /// Kept as a string that matches the option values "True" and "False", so the select binds
        /// to it directly.
        /// </summary>
        private string ExecuteInBackground { get; set; }

        protected override void OnInitialized()
        {
            // Every confirmed confirmation dialog on the session bus reaches HandleApplyChanges,
            // which saves only when this component asked for that confirmation; the subscription
            // is released in Dispose.
            Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>( async x => await HandleApplyChanges(x));
        }

        protected override async Task OnInitializedAsync()
        {
            TenantId = ApplicationState.GetCurrentTenantId();
            // Default for both a missing setting and a stored false. Only a stored setting that
            // reads as true changes it to "True".
            ExecuteInBackground = "False";

            ExecuteInBackgroundSetting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, "ExecuteInBackground");
            if (ExecuteInBackgroundSetting != null && ExecuteInBackgroundSetting.GetValueAsBoolean())
            {
                ExecuteInBackground = "True";
            }
        }
        /// <summary>
        /// Takes effect on the queue's shared instance at once. Unlike the select, the change is
        /// not saved and asks for no confirmation.
        /// </summary>
        public void HandlePauseExecution()
        {
            ExecutionQueue.Instance.ExecutionPaused = true;
        }

        public void HandleStartExecution()
        {
            ExecutionQueue.Instance.ExecutionPaused = false;
        }
        /// <summary>
        /// Only requests confirmation. The save runs later in HandleApplyChanges, when the
        /// confirmed event comes back over the bus.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            SaveConfirmationPending = true;
            SessionBus.Publish(new ConfirmationDialogOnShowEvent()
            {
                Title = "Execution In Background",
                Body = "Are you sure you want to apply these changes?"
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            // Every confirmed dialog reaches this handler. Returning here keeps a confirmation
            // raised elsewhere from saving this setting.
            if (!SaveConfirmationPending)
            {
                return;
            }
            // Cleared before the first await, so a second confirmed event that arrives during the
            // save finds the flag false and returns.
            SaveConfirmationPending = false;

            // First save for this tenant. A default setting with false is created and added, then
            // read back, so the update below works on the stored setting and not on the local
            // default.
            if (ExecuteInBackgroundSetting == null)
            {
                ExecuteInBackgroundSetting = TenantSettingDefaultsFactory.CreateDefaultExecuteInBackground(TenantId, false);
                await TenantSettingsHelper
                    .AddTenantSettingAsync(ExecuteInBackgroundSetting.TenantId, ExecuteInBackgroundSetting);
                ExecuteInBackgroundSetting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, "ExecuteInBackground");
            }

            // Only the exact string "True" stores true. "False" or any other text stores false.
            if (ExecuteInBackground == "True")
            {
                ExecuteInBackgroundSetting.SetValueAsBoolean(true);
            }
            else
            {
                ExecuteInBackgroundSetting.SetValueAsBoolean(false);
            }

            // When the setting was just created, this call overwrites the default false with the
            // chosen value.
            await TenantSettingsHelper.UpdateTenantSettingAsync(ExecuteInBackgroundSetting);
            // Reached only if the update call returns without throwing. The message tells the user
            // which value was chosen.
            SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
            {
                Message = $"You have successfully changed the Execution In The Background to {ExecuteInBackground}. Remember to reload the tenant."
            });
        }
        /// <summary>
        /// Without this, a disposed panel would still react to later confirmations and could save a
        /// stale value.
        /// </summary>
        public void Dispose()
        {
            SessionBus.Unsubscribe(Subscription);
        }

        /// <summary>
        /// Hand-built render tree. Each sequence number must stay fixed for its call site so the
        /// renderer can match elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-4/5");
            builder.AddMarkupContent(2, "<div class=\"tw-py-4 tw-flex tw-flex-shrink-0\"><h2 class=\"tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext\">\r\n            Execute Blocks In The Background\r\n        </h2></div>\r\n    ");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-flex-col");
            builder.AddMarkupContent(5, "<label class=\"tw-text-sm tw-font-Poppins tw-font-medium tw-text-headertext\">Execute blocks in the background</label>\r\n        ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-flex-col tw-w-3/5 ");

            builder.OpenElement(8, "select");
            builder.AddAttribute(9, "class", "tw-font-Poppins tw-text-headertext tw-rounded-lg tw-p-2");
            // Writes the current string as the select's value, so the option that matches "True"
            // or "False" is shown as selected.
            builder.AddAttribute(10, "value", BindConverter.FormatValue(ExecuteInBackground));
            // On change, the chosen option's value is assigned to ExecuteInBackground.
            // SetUpdatesAttributeName marks "value" as driven by this event, so the renderer keeps
            // the user's choice in step with the field.
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ExecuteInBackground = value, ExecuteInBackground));
            builder.SetUpdatesAttributeName("value");

            builder.OpenElement(12, "option");
            builder.AddAttribute(13, "class", "tw-px-2 tw-py-4");
            builder.AddAttribute(14, "value", "True");
            builder.AddContent(15, "True");
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n                ");
            builder.OpenElement(17, "option");
            builder.AddAttribute(18, "class", "tw-px-2 tw-py-4");
            builder.AddAttribute(19, "value", "False");
            builder.AddContent(20, "False");
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n            ");
            builder.AddMarkupContent(22, "<p class=\"tw-font-Roboto tw-text-sm tw-text-bodytext tw-mt-3\">This is to test the delay execution</p>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n\r\n    ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-flex tw-space-x-4");

            builder.OpenElement(26, "button");
            // Pause and start act at once through their handlers. They are separate from the Save
            // Changes button, which only affects the select.
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandlePauseExecution));
            builder.AddAttribute(28, "class", ButtonClass);
            builder.AddAttribute(29, "type", "button");
            builder.AddContent(30, "Pause Execution");
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n\r\n        ");

            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleStartExecution));
            builder.AddAttribute(34, "class", ButtonClass);
            builder.AddAttribute(35, "type", "button");
            builder.AddContent(36, "Start Execution");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n");

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-flex tw-justify-end tw-space-x-4");
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            // This button only opens the confirmation. The setting is written after the user
            // confirms.
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            builder.AddAttribute(43, "class", ButtonClass);
            builder.AddMarkupContent(44, "\r\n        Save Changes\r\n    ");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
