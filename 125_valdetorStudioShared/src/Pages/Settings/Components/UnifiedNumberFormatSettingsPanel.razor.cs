/*
 * Lets a user choose a number-format culture and stores it either as a server-wide value or as a
 * per-tenant override, depending on which settings data source the parent passes in. After the
 * first render it builds the culture list, loads the stored value and its source, and fills three
 * preview strings; picking another culture only recomputes those previews. Saving takes two steps:
 * the save button sets a flag and publishes a confirmation request on the session bus, and the
 * bus's confirmed event, subscribed in OnInitialized and removed in Dispose, performs the write
 * only while that flag is set. Reverting deletes the stored value without confirmation, and the
 * markup is built by hand in BuildRenderTree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.Components.Settings;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// Mode is decided only by the type of DataSource: a ServerSettingsDataSource means server
    /// mode, and anything else, including null, means tenant mode.
    /// </summary>
    public class UnifiedNumberFormatSettingsPanel : ComponentBase, IDisposable
    {
        /// <summary>
        /// Supplies the current tenant id and user id in tenant mode; when it is null, both fall
        /// back to Guid.Empty.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        /// <summary>
        /// Localization service for translated strings
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Data source that determines whether we're managing tenant or server settings
        /// </summary>
        [Parameter]
        public ISettingsDataSource? DataSource { get; set; }

        /// <summary>
        /// Event callback for successful save operation
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveSuccess { get; set; }

        /// <summary>
        /// Event callback for save operation error
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveError { get; set; }

        /// <summary>
        /// Logger for diagnostic output
        /// </summary>
        [Inject]
        public required ILogger<UnifiedNumberFormatSettingsPanel> Log { get; set; }

        /// <summary>
        /// Message service for displaying user notifications
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Session bus for component communication
        /// </summary>
        [Inject]
        public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Determines if this panel is managing server settings or tenant settings
        /// </summary>
        private bool IsServerMode => DataSource is ServerSettingsDataSource;

        /// <summary>
        /// Indicates if inheritance indicator should be shown (from data source)
        /// </summary>
        private bool ShowInheritanceIndicator => DataSource?.ShowInheritanceIndicator ?? false;

        /// <summary>
        /// Current tenant ID from application state (only used in tenant mode)
        /// </summary>
        private Guid TenantId { get; set; }

        /// <summary>
        /// SessionBus subscription ID for confirmation dialogs
        /// </summary>
        private Guid Subscription { get; set; }
        /// <summary>
        /// Set only by the save button and cleared by the confirmed handler. HandleApplyChanges
        /// does not read its event argument, so this flag is what stops the panel from saving on
        /// confirmations it did not ask for.
        /// </summary>
        private bool AwaitingConfirmation { get; set; }

        /// <summary>
        /// List of culture options with display text
        /// </summary>
        private List<CultureOption> CultureOptions { get; set; } = new List<CultureOption>();

        /// <summary>
        /// Selected culture code (e.g., "en-US", "fr-FR")
        /// </summary>
        private string SelectedCultureCode { get; set; } = "en-US";

        /// <summary>
        /// Current setting source (tenant-specific, server, or default)
        /// </summary>
        private SettingSource CurrentSource { get; set; } = SettingSource.Default;

        /// <summary>
        /// Description for this setting
        /// </summary>
        private string Description { get; set; } = "";

        /// <summary>
        /// Determines if this setting has a custom value (shows revert/reset button)
        /// For tenant mode: Tenant
        /// For server mode: DBConstantsTable
        /// </summary>
        private bool HasCustomValue =>
            CurrentSource != SettingSource.Default &&
            (IsServerMode
                ? CurrentSource == SettingSource.DBConstantsTable
                : CurrentSource == SettingSource.Tenant);

        /// <summary>
        /// Preview of large number formatting
        /// </summary>
        private string PreviewLargeNumber { get; set; } = "1,234,567.89";

        /// <summary>
        /// Preview of decimal formatting
        /// </summary>
        private string PreviewDecimal { get; set; } = "0.99";

        /// <summary>
        /// Preview of percentage formatting
        /// </summary>
        private string PreviewPercentage { get; set; } = "45.67%";

        /// <summary>
        /// The subscription is made here rather than after the first render, so it exists before
        /// any save button can be clicked. The returned id is kept so Dispose can remove exactly
        /// this handler.
        /// </summary>
        protected override void OnInitialized()
        {
            Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));
        }

        /// <summary>
        /// Loading waits until after the first render, so that render shows an empty culture list,
        /// the default previews and an empty description.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only once; later renders never reload the state, so a change made elsewhere is
            // not seen until the component is created again.
            if (firstRender)
            {
                try
                {
                    // The culture list does not depend on the loaded value, but UpdatePreviews
                    // must run after LoadNumberFormatState because it formats with the
                    // SelectedCultureCode that the load sets.
                    LoadCultureCodes();
                    await LoadNumberFormatState();
                    UpdatePreviews();

                    // Needed because values changed inside OnAfterRenderAsync do not trigger a new
                    // render on their own.
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    // An exception here leaves whatever was set before the failure; for example,
                    // the culture list may be filled while the source and previews keep their
                    // defaults.
                    Log.LogError(ex, "Error initializing UnifiedNumberFormatSettingsPanel");
                    MessageService?.ShowError("Unable to update number format. Please try again.", ex);
                }
            }
        }

        /// <summary>
        /// Loads culture codes with examples
        /// </summary>
        private void LoadCultureCodes()
        {
            // Define the list of common cultures to support
            var supportedCultures = new[]
            {
                ("en-US", "English (United States)"),
                ("en-GB", "English (United Kingdom)"),
                ("de-DE", "German (Germany)"),
                ("fr-FR", "French (France)"),
                ("es-ES", "Spanish (Spain)"),
                ("it-IT", "Italian (Italy)"),
                ("nl-NL", "Dutch (Netherlands)"),
                ("sv-SE", "Swedish (Sweden)"),
                ("da-DK", "Danish (Denmark)"),
                ("nb-NO", "Norwegian (Norway)"),
                ("fi-FI", "Finnish (Finland)"),
                ("pl-PL", "Polish (Poland)"),
                ("pt-PT", "Portuguese (Portugal)"),
                ("pt-BR", "Portuguese (Brazil)"),
                ("ja-JP", "Japanese (Japan)"),
                ("zh-CN", "Chinese (China)"),
                ("ko-KR", "Korean (Korea)"),
                ("ru-RU", "Russian (Russia)"),
                ("tr-TR", "Turkish (Turkey)"),
                ("ar-SA", "Arabic (Saudi Arabia)")
            };

            // Replaced with a new list, not appended to, so calling this again cannot produce
            // duplicate options.
            CultureOptions = new List<CultureOption>();

            // Each entry pairs a culture name with its fixed English label; the label is not
            // localized through L.
            foreach (var (code, displayText) in supportedCultures)
            {
                try
                {
                    // GetCultureInfo throws for a name the runtime does not recognize, and the
                    // empty catch then drops that option, so the dropdown can hold fewer than the
                    // twenty entries listed.
                    var ci = CultureInfo.GetCultureInfo(code);
                    // N2 gives two decimals with group separators in the culture's style; for
                    // example, en-US yields "1,234.56" and de-DE yields "1.234,56", so an option
                    // reads "German (Germany) - 1.234,56".
                    var example = 1234.56.ToString("N2", ci);

                    CultureOptions.Add(new CultureOption
                    {
                        Code = code,
                        DisplayText = $"{displayText} - {example}",
                        Example = example
                    });
                }
                catch
                {
                    // Skip invalid culture codes
                }
            }
        }

        /// <summary>
        /// Loads the current number format setting state (tenant or server)
        /// </summary>
        private async Task LoadNumberFormatState()
        {
            // The same key string is used again in HandleApplyChanges and RevertToDefault; all
            // three must match, or a save and a load would address different settings.
            var settingKey = "NumberFormat";

            // In server mode the tenant id is never read, so TenantId stays at Guid.Empty.
            if (IsServerMode)
            {
                // Server mode: Load server-level setting
                var serverInfo = ServerSettingsTableHelper.GetServerSettingInfo(settingKey);
                // The reported source drives HasCustomValue, which decides whether the revert
                // button appears.
                CurrentSource = serverInfo.Source;
                // A missing stored value falls back to "en-US", the same value that
                // RevertToDefault sets in server mode.
                SelectedCultureCode = serverInfo.Value ?? "en-US";
                Description = "This is the default number format for all tenants.";
            }
            else
            {
                // Tenant mode: Load tenant-specific setting with server cascade
                TenantId = ApplicationState?.GetCurrentTenantId() ?? Guid.Empty;
                // The helper resolves the value across levels and reports in Source which level
                // supplied it; when no tenant is available, the lookup runs with Guid.Empty.
                var settingInfo = await TenantSettingsHelper.GetSettingInfoAsync(TenantId, settingKey);

                CurrentSource = settingInfo.Source;
                // The description differs by mode and is shown as the second paragraph of the
                // about section.
                SelectedCultureCode = settingInfo.Value ?? "en-US";
                Description = "Number formatting preferences for displaying numbers, decimals, and thousands separators.";
            }
        }

        /// <summary>
        /// Gets the CSS class for the header mode badge
        /// </summary>
        private string GetHeaderBadgeClass()
        {
            // Purple marks server mode and blue marks tenant mode; the string is appended to the
            // shared pill classes in the header.
            return IsServerMode
                ? "tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200"
                : "tw-bg-blue-100 tw-text-blue-800 tw-border tw-border-blue-200";
        }

        /// <summary>
        /// Changes only the in-memory selection and previews; nothing is stored until the save is
        /// confirmed. The value is the option's value attribute, which is a CultureOption.Code.
        /// </summary>
        private void OnCultureChanged(ChangeEventArgs e)
        {
            SelectedCultureCode = e.Value?.ToString() ?? "en-US";
            UpdatePreviews();
            StateHasChanged();
        }

        /// <summary>
        /// The previews are stored strings, not computed during render, so this must run after
        /// every change to SelectedCultureCode, as the load, change and revert paths each do.
        /// </summary>
        private void UpdatePreviews()
        {
            // For example, en-US gives "1,234,567.89" and de-DE gives "1.234.567,89".
            PreviewLargeNumber = GetFormattedValue(1234567.89);
            PreviewDecimal = GetFormattedDecimalPreview(0.99);
            PreviewPercentage = GetFormattedPercentagePreview(45.67);
        }

        /// <summary>
        /// If the code cannot be resolved, the catch formats with the thread's current culture
        /// instead, so the preview still shows a number but may not match the selected option.
        /// </summary>
        private string GetFormattedValue(double value)
        {
            try
            {
                var ci = CultureInfo.GetCultureInfo(SelectedCultureCode ?? "en-US");
                return value.ToString("N2", ci);
            }
            catch
            {
                return value.ToString("N2");
            }
        }

        /// <summary>
        /// Uses the same logic as GetFormattedValue; 0.99 shows how the selected culture writes the
        /// decimal separator, for example "0,99" in de-DE.
        /// </summary>
        private string GetFormattedDecimalPreview(double value)
        {
            try
            {
                var ci = CultureInfo.GetCultureInfo(SelectedCultureCode ?? "en-US");
                return value.ToString("N2", ci);
            }
            catch
            {
                return value.ToString("N2");
            }
        }

        /// <summary>
        /// The value is formatted as a plain number and "%" is then appended. The standard P format
        /// would multiply by 100 and turn 45.67 into 4,567.00 %.
        /// </summary>
        private string GetFormattedPercentagePreview(double value)
        {
            try
            {
                var ci = CultureInfo.GetCultureInfo(SelectedCultureCode ?? "en-US");
                // The sign is always placed directly after the digits, whatever the culture's own
                // percent pattern is.
                return value.ToString("N2", ci) + "%";
            }
            catch
            {
                return value.ToString("N2") + "%";
            }
        }

        /// <summary>
        /// Does not save anything: it arms the flag and asks the bus to show a confirmation dialog,
        /// and the write happens in HandleApplyChanges once the confirmed event arrives.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            var title = IsServerMode ? "Server Number Format Setting" : "Tenant Number Format Setting";
            // Set before publishing, so the flag is already true by the time any confirmation can
            // be delivered.
            AwaitingConfirmation = true;
            var confirmEvent = new ConfirmationDialogOnShowEvent
            {
                Title = title,
                Body = "Are you sure you want to apply these changes?"
            };
            SessionBus.Publish(confirmEvent);
        }

        /// <summary>
        /// Runs as the bus callback for every confirmed event in the session, not only those raised
        /// by this panel.
        /// </summary>
        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            if (!AwaitingConfirmation)
            {
                return;
            }
            // Cleared before the write, so a second confirmation cannot save twice, and the flag
            // is also cleared when the save throws.
            AwaitingConfirmation = false;
            try
            {
                var settingKey = "NumberFormat";

                // Writes the currently selected code, which may have been changed after the
                // confirmation dialog was opened.
                if (IsServerMode)
                {
                    // Server mode: Save to DBConstantsTable
                    await ServerSettingsTableHelper.SaveServerSettingValueAsync(
                        settingKey,
                        SelectedCultureCode,
                        "Formatting",
                        "Default number format culture for the application");

                    // Updated locally without reloading, and set only after the awaited save
                    // returns, so a failed save leaves the previous source in place.
                    CurrentSource = SettingSource.DBConstantsTable;
                }
                else
                {
                    // Tenant mode: Save to TenantSetting table
                    var existingSetting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, settingKey);

                    // An existing tenant row is modified in place and updated; otherwise a new row
                    // is built and added.
                    if (existingSetting != null)
                    {
                        // The existing row is given the code through SettingValue, while the new
                        // row below is given it through SetValueAsString.
                        existingSetting.SettingValue = SelectedCultureCode;
                        await TenantSettingsHelper.UpdateTenantSettingAsync(existingSetting);
                    }
                    else
                    {
                        // Both timestamps use UtcNow, and the modifying user falls back to
                        // Guid.Empty when no application state is available.
                        var newSetting = new TenantSetting
                        {
                            TenantId = TenantId,
                            SettingKey = settingKey,
                            SettingName = "Number Format",
                            SettingDescription = "Number formatting preferences for displaying numbers, decimals, and thousands separators",
                            Category = "Formatting",
                            IsEncrypted = false,
                            DateCreated = DateTime.UtcNow,
                            DateModified = DateTime.UtcNow,
                            ModifiedBy = ApplicationState?.GetCurrentUserId() ?? Guid.Empty
                        };

                        newSetting.SetValueAsString(SelectedCultureCode);
                        // Adds the row for the same TenantId that the row itself carries.
                        await TenantSettingsHelper.AddTenantSettingAsync(TenantId, newSetting);
                    }

                    // Clear cached culture for this tenant
                    GetFormatHelper.ClearTenantCultureCache(TenantId);

                    // Makes HasCustomValue true in tenant mode, so the next render shows the
                    // revert button and hides the server-default badge.
                    CurrentSource = SettingSource.Tenant;
                }

                // Show success message
                var displayName = CultureInfo.GetCultureInfo(SelectedCultureCode).DisplayName;
                // The message names the culture by its DisplayName, which is taken from the
                // runtime's culture data for the selected code.
                var successMessage = IsServerMode
                    ? $"Server number format has been updated to {displayName}."
                    : $"Tenant number format has been updated to {displayName}.";

                var successEvent = new ConfirmationDialogOnSucceedEvent
                {
                    Message = successMessage
                };
                // Lets bus listeners for the confirmation dialog know that the confirmed action
                // succeeded; the parent is told separately through OnSaveSuccess.
                SessionBus.Publish(successEvent);

                // Invoke callback for success
                await OnSaveSuccess.InvokeAsync(successMessage);

                // Wrapped in InvokeAsync because this code runs from a bus callback, which may not
                // be on the renderer's synchronization context.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Any failure in the save or the success path ends here; the assignments to
                // CurrentSource that follow the failing await are skipped.
                Log.LogError(ex, "Error saving number format setting");

                // The dialog receives the raw exception message, while the parent callback below
                // receives it with a prefix.
                var errorEvent = new ConfirmationDialogOnFailedEvent
                {
                    Message = ex.Message
                };
                SessionBus.Publish(errorEvent);

                await OnSaveError.InvokeAsync($"Error saving number format: {ex.Message}");
            }
        }

        /// <summary>
        /// Bound directly to the revert button, with no confirmation step, unlike saving.
        /// </summary>
        private async Task RevertToDefault()
        {
            try
            {
                var settingKey = "NumberFormat";

                // Server mode resets the local state without reloading it, and the code is
                // hard-wired to "en-US", the same fallback that the load path uses.
                if (IsServerMode)
                {
                    // Server mode: Delete from DBConstantsTable, revert to default "en-US"
                    await ServerSettingsTableHelper.DeleteServerSettingAsync(settingKey);
                    // Default makes HasCustomValue false, which hides the revert button on the
                    // next render.
                    CurrentSource = SettingSource.Default;
                    SelectedCultureCode = "en-US";
                }
                else
                {
                    // Tenant mode: Delete tenant override
                    await TenantSettingsHelper.ClearTenantOverrideAsync(TenantId, settingKey);

                    // Clear cached culture for this tenant
                    GetFormatHelper.ClearTenantCultureCache(TenantId);

                    // Reload to get inherited value from server or default
                    await LoadNumberFormatState();
                }

                // Runs after both branches, because each of them may change SelectedCultureCode.
                UpdatePreviews();

                var successMessage = IsServerMode
                    ? "Server number format has been reset to default (en-US)."
                    : "Tenant number format has been reverted to server default.";

                // Reports success through MessageService rather than the bus events used by the
                // save path, since no dialog is open here.
                MessageService?.ShowSuccess(successMessage);

                // Invoke callback for success
                await OnSaveSuccess.InvokeAsync(successMessage);

                // Marshals the re-render onto the renderer's context, as in the save path.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Local state is not reset on failure, so the panel keeps showing the value and
                // source it had before the attempt.
                Log.LogError(ex, "Error reverting number format setting");
                MessageService?.ShowError("Unable to update number format. Please try again.", ex);
                await OnSaveError.InvokeAsync($"Error reverting number format: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes the bus handler, so confirmations raised after the panel is gone no longer reach
        /// HandleApplyChanges.
        /// </summary>
        public void Dispose()
        {
            SessionBus.Unsubscribe(Subscription);
        }

        /// <summary>
        /// Sequence numbers are fixed constants for each position in this code, which lets the
        /// renderer match elements between renders. The option element inside the loop reuses 59 to
        /// 63 for every culture, because each pass is the same position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // Header with mode badge
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0 tw-items-center tw-space-x-3");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, L["Settings.NumberFormat"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n        ");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full " + GetHeaderBadgeClass());
            builder.AddContent(10, IsServerMode ? L["Settings.ServerSetting"].Value : L["Settings.TenantSetting"].Value);
            builder.CloseElement();
            // The green badge shows only in tenant mode, only when the data source asks for it,
            // and only while the value is not a tenant override.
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
            builder.AddMarkupContent(20, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M5.625 1.5c-1.036 0-1.875.84-1.875 1.875v17.25c0 1.035.84 1.875 1.875 1.875h12.75c1.035 0 1.875-.84 1.875-1.875V12.75A3.750 3.750 0 0016.5 9h-1.875a1.875 1.875 0 01-1.875-1.875V5.25A3.75 3.75 0 009 1.5H5.625zM7.5 15a.75.75 0 01.75-.75h7.5a.75.75 0 010 1.5h-7.5A.75.75 0 017.5 15zm.75 2.25a.75.75 0 000 1.5H12a.75.75 0 000-1.5H8.25z\" clip-rule=\"evenodd\"></path>\r\n                <path d=\"M12.971 1.816A5.23 5.23 0 0114.25 5.25v1.875c0 .207.168.375.375.375H16.5a5.23 5.23 0 013.434 1.279 9.768 9.768 0 00-6.963-6.963z\"></path></svg>\r\n            ");
            builder.OpenElement(21, "h3");
            builder.AddAttribute(22, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(23, L["Settings.NumberFormat.AboutTitle"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n        ");
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            builder.AddContent(27, L["Settings.NumberFormat.AboutDesc"].Value);
            // The mode-specific text is added to the same paragraph, right after the general
            // description.
            if (IsServerMode)
            {
                builder.AddContent(28, L["Settings.NumberFormat.ServerModeDesc"].Value);
            }
            else
            {
                builder.AddContent(29, L["Settings.NumberFormat.TenantModeDesc"].Value);
            }
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n        ");
            builder.OpenElement(31, "p");
            builder.AddAttribute(32, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            // Empty until the first-render load has set it.
            builder.AddContent(33, Description);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n\r\n    ");

            // Culture selection
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(39, "h3");
            builder.AddAttribute(40, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(41, L["Settings.NumberFormat.Selection"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n            ");
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(45, L["Settings.NumberFormat.SelectCulture"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n\r\n            ");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "tw-space-y-4");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-flex-col");
            builder.OpenElement(51, "label");
            builder.AddAttribute(52, "class", "tw-text-sm tw-font-Poppins tw-font-medium tw-text-headertext tw-mb-2");
            builder.AddContent(53, L["Settings.NumberFormat"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(54, "\r\n                    ");
            builder.OpenElement(55, "select");
            builder.AddAttribute(56, "id", "numberFormatSelect");
            builder.AddAttribute(57, "class", "tw-font-Poppins tw-text-headertext tw-rounded-lg tw-p-2 tw-border tw-border-gray-300");
            // One-way binding: the handler updates SelectedCultureCode, and each option's selected
            // attribute reflects it back.
            builder.AddAttribute(58, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCultureChanged));
            foreach (var option in CultureOptions)
            {
                builder.OpenElement(59, "option");
                builder.AddAttribute(60, "class", "tw-px-2 tw-py-4");
                builder.AddAttribute(61, "value", option.Code);
                // When the stored code matches none of the listed cultures, no option is marked
                // selected. The browser then displays an option while SelectedCultureCode still
                // holds the stored code, which is what a save would write.
                builder.AddAttribute(62, "selected", option.Code == SelectedCultureCode);
                builder.AddContent(63, option.DisplayText);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(64, "\r\n\r\n                ");

            // Preview
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "tw-mt-4 tw-p-4 tw-bg-gray-50 tw-rounded-lg tw-border tw-border-gray-200");
            builder.OpenElement(67, "h4");
            builder.AddAttribute(68, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext tw-mb-3");
            builder.AddContent(69, L["Settings.NumberFormat.Preview"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n                    ");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "tw-space-y-2 tw-font-Roboto tw-text-sm");

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "tw-flex tw-justify-between");
            builder.OpenElement(75, "span");
            builder.AddAttribute(76, "class", "tw-text-bodytext");
            builder.AddContent(77, L["Settings.NumberFormat.LargeNumber"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(78, "\r\n                            ");
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "tw-font-medium tw-text-secondary");
            // These three spans show the strings last computed by UpdatePreviews, not values
            // formatted during render.
            builder.AddContent(81, PreviewLargeNumber);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(82, "\r\n                        ");

            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "tw-flex tw-justify-between");
            builder.OpenElement(85, "span");
            builder.AddAttribute(86, "class", "tw-text-bodytext");
            builder.AddContent(87, L["Settings.NumberFormat.Decimal"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(88, "\r\n                            ");
            builder.OpenElement(89, "span");
            builder.AddAttribute(90, "class", "tw-font-medium tw-text-secondary");
            builder.AddContent(91, PreviewDecimal);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(92, "\r\n                        ");

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "tw-flex tw-justify-between");
            builder.OpenElement(95, "span");
            builder.AddAttribute(96, "class", "tw-text-bodytext");
            builder.AddContent(97, L["Settings.NumberFormat.Percentage"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(98, "\r\n                            ");
            builder.OpenElement(99, "span");
            builder.AddAttribute(100, "class", "tw-font-medium tw-text-secondary");
            builder.AddContent(101, PreviewPercentage);
            builder.CloseElement();
            builder.CloseElement();

            // These six closes end, in order, the preview list, the preview box, the field group,
            // the white card, the section column and the outer scrolling div, so the action bar
            // that follows sits outside the scrolling container.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(102, "\r\n\r\n");

            // Action buttons
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            // The revert button renders only when a value is stored at this panel's own level,
            // using the same HasCustomValue test as the header badge.
            if (HasCustomValue)
            {
                builder.OpenElement(105, "button");
                builder.AddAttribute(106, "type", "button");
                builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RevertToDefault));
                builder.AddAttribute(108, "class", "tw-border-2 tw-border-danger tw-bg-transparent tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-6 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger/10 focus:tw-outline-none");
                // The two modes use different localized labels for the same RevertToDefault
                // action.
                builder.AddContent(109, IsServerMode ? L["Settings.ResetToDefault"].Value : L["Settings.RevertToDefault"].Value);
                builder.CloseElement();
            }
            builder.OpenComponent<SuperButton>(110);
            // The handler is passed to SuperButton as its "onclick" component parameter, and the
            // label is supplied as its ChildContent fragment.
            builder.AddComponentParameter(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            builder.AddAttribute(112, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(113, L["Action.SaveChanges"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Culture option for display
        /// </summary>
        private class CultureOption
        {
            /// <summary>
            /// The value posted back by the select element and compared with SelectedCultureCode to
            /// mark the selected option.
            /// </summary>
            public string Code { get; set; } = string.Empty;
            public string DisplayText { get; set; } = string.Empty;
            public string Example { get; set; } = string.Empty;
        }
    }
}
