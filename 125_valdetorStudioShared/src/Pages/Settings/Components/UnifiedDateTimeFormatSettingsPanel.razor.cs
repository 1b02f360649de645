/*
 * Renders a settings panel where an administrator picks a culture code that decides how dates and
 * times are formatted. The value is stored either as the server-wide default or as a per-tenant
 * override, depending on whether the supplied ISettingsDataSource is a ServerSettingsDataSource.
 * On first render it builds the culture list, reads the stored value and its source through
 * ServerSettingsTableHelper or TenantSettingsHelper, and fills the preview strings. Changing the
 * dropdown only updates SelectedCultureCode and the previews. Nothing is stored until the save
 * button publishes a confirmation request on the session bus and the confirmed event comes back to
 * HandleApplyChanges, while revert writes immediately and both report through OnSaveSuccess or
 * OnSaveError.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Helpers;
using Microsoft.Extensions.Localization;
using valdetor.Blazor.Components.Settings;
using valdetor.Super.Components.Button;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Services;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// Date and Time Format settings panel.
    ///
    /// This component works in BOTH SERVER and TENANT modes; the mode is
    /// determined by the supplied ISettingsDataSource.
    /// </summary>
    public class UnifiedDateTimeFormatSettingsPanel : ComponentBase, IDisposable
    {
        /// <summary>
        /// Supplies the current tenant id and user id in tenant mode. Every use goes through ?. so
        /// a missing cascade falls back to Guid.Empty instead of throwing.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Abstraction for database operations (Server or Tenant mode)
        /// If null, component operates in Tenant mode (default behavior)
        /// </summary>
        [Parameter]
        public ISettingsDataSource DataSource { get; set; }

        /// <summary>
        /// Receives the same user-facing message that is shown after a save or revert has been
        /// written.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveSuccess { get; set; }

        /// <summary>
        /// Receives an error text built from the exception message when a save or revert throws;
        /// the panel catches the exception and does not rethrow it.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveError { get; set; }

        [Inject]
        public required ILogger<UnifiedDateTimeFormatSettingsPanel> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Handle returned by SessionBus.Subscribe in OnInitialized and handed back to Unsubscribe
        /// in Dispose.
        /// </summary>
        private System.Guid Subscription { get; set; }

        /// <summary>
        /// True while this panel's own confirmation dialog is pending.
        /// </summary>
        private bool AwaitingConfirmation { get; set; }

        #region Culture Selection State

        /// <summary>
        /// Filled by LoadCultureCodes on first render and empty until then, so the very first
        /// render draws a select with no options.
        /// </summary>
        private List<CultureOption> CultureOptions { get; set; } = new List<CultureOption>();

        /// <summary>
        /// Represents a culture option in the dropdown
        /// </summary>
        private class CultureOption
        {
            public string Code { get; set; } = string.Empty;
            public string DisplayText { get; set; } = string.Empty;
            public string Example { get; set; } = string.Empty;
        }

        /// <summary>
        /// The code being edited: the previews format with it and HandleApplyChanges stores it, so
        /// a dropdown change that is never confirmed shows in the previews but is not saved. A
        /// stored code not in CultureOptions matches no option, yet this property still keeps it.
        /// </summary>
        private string SelectedCultureCode { get; set; } = "en-US";

        #endregion

        #region Format State

        /// <summary>
        /// Where the loaded value came from; it drives HasCustomValue and therefore the revert
        /// button and the inheritance badge. A save sets it to the custom source of the current
        /// mode, and a server revert sets HardcodedDefault.
        /// </summary>
        private SettingSource CurrentSource { get; set; } = SettingSource.ServerDefault;

        /// <summary>
        /// True if this is server-level settings (for server admin)
        /// </summary>
        private bool IsServerMode => DataSource is ServerSettingsDataSource;

        /// <summary>
        /// Whether to show inheritance indicator
        /// </summary>
        private bool ShowInheritanceIndicator => DataSource?.ShowInheritanceIndicator ?? false;

        /// <summary>
        /// Set only by LoadDateTimeFormatState in tenant mode, so tenant-mode save and revert rely
        /// on the first-render load having run; before that it is Guid.Empty.
        /// </summary>
        private Guid TenantId { get; set; }

        #endregion

        #region Preview State

        /// <summary>
        /// Overwritten by UpdatePreviews on first render and on each dropdown change.
        /// </summary>
        private string PreviewShortDate { get; set; } = "2/6/2026";
        private string PreviewLongDate { get; set; } = "Friday, February 6, 2026";
        private string PreviewDateTime { get; set; } = "2/6/2026 2:30 PM";

        #endregion

        #region Computed Properties

        /// <summary>
        /// True only when the value is this mode's own override. For example, in tenant mode with
        /// CurrentSource ServerCustom the result is false, so the revert button is hidden and the
        /// inherited badge may show.
        /// </summary>
        private bool HasCustomValue => CurrentSource != SettingSource.HardcodedDefault &&
                                       (IsServerMode ? CurrentSource == SettingSource.ServerCustom : CurrentSource == SettingSource.TenantCustom);

        /// <summary>
        /// Set by LoadDateTimeFormatState to a mode-specific sentence and null before the first
        /// load; rendered beneath the localized about text.
        /// </summary>
        private string Description { get; set; }
        #endregion

        #region Lifecycle

        /// <summary>
        /// Subscribing here rather than after render means the handler is in place before the save
        /// button can be clicked.
        /// </summary>
        protected override void OnInitialized()
        {
            // The handler does not look at the event's contents. The saved value is whatever
            // SelectedCultureCode holds when a confirmation arrives on the session bus after this
            // panel requested one.
            Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading runs once; later renders reuse the loaded state instead of reading the store
            // again.
            if (firstRender)
            {
                try
                {
                    // UpdatePreviews has to follow the load so the previews use the stored code
                    // rather than the initial en-US.
                    LoadCultureCodes();
                    await LoadDateTimeFormatState();
                    UpdatePreviews();
                    // Changes made in OnAfterRenderAsync do not trigger a render by themselves, so
                    // this call is what makes the loaded options and previews visible.
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    // A failure part way leaves whatever was set before it, for example a filled
                    // dropdown with the initial en-US selection.
                    Log.LogError(ex, "Error initializing UnifiedDateTimeFormatSettingsPanel");
                    MessageService?.ShowError("Unable to update date format. Please try again.", ex);
                }
            }
        }

        /// <summary>
        /// Load the list of supported culture codes with their example formats.
        /// </summary>
        private void LoadCultureCodes()
        {
            // Each entry pairs a culture name with a label whose letter pattern is fixed text. The
            // example appended below comes from runtime culture data, so the two are never checked
            // against each other.
            var supportedCultures = new[]
            {
                ("en-US", "English (United States) - M/D/Y"),
                ("en-GB", "English (United Kingdom) - D/M/Y"),
                ("de-DE", "German (Germany) - D.M.Y"),
                ("fr-FR", "French (France) - D/M/Y"),
                ("es-ES", "Spanish (Spain) - D/M/Y"),
                ("it-IT", "Italian (Italy) - D/M/Y"),
                ("nl-NL", "Dutch (Netherlands) - D-M-Y"),
                ("sv-SE", "Swedish (Sweden) - Y-M-D"),
                ("da-DK", "Danish (Denmark) - D-M-Y"),
                ("nb-NO", "Norwegian (Norway) - D.M.Y"),
                ("fi-FI", "Finnish (Finland) - D.M.Y"),
                ("pl-PL", "Polish (Poland) - D.M.Y"),
                ("pt-PT", "Portuguese (Portugal) - D/M/Y"),
                ("pt-BR", "Portuguese (Brazil) - D/M/Y"),
                ("ja-JP", "Japanese (Japan) - Y/M/D"),
                ("zh-CN", "Chinese (China) - Y/M/D"),
                ("ko-KR", "Korean (Korea) - Y. M. D"),
                ("ru-RU", "Russian (Russia) - D.M.Y"),
                ("tr-TR", "Turkish (Turkey) - D.M.Y"),
                ("ar-SA", "Arabic (Saudi Arabia) - D/M/Y")
            };

            // Replacing the list instead of appending keeps entries from doubling if this method
            // runs again.
            CultureOptions = new List<CultureOption>();
            foreach (var culture in supportedCultures)
            {
                var code = culture.Item1;
                var baseText = culture.Item2;
                try
                {
                    // GetCultureInfo throws CultureNotFoundException for a name the runtime cannot
                    // resolve; the catch below drops only that entry, not the whole list.
                    var ci = CultureInfo.GetCultureInfo(code);
                    var sampleDate = new DateTime(2026, 2, 6, 14, 30, 0);
                    // "d" is the culture's short date pattern, so en-US puts the month first and
                    // en-GB puts the day first in the appended example.
                    var example = sampleDate.ToString("d", ci);
                    CultureOptions.Add(new CultureOption
                    {
                        Code = code,
                        DisplayText = $"{baseText} - {example}",
                        Example = example
                    });
                }
                catch
                {
                    // Skip cultures that cause issues.
                }
            }
        }

        /// <summary>
        /// Load the current date/time format settings from the database.
        /// In Server mode, uses ServerSettingsTableHelper.
        /// In Tenant mode, uses TenantSettingsHelper.
        /// </summary>
        private async Task LoadDateTimeFormatState()
        {
            // The same key literal is used by HandleApplyChanges and RevertToDefault; all three
            // must match to read and write the same row.
            const string settingKey = "DateTimeFormat";

            if (IsServerMode)
            {
                // The server lookup is synchronous, while the tenant lookup below is awaited.
                var serverSetting = ServerSettingsTableHelper.GetServerSettingInfo(settingKey);
                CurrentSource = serverSetting.Source;
                // A null stored value falls back to en-US, the same code the server revert writes
                // locally.
                SelectedCultureCode = serverSetting.Value ?? "en-US";
                Description = "This is the default date format for all tenants.";
            }
            else
            {
                // Stored in a field so the later save and revert calls target the same tenant that
                // was read here.
                TenantId = ApplicationState?.GetCurrentTenantId() ?? Guid.Empty;

                // The returned Source is what HasCustomValue compares with TenantCustom to tell a
                // tenant override from an inherited value.
                var setting = await TenantSettingsHelper.GetSettingInfoAsync(TenantId, settingKey);
                CurrentSource = setting.Source;
                SelectedCultureCode = setting.Value ?? "en-US";
                Description = "Date formatting preferences for displaying dates and times throughout the application.";
            }
        }

        /// <summary>
        /// Purple marks server mode and blue marks tenant mode in the header badge.
        /// </summary>
        private string GetHeaderBadgeClass()
        {
            return IsServerMode
                ? "tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200"
                : "tw-bg-blue-100 tw-text-blue-800 tw-border tw-border-blue-200";
        }
        #endregion

        #region Selection Handlers

        private void OnCultureChanged(ChangeEventArgs e)
        {
            // A null value from the select falls back to en-US rather than leaving the code null.
            SelectedCultureCode = e.Value?.ToString() ?? "en-US";
            UpdatePreviews();
            StateHasChanged();
        }

        private void UpdatePreviews()
        {
            // The same fixed moment is used for the dropdown examples, so the previews and the
            // option labels show comparable output.
            var sampleDate = new DateTime(2026, 2, 6, 14, 30, 0);

            PreviewShortDate = GetFormattedShortDate(sampleDate);
            PreviewLongDate = GetFormattedLongDate(sampleDate);
            PreviewDateTime = GetFormattedDateTime(sampleDate);
        }

        /// <summary>
        /// Each formatter first tries SelectedCultureCode. An unknown name throws and the catch
        /// formats with the current thread culture instead, so a preview is always produced.
        /// </summary>
        private string GetFormattedShortDate(DateTime value)
        {
            try
            {
                var culture = CultureInfo.GetCultureInfo(SelectedCultureCode ?? "en-US");
                return value.ToString("d", culture);
            }
            catch
            {
                return value.ToString("d");
            }
        }

        private string GetFormattedLongDate(DateTime value)
        {
            try
            {
                var culture = CultureInfo.GetCultureInfo(SelectedCultureCode ?? "en-US");
                // "D" is the culture's long date pattern, which in en-US spells out the weekday
                // and month names.
                return value.ToString("D", culture);
            }
            catch
            {
                return value.ToString("D");
            }
        }

        private string GetFormattedDateTime(DateTime value)
        {
            try
            {
                var culture = CultureInfo.GetCultureInfo(SelectedCultureCode ?? "en-US");
                // "g" is the short date followed by the short time, without seconds.
                return value.ToString("g", culture);
            }
            catch
            {
                return value.ToString("g");
            }
        }
        #endregion

        #region Save/Revert Handlers

        /// <summary>
        /// Only asks for confirmation here; the actual write happens in HandleApplyChanges when the
        /// confirmed event arrives.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            var title = IsServerMode ? "Server Date Format Setting" : "Tenant Date Format Setting";
            // Set before publishing so the next confirmation is accepted. Confirmations that
            // arrive while the flag is false are ignored, which keeps other components' dialogs
            // from saving this setting.
            AwaitingConfirmation = true;
            SessionBus.Publish(new ConfirmationDialogOnShowEvent()
            {
                Title = title,
                Body = "Are you sure you want to apply these changes?",
            });
        }

        /// <summary>
        /// Writes SelectedCultureCode to the server or tenant store and then reports the outcome on
        /// the session bus and through the callbacks. The event argument itself is not read.
        /// </summary>
        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            if (!AwaitingConfirmation)
            {
                return;
            }
            // Cleared before the first await, so a repeated confirmation during the save returns
            // at the check above.
            AwaitingConfirmation = false;
            try
            {
                var settingKey = "DateTimeFormat";

                if (IsServerMode)
                {
                    // Passes the key, the selected code, a category label and a description to the
                    // server settings helper.
                    await ServerSettingsTableHelper.SaveServerSettingValueAsync(
                        settingKey,
                        SelectedCultureCode,
                        "Formatting",
                        "Default date/time format culture for the application");

                    // Updating the source locally makes the revert button appear without reloading
                    // from the store.
                    CurrentSource = SettingSource.ServerCustom;
                }
                else
                {
                    // Either updates the existing tenant row or inserts a new one; a null result
                    // means the tenant has no row for this key yet.
                    var existingSetting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, settingKey);

                    if (existingSetting != null)
                    {
                        existingSetting.SettingValue = SelectedCultureCode;
                        await TenantSettingsHelper.UpdateTenantSettingAsync(existingSetting);
                    }
                    else
                    {
                        var newSetting = new TenantSetting
                        {
                            TenantId = TenantId,
                            SettingKey = settingKey,
                            SettingName = "Date Format",
                            SettingDescription = "Date formatting preferences for displaying dates and times",
                            Category = "Formatting",
                            IsEncrypted = false,
                            DateCreated = DateTime.UtcNow,
                            DateModified = DateTime.UtcNow,
                            ModifiedBy = ApplicationState?.GetCurrentUserId() ?? Guid.Empty
                        };
                        // The new row gets its value through SetValueAsString, while the update
                        // branch above assigns SettingValue directly.
                        newSetting.SetValueAsString(SelectedCultureCode);
                        await TenantSettingsHelper.AddTenantSettingAsync(TenantId, newSetting);
                    }

                    // Clears the cached tenant format for this tenant after the write, so a
                    // previously cached format is not kept.
                    valdetor.Shared.Helpers.GetFormatHelper.ClearTenantDateTimeFormatCache(TenantId);
                    CurrentSource = SettingSource.TenantCustom;
                }

                // DisplayName turns the code into a readable culture name for the message.
                var selectedCulture = CultureInfo.GetCultureInfo(SelectedCultureCode).DisplayName;

                var message = IsServerMode
                    ? $"Server date format has been updated to {selectedCulture}."
                    : $"Tenant date format has been updated to {selectedCulture}.";

                // Reports success on the session bus, as the confirmation request and the
                // confirmed event also travel there.
                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent { Message = message });
                await OnSaveSuccess.InvokeAsync(message);
                // InvokeAsync runs StateHasChanged on the component's dispatcher, which is needed
                // because this handler is called from the session bus rather than from a UI event.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error saving date format setting");
                // The failure event carries the raw exception message, and the callback below gets
                // the same text with a prefix.
                SessionBus.Publish(new ConfirmationDialogOnFailedEvent { Message = ex.Message });
                await OnSaveError.InvokeAsync($"Error saving date format: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes this mode's override immediately when the revert button is clicked, with no
        /// confirmation step, and reports through MessageService and the callbacks.
        /// </summary>
        private async Task RevertToDefault()
        {
            try
            {
                var settingKey = "DateTimeFormat";

                if (IsServerMode)
                {
                    // Server revert deletes the row and sets the local state to the hardcoded
                    // en-US without reading back from the store.
                    await ServerSettingsTableHelper.DeleteServerSettingAsync(settingKey);
                    CurrentSource = SettingSource.HardcodedDefault;
                    SelectedCultureCode = "en-US";
                }
                else
                {
                    // Tenant revert clears the override and the cached format, then reloads so
                    // CurrentSource and SelectedCultureCode take on whatever value the tenant now
                    // inherits.
                    await TenantSettingsHelper.ClearTenantOverrideAsync(TenantId, settingKey);
                    valdetor.Shared.Helpers.GetFormatHelper.ClearTenantDateTimeFormatCache(TenantId);
                    await LoadDateTimeFormatState();
                }

                // Runs after either branch, so the previews match the reverted code.
                UpdatePreviews();

                var message = IsServerMode
                    ? "Server date format has been reset to default (en-US)."
                    : "Tenant date format has been reverted to server default.";

                // Uses a MessageService toast instead of the dialog events on the bus, because
                // revert never opened a confirmation dialog.
                MessageService?.ShowSuccess(message);
                await OnSaveSuccess.InvokeAsync(message);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error reverting date format setting");
                MessageService?.ShowError("Unable to update date format. Please try again.", ex);
                await OnSaveError.InvokeAsync($"Error reverting date format: {ex.Message}");
            }
        }

        public void Dispose()
        {
            // Stops the bus from calling HandleApplyChanges after the component is removed.
            SessionBus.Unsubscribe(Subscription);
        }
        #endregion

        #region Rendering

        /// <summary>
        /// Builds the markup by hand. The sequence numbers are fixed literals per source position,
        /// which the renderer uses to match elements between renders.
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
            builder.AddContent(6, (string)L["Settings.DateFormat"]);
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full " + GetHeaderBadgeClass());
            builder.AddContent(10, (string)(IsServerMode ? L["Settings.ServerSetting"] : L["Settings.TenantSetting"]));
            builder.CloseElement();
            // The green badge appears only in tenant mode, when the data source asks for it and
            // the tenant has no override of its own.
            if (!IsServerMode && ShowInheritanceIndicator && !HasCustomValue)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-green-100 tw-text-green-800 tw-border tw-border-green-200");
                builder.AddContent(13, (string)L["Settings.ServerDefault"]);
                builder.CloseElement();
            }
            builder.CloseElement();

            // About section
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            builder.AddAttribute(17, "style", "background-color: #E6E8F7;");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            builder.AddMarkupContent(20, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M6.75 2.25A.75.75 0 017.5 3v1.5h9V3A.75.75 0 0118 3v1.5h.75a3 3 0 013 3v11.25a3 3 0 01-3 3H5.25a3 3 0 01-3-3V7.5a3 3 0 013-3H6V3a.75.75 0 01.75-.75zm13.5 9a1.5 1.5 0 00-1.5-1.5H5.25a1.5 1.5 0 00-1.5 1.5v7.5a1.5 1.5 0 001.5 1.5h13.5a1.5 1.5 0 001.5-1.5v-7.5z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(21, "h3");
            builder.AddAttribute(22, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(23, (string)L["Settings.DateFormat.AboutTitle"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            builder.AddContent(27, (string)L["Settings.DateFormat.AboutDesc"]);
            // One of two mode-specific sentences is appended to the about paragraph.
            if (IsServerMode)
            {
                builder.AddContent(28, (string)L["Settings.DateFormat.ServerModeDesc"]);
            }
            else
            {
                builder.AddContent(29, (string)L["Settings.DateFormat.TenantModeDesc"]);
            }
            builder.CloseElement();
            builder.OpenElement(31, "p");
            builder.AddAttribute(32, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            // Shows the sentence chosen by LoadDateTimeFormatState.
            builder.AddContent(33, Description);
            builder.CloseElement();
            builder.CloseElement();

            // Selection and preview
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(39, "h3");
            builder.AddAttribute(40, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(41, (string)L["Settings.DateFormat.Selection"]);
            builder.CloseElement();
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(45, (string)L["Settings.DateFormat.SelectCulture"]);
            builder.CloseElement();

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "tw-space-y-4");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-flex-col");
            builder.OpenElement(51, "label");
            builder.AddAttribute(52, "class", "tw-text-sm tw-font-Poppins tw-font-medium tw-text-headertext tw-mb-2");
            builder.AddContent(53, (string)L["Settings.DateFormat"]);
            builder.CloseElement();
            builder.OpenElement(55, "select");
            builder.AddAttribute(56, "id", "dateFormatSelect");
            builder.AddAttribute(57, "class", "tw-font-Poppins tw-text-headertext tw-rounded-lg tw-p-2 tw-border tw-border-gray-300");
            // Each change goes to OnCultureChanged, which updates the previews; nothing is saved
            // at this point.
            builder.AddAttribute(58, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCultureChanged));
            // Every option reuses sequence numbers 59 to 63, as is usual inside a loop.
            foreach (var option in CultureOptions)
            {
                builder.OpenElement(59, "option");
                builder.AddAttribute(60, "class", "tw-px-2 tw-py-4");
                builder.AddAttribute(61, "value", option.Code);
                // A false boolean attribute is left out of the rendered markup, so only the option
                // matching SelectedCultureCode carries selected.
                builder.AddAttribute(62, "selected", option.Code == SelectedCultureCode);
                builder.AddContent(63, option.DisplayText);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "tw-mt-4 tw-p-4 tw-bg-gray-50 tw-rounded-lg tw-border tw-border-gray-200");
            builder.OpenElement(67, "h4");
            builder.AddAttribute(68, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext tw-mb-3");
            builder.AddContent(69, (string)L["Settings.DateFormat.Preview"]);
            builder.CloseElement();
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "tw-space-y-2 tw-font-Roboto tw-text-sm");

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "tw-flex tw-justify-between");
            builder.OpenElement(75, "span");
            builder.AddAttribute(76, "class", "tw-text-bodytext");
            builder.AddContent(77, (string)L["Settings.DateFormat.ShortDate"]);
            builder.CloseElement();
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "tw-font-medium tw-text-secondary");
            builder.AddContent(81, PreviewShortDate);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "tw-flex tw-justify-between");
            builder.OpenElement(85, "span");
            builder.AddAttribute(86, "class", "tw-text-bodytext");
            builder.AddContent(87, (string)L["Settings.DateFormat.LongDate"]);
            builder.CloseElement();
            builder.OpenElement(89, "span");
            builder.AddAttribute(90, "class", "tw-font-medium tw-text-secondary");
            builder.AddContent(91, PreviewLongDate);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "tw-flex tw-justify-between");
            builder.OpenElement(95, "span");
            builder.AddAttribute(96, "class", "tw-text-bodytext");
            builder.AddContent(97, (string)L["Settings.DateFormat.DateTime"]);
            builder.CloseElement();
            builder.OpenElement(99, "span");
            builder.AddAttribute(100, "class", "tw-font-medium tw-text-secondary");
            builder.AddContent(101, PreviewDateTime);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Action buttons
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            // The revert button appears only when HasCustomValue is true, so there is nothing to
            // revert otherwise.
            if (HasCustomValue)
            {
                builder.OpenElement(105, "button");
                builder.AddAttribute(106, "type", "button");
                // Bound straight to RevertToDefault, unlike save, which goes through the
                // confirmation dialog.
                builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RevertToDefault));
                builder.AddAttribute(108, "class", "tw-border-2 tw-border-danger tw-bg-transparent tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-6 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger/10 focus:tw-outline-none");
                // The server wording resets to the hardcoded default, while the tenant wording
                // reverts to the inherited server value.
                builder.AddContent(109, (string)(IsServerMode ? L["Settings.ResetToDefault"] : L["Settings.RevertToDefault"]));
                builder.CloseElement();
            }
            builder.OpenComponent<SuperButton>(110);
            // The save button only triggers HandleOnSaveChangesClicked, which publishes the
            // confirmation request.
            builder.AddComponentParameter(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            builder.AddAttribute(112, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(113, (string)L["Action.SaveChanges"]);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        #endregion
    }
}
