/*
 * Lets a user view and change the "BaseCurrency" setting, either server-wide or for the current
 * tenant, depending on the runtime type of the supplied data source. After the first render it
 * builds a sorted currency list from the .NET specific cultures and loads the stored value and its
 * source. The select element only updates the in-memory choice. Saving is a two-step exchange over
 * the session bus: the save button sets a pending flag and publishes a dialog-show event, and the
 * confirmed-event handler subscribed at initialisation writes the value and publishes a success or
 * failure event. Reverting skips the dialog and removes the stored override directly. Dispose
 * removes the bus subscription.
 */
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
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// Builds its markup by hand in BuildRenderTree rather than from a template, and implements
    /// IDisposable so the session-bus handler can be removed.
    /// </summary>
    public class UnifiedCurrencySettingsPanel : ComponentBase, IDisposable
    {
        /// <summary>
        /// May be null; the tenant id and user id read from it then fall back to Guid.Empty.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Only the runtime type matters: a ServerSettingsDataSource switches to server mode, and
        /// any other type or null means tenant mode.
        /// </summary>
        [Parameter]
        public ISettingsDataSource? DataSource { get; set; }

        /// <summary>
        /// Receives the same message text that is shown to the user after a successful save or
        /// revert.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveSuccess { get; set; }

        /// <summary>
        /// Receives the exception message prefixed with "Error saving currency" or "Error reverting
        /// currency".
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveError { get; set; }

        [Inject]
        public required ILogger<UnifiedCurrencySettingsPanel> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Stays empty until the first render has finished, so the initial render shows an empty
        /// select.
        /// </summary>
        private List<CurrencyOption> CurrencyOptions { get; set; } = new List<CurrencyOption>();

        /// <summary>
        /// "USD" is both the value before loading and the fallback whenever a stored or posted
        /// value is null.
        /// </summary>
        private string SelectedCurrencyCode { get; set; } = "USD";

        /// <summary>
        /// Drives HasCustomValue, which decides whether the revert button and the green
        /// server-default badge appear.
        /// </summary>
        private SettingSource CurrentSource { get; set; } = SettingSource.ServerDefault;

        private bool IsServerMode => DataSource is ServerSettingsDataSource;

        private bool ShowInheritanceIndicator => DataSource?.ShowInheritanceIndicator ?? false;

        /// <summary>
        /// Only assigned in tenant mode by LoadCurrencyState; save and revert reuse it, so they
        /// rely on loading having run first.
        /// </summary>
        private Guid TenantId { get; set; }

        /// <summary>
        /// Token returned by Subscribe, kept only so Dispose can pass it to Unsubscribe.
        /// </summary>
        private Guid Subscription { get; set; }

        /// <summary>
        /// Set when this panel asks for the dialog and cleared when the confirmation arrives, so
        /// confirmations meant for other panels are ignored.
        /// </summary>
        private bool AwaitingConfirmation { get; set; }

        /// <summary>
        /// Empty until loading completes, so the second paragraph of the about section starts out
        /// blank.
        /// </summary>
        private string Description { get; set; } = string.Empty;

        /// <summary>
        /// Returns true if the current setting has a custom/override value (not server default)
        /// </summary>
        private bool HasCustomValue => CurrentSource != SettingSource.HardcodedDefault &&
            (IsServerMode ? CurrentSource == SettingSource.ServerOverride : CurrentSource == SettingSource.TenantOverride);

        /// <summary>
        /// Subscribing here, before the first render, means the handler is already in place before
        /// the save button can be clicked.
        /// </summary>
        protected override void OnInitialized()
        {
            // The handler does not look at args, so a ConfirmationDialogOnConfirmedEvent runs the
            // save only after this panel has asked for the dialog. The token is
            // kept so that Dispose can remove the handler.
            Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async (args) => await HandleApplyChanges(args));
        }

        /// <summary>
        /// Loading runs after the first render instead of during initialisation, so an explicit
        /// StateHasChanged is needed to show the loaded list and value.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    LoadCurrencyCodes();
                    await LoadCurrencyState();
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    // On failure the panel keeps whatever was loaded so far, possibly an empty
                    // list and "USD".
                    Log.LogError(ex, "Error initializing UnifiedCurrencySettingsPanel");
                    MessageService?.ShowError("Unable to update currency. Please try again.", ex);
                }
            }
        }

        /// <summary>
        /// Each specific culture is mapped to its region, and the region's ISO currency code
        /// becomes the key, so many cultures collapse into one entry per currency.
        /// </summary>
        private void LoadCurrencyCodes()
        {
            // Build a list of ISO 4217 currencies from the specific cultures
            var commonCurrencies = new Dictionary<string, (string Symbol, string Name)>();

            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    // RegionInfo can throw for some culture names; the empty catch below skips
                    // those cultures.
                    var region = new RegionInfo(culture.Name);
                    var code = region.ISOCurrencySymbol;

                    // The first culture seen for a code supplies the English currency name; later
                    // cultures sharing that code, for example the many that use EUR, are ignored.
                    if (!commonCurrencies.ContainsKey(code))
                    {
                        commonCurrencies.Add(code, (region.CurrencySymbol, region.CurrencyEnglishName));
                    }
                }
                catch
                {
                    // Skip cultures that don't have valid region info
                }
            }

            // Each entry's text is the code, " - ", and the English name, for example "EUR - "
            // followed by the name, sorted by code.
            CurrencyOptions = commonCurrencies
                .Select(kvp => new CurrencyOption
                {
                    Code = kvp.Key,
                    DisplayText = $"{kvp.Key} - {kvp.Value.Name}"
                })
                .OrderBy(c => c.Code)
                .ToList();
        }

        /// <summary>
        /// Reads the value and where it came from. Server mode calls a synchronous server-settings
        /// helper, while tenant mode first resolves the tenant id and then awaits the tenant
        /// helper.
        /// </summary>
        private async Task LoadCurrencyState()
        {
            const string settingName = "BaseCurrency";

            if (IsServerMode)
            {
                var serverSetting = ServerSettingsTableHelper.GetServerSettingInfo(settingName);
                CurrentSource = serverSetting.Source;
                SelectedCurrencyCode = serverSetting.Value ?? "USD";
                Description = "This is the default currency for all tenants.";
            }
            else
            {
                // With no application state this becomes Guid.Empty, and every later tenant call
                // uses that id.
                TenantId = ApplicationState?.GetCurrentTenantId() ?? Guid.Empty;
                var tenantSetting = await TenantSettingsHelper.GetSettingInfoAsync(TenantId, settingName);
                CurrentSource = tenantSetting.Source;
                SelectedCurrencyCode = tenantSetting.Value ?? "USD";
                Description = "This is the currency for your organization.";
            }
        }

        /// <summary>
        /// Tailwind classes for the scope badge: purple for server scope, blue for tenant scope.
        /// </summary>
        private string GetHeaderBadgeClass()
        {
            return IsServerMode
                ? "tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200"
                : "tw-bg-blue-100 tw-text-blue-800 tw-border tw-border-blue-200";
        }

        /// <summary>
        /// Only changes the in-memory choice; nothing is persisted until the confirmation dialog is
        /// accepted.
        /// </summary>
        private void OnCurrencyChanged(ChangeEventArgs e)
        {
            SelectedCurrencyCode = e.Value?.ToString() ?? "USD";
        }

        /// <summary>
        /// Does not save anything. It arms the confirmation gate and asks the dialog to show, and
        /// the dialog's confirmed event later reaches HandleApplyChanges through the bus.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            var scopeLabel = IsServerMode ? "Server Currency Setting" : "Tenant Currency Setting";
            // Set before Publish so that a confirmation raised while Publish is still running
            // already finds the flag set.
            AwaitingConfirmation = true;
            SessionBus.Publish(new ConfirmationDialogOnShowEvent
            {
                Title = scopeLabel,
                Body = "Are you sure you want to apply these changes?"
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            // Confirmations that arrive when this panel did not ask for the dialog return here
            // without saving.
            if (!AwaitingConfirmation)
            {
                return;
            }
            // Cleared before any await, so a second confirmed event arriving during the save
            // cannot trigger another write.
            AwaitingConfirmation = false;

            try
            {
                const string settingName = "BaseCurrency";

                if (IsServerMode)
                {
                    // Server mode writes the value with the category "Regional" and a fixed
                    // description; afterwards the source is marked as a server override.
                    await ServerSettingsTableHelper.SaveServerSettingValueAsync(settingName, SelectedCurrencyCode, "Regional", "Default currency for the application");
                    CurrentSource = SettingSource.ServerOverride;
                }
                else
                {
                    // Tenant mode updates the existing setting row if one exists. Otherwise it
                    // builds a default row, created with "USD" and then overwritten with the
                    // chosen code, and adds it.
                    var tenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, settingName);
                    if (tenantSetting != null)
                    {
                        tenantSetting.SettingValue = SelectedCurrencyCode;
                        await TenantSettingsHelper.UpdateTenantSettingAsync(tenantSetting);
                    }
                    else
                    {
                        // The user id falls back to Guid.Empty when there is no application state.
                        tenantSetting = TenantSettingDefaultsFactory.CreateDefaultBaseCurrency(TenantId, ApplicationState?.GetCurrentUserId() ?? Guid.Empty, "USD");
                        tenantSetting.SettingValue = SelectedCurrencyCode;
                        await TenantSettingsHelper.AddTenantSettingAsync(TenantId, tenantSetting);
                    }

                    // The tenant's cached currency in GetFormatHelper is cleared only after the
                    // write has succeeded.
                    GetFormatHelper.ClearTenantCurrencyCache(TenantId);
                    CurrentSource = SettingSource.TenantOverride;
                }

                var message = IsServerMode
                    ? $"Server currency has been updated to {SelectedCurrencyCode}."
                    : $"Tenant currency has been updated to {SelectedCurrencyCode}.";
                // The dialog is told of success first, then the parent callback runs. Because this
                // code runs from a bus callback rather than a UI event, the re-render is
                // dispatched through InvokeAsync.
                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent { Message = message });
                await OnSaveSuccess.InvokeAsync(message);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // On failure CurrentSource and SelectedCurrencyCode keep their current values, the
                // dialog receives the raw exception message, and the parent receives a prefixed
                // one.
                Log.LogError(ex, "Error saving currency setting");
                SessionBus.Publish(new ConfirmationDialogOnFailedEvent { Message = ex.Message });
                await OnSaveError.InvokeAsync($"Error saving currency: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs straight from the button without a confirmation dialog, so results are reported
        /// through MessageService instead of dialog events.
        /// </summary>
        private async Task RevertToDefault()
        {
            try
            {
                const string settingName = "BaseCurrency";

                if (IsServerMode)
                {
                    // Server mode deletes the stored row and sets the local state to the hardcoded
                    // default without reading anything back.
                    await ServerSettingsTableHelper.DeleteServerSettingAsync(settingName);
                    CurrentSource = SettingSource.HardcodedDefault;
                    SelectedCurrencyCode = "USD";
                }
                else
                {
                    // Tenant mode clears the override and the currency cache, then reloads, so the
                    // value and source shown are whatever the tenant now inherits.
                    await TenantSettingsHelper.ClearTenantOverrideAsync(TenantId, settingName);
                    GetFormatHelper.ClearTenantCurrencyCache(TenantId);
                    await LoadCurrencyState();
                }

                var message = IsServerMode
                    ? "Server currency has been reset to default (USD)."
                    : "Tenant currency has been reverted to server default.";
                MessageService?.ShowSuccess(message);
                await OnSaveSuccess.InvokeAsync(message);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error reverting currency setting");
                MessageService?.ShowError("Unable to update currency. Please try again.", ex);
                await OnSaveError.InvokeAsync($"Error reverting currency: {ex.Message}");
            }
        }

        /// <summary>
        /// Sequence numbers are fixed constants tied to each source position, which Blazor's
        /// diffing relies on, so they must stay unique and unchanged when markup is edited. The
        /// option loop reuses 51 to 55 on every pass because they come from the same position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Inline SVG added below with AddMarkupContent, so it is emitted as raw markup rather
            // than encoded text.
            const string currencyIcon =
                "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\">" +
                "<path d=\"M12 7.5a2.25 2.25 0 100 4.5 2.25 2.25 0 000-4.5z\"></path>" +
                "<path fill-rule=\"evenodd\" d=\"M1.5 4.875C1.5 3.839 2.34 3 3.375 3h17.25c1.035 0 1.875.84 1.875 1.875v9.75c0 1.036-.84 1.875-1.875 1.875H3.375A1.875 1.875 0 011.5 14.625v-9.75zM8.25 9.75a3.75 3.75 0 117.5 0 3.75 3.75 0 01-7.5 0zM18.75 9a.75.75 0 00-.75.75v.008c0 .414.336.75.75.75h.008a.75.75 0 00.75-.75V9.75a.75.75 0 00-.75-.75h-.008zM4.5 9.75A.75.75 0 015.25 9h.008a.75.75 0 01.75.75v.008a.75.75 0 01-.75.75H5.25a.75.75 0 01-.75-.75V9.75z\" clip-rule=\"evenodd\"></path>" +
                "<path d=\"M2.25 18a.75.75 0 000 1.5c5.4 0 10.63.722 15.6 2.075 1.19.324 2.4-.558 2.4-1.82V18.75a.75.75 0 00-.75-.75H2.25z\"></path></svg>";

            // Page container
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // Header with scope badges
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0 tw-items-center tw-space-x-3");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, L["Settings.Currency"].Value);
            builder.CloseElement();
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full " + GetHeaderBadgeClass());
            builder.AddContent(9, (IsServerMode ? L["Settings.ServerSetting"] : L["Settings.TenantSetting"]).Value);
            builder.CloseElement();
            // The green "server default" badge appears only in tenant mode, when the data source
            // asks for inheritance indicators and the tenant has no override of its own.
            if (!IsServerMode && ShowInheritanceIndicator && !HasCustomValue)
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-green-100 tw-text-green-800 tw-border tw-border-green-200");
                builder.AddContent(12, L["Settings.ServerDefault"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            // About section
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            builder.AddAttribute(15, "style", "background-color: #E6E8F7;");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            builder.AddMarkupContent(18, currencyIcon);
            builder.OpenElement(19, "h3");
            builder.AddAttribute(20, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(21, L["Settings.Currency.AboutTitle"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            builder.AddContent(24, L["Settings.Currency.AboutDesc"].Value);
            // The mode-specific sentence is appended inside the same paragraph as the general
            // about text.
            if (IsServerMode)
            {
                builder.AddContent(25, L["Settings.Currency.ServerModeDesc"].Value);
            }
            else
            {
                builder.AddContent(26, L["Settings.Currency.TenantModeDesc"].Value);
            }
            builder.CloseElement();
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            builder.AddContent(29, Description);
            builder.CloseElement();
            builder.CloseElement();

            // Currency selection
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(34, "h3");
            builder.AddAttribute(35, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4");
            builder.AddContent(36, L["Settings.Currency.Selection"].Value);
            builder.CloseElement();
            builder.OpenElement(37, "p");
            builder.AddAttribute(38, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(39, L["Settings.Currency.SelectDefault"].Value);
            builder.CloseElement();
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "tw-space-y-4");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "tw-flex tw-flex-col");
            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "tw-text-sm tw-font-Poppins tw-font-medium tw-text-headertext tw-mb-2");
            builder.AddContent(46, L["Settings.Currency"].Value);
            builder.CloseElement();
            builder.OpenElement(47, "select");
            builder.AddAttribute(48, "id", "currencySelect");
            builder.AddAttribute(49, "class", "tw-font-Poppins tw-text-headertext tw-rounded-lg tw-p-2 tw-border tw-border-gray-300");
            // Changes go only to OnCurrencyChanged; the select has no two-way binding, so the
            // selected option is decided by the option attributes below.
            builder.AddAttribute(50, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCurrencyChanged));
            foreach (var option in CurrencyOptions)
            {
                builder.OpenElement(51, "option");
                builder.AddAttribute(52, "class", "tw-px-2 tw-py-4");
                builder.AddAttribute(53, "value", option.Code);
                // A false boolean attribute is left out of the output, so only the option matching
                // SelectedCurrencyCode is marked. If the code is not in the list, no option is
                // marked.
                builder.AddAttribute(54, "selected", option.Code == SelectedCurrencyCode);
                builder.AddContent(55, option.DisplayText);
                builder.CloseElement();
            }
            builder.CloseElement(); // select
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The action buttons that follow are placed after the scrolling container, not inside
            // it.
            builder.CloseElement(); // page container

            // Action buttons
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            // The revert button appears only when HasCustomValue is true; its label reads "reset"
            // in server mode and "revert" in tenant mode.
            if (HasCustomValue)
            {
                builder.OpenElement(58, "button");
                builder.AddAttribute(59, "type", "button");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RevertToDefault));
                builder.AddAttribute(61, "class", "tw-border-2 tw-border-danger tw-bg-transparent tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-6 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger/10 focus:tw-outline-none");
                builder.AddContent(62, (IsServerMode ? L["Settings.ResetToDefault"] : L["Settings.RevertToDefault"]).Value);
                builder.CloseElement();
            }
            // The save button is a SuperButton whose click handler only opens the confirmation
            // dialog; its label is supplied as ChildContent.
            builder.OpenComponent<SuperButton>(63);
            builder.AddComponentParameter(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            builder.AddAttribute(65, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(66, L["Action.SaveChanges"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// One entry in the currency drop-down: the ISO code used as the option value and the text
        /// shown to the user.
        /// </summary>
        private class CurrencyOption
        {
            public string Code { get; set; } = string.Empty;

            public string DisplayText { get; set; } = string.Empty;
        }

        /// <summary>
        /// Removes the confirmed-event handler so the bus no longer calls into this component after
        /// it is disposed.
        /// </summary>
        public void Dispose()
        {
            SessionBus.Unsubscribe(Subscription);
        }
    }
}
