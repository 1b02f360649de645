/*
 * Shows and edits the "MainTimeZone" setting, either server-wide or for the current tenant,
 * depending on whether the DataSource parameter is a ServerSettingsDataSource. After the first
 * render it reads the system time zone list and loads the stored value and its source; the source
 * decides which badges appear and whether the revert button is shown. Picking a zone in the edit
 * dialog only records it. Save publishes a confirmation request on the session bus, and the write
 * runs later in the subscription made in OnInitialized, when the confirmed event arrives while the
 * panel is waiting and the dialog is open. Saves and reverts go through static helpers, update
 * local state, report to the parent through OnSaveSuccess or OnSaveError, and re-render; Dispose
 * removes the bus subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.ComponentBus;
using valdetor.Blazor.Components.Settings;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.SettingService.Settings;
using Microsoft.Extensions.Logging;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System.Collections.ObjectModel;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// Unified time zone selection panel that works in both Server Admin and Tenant Admin modes
    /// </summary>
    public class UnifiedTimeZoneSettingsPanel : ComponentBase, IDisposable
    {
        #region Parameters and Services

        /// <summary>
        /// Supplied by an ancestor cascade and used only in tenant mode to find the tenant id; when
        /// it is null the tenant id falls back to Guid.Empty.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Its runtime type alone picks the mode: a ServerSettingsDataSource means server mode, and
        /// any other value, including null, means tenant mode.
        /// </summary>
        [Parameter]
        public ISettingsDataSource DataSource { get; set; }

        /// <summary>
        /// Receives the same success text the user sees, after a save or a revert has finished.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveSuccess { get; set; }

        /// <summary>
        /// Receives the exception message prefixed with "Error saving time zone: " or "Error
        /// reverting time zone: ".
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveError { get; set; }

        [Inject]
        public required ILogger<UnifiedTimeZoneSettingsPanel> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Carries both halves of the confirmation handshake: the show request published on Save
        /// and the confirmed, succeeded and failed events around it.
        /// </summary>
        [Inject]
        public required ISessionBus SessionBus { get; set; }

        #endregion

        #region State Properties

        /// <summary>
        /// Set by LoadTimeZoneState in tenant mode and reused by the save and revert paths, so all
        /// of them address the same tenant row.
        /// </summary>
        private Guid TenantId { get; set; }
        /// <summary>
        /// Key returned by Subscribe in OnInitialized, kept so Dispose can remove exactly that
        /// handler.
        /// </summary>
        private Guid Subscription { get; set; }
        /// <summary>
        /// Controls whether the edit dialog is rendered. The bus handler also checks it, so a
        /// confirmation arriving after the dialog closes is ignored.
        /// </summary>
        private bool IsEditDialogShown { get; set; }
        /// <summary>
        /// Set just before the confirmation request is published and cleared when the confirmation
        /// is taken or the dialog is cancelled. It keeps confirmations meant for other panels from
        /// triggering a save here.
        /// </summary>
        private bool IsAwaitingConfirmation { get; set; }
        /// <summary>
        /// Only the select's onchange sets this, so it stays null until the user actually picks an
        /// entry in the dialog.
        /// </summary>
        private TimeZoneInfo NewTimeZone { get; set; }

        // Separate source property for HasCustomValue (defaults to server)
        private SettingSource CurrentSource { get; set; } = SettingSource.Server;

        #endregion

        #region Time Zone Data

        /// <summary>
        /// Null until the first-render load runs; after that, loading always gives a zone, falling
        /// back to UTC.
        /// </summary>
        private TimeZoneInfo? CurrentTimeZone { get; set; }
        /// <summary>
        /// Filled once from TimeZoneInfo.GetSystemTimeZones on the first render. Every lookup by ID
        /// and the dialog's option list read from it.
        /// </summary>
        public ReadOnlyCollection<TimeZoneInfo>? TimeZones { get; private set; }

        #endregion

        #region Computed Properties

        /// <summary>
        /// Returns true when the panel edits the server-wide setting
        /// </summary>
        private bool IsServerMode => DataSource is ServerSettingsDataSource;

        /// <summary>
        /// A null DataSource counts as "don't show".
        /// </summary>
        private bool ShowInheritanceIndicator => DataSource?.ShowInheritanceIndicator ?? false;

        /// <summary>
        /// Returns true if the current setting has a custom value (Tenant source in Tenant mode, Room source in Server mode)
        /// Server source means using server default
        /// </summary>
        private bool HasCustomValue => CurrentSource switch
        {
            SettingSource.Tenant when !IsServerMode => true,  // Tenant custom value
            SettingSource.Room when IsServerMode => true,     // Room custom value
            _ => false
        };

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// The handler ignores the event's contents, so it runs a save only while this panel has
        /// requested a confirmation and its edit dialog is open. The
        /// returned key is kept so Dispose can remove exactly this subscription.
        /// </summary>
        protected override void OnInitialized()
        {
            // Subscribe to the ConfirmationDialogOnConfirmedEvent using the ComponentBus
            Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async (x) =>
            {
                // Any confirmed event on the session bus reaches this handler, so it acts only
                // when this panel asked for confirmation and its dialog is still open.
                if (!IsAwaitingConfirmation || !IsEditDialogShown)
                {
                    return;
                }
                // The flag is cleared before awaiting the save, so a second confirmed event that
                // arrives while the save is running fails the guard and can't start another write.
                IsAwaitingConfirmation = false;
                await HandleApplyChanges(x);
            });
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // OnAfterRenderAsync runs after every render, but the zone list and the stored setting
            // are loaded only once.
            if(firstRender == false)
            {
                return;
            }

            try
            {
                // Add small delay to ensure service is ready
                TimeZones = TimeZoneInfo.GetSystemTimeZones();
                // Must run after TimeZones is assigned, because the stored ID is resolved against
                // that list; with no list the result would always be UTC.
                await LoadTimeZoneState();
                // Yields once before asking for a re-render.
                await Task.Delay(1);
                // Loading happened after the first render, so without this call the panel would
                // keep showing the unloaded state until some other event re-rendered it.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // A failure leaves TimeZones and CurrentTimeZone in whatever state they reached,
                // and the user gets the generic error toast.
                Log?.LogError(ex, "Error initializing UnifiedTimeZoneSettingsPanel");
                MessageService?.ShowError("Unable to update time zone. Please try again.", ex);
            }
        }

        #endregion

        #region Data Loading Methods

        private async Task LoadTimeZoneState()
        {
            // The same key is used by the load, save and revert paths.
            const string settingName = "MainTimeZone";

            // Each branch reads the stored ID and its source from a different store. Both then
            // resolve the ID against the system list.
            if (IsServerMode)
            {
                // Server Admin mode - load from ServerSetting table
                var settingInfo = ServerSettingsTableHelper.GetServerSettingInfo(settingName);

                // The source drives HasCustomValue, so it decides whether the revert button shows
                // and, in tenant mode, whether the server-default badge shows. If the stored ID
                // doesn't match any system zone, for example an empty value, CurrentTimeZone
                // becomes UTC.
                CurrentSource = settingInfo.Source;

                // Find the timezone by ID
                CurrentTimeZone = TimeZones?.FirstOrDefault(t => t.Id == settingInfo.Value) ?? TimeZoneInfo.Utc;
            }
            else
            {
                // Tenant Admin mode - load effective value with inheritance
                TenantId = ApplicationState?.GetCurrentTenantId() ?? Guid.Empty;
                // The helper's result carries both the effective value and the source it came
                // from, which is how the tenant view tells an override from an inherited value.
                var settingInfo = await TenantSettingsHelper.GetSettingInfoAsync(TenantId, settingName);

                // A Tenant source here means the tenant has its own value, as HasCustomValue reads
                // it.
                CurrentSource = settingInfo.Source;

                // Find the timezone by ID
                CurrentTimeZone = TimeZones?.FirstOrDefault(t => t.Id == settingInfo.Value) ?? TimeZoneInfo.Utc;
            }
        }

        #endregion

        #region UI Helper Methods

        /// <summary>
        /// Gets the badge CSS class for the header based on mode
        /// </summary>
        private string GetHeaderBadgeClass()
        {
            // Server mode gets a purple header badge and tenant mode a blue one; the result is
            // appended to the badge's shared base classes.
            return IsServerMode
                ? "tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200"
                : "tw-bg-blue-100 tw-text-blue-800 tw-border tw-border-blue-200";
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the time zone selection change
        /// </summary>
        private void OnTimeZoneChanged(ChangeEventArgs e)
        {
            // Find the time zone by ID from the selected value
            var newTimeZoneId = $"{e.Value}";
            // The value is stringified first, so the placeholder option's empty value matches no
            // ID and sets NewTimeZone back to null, which Save then rejects.
            NewTimeZone = TimeZones?.FirstOrDefault(t => t.Id == newTimeZoneId);
        }

        /// <summary>
        /// Handles the save button click
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            // Also hit when the dialog is opened and saved without touching the select, because
            // the preselected current zone never sets NewTimeZone.
            if (NewTimeZone == null)
            {
                MessageService?.ShowError("Please select a time zone.", null);
                return;
            }

            // Becomes the confirmation dialog's title.
            var settingType = IsServerMode ? "Server Time Zone Setting" : "Tenant Time Zone Setting";
            
            // Show the confirmation dialog
            IsAwaitingConfirmation = true;
            // Nothing is written here. The save happens in the bus handler from OnInitialized once
            // the matching confirmed event comes back. The awaiting flag is set before publishing,
            // so a confirmation delivered during the Publish call still passes the guard.
            SessionBus?.Publish(new ConfirmationDialogOnShowEvent
            {
                Title = settingType,
                Body = "Are you sure you want to apply these changes?"
            });
        }

        /// <summary>
        /// Called when the user confirms the changes
        /// </summary>
        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            // Runs only from the bus handler. The args are not read; the values come from
            // NewTimeZone, TenantId and the mode.
            try
            {
                const string settingName = "MainTimeZone";

                // Server mode writes straight to the server setting store. Tenant mode updates an
                // existing tenant row or creates one.
                if (IsServerMode)
                {
                    // Falls back to "UTC" if NewTimeZone is null. The category and description
                    // strings are passed along with the value.
                    await ServerSettingsTableHelper.SaveServerSettingValueAsync(
                        settingName,
                        NewTimeZone?.Id ?? "UTC",
                        "General",
                        "Default time zone for the application");

                    // In server mode HasCustomValue treats a Room source as custom, so this makes
                    // the reset button appear without reloading.
                    CurrentSource = SettingSource.Room;
                }
                else
                {
                    // Update Tenant Setting (upsert pattern)
                    var setting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, settingName);
                    // Update path: the existing row keeps its other fields and only its value is
                    // replaced.
                    if (setting != null)
                    {
                        setting.SettingValue = NewTimeZone?.Id ?? "";
                        await TenantSettingsHelper.UpdateTenantSettingAsync(setting);
                    }
                    else
                    {
                        // Create new Tenant Setting if it doesn't exist
                        setting = TenantSettingDefaultsFactory.CreateDefaultMainTimeZone(TenantId, "UTC");
                        // The factory row starts with "UTC" and is immediately overwritten with
                        // the chosen ID before it is added.
                        setting.SettingValue = NewTimeZone?.Id ?? "";
                        await TenantSettingsHelper.AddTenantSettingAsync(TenantId, setting);
                    }

                    // Marks a tenant override, which hides the server-default badge and shows the
                    // revert button.
                    CurrentSource = SettingSource.Tenant;
                }

                // Update local state
                CurrentTimeZone = TimeZones?.FirstOrDefault(t => t.Id == NewTimeZone?.Id) ?? NewTimeZone;
                // Closing the dialog also makes the bus guard reject any later confirmed events
                // until the next Save.
                IsEditDialogShown = false;

                // The same text goes to the dialog's success event and to the parent callback.
                var successMessage = IsServerMode
                    ? "Server time zone has been updated."
                    : "Tenant time zone has been updated.";

                // Show success message
                SessionBus?.Publish(new ConfirmationDialogOnSucceedEvent
                {
                    Message = successMessage
                });

                // Notify parent
                await OnSaveSuccess.InvokeAsync(successMessage);

                // This method is called from a bus callback rather than a UI event, so the
                // re-render is dispatched through InvokeAsync onto the component's renderer.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // If the exception is thrown before the dialog is closed, the dialog stays open
                // with the user's choice and the local state is not refreshed.
                Log.LogError(ex, "Error saving time zone setting");

                // Show failure message
                SessionBus?.Publish(new ConfirmationDialogOnFailedEvent
                {
                    Message = ex.Message
                });

                // For example, an exception message "timeout" reaches the parent as "Error saving
                // time zone: timeout".
                await OnSaveError.InvokeAsync("Error saving time zone: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets the time zone to the server default (removes tenant override)
        /// </summary>
        private async Task RevertToDefault()
        {
            // Called straight from the revert button, with no confirmation round trip.
            try
            {
                const string settingName = "MainTimeZone";

                // Server mode deletes the stored row and resets the source locally. Tenant mode
                // only clears the override and relies on the reload below to pick up the inherited
                // value and its new source.
                if (IsServerMode)
                {
                    // Server Admin mode - delete the server setting to reset to default
                    await ServerSettingsTableHelper.DeleteServerSettingAsync(settingName);
                    // Server is not treated as custom in either mode, so the reset button hides
                    // after the re-render.
                    CurrentSource = SettingSource.Server;
                }
                else
                {
                    // Tenant Admin mode - clear the tenant override
                    await TenantSettingsHelper.ClearTenantOverrideAsync(TenantId, settingName);
                }

                // Reload to get the server default
                await LoadTimeZoneState();

                // Both messages are computed after the reload, so they reflect the mode at that
                // moment.
                var successMessage = IsServerMode
                    ? "Server time zone has been reset to default (UTC)."
                    : "Tenant time zone has been reverted to server default.";

                // A toast is used instead of the bus dialog events because no confirmation dialog
                // is open on this path.
                MessageService?.ShowSuccess(successMessage);

                // Notifies the parent after the state has been reloaded.
                await OnSaveSuccess.InvokeAsync(successMessage);
                // Dispatched through InvokeAsync like the save path, so the refreshed zone and
                // badges render.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Local state stays as it was before the revert attempt unless the failure came
                // after the reload.
                Log.LogError(ex, "Error reverting time zone setting");
                MessageService?.ShowError("Unable to update time zone. Please try again.", ex);
                // Uses the same prefix style as the save path but with the word "reverting".
                await OnSaveError.InvokeAsync("Error reverting time zone: " + ex.Message);
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// The render tree is built by hand. Each sequence number is a fixed constant for its
        /// position, so Blazor's diffing can match frames between renders; numbers inside
        /// conditional blocks and loops stay the same on every pass.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Scrollable root container that wraps the header, information card, current-zone
            // card, action row and, when open, the dialog.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // Header with mode badge
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0 tw-items-center tw-space-x-3");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            // Header text and all other visible labels come from the localizer, except the toast
            // and dialog messages, which are fixed English strings.
            builder.AddContent(6, L["Settings.TimeZone"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n        ");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full " + GetHeaderBadgeClass());
            builder.AddContent(10, (IsServerMode ? L["Settings.ServerSetting"] : L["Settings.TenantSetting"]).Value);
            builder.CloseElement();
            // The server-default badge appears only in tenant mode, when the data source asks for
            // inheritance hints and the tenant has no override of its own.
            if (!IsServerMode && ShowInheritanceIndicator && !HasCustomValue)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-green-100 tw-text-green-800 tw-border tw-border-green-200");
                builder.AddContent(13, L["Settings.ServerDefault"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            // Literal whitespace markup between siblings, which keeps the rendered spacing.
            builder.AddMarkupContent(14, "\r\n\r\n    ");

            // Information card
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            // The card's background color is set inline rather than through a utility class.
            builder.AddAttribute(17, "style", "background-color: #E6E8F7;");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            // Static clock icon markup, emitted as one raw markup frame.
            builder.AddMarkupContent(20, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M12 2.25c-5.385 0-9.75 4.365-9.75 9.75s4.365 9.75 9.75 9.75 9.75-4.365 9.75-9.75S17.385 2.25 12 2.25zM12.75 6a.75.75 0 00-1.5 0v6c0 .414.336.75.75.75h4.5a.75.75 0 000-1.5h-3.75V6z\" clip-rule=\"evenodd\"></path></svg>\r\n            ");
            builder.OpenElement(21, "h3");
            builder.AddAttribute(22, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(23, L["Settings.TimeZone.AboutTitle"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n        ");
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            builder.AddContent(27, L["Settings.TimeZone.AboutDesc"].Value);
            // One of two mode-specific sentences is appended to the same paragraph after the
            // shared description.
            if (IsServerMode)
            {
                builder.AddContent(28, L["Settings.TimeZone.ServerModeDesc"].Value);
            }
            else
            {
                builder.AddContent(29, L["Settings.TimeZone.TenantModeDesc"].Value);
            }
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n        ");
            builder.OpenElement(31, "p");
            builder.AddAttribute(32, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            builder.AddContent(33, L["Settings.TimeZone.SelectionAdvice"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n\r\n    ");

            // Current time zone card
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(39, "h3");
            builder.AddAttribute(40, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(41, L["Settings.TimeZone.CurrentTitle"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n            ");
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(45, L["Settings.TimeZone.CurrentCardDesc"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n\r\n            ");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "tw-space-y-4");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-items-center tw-justify-between tw-p-4 tw-bg-gray-50 tw-rounded-lg tw-border tw-border-gray-200");
            builder.OpenElement(51, "div");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "tw-text-sm tw-text-gray-500 tw-mb-1");
            builder.AddContent(54, L["Settings.TimeZone.Selected"].Value);
            builder.CloseElement();
            // After loading, CurrentTimeZone falls back to UTC, so this branch only shows before
            // the first-render load has finished or if that load failed early.
            if (CurrentTimeZone == null)
            {
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "tw-text-lg tw-text-gray-400 tw-italic");
                builder.AddContent(57, L["Settings.TimeZone.NotSelected"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
                builder.AddContent(60, CurrentTimeZone.DisplayName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(61, "\r\n                    ");
            builder.OpenComponent<SuperButton>(62);
            // The Change button only opens the dialog. The select inside it is prefilled from
            // CurrentTimeZone.
            builder.AddComponentParameter(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsEditDialogShown = true; }));
            // The button's label is passed as ChildContent through a nested builder.
            builder.AddAttribute(64, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(65, L["Settings.TimeZone.Change"].Value);
            }));
            builder.CloseComponent();
            // Closes the row, the space-y wrapper, the white card and the column container, in
            // that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(66, "\r\n\r\n");

            // Revert / reset actions
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            // The revert or reset button is shown only when HasCustomValue holds for the current
            // mode and source.
            if (HasCustomValue)
            {
                builder.OpenElement(69, "button");
                builder.AddAttribute(70, "type", "button");
                // RevertToDefault is bound directly, so reverting doesn't go through the
                // confirmation dialog.
                builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RevertToDefault));
                builder.AddAttribute(72, "class", "tw-border-2 tw-border-danger tw-bg-transparent tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-6 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger/10 focus:tw-outline-none");
                // Labelled "reset" in server mode and "revert" in tenant mode.
                builder.AddContent(73, (IsServerMode ? L["Settings.ResetToDefault"] : L["Settings.RevertToDefault"]).Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Edit dialog
            if (IsEditDialogShown)
            {
                // The dialog is added to the tree only while the flag is set. Removing the flag
                // removes the dialog entirely instead of hiding it.
                builder.OpenComponent<SuperDialog>(74);
                builder.AddComponentParameter(75, "IsDialogShown", IsEditDialogShown);
                builder.AddAttribute(76, "Body", (RenderFragment)(bodyBuilder =>
                {
                    bodyBuilder.OpenElement(77, "label");
                    bodyBuilder.AddAttribute(78, "class", "tw-text-sm tw-font-Poppins tw-font-medium tw-text-headertext");
                    bodyBuilder.AddContent(79, L["Settings.TimeZone.Select"].Value);
                    bodyBuilder.CloseElement();
                    bodyBuilder.AddMarkupContent(80, "\r\n            ");
                    bodyBuilder.OpenElement(81, "div");
                    bodyBuilder.AddAttribute(82, "class", "tw-flex tw-flex-col");
                    bodyBuilder.OpenElement(83, "select");
                    bodyBuilder.AddAttribute(84, "class", "tw-font-Poppins tw-text-headertext tw-rounded-lg tw-p-2 tw-bg-containerwrapper tw-bg-opacity-20");
                    // Preselects the current zone; only a real change of selection fires
                    // OnTimeZoneChanged.
                    bodyBuilder.AddAttribute(85, "value", CurrentTimeZone?.Id);
                    bodyBuilder.AddAttribute(86, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTimeZoneChanged));
                    bodyBuilder.OpenElement(87, "option");
                    // A placeholder option with an empty value. Selecting it clears NewTimeZone.
                    bodyBuilder.AddAttribute(88, "value");
                    bodyBuilder.AddContent(89, L["Settings.TimeZone.Select"].Value);
                    bodyBuilder.CloseElement();
                    // TimeZones is null before the first-render load. Then the list holds only the
                    // placeholder.
                    if (TimeZones?.Count > 0)
                    {
                        // Every option reuses sequence numbers 90 to 93. The loop emits one option
                        // per system zone, with the ID as its value and the display name as its
                        // text.
                        foreach (var timeZone in TimeZones)
                        {
                            bodyBuilder.OpenElement(90, "option");
                            bodyBuilder.AddAttribute(91, "class", "tw-px-2 tw-py-4");
                            bodyBuilder.AddAttribute(92, "value", timeZone.Id);
                            bodyBuilder.AddContent(93, timeZone.DisplayName);
                            bodyBuilder.CloseElement();
                        }
                    }
                    bodyBuilder.CloseElement();
                    bodyBuilder.AddMarkupContent(94, "\r\n                ");
                    bodyBuilder.OpenElement(95, "p");
                    bodyBuilder.AddAttribute(96, "class", "tw-font-Roboto tw-text-sm tw-text-bodytext tw-mt-3");
                    // The hint below the select depends on the mode.
                    bodyBuilder.AddContent(97, (IsServerMode ? L["Settings.TimeZone.SwitchApplication"] : L["Settings.TimeZone.SwitchOrganization"]).Value);
                    bodyBuilder.CloseElement();
                    bodyBuilder.CloseElement();
                }));
                builder.AddAttribute(98, "Footer", (RenderFragment)(footerBuilder =>
                {
                    footerBuilder.OpenElement(99, "div");
                    footerBuilder.AddAttribute(100, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
                    footerBuilder.OpenComponent<SuperButton>(101);
                    // Cancel clears both flags, so a confirmation that arrives later is ignored by
                    // the bus handler.
                    footerBuilder.AddComponentParameter(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsEditDialogShown = false; IsAwaitingConfirmation = false; }));
                    footerBuilder.AddComponentParameter(103, "ButtonStyle", ButtonStyle.Outline);
                    footerBuilder.AddComponentParameter(104, "ButtonClassColor", "danger");
                    footerBuilder.AddAttribute(105, "ChildContent", (RenderFragment)(cancelBuilder =>
                    {
                        cancelBuilder.AddContent(106, L["Action.Cancel"].Value);
                    }));
                    footerBuilder.CloseComponent();
                    footerBuilder.AddMarkupContent(107, "\r\n                ");
                    footerBuilder.OpenComponent<SuperButton>(108);
                    // Save only validates the choice and asks for confirmation; the write happens
                    // when the confirmed event comes back.
                    footerBuilder.AddComponentParameter(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
                    footerBuilder.AddAttribute(110, "ChildContent", (RenderFragment)(saveBuilder =>
                    {
                        saveBuilder.AddContent(111, L["Action.SaveChanges"].Value);
                    }));
                    footerBuilder.CloseComponent();
                    footerBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Removes the handler registered in OnInitialized, so a disposed panel no longer
            // reacts to confirmations.
            SessionBus?.Unsubscribe(Subscription);
        }

        #endregion
    }
}
