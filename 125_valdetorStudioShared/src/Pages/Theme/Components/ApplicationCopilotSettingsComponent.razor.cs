/*
 * Lets the user switch the server-wide Copilot status between Enabled and OFF behind a
 * confirmation dialog. On initialization it subscribes to confirmation events on the session bus
 * and reads the current server setting into CopilotStatus. Saving requests a dialog and sets a
 * pending flag; the bus callback then applies the selected status through ServerSettingsHelper and
 * publishes a success event. Dispose removes the subscription.
 */
using valdetor.Studio.Helpers;
using Microsoft.AspNetCore.Components;
using valdetor.Blazor.SimpleComponents.Dropdown;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.ComponentBus;
using Serilog;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    /// <summary>
    /// Application Copilot settings component for the Settings &gt; Application &gt; Copilot Service page.
    /// Allows configuring the server-level Copilot On/Off status.
    /// This affects the default Copilot status for all tenants.
    /// </summary>
    public partial class ApplicationCopilotSettingsComponent : ComponentBase, IDisposable
    {
        [Inject] public required MessageService MessageService { get; set; }

        [Inject] public required ISessionBus SessionBus { get; set; }
        [Inject] public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        public CopilotServiceStatus CopilotStatus { get; set; }

        public List<CopilotServiceStatus> ValidCopilotStatuses { get; private set; }

        public Guid? Subscription { get; private set; }

        private bool AwaitingConfirmation { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // The id is kept so Dispose can unsubscribe; confirmations from dialogs raised
                // elsewhere on this bus also reach this callback.
                Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));
                ValidCopilotStatuses =
                [
                    CopilotServiceStatus.Enabled,
                    CopilotServiceStatus.OFF
                ];
                var isEnabled = ServerSettingsHelper.IsServerCopilotDisabled();
                // A true result from IsServerCopilotDisabled selects OFF, false selects Enabled.
                CopilotStatus = isEnabled ? CopilotServiceStatus.OFF : CopilotServiceStatus.Enabled;
            }
            catch (Exception error)
            {
                MessageService.LogError("Error ApplicationCopilotSettingsComponent", error);
            }
        }

        private void HandleOnSaveChangesClicked()
        {
            // Set before publishing so the handler acts only on a confirmation this component
            // asked for.
            AwaitingConfirmation = true;
            SessionBus.Publish(new ConfirmationDialogOnShowEvent
            {
                Title = "Server Copilot Setting",
                Body = "Are you sure you want to apply these changes?",
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            // Clearing the flag first means a repeated confirmed event applies the change once.
            if (!AwaitingConfirmation)
            {
                return;
            }
            AwaitingConfirmation = false;
            try
            {
                // A status outside these two cases changes no setting, yet the success event is
                // still published.
                switch (CopilotStatus)
                {
                    case CopilotServiceStatus.Enabled:
                        ServerSettingsHelper.EnableServerCopilot();
                        break;
                    case CopilotServiceStatus.OFF:
                        ServerSettingsHelper.DisableServerCopilot();
                        break;
                }

                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent { Message = "You have successfully changed server copilot settings." });
            }
            catch (Exception error)
            {
                MessageService.ShowError("Unable to save changes. Please try again.", error);
            }

            await Task.CompletedTask;
        }

        public void Dispose()
        {
            // Stays null if Subscribe threw during initialization.
            if (Subscription.HasValue)
            {
                SessionBus.Unsubscribe(Subscription.Value);
            }
        }
    }
}
