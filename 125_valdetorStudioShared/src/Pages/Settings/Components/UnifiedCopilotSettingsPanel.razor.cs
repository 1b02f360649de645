/*
 * Shows and edits whether the Copilot service is on, in one of two modes: server mode when
 * DataSource is a ServerSettingsDataSource, tenant mode otherwise. On init it subscribes to
 * confirmation and success events on the session bus, then loads the status and its source from
 * server settings or from the tenant's "CopilotExpert" setting. In server mode, Save publishes a
 * confirmation dialog, and the confirmed event writes the status through ServerSettingsHelper. In
 * tenant mode the editing is left to CopilotSettingsComponent, and this panel only tracks the
 * source for its badges. Both bus subscriptions are released in Dispose.
 */
using valdetor.Blazor.Components.Settings;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Shared.Events;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public class UnifiedCopilotSettingsPanel : ComponentBase, IDisposable
    {
        /// <summary>
        /// Application state
        /// </summary>
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Localizes every visible label in BuildRenderTree; the error and success messages passed
        /// to MessageService and the callbacks are literal strings instead.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Data source for loading and saving Copilot settings
        /// </summary>
        [Parameter] public ISettingsDataSource DataSource { get; set; }

        /// <summary>
        /// Callback invoked when settings are successfully saved
        /// </summary>
        [Parameter] public EventCallback<string> OnSaveSuccess { get; set; }

        /// <summary>
        /// Callback invoked when save fails
        /// </summary>
        [Parameter] public EventCallback<string> OnSaveError { get; set; }

        [Inject] public required ILogger<UnifiedCopilotSettingsPanel> Log { get; set; }
        [Inject] public required valdetor.Shared.Services.MessageService MessageService { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }
        [Inject] public required ServerSettingsHelper ServerSettingsHelper { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// The mode follows the runtime type of DataSource, so a null DataSource gives tenant mode.
        /// </summary>
        private bool IsServerMode => DataSource is ServerSettingsDataSource;
        /// <summary>
        /// A null DataSource hides the inheritance badge.
        /// </summary>
        private bool ShowInheritanceIndicator => DataSource?.ShowInheritanceIndicator ?? false;

        /// <summary>
        /// Handles returned by SessionBus.Subscribe, kept so Dispose can unsubscribe; they stay
        /// null if OnInitializedAsync never ran.
        /// </summary>
        private Guid? Subscription;
        private Guid? SuccessSubscription;
        /// <summary>
        /// Set when this panel publishes its own dialog and cleared by the first confirmation after
        /// it. This keeps confirmations from other components' dialogs from triggering a server
        /// write here.
        /// </summary>
        private bool AwaitingConfirmation;

        /// <summary>
        /// The subscriptions are made before the try block, so a failure while loading still leaves
        /// them registered for Dispose to remove.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Subscribe to confirmation dialog response event
            Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));

            // Subscribe to success event to update UI after save
            SuccessSubscription = SessionBus.Subscribe<ConfirmationDialogOnSucceedEvent>(async x => await HandleSaveSuccess(x));

            // A failure here is logged and shown to the user, and the panel keeps whatever status
            // and source were set before the exception.
            try
            {
                // Initialize valid statuses
                ValidCopilotStatuses = [CopilotServiceStatus.Enabled, CopilotServiceStatus.OFF];

                // Load current Copilot status from appropriate source
                if (IsServerMode)
                {
                    // Load from server settings
                    bool serverCopilotDisabled = ServerSettingsHelper.IsServerCopilotDisabled();
                    // A disabled server maps to OFF with source Server, which makes HasCustomValue
                    // true and shows the reset button. An enabled server maps to Enabled with
                    // source Default, so no reset is offered.
                    CopilotStatus = serverCopilotDisabled ? CopilotServiceStatus.OFF : CopilotServiceStatus.Enabled;
                    CurrentSource = serverCopilotDisabled ? Studio.SettingService.Settings.SettingSource.Server : Studio.SettingService.Settings.SettingSource.Default;
                }
                else
                {
                    // First check if tenant has override
                    await LoadTenantSourceAsync();
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error initializing UnifiedCopilotSettingsPanel");
                MessageService?.ShowError("Unable to update Copilot settings. Please try again.", ex);
            }
        }

        /// <summary>
        /// Sets TenantId and then reads the tenant's override, falling back to the server value
        /// when there is none. RevertToDefault calls it again after deleting the override, so it
        /// reloads from that fallback.
        /// </summary>
        private async Task LoadTenantSourceAsync()
        {
            // Get current tenant ID
            TenantId = ApplicationState?.GetCurrentTenantId() ?? Guid.Empty;
            // With no tenant, status and source keep their previous values; on first load that
            // means the Default source.
            if (TenantId == Guid.Empty)
            {
                return;
            }

            // Uses the same key that RevertToDefault deletes.
            var tenantCopilotSetting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, "CopilotExpert");
            if (tenantCopilotSetting != null)
            {
                // Tenant has its own override
                var status = tenantCopilotSetting.GetValueAsInt();
                // Only zero means OFF; for example 0 gives OFF, while 1 or any other non-zero
                // value gives Enabled.
                CopilotStatus = status == 0 ? CopilotServiceStatus.OFF : CopilotServiceStatus.Enabled;
                CurrentSource = Studio.SettingService.Settings.SettingSource.Tenant;
            }
            else
            {
                // Show server setting (effective value)
                bool serverCopilotDisabled = ServerSettingsHelper.IsServerCopilotDisabled();
                CopilotStatus = serverCopilotDisabled ? CopilotServiceStatus.OFF : CopilotServiceStatus.Enabled;
                CurrentSource = serverCopilotDisabled ? Studio.SettingService.Settings.SettingSource.Server : Studio.SettingService.Settings.SettingSource.Default;
            }
        }

        /// <summary>
        /// Receives every success event on the session bus. In server mode it does nothing, because
        /// HandleApplyChanges sets the source itself.
        /// </summary>
        private async Task HandleSaveSuccess(ConfirmationDialogOnSucceedEvent args)
        {
            if (!IsServerMode)
            {
                // For tenant mode, check if it's our save confirmation
                if (args.Message?.Contains("Copilot") == true)
                {
                    CurrentSource = Studio.SettingService.Settings.SettingSource.Tenant;
                    // Bus callbacks may arrive outside the component's dispatcher, so the
                    // re-render is marshalled through InvokeAsync.
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        /// <summary>
        /// Drives HasCustomValue and so decides both the server-default badge and the reset button.
        /// </summary>
        private Studio.SettingService.Settings.SettingSource CurrentSource { get; set; } = Studio.SettingService.Settings.SettingSource.Default;

        /// <summary>
        /// The current Copilot service status
        /// </summary>
        public CopilotServiceStatus CopilotStatus { get; set; }

        /// <summary>
        /// Valid copilot statuses for dropdown (Enabled and Disabled)
        /// </summary>
        public List<CopilotServiceStatus> ValidCopilotStatuses { get; private set; }

        /// <summary>
        /// Purple for the server badge, blue for the tenant badge; the result is appended to the
        /// shared pill classes.
        /// </summary>
        private string GetHeaderBadgeClass()
        {
            return IsServerMode
                ? "tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200"
                : "tw-bg-blue-100 tw-text-blue-800 tw-border tw-border-blue-200";
        }

        /// <summary>
        /// True for server mode with source Server, or tenant mode with source Tenant. For example:
        /// server plus Server gives true, server plus Default gives false, tenant plus Tenant gives
        /// true, tenant plus Server gives false.
        /// </summary>
        private bool HasCustomValue => !(IsServerMode && CurrentSource == Studio.SettingService.Settings.SettingSource.Tenant) &&
                                       (CurrentSource == Studio.SettingService.Settings.SettingSource.Server && IsServerMode ||
                                        CurrentSource == Studio.SettingService.Settings.SettingSource.Tenant && !IsServerMode);

        /// <summary>
        /// Writes nothing itself; it only opens the dialog, and the save happens when the
        /// confirmation arrives.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            if (!IsServerMode)
                return;

            // Show confirmation dialog for server mode
            AwaitingConfirmation = true;
            // The user's answer comes back over the bus as ConfirmationDialogOnConfirmedEvent,
            // handled by HandleApplyChanges.
            SessionBus.Publish(new ConfirmationDialogOnShowEvent
            {
                Title = "Server Copilot Setting",
                Body = "Are you sure you want to apply these changes?"
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            // This panel receives every confirmed dialog event on the session bus, not only its
            // own. Only a confirmation that follows this panel's own dialog is applied.
            if (!IsServerMode || !AwaitingConfirmation)
                return;
            // Cleared before the write, so a second confirmation event cannot apply the change
            // twice.
            AwaitingConfirmation = false;

            try
            {
                // Apply server copilot setting change - set both status and source
                switch (CopilotStatus)
                {
                    case CopilotServiceStatus.Enabled:
                        ServerSettingsHelper.EnableServerCopilot();
                        CurrentSource = Studio.SettingService.Settings.SettingSource.Default;
                        break;
                    case CopilotServiceStatus.OFF:
                        ServerSettingsHelper.DisableServerCopilot();
                        CurrentSource = Studio.SettingService.Settings.SettingSource.Server;
                        break;
                }

                const string successMessage = "Server copilot settings have been updated.";

                // This success event also reaches HandleSaveSuccess in every subscriber; this
                // panel ignores it because it is in server mode.
                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent
                {
                    Message = successMessage
                });

                // The parent is told only after the bus event, and an exception here falls into
                // the catch and also reports an error.
                await OnSaveSuccess.InvokeAsync(successMessage);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error saving copilot settings");
                MessageService?.ShowError("Unable to save changes. Please try again.", ex);
                await OnSaveError.InvokeAsync($"Error saving copilot settings: {ex.Message}");
            }
        }

        /// <summary>
        /// In server mode it enables Copilot at once, with no confirmation dialog. In tenant mode
        /// it deletes the override and reloads, so the shown value becomes the server's effective
        /// setting.
        /// </summary>
        private async Task RevertToDefault()
        {
            try
            {
                if (IsServerMode)
                {
                    // Reset to defaults (enabled)
                    ServerSettingsHelper.EnableServerCopilot();
                    CopilotStatus = CopilotServiceStatus.Enabled;
                    CurrentSource = Studio.SettingService.Settings.SettingSource.Default;
                }
                else
                {
                    // Delete the tenant's custom setting to revert to server default
                    await TenantSettingsHelper.DeleteSettingAsync(TenantId, "CopilotExpert");

                    // Reload the data to reflect the change
                    await LoadTenantSourceAsync();
                }

                // DataSource has not changed since the branch above, so the message matches the
                // branch that ran.
                var successMessage = IsServerMode
                    ? "Server copilot has been reset to default (Enabled)."
                    : "Tenant copilot settings have been reverted to server default.";

                // Unlike the apply path, this shows the toast directly and publishes no success
                // event on the bus.
                MessageService?.ShowSuccess(successMessage);

                // Notify parent component
                await OnSaveSuccess.InvokeAsync(successMessage);

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error reverting copilot settings");
                MessageService?.ShowError("Unable to update Copilot settings. Please try again.", ex);
                await OnSaveError.InvokeAsync($"Error reverting copilot settings: {ex.Message}");
            }
        }

        /// <summary>
        /// Set only by LoadTenantSourceAsync, so it stays Guid.Empty in server mode and when no
        /// tenant is current.
        /// </summary>
        private Guid TenantId { get; set; }

        /// <summary>
        /// Stops the bus from invoking handlers on a disposed component; the null checks cover
        /// disposal before initialization finished.
        /// </summary>
        public void Dispose()
        {
            if (Subscription != null)
                SessionBus.Unsubscribe(Subscription.Value);
            if (SuccessSubscription != null)
                SessionBus.Unsubscribe(SuccessSubscription.Value);
        }

        /// <summary>
        /// Builds the markup by hand. Sequence numbers are fixed per source position so the
        /// renderer can diff conditional blocks between renders. They must stay unique and
        /// ascending, and each OpenElement or OpenComponent needs its matching close.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // Header with title and badges
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0 tw-items-center tw-space-x-3");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, L["Settings.Copilot.Service"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n        ");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full " + GetHeaderBadgeClass());
            builder.AddContent(10, IsServerMode ? L["Settings.ServerSetting"].Value : L["Settings.TenantSetting"].Value);
            builder.CloseElement();
            // The server-default pill appears only in tenant mode, when the data source asks for
            // it and the tenant has no override.
            if (!IsServerMode && ShowInheritanceIndicator && !HasCustomValue)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-green-100 tw-text-green-800 tw-border tw-border-green-200");
                builder.AddContent(13, L["Settings.ServerDefault"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n\r\n    ");

            // About section
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            builder.AddAttribute(17, "style", "background-color: #E6E8F7;");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            builder.AddMarkupContent(20, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15l-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"></path></svg>\r\n            ");
            builder.OpenElement(21, "h3");
            builder.AddAttribute(22, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(23, L["Settings.Copilot.AboutTitle"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n        ");
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            if (IsServerMode)
            {
                builder.AddContent(27, L["Settings.Copilot.ServerModeDesc"].Value);
            }
            else
            {
                builder.AddContent(28, L["Settings.Copilot.TenantModeDesc"].Value);
            }
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n        ");
            builder.OpenElement(30, "p");
            builder.AddAttribute(31, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            if (IsServerMode)
            {
                builder.AddContent(32, L["Settings.Copilot.ServerOverrideNote"].Value);
            }
            else
            {
                builder.AddContent(33, L["Settings.Copilot.TenantCustomNote"].Value);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n\r\n    ");

            // Settings content
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            if (IsServerMode)
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
                builder.OpenElement(39, "h3");
                builder.AddAttribute(40, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
                builder.AddContent(41, L["Settings.Copilot.Status"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(42, "\r\n                ");
                builder.OpenElement(43, "p");
                builder.AddAttribute(44, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
                builder.AddContent(45, L["Settings.Copilot.DefaultAvailability"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(46, "\r\n\r\n                ");
                builder.OpenComponent<ValdetorDropdownEnumSingle<CopilotServiceStatus>>(47);
                // SelectedItemChanged only updates CopilotStatus in memory and re-renders, so the
                // change is not saved until Save is confirmed.
                builder.AddComponentParameter(48, "Items", ValidCopilotStatuses);
                builder.AddComponentParameter(49, "LabelText", L["Settings.Copilot.SelectDefaultStatus"].Value);
                builder.AddComponentParameter(50, "SelectedItem", CopilotStatus);
                builder.AddComponentParameter(51, "SelectedItemChanged", EventCallback.Factory.Create<CopilotServiceStatus>(this, value => CopilotStatus = value));
                builder.CloseComponent();
                builder.CloseElement();

                // The warning follows the unsaved selection, so choosing OFF shows it before
                // anything is written.
                if (CopilotStatus == CopilotServiceStatus.OFF)
                {
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "tw-bg-amber-50 tw-rounded-lg tw-border tw-border-amber-200 tw-p-6");
                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "tw-flex tw-items-start tw-space-x-3");
                    builder.AddMarkupContent(56, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-amber-600 tw-flex-shrink-0\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M9.401 3.003c1.155-2 4.043-2 5.197 0l7.355 12.748c1.154 2-.29 4.5-2.599 4.5H4.645c-2.309 0-3.752-2.5-2.598-4.5L9.4 3.003zM12 8.25a.75.75 0 01.75.75v3.75a.75.75 0 01-1.5 0V9a.75.75 0 01.75-.75zm0 8.25a.75.75 0 100-1.5.75.75 0 000 1.5z\" clip-rule=\"evenodd\"></path></svg>\r\n                        ");
                    builder.OpenElement(57, "div");
                    builder.OpenElement(58, "h4");
                    builder.AddAttribute(59, "class", "tw-font-semibold tw-text-amber-800 tw-mb-1");
                    builder.AddContent(60, L["Settings.Copilot.Disabled"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(61, "\r\n                            ");
                    builder.OpenElement(62, "p");
                    builder.AddAttribute(63, "class", "tw-text-sm tw-text-amber-700");
                    builder.AddContent(64, L["Settings.Copilot.DisabledWarning"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // Tenant mode renders CopilotSettingsComponent with no parameters and shows no
                // buttons from this panel.
                builder.OpenComponent<CopilotSettingsComponent>(65);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Action buttons (server mode only)
            if (IsServerMode)
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
                // The reset button is shown in server mode only when the server has Copilot
                // disabled.
                if (HasCustomValue)
                {
                    builder.OpenElement(68, "button");
                    builder.AddAttribute(69, "type", "button");
                    // The async RevertToDefault is awaited by the event callback, and the
                    // component re-renders once it finishes.
                    builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RevertToDefault));
                    builder.AddAttribute(71, "class", "tw-border-2 tw-border-danger tw-bg-transparent tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-6 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger/10 focus:tw-outline-none");
                    builder.AddContent(72, L["Settings.ResetToDefault"].Value);
                    builder.CloseElement();
                }
                builder.OpenComponent<SuperButton>(73);
                builder.AddComponentParameter(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
                // SuperButton's label is passed as its ChildContent fragment.
                builder.AddAttribute(75, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.AddContent(76, L["Action.SaveChanges"].Value);
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }
}
