/*
 * Lets a user choose the tenant's base currency from the currencies that .NET cultures report, and
 * stores the choice as the "BaseCurrency" tenant setting. On first render it builds the option
 * list and loads the current tenant's setting. If none exists, it creates and stores a USD
 * default, then re-renders. Saving takes two steps over the session bus: the Save button publishes
 * a confirmation request and sets AwaitingConfirmation. The handler registered in OnInitialized
 * then reacts to the confirmed event by writing the selection, clearing the tenant currency cache
 * and publishing a success message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Shared.Pages.Settings.Components;
using valdetor.Studio.Helpers;
using valdetor.Super.Components.Button;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Helpers; 


namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public class BaseCurrencyComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Cascaded from an ancestor and read only after the first render, to get the current
        /// tenant and user ids.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Null until the first render loads or creates it; HandleApplyChanges changes and saves
        /// this same object.
        /// </summary>
        private TenantSetting TenantSetting { get; set; }
        private List<CurrencyOption> CurrencyOptions { get; set; } = new List<CurrencyOption>();
        /// <summary>
        /// Shown until the stored setting replaces it, and used as the fallback when the stored
        /// value is null.
        /// </summary>
        private string SelectedCurrencyCode { get; set; } = "USD"; // USD by default
        
        /// <summary>
        /// Rendered in the information panel; while it is null that paragraph is empty.
        /// </summary>
        private string Description { get; set; }

        /// <summary>
        /// Token returned by Subscribe, kept so Dispose can remove the handler.
        /// </summary>
        private Guid Subscription { get; set; }
        /// <summary>
        /// Set only by this component's Save click, so a confirmed event that arrives without a
        /// Save request from here is ignored.
        /// </summary>
        private bool AwaitingConfirmation { get; set; }
        private Guid TenantId { get; set; }

        protected override void OnInitialized()
        {
            // Registered at initialization, so the handler is in place before the Save button can
            // be clicked.
            Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(
                async (x) => await HandleApplyChanges(x)
            );
        }

        /// <summary>
        /// Data loads after the first render, so that render shows an empty select; the
        /// StateHasChanged call at the end re-renders with the loaded options and value.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                LoadCurrencyCodes();
                TenantId = ApplicationState.GetCurrentTenantId();
                TenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, "BaseCurrency");

                if (TenantSetting == null)
                {
                    // Persisting the default means later saves update an existing record instead
                    // of finding none.
                    TenantSetting = TenantSettingDefaultsFactory.CreateDefaultBaseCurrency(ApplicationState.GetCurrentTenantId(),ApplicationState.GetCurrentUserId(), "USD");
                    await TenantSettingsHelper.AddTenantSettingAsync(ApplicationState.GetCurrentTenantId(), TenantSetting);
                }
                
                // The null checks also cover a setting whose SettingValue is null, which falls
                // back to "USD".
                SelectedCurrencyCode = TenantSetting?.SettingValue ?? "USD";
                Description = TenantSetting?.SettingDescription;

                // Needed because finishing OnAfterRenderAsync does not by itself trigger another
                // render.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Builds one option per ISO currency code. Many cultures share a code (for example every
        /// euro-area culture reports EUR), and only the first culture seen for a code supplies its
        /// name. The symbol is stored but unused; DisplayText combines code and English name, as in
        /// "EUR - Euro".
        /// </summary>
        private void LoadCurrencyCodes()
        {
            var currencyDict = new Dictionary<string, (string Symbol, string EnglishName)>();

            // Iterate through all specific cultures and extract unique currency information
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                // The RegionInfo constructor throws for culture names it cannot map to a region,
                // and the empty catch skips such cultures.
                try
                {
                    var region = new RegionInfo(culture.Name);
                    var isoCode = region.ISOCurrencySymbol; // 3-letter ISO code

                    // Avoid duplicates
                    if (!currencyDict.ContainsKey(isoCode))
                    {
                        currencyDict.Add(isoCode, (region.CurrencySymbol, region.CurrencyEnglishName));
                    }
                }
                catch
                {
                    // Ignore if RegionInfo fails (e.g., invalid culture)
                }
            }

            // Convert dictionary to list of CurrencyOption
            CurrencyOptions = currencyDict
                .Select(kvp => new CurrencyOption
                {
                    Code = kvp.Key,
                    DisplayText = $"{kvp.Key} - {kvp.Value.EnglishName}"
                })
                .OrderBy(c => c.Code) // Sort alphabetically by code
                .ToList();
        }

        /// <summary>
        /// The value is the chosen option's value attribute, which is its ISO code; it becomes null
        /// if the event carries no value.
        /// </summary>
        private void OnCurrencyChanged(ChangeEventArgs e)
        {
            // Handle selection changes
            SelectedCurrencyCode = e.Value?.ToString();
        }

        /// <summary>
        /// Saves nothing itself; the change is applied only when the confirmation dialog reports
        /// back through HandleApplyChanges.
        /// </summary>
        private void HandleOnSaveChangesClicked()
        {
            AwaitingConfirmation = true;
            SessionBus.Publish(new ConfirmationDialogOnShowEvent()
            {
                Title = "Base Currency",
                Body = "Are you sure you want to apply these changes?"
            });
        }

        private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
        {
            if (!AwaitingConfirmation)
            {
                return;
            }
            // Cleared before the awaited update, so a second confirmed event arriving meanwhile
            // returns early.
            AwaitingConfirmation = false;
            TenantSetting.SettingValue = SelectedCurrencyCode;
            await TenantSettingsHelper.UpdateTenantSettingAsync(TenantSetting);
           
            // Clear the currency cache so all global functions use the new currency
            GetFormatHelper.ClearTenantCurrencyCache(TenantId);
            
            // Reports the saved code, for example "You have successfully changed the currency to
            // EUR."
            SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
            {
                Message = $"You have successfully changed the currency to {SelectedCurrencyCode}."
            });
        }

        /// <summary>
        /// Removes the handler so the bus stops calling into a disposed component.
        /// </summary>
        public void Dispose()
        {
            SessionBus.Unsubscribe(Subscription);
        }

        /// <summary>
        /// The tree is built by hand. Each sequence number marks a fixed source position so the
        /// renderer can match frames between renders; the option loop reuses 26 to 30 for every
        /// option.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");
            builder.AddMarkupContent(2,
                "<div class=\"tw-py-4 tw-flex tw-flex-shrink-0\"><h2 class=\"tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext\">Currency</h2></div>");

            // Information panel
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            builder.AddAttribute(5, "style", "background-color: #E6E8F7;");
            builder.AddMarkupContent(6,
                "<div class=\"tw-flex tw-items-center tw-space-x-3 tw-mb-3\">" +
                "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\">" +
                "<path d=\"M12 7.5a2.25 2.25 0 100 4.5 2.25 2.25 0 000-4.5z\"></path>" +
                "<path fill-rule=\"evenodd\" d=\"M1.5 4.875C1.5 3.839 2.34 3 3.375 3h17.25c1.035 0 1.875.84 1.875 1.875v9.75c0 1.036-.84 1.875-1.875 1.875H3.375A1.875 1.875 0 011.5 14.625v-9.75zM8.25 9.75a3.75 3.75 0 117.5 0 3.75 3.75 0 01-7.5 0zM18.75 9a.75.75 0 00-.75.75v.008c0 .414.336.75.75.75h.008a.75.75 0 00.75-.75V9.75a.75.75 0 00-.75-.75h-.008zM4.5 9.75A.75.75 0 015.25 9h.008a.75.75 0 01.75.75v.008a.75.75 0 01-.75.75H5.25a.75.75 0 01-.75-.75V9.75z\" clip-rule=\"evenodd\"></path>" +
                "<path d=\"M2.25 18a.75.75 0 000 1.5c5.4 0 10.63.722 15.6 2.075 1.19.324 2.4-.558 2.4-1.82V18.75a.75.75 0 00-.75-.75H2.25z\"></path></svg>" +
                "<h3 class=\"tw-text-xl tw-font-semibold\">About Currency</h3></div>");
            builder.AddMarkupContent(7,
                "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2\">The currency setting determines how monetary values are displayed and formatted throughout the application for all users in your organization.</p>");
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            builder.AddContent(10, Description);
            builder.CloseElement();
            builder.CloseElement();

            // Currency selection
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.AddMarkupContent(15, "<h3 class=\"tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4\">Currency Selection</h3>");
            builder.AddMarkupContent(16, "<p class=\"tw-text-sm tw-text-bodytext tw-mb-4\">Select the default currency for your organization.</p>");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-space-y-4");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-flex tw-flex-col");
            builder.AddMarkupContent(21, "<label class=\"tw-text-sm tw-font-Poppins tw-font-medium tw-text-headertext tw-mb-2\">Currency</label>");
            builder.OpenElement(22, "select");
            builder.AddAttribute(23, "id", "currencySelect");
            builder.AddAttribute(24, "class", "tw-font-Poppins tw-text-headertext tw-rounded-lg tw-p-2 tw-border tw-border-gray-300");
            // Blazor re-renders after the callback, so the selected flags follow
            // SelectedCurrencyCode.
            builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCurrencyChanged));
            foreach (var option in CurrencyOptions)
            {
                builder.OpenElement(26, "option");
                builder.AddAttribute(27, "class", "tw-px-2 tw-py-4");
                builder.AddAttribute(28, "value", option.Code);
                // True for the single option whose code matches the selection; if no option
                // matches, the browser shows the first one.
                builder.AddAttribute(29, "selected", option.Code == SelectedCurrencyCode);
                builder.AddContent(30, option.DisplayText);
                builder.CloseElement();
            }
            // These six closes end the select, the three divs around it, the selection wrapper and
            // the outer scrolling container, so the save block renders after that container, not
            // inside it.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Save button
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
            builder.OpenComponent<SuperButton>(33);
            // The click only opens the confirmation dialog; ChildContent supplies the button text.
            builder.AddComponentParameter(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(content => content.AddContent(36, "Save Changes")));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Code is the option's value and what gets saved; DisplayText is only shown.
        /// </summary>
        private class CurrencyOption
        {
            public string Code { get; set; }
            public string DisplayText { get; set; }
        }
    }
}
