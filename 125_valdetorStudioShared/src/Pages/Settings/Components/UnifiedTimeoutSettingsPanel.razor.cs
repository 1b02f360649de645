/*
 * Shows and edits the session timeout in minutes, either for the whole server or for the current
 * tenant; the mode depends on whether the supplied data source is a ServerSettingsDataSource. On
 * initialization it subscribes to confirmation events on the session bus and loads the current
 * value and where it comes from. Saving first checks the range, then asks for confirmation over
 * the bus and sets a flag. When the confirmed event arrives, the value is written, the application
 * timeout is refreshed, and the result is reported. Reverting clears the override, and Dispose
 * releases the bus subscription.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Shared.Resources;
using valdetor.Blazor.Components.Settings;
using valdetor.Shared.Services;
using valdetor.Shared.Events;
using valdetor.Studio.Helpers;
using valdetor.Super.Components;
using valdetor.Super.Components.Button;
using Microsoft.AspNetCore.Components.Forms;
using valdetor.Blazor.SimpleComponents.Inputs;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// Consolidated timeout settings panel supporting both server and tenant modes.
    /// </summary>
    public class UnifiedTimeoutSettingsPanel : ComponentBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Records which level the loaded value came from. It starts as SystemDefault until
        /// LoadTimeoutState runs, and it drives HasCustomValue.
        /// </summary>
        private SettingSource CurrentSource { get; set; } = SettingSource.SystemDefault;

        /// <summary>
        /// Set when this panel requests a confirmation and cleared when the confirmation is
        /// handled. The subscription receives every ConfirmationDialogOnConfirmedEvent on the bus,
        /// so confirmations this panel did not request are ignored.
        /// </summary>
        private bool awaitingConfirmation;

        #endregion

        #region Cascading Parameters

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        #endregion

        #region Injected Services

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public ISettingsDataSource DataSource { get; set; }

        [Parameter]
        public EventCallback<string> OnSaveSuccess { get; set; }

        [Parameter]
        public EventCallback<string> OnSaveError { get; set; }

        [Inject]
        public required ILogger<UnifiedTimeoutSettingsPanel> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        #endregion

        #region Computed Properties

        /// <summary>
        /// The mode is chosen by runtime type. A null DataSource fails the type test, so the panel
        /// runs in tenant mode.
        /// </summary>
        private bool IsServerMode => DataSource is ServerSettingsDataSource;

        /// <summary>
        /// Is false when no data source is supplied.
        /// </summary>
        private bool ShowInheritanceIndicator => DataSource?.ShowInheritanceIndicator ?? false;

        #endregion

        #region Properties

        /// <summary>
        /// Filled only in tenant mode by LoadTimeoutState. It is Guid.Empty when no application
        /// state is cascaded.
        /// </summary>
        private Guid TenantId { get; set; }

        /// <summary>
        /// Token returned by SessionBus.Subscribe, which Dispose passes back to Unsubscribe.
        /// </summary>
        private Guid Subscription { get; set; }

        /// <summary>
        /// Bound two-way to the number input, so it is null whenever the user clears the field.
        /// </summary>
        public int? TimeoutInterval { get; set; }

        /// <summary>
        /// Both bounds are inclusive in HandleOnSaveChangesClicked: 5 and 4320 are accepted, while
        /// 4 and 4321 are rejected.
        /// </summary>
        private int MinTimeoutMinutes => 5;
        private int MaxTimeoutMinutes => 4320; // 3 days in minutes

        /// <summary>
        /// True only when the value is stored at the panel's own level. For example, in tenant mode
        /// with source Server, the value is inherited and this returns false. It controls the
        /// revert button and the server-default badge.
        /// </summary>
        private bool HasCustomValue
        {
            get
            {
                if (IsServerMode)
                    return CurrentSource == SettingSource.Server;
                return CurrentSource == SettingSource.Tenant;
            }
        }

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// The subscription is made before loading, so it exists even if loading throws. On failure
        /// the error is logged and shown, and the panel still renders with whatever values were
        /// set.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(
                    async x => await HandleApplyChanges(x));

                await LoadTimeoutState();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error initializing UnifiedTimeoutSettingsPanel");
                MessageService?.ShowError("Unable to update session timeout. Please try again.", ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// In server mode a missing server value marks the source as SystemDefault and fills the
        /// field from the defaults with a fallback of 30. In tenant mode the source is taken from
        /// the stored setting info as-is.
        /// </summary>
        private async Task LoadTimeoutState()
        {
            if (IsServerMode)
            {
                TimeoutInterval = ServerSettingsHelper.GetApplicationTimeoutInterval();
                CurrentSource = TimeoutInterval.HasValue ? SettingSource.Server : SettingSource.SystemDefault;

                // If null, get default from SettingDefaults
                if (!TimeoutInterval.HasValue)
                {
                    var defaultMinutes = SettingDefaults.GetDefaultInt(
                        "TimeoutMinutes",
                        30);
                    TimeoutInterval = defaultMinutes;
                }
            }
            else
            {
                // Both tenant reads and writes use this id, so it must be set before saving.
                TenantId = ApplicationState?.GetCurrentTenantId() ?? Guid.Empty;
                var settingInfo = await TenantSettingsHelper.GetSettingInfoAsync(
                    TenantId,
                    "TimeoutMinutes");

                CurrentSource = settingInfo.Source;

                // Parse value or use default
                if (int.TryParse(settingInfo.Value, out int timeoutValue))
                {
                    TimeoutInterval = timeoutValue;
                }
                else
                {
                    TimeoutInterval = SettingDefaults.GetDefaultInt(
                        "TimeoutMinutes",
                        30);
                }
            }
        }

        /// <summary>
        /// Purple marks server mode and blue marks tenant mode; the string is appended to the
        /// shared badge classes in BuildRenderTree.
        /// </summary>
        private string GetHeaderBadgeClass()
        {
            if (IsServerMode)
                return "tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200";
            return "tw-bg-blue-100 tw-text-blue-800 tw-border tw-border-blue-200";
        }

        /// <summary>
        /// Checks run in order: missing value, below the minimum, above the maximum. The first
        /// failure shows an error and returns without opening the dialog. For example, 3 reports
        /// that the interval cannot be less than 5 minutes.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            if (!TimeoutInterval.HasValue)
            {
                MessageService.ShowError("Timeout value is required.", null);
                return;
            }

            if (TimeoutInterval.Value < MinTimeoutMinutes)
            {
                MessageService.ShowError($"Interval cannot be less than {MinTimeoutMinutes} minutes", null);
                return;
            }

            if (TimeoutInterval.Value > MaxTimeoutMinutes)
            {
                MessageService.ShowError($"Interval cannot be more than {MaxTimeoutMinutes} minutes", null);
                return;
            }

            var dialogTitle = IsServerMode ? "Server Timeout Setting" : "Tenant Timeout Setting";
            // The flag is set before publishing, so it is already in place whenever the
            // confirmation arrives.
            awaitingConfirmation = true;

            SessionBus.Publish(new ConfirmationDialogOnShowEvent
            {
                Title = dialogTitle,
                Body = "Are you sure you want to apply these changes?"
            });
        }

        /// <summary>
        /// Runs from the bus subscription, not from a UI event. That is why it ends by re-rendering
        /// through InvokeAsync.
        /// </summary>
        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            if (!awaitingConfirmation)
                return;
            // The flag is cleared before any await, so a second confirmation arriving mid-save is
            // ignored. After a failed save the user must click save again.
            awaitingConfirmation = false;
            try
            {
                string successMessage;

                if (IsServerMode)
                {
                    ServerSettingsHelper.SaveApplicationTimeoutInterval(TimeoutInterval);
                    CurrentSource = SettingSource.Server;
                }
                else
                {
                    // Upsert by key: if no tenant row exists, one is created through the factory;
                    // otherwise the existing row's value is replaced and updated.
                    var existingSetting = await TenantSettingsHelper.GetTenantSettingAsync(
                        TenantId,
                        "TimeoutMinutes");

                    if (existingSetting == null)
                    {
                        // The nullable int is interpolated as its decimal text; for example, 45
                        // becomes "45". It is non-null here because saving was validated first.
                        var tenantSetting = TenantSettingDefaultsFactory.CreateDefaultTimeout(TenantId, $"{TimeoutInterval}");
                        await TenantSettingsHelper.AddTenantSettingAsync(TenantId, tenantSetting);
                    }
                    else
                    {
                        existingSetting.SettingValue = $"{TimeoutInterval}";
                        await TenantSettingsHelper.UpdateTenantSettingAsync(existingSetting);
                    }

                    CurrentSource = SettingSource.Tenant;
                }

                // Update application state
                if (ApplicationState != null)
                {
                    if (ApplicationState.ApplicationStateContainer.CurrentTenant != null)
                    {
                        await ApplicationState.SetApplicationTimeout(ApplicationState.GetCurrentTenant());
                    }
                    else
                    {
                        await ApplicationState.SetApplicationTimeout(null);
                    }
                }

                successMessage = IsServerMode
                    ? "Server timeout interval has been updated."
                    : "Tenant timeout interval has been updated.";

                // The success message goes back over the bus so the confirmation dialog can show
                // the outcome; it is also passed to OnSaveSuccess.
                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent
                {
                    Message = successMessage
                });

                await OnSaveSuccess.InvokeAsync(successMessage);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error saving timeout setting");
                MessageService?.ShowError("Unable to update session timeout. Please try again.", ex);
                await OnSaveError.InvokeAsync("Error saving timeout: " + ex.Message);
            }
        }

        /// <summary>
        /// In server mode this clears the stored value and sets the local default directly. In
        /// tenant mode it removes the override and reloads, so value and source show whatever the
        /// tenant now inherits.
        /// </summary>
        private async Task RevertToDefault()
        {
            try
            {
                if (IsServerMode)
                {
                    ServerSettingsHelper.SaveApplicationTimeoutInterval(null);
                    TimeoutInterval = SettingDefaults.GetDefaultInt(
                        "TimeoutMinutes",
                        30);
                    CurrentSource = SettingSource.SystemDefault;
                }
                else
                {
                    await TenantSettingsHelper.ClearTenantOverrideAsync(
                        TenantId,
                        "TimeoutMinutes");
                    await LoadTimeoutState();
                }

                // Here the application timeout is refreshed only when a current tenant is set.
                if (ApplicationState?.ApplicationStateContainer.CurrentTenant != null)
                {
                    await ApplicationState.SetApplicationTimeout(ApplicationState.GetCurrentTenant());
                }

                var message = IsServerMode
                    ? "Server timeout has been reset to default."
                    : "Tenant timeout has been reverted to server default.";

                // Unlike saving, no dialog is involved, so success is shown directly through
                // MessageService.
                MessageService?.ShowSuccess(message);
                await OnSaveSuccess.InvokeAsync(message);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error reverting timeout setting");
                MessageService?.ShowError("Unable to update session timeout. Please try again.", ex);
                await OnSaveError.InvokeAsync("Error reverting timeout: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the bus handler so confirmations published after the panel is gone no longer
        /// reach this instance.
        /// </summary>
        public void Dispose()
        {
            SessionBus.Unsubscribe(Subscription);
        }

        #endregion

        #region Rendering

        /// <summary>
        /// A hand-built render tree. Each sequence number is a fixed constant so the diffing can
        /// match elements across renders, and each conditional branch keeps its own numbers.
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
            builder.AddContent(6, (string)L["Settings.Timeout.Title"]);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n        ");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full " + GetHeaderBadgeClass());
            builder.AddContent(10, IsServerMode ? (string)L["Settings.ServerSetting"] : (string)L["Settings.TenantSetting"]);
            builder.CloseElement();
            // The green badge appears only in tenant mode, when the data source allows it and the
            // value is inherited.
            if (!IsServerMode && ShowInheritanceIndicator && !HasCustomValue)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-green-100 tw-text-green-800 tw-border tw-border-green-200");
                builder.AddContent(13, (string)L["Settings.ServerDefault"]);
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
            builder.AddMarkupContent(20, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M12 2.25c-5.385 0-9.75 4.365-9.75 9.75s4.365 9.75 9.75 9.75 9.75-4.365 9.75-9.75S17.385 2.25 12 2.25zM12.75 6a.75.75 0 00-1.5 0v6c0 .414.336.75.75.75h4.5a.75.75 0 000-1.5h-3.75V6z\" clip-rule=\"evenodd\"></path></svg>\r\n            ");
            builder.OpenElement(21, "h3");
            builder.AddAttribute(22, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(23, (string)L["Settings.Timeout.AboutTitle"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n        ");
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            builder.AddContent(27, (string)L["Settings.Timeout.AboutDesc"]);
            // The mode-specific text is appended to the same paragraph as the general description.
            if (IsServerMode)
            {
                builder.AddContent(28, (string)L["Settings.Timeout.ServerModeDesc"]);
            }
            else
            {
                builder.AddContent(29, (string)L["Settings.Timeout.TenantModeDesc"]);
            }
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n        ");
            builder.OpenElement(31, "p");
            builder.AddAttribute(32, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            builder.AddContent(33, (string)L["Settings.Timeout.RangeNote"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n\r\n    ");

            // Configuration section
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(39, "h3");
            builder.AddAttribute(40, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(41, (string)L["Settings.Timeout.Configuration"]);
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n            ");
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(45, (string)L["Settings.Timeout.ConfigDesc"]);
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n\r\n            ");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "tw-space-y-4");
            // Edits are written straight into TimeoutInterval without range checks; validation
            // happens only when saving.
            builder.OpenComponent<ValdetorSimpleInputNumber<int?>>(49);
            builder.AddComponentParameter(50, "LabelText", (string)L["Settings.Timeout.IntervalLabel"]);
            builder.AddComponentParameter(51, "Value", TimeoutInterval);
            builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => TimeoutInterval = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\r\n\r\n");

            // Action buttons
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            // Reverting is offered only when a value is stored at this panel's own level.
            if (HasCustomValue)
            {
                builder.OpenElement(56, "button");
                builder.AddAttribute(57, "type", "button");
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RevertToDefault));
                builder.AddAttribute(59, "class", "tw-border-2 tw-border-danger tw-bg-transparent tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-6 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger/10 focus:tw-outline-none");
                builder.AddContent(60, IsServerMode ? (string)L["Settings.ResetToDefault"] : (string)L["Settings.RevertToDefault"]);
                builder.CloseElement();
            }
            builder.OpenComponent<SuperButton>(61);
            // The save button only validates and requests confirmation; the write happens later in
            // HandleApplyChanges.
            builder.AddComponentParameter(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(64, (string)L["Action.SaveChanges"]);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        #endregion
    }
}
