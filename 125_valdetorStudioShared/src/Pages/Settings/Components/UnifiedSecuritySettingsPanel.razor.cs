/*
 * Shows and edits one boolean security setting, whether new users get MFA by default, at server
 * scope or tenant scope, chosen by the runtime type of the supplied data source. On initialization
 * it subscribes to the session bus confirmation event and loads the stored value and its source
 * tier through ServerSettingsHelper. Saving takes two steps: the save button sets an awaiting flag
 * and publishes a show-dialog event, and the later confirmed event writes the value only if that
 * flag is set. CurrentSource, recomputed on load, save and revert, decides whether the revert
 * button, the inheritance badge and the fallback note appear. Dispose removes the bus subscription
 * taken at initialization.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.Components.Settings;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.ComponentBus;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using System;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// Markup comes from the hand-written BuildRenderTree below, so IsServerMode, HasCustomValue
    /// and the label helpers are evaluated afresh on every render rather than cached.
    /// </summary>
    public class UnifiedSecuritySettingsPanel : ComponentBase, IDisposable
    {
        /// <summary>
        /// Application state containing tenant information.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        /// <summary>
        /// Localizer for accessing localized strings.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Data source abstraction for reading/writing settings.
        /// ServerSettingsDataSource = server mode, anything else = tenant mode.
        /// </summary>
        [Parameter]
        public ISettingsDataSource? DataSource { get; set; }

        /// <summary>
        /// Callback when settings are successfully saved.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveSuccess { get; set; }

        /// <summary>
        /// Callback when settings fail to save.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveError { get; set; }

        /// <summary>
        /// Logger instance for logging operations.
        /// </summary>
        [Inject]
        public required ILogger<UnifiedSecuritySettingsPanel> Log { get; set; }

        /// <summary>
        /// Message service for showing notifications.
        /// </summary>
        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }

        /// <summary>
        /// Session bus for subscribing to events.
        /// </summary>
        [Inject]
        public required ISessionBus SessionBus { get; set; }

        #region Private Properties

        /// <summary>
        /// Gets whether the panel is in server mode.
        /// </summary>
        private bool IsServerMode => DataSource is ServerSettingsDataSource;

        /// <summary>
        /// Gets whether to show the inheritance indicator.
        /// </summary>
        private bool ShowInheritanceIndicator => DataSource?.ShowInheritanceIndicator ?? false;

        /// <summary>
        /// Set only in tenant mode by LoadSecurityState and left as Guid.Empty in server mode; the
        /// tenant save and delete calls pass it unchanged.
        /// </summary>
        private Guid TenantId { get; set; }
        /// <summary>
        /// Stays Guid.Empty if Subscribe throws during initialization, and Dispose passes that
        /// value as it is.
        /// </summary>
        private Guid Subscription { get; set; }
        /// <summary>
        /// Set when this panel publishes the show event and cleared by the first confirmed event it
        /// handles, which lets HandleApplyChanges ignore confirmations meant for other components
        /// on the same bus.
        /// </summary>
        private bool AwaitingConfirmation { get; set; }

        /// <summary>
        /// Whether MFA is enabled by default for new users.
        /// </summary>
        public bool EnableMfaByDefault { get; set; }

        /// <summary>
        /// Server-level fallback value for MFA (used in tenant mode to show inheritance).
        /// </summary>
        private bool ServerMfaEnabled { get; set; } = false;

        /// <summary>
        /// True only when a value is stored at this panel's own tier: User in server mode,
        /// Application in tenant mode. For example, a tenant with no override but a server value
        /// has CurrentSource User, so this is false: the revert button is hidden, and the fallback
        /// note and server-default badge are shown.
        /// </summary>
        private bool HasCustomValue =>
            CurrentSource != valdetor.Studio.SettingService.Settings.SettingSource.Default &&
            (IsServerMode
                ? CurrentSource == valdetor.Studio.SettingService.Settings.SettingSource.User
                : CurrentSource == valdetor.Studio.SettingService.Settings.SettingSource.Application);

        /// <summary>
        /// Default means no value is stored at either tier, User means a server value exists, and
        /// Application means a tenant override exists; it stays Default until the first load
        /// finishes.
        /// </summary>
        private valdetor.Studio.SettingService.Settings.SettingSource CurrentSource { get; set; } =
            valdetor.Studio.SettingService.Settings.SettingSource.Default;

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// Initialize the component and load settings.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Subscribe and load share one catch, so a failed Subscribe skips loading. After any
            // failure the panel still renders with MFA off and source Default.
            try
            {
                // Every ConfirmationDialogOnConfirmedEvent on the session bus reaches
                // HandleApplyChanges, which saves only if this panel raised the dialog. The
                // returned id is kept so Dispose can unsubscribe.
                Subscription = SessionBus.Subscribe<valdetor.Shared.Events.ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));
                // Runs after the subscription exists, so a confirmation can be handled even if
                // loading later throws.
                await LoadSecurityState();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error initializing UnifiedSecuritySettingsPanel");
                MessageService?.ShowError("Unable to update security settings. Please try again.", ex);
            }
        }

        /// <summary>
        /// Sets EnableMfaByDefault and CurrentSource, plus TenantId and ServerMfaEnabled in tenant
        /// mode. It is called on initialization and after a tenant revert, and does not re-render
        /// by itself, so callers follow it with StateHasChanged or rely on the lifecycle render.
        /// </summary>
        private async Task LoadSecurityState()
        {
            // Tenant-level get() returns null when no tenant override exists, which is
            // indistinguishable from an explicit override that matches the hardcoded default.
            // CurrentSource drives the revert button, so both tiers must be queried.
            var helper = new ServerSettingsHelper();

            if (IsServerMode)
            {
                // A missing server value maps to source Default and MFA off; any stored value,
                // even false, counts as User.
                var serverSetting = helper.GetServerMfaSetting();
                CurrentSource = serverSetting.HasValue
                    ? valdetor.Studio.SettingService.Settings.SettingSource.User
                    : valdetor.Studio.SettingService.Settings.SettingSource.Default;
                EnableMfaByDefault = serverSetting ?? false;
            }
            else
            {
                // Falls back to Guid.Empty when ApplicationState is absent or yields no tenant id.
                TenantId = ApplicationState?.GetCurrentTenantId() ?? Guid.Empty;
                var serverSetting = helper.GetServerMfaSetting();
                // Kept apart from EnableMfaByDefault so the fallback message can report the server
                // value even while a tenant override hides it.
                ServerMfaEnabled = serverSetting ?? false;

                var tenantOverride = await helper.GetTenantMfaSettingInternalAsync(TenantId);
                // Precedence is tenant override, then server value, then default. For example,
                // override false with server true gives Application and MFA off; no override with
                // server true gives User and MFA on; neither gives Default and MFA off.
                CurrentSource = tenantOverride.HasValue
                    ? valdetor.Studio.SettingService.Settings.SettingSource.Application
                    : serverSetting.HasValue
                        ? valdetor.Studio.SettingService.Settings.SettingSource.User
                        : valdetor.Studio.SettingService.Settings.SettingSource.Default;
                EnableMfaByDefault = tenantOverride.HasValue ? tenantOverride.Value : ServerMfaEnabled;
            }
        }

        #endregion

        #region UI Helper Methods

        /// <summary>
        /// Purple marks server scope and blue marks tenant scope in the header badge.
        /// </summary>
        private string GetHeaderBadgeClass()
        {
            return IsServerMode
                ? "tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200"
                : "tw-bg-blue-100 tw-text-blue-800 tw-border tw-border-blue-200";
        }

        private string GetMfaCheckboxLabel()
        {
            return IsServerMode
                ? "Enable MFA by default for new users"
                : "Enable MFA by default for new users in this tenant";
        }

        /// <summary>
        /// Shown only while HasCustomValue is false, so the text explains which fallback is in
        /// effect.
        /// </summary>
        private string GetNoSettingMessage()
        {
            if (IsServerMode)
            {
                return "No server-level MFA setting is currently configured. The default is MFA disabled for new users.";
            }
            else
            {
                // Reads the server value captured at the last load, not a live value.
                var serverDefault = ServerMfaEnabled ? "MFA enabled" : "MFA disabled";
                return $"No tenant-level MFA setting is currently configured. The server-level setting will be used (currently: {serverDefault}).";
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Triggers the confirmation modal before applying changes.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            // Picks the dialog title from the mode at the moment of the click.
            var title = IsServerMode ? "Server Security Settings" : "Tenant Security Settings";
            // Set before publishing, so a confirmation delivered while Publish is still running
            // finds the flag already raised.
            AwaitingConfirmation = true;
            // The panel draws no dialog; the user's answer comes back only as a
            // ConfirmationDialogOnConfirmedEvent handled by HandleApplyChanges.
            SessionBus.Publish(new valdetor.Shared.Events.ConfirmationDialogOnShowEvent
            {
                Title = title,
                Body = "Are you sure you want to apply these changes?"
            });
        }

        /// <summary>
        /// Called after the user confirms the save dialog.
        /// </summary>
        private async Task HandleApplyChanges(valdetor.Shared.Events.ConfirmationDialogOnConfirmedEvent args)
        {
            // Every confirmed event on the bus arrives here, including those for dialogs opened
            // elsewhere, so an unset flag means the event is not ours.
            if (!AwaitingConfirmation)
            {
                return;
            }
            // Cleared before any await, so a second confirmation arriving during the save cannot
            // cause a second write.
            AwaitingConfirmation = false;
            try
            {
                var helper = new ServerSettingsHelper();

                if (IsServerMode)
                {
                    // Writes the current checkbox value even when it equals what is already
                    // stored, and marks the source User whether or not it changed.
                    helper.SaveServerMfaSetting(EnableMfaByDefault);
                    CurrentSource = valdetor.Studio.SettingService.Settings.SettingSource.User;
                }
                else
                {
                    // Writes an explicit tenant override, so from now on the tenant no longer
                    // follows changes to the server value.
                    await helper.SaveTenantMfaSettingAsync(TenantId, EnableMfaByDefault);
                    CurrentSource = valdetor.Studio.SettingService.Settings.SettingSource.Application;
                }

                var message = IsServerMode
                    ? "Server security settings have been updated."
                    : "Tenant security settings have been updated.";

                // Tells the dialog the outcome; the OnSaveSuccess callback below separately
                // informs the parent component.
                SessionBus.Publish(new valdetor.Shared.Events.ConfirmationDialogOnSucceedEvent
                {
                    Message = message
                });

                await OnSaveSuccess.InvokeAsync(message);
                // Wrapped in InvokeAsync because this handler runs from a bus callback rather than
                // a UI event, and the re-render is what reveals the revert button.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error saving security setting");

                // Sends the raw exception message to the dialog. The awaiting flag is already
                // cleared, so retrying needs another click on save.
                SessionBus.Publish(new valdetor.Shared.Events.ConfirmationDialogOnFailedEvent
                {
                    Message = ex.Message
                });

                // The parent gets a prefixed message, while the log keeps the full exception.
                await OnSaveError.InvokeAsync("Error saving security settings: " + ex.Message);
            }
        }

        /// <summary>
        /// Reverts to the default setting by deleting the tenant setting (tenant mode)
        /// or the server setting (server mode). Shows a toaster notification on success or error.
        /// </summary>
        private async Task RevertToDefault()
        {
            try
            {
                var helper = new ServerSettingsHelper();

                if (IsServerMode)
                {
                    // Sets the state directly instead of reloading, matching what
                    // LoadSecurityState gives when no server value exists: source Default and MFA
                    // off.
                    helper.DeleteServerMfaSetting();
                    CurrentSource = valdetor.Studio.SettingService.Settings.SettingSource.Default;
                    EnableMfaByDefault = false;
                }
                else
                {
                    // Removes the tenant override; reload reflects the actual source.
                    await helper.DeleteTenantMfaSettingAsync(TenantId);
                    // Reloading recomputes the source as User or Default and shows the server
                    // value the tenant now inherits.
                    await LoadSecurityState();
                }

                var message = IsServerMode
                    ? "Server MFA setting has been reset to default (disabled)."
                    : "Tenant MFA setting has been reverted to server default.";

                // Unlike saving, which reports through dialog events on the bus, revert reports
                // with a toast from MessageService.
                MessageService?.ShowSuccess(message);
                await OnSaveSuccess.InvokeAsync(message);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error reverting security setting");

                MessageService?.ShowError("Unable to update security settings. Please try again.", ex);

                await OnSaveError.InvokeAsync("Error reverting security settings: " + ex.Message);
            }
        }

        /// <summary>
        /// Unsubscribing stops the bus from calling HandleApplyChanges on a panel that is no longer
        /// rendered.
        /// </summary>
        public void Dispose()
        {
            SessionBus.Unsubscribe(Subscription);
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed constants at each call site, and gaps between them are
        /// allowed. Blazor matches elements across renders by these numbers, so they must not be
        /// computed or reused for a different element.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // Header with mode badges
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0 tw-items-center tw-space-x-3");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, L["Settings.Security.Title"]);
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full " + GetHeaderBadgeClass());
            builder.AddContent(10, IsServerMode ? L["Settings.ServerSetting"] : L["Settings.TenantSetting"]);
            builder.CloseElement();
            // The green server-default badge appears only in tenant mode, when the data source
            // asks for inheritance display and no tenant override exists.
            if (!IsServerMode && ShowInheritanceIndicator && !HasCustomValue)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-green-100 tw-text-green-800 tw-border tw-border-green-200");
                builder.AddContent(13, L["Settings.ServerDefault"]);
                builder.CloseElement();
            }
            builder.CloseElement();

            // About section
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            builder.AddAttribute(17, "style", "background-color: #E6E8F7;");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            builder.AddMarkupContent(20, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M12 1.5a5.25 5.25 0 00-5.25 5.25v3a3 3 0 00-3 3v6.75a3 3 0 003 3h10.5a3 3 0 003-3v-6.75a3 3 0 00-3-3v-3c0-2.9-2.35-5.25-5.25-5.25zm3.75 8.25v-3a3.75 3.75 0 10-7.5 0v3h7.5z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(21, "h3");
            builder.AddAttribute(22, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(23, L["Settings.Security.AboutTitle"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            if (IsServerMode)
            {
                builder.AddContent(27, L["Settings.Security.ServerModeDesc"]);
            }
            else
            {
                builder.AddContent(28, L["Settings.Security.TenantModeDesc"]);
            }
            builder.CloseElement();
            builder.OpenElement(30, "p");
            builder.AddAttribute(31, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            if (IsServerMode)
            {
                builder.AddContent(32, L["Settings.Security.ServerFallbackNote"]);
            }
            else
            {
                builder.AddContent(33, L["Settings.Security.TenantFallbackNote"]);
            }
            builder.CloseElement();
            builder.CloseElement();

            // MFA section
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(39, "h3");
            builder.AddAttribute(40, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(41, L["Settings.Security.MFA"]);
            builder.CloseElement();
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            if (IsServerMode)
            {
                builder.AddContent(45, L["Settings.Security.MFAServerDesc"]);
            }
            else
            {
                builder.AddContent(46, L["Settings.Security.MFATenantDesc"]);
            }
            builder.CloseElement();
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "tw-space-y-4");
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(50);
            builder.AddComponentParameter(51, "LabelText", GetMfaCheckboxLabel());
            // Value and ValueChanged form a manual two-way binding: a toggle only updates the
            // field, and nothing is saved until the confirmation dialog is accepted.
            builder.AddComponentParameter(52, "Value", EnableMfaByDefault);
            builder.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => EnableMfaByDefault = value));
            builder.CloseComponent();
            builder.CloseElement();
            // The fallback note and the revert button are mutually exclusive, since both depend on
            // HasCustomValue.
            if (!HasCustomValue)
            {
                builder.OpenElement(54, "p");
                builder.AddAttribute(55, "class", "tw-text-xs tw-text-gray-500 tw-mt-3");
                builder.AddContent(56, GetNoSettingMessage());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Action buttons
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            // Revert is offered only when a value is stored at this panel's tier, because there is
            // nothing to delete otherwise.
            if (HasCustomValue)
            {
                builder.OpenElement(60, "button");
                builder.AddAttribute(61, "type", "button");
                // RevertToDefault catches its own errors, so this callback does not throw into the
                // renderer.
                builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RevertToDefault));
                builder.AddAttribute(63, "class", "tw-border-2 tw-border-danger tw-bg-transparent tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-6 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger/10 focus:tw-outline-none");
                builder.AddContent(64, IsServerMode ? L["Settings.ResetToDefault"] : L["Settings.RevertToDefault"]);
                builder.CloseElement();
            }
            builder.OpenComponent<SuperButton>(65);
            // The save button is always rendered, even when the checkbox matches the stored value,
            // and every click opens the confirmation dialog.
            builder.AddComponentParameter(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            // ChildContent is passed as a RenderFragment whose own builder numbers its content
            // independently of the outer sequence.
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(68, L["Action.SaveChanges"])));
            builder.CloseComponent();
            builder.CloseElement();
        }

        #endregion
    }
}
