/*
 * Renders a tenant settings page as two columns: a navigation list of setting items with a user
 * and tenant summary on the left, and the editor panel for the selected item on the right.
 * Clicking a row stores the chosen SettingItems value and re-renders, and BuildRenderTree switches
 * on that value to pick the panel. A tenant data source is built at initialization and rebuilt
 * whenever the session bus publishes TenantLoadedEvent, and most panels receive it as their
 * DataSource parameter. Until a tenant exists the content column shows loading text. The bus
 * subscription ids are kept so Dispose can release them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Blazor.Components.Settings;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Pages.Settings.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using Microsoft.Extensions.Localization;
using System.Diagnostics.CodeAnalysis;

namespace valdetor.Studio.Shared.Pages.Settings
{
    [Layout(typeof(ValdetorLayout))]
    [Route("/company-settings")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "TenantSettingsManagePolicy")]
    public class CompanySettings : ComponentBase, IDisposable
    {
        /// <summary>
        /// Returned by SelectedSettingCss for the active row only and appended to SettingItemCss,
        /// so the highlight appears on exactly one navigation item per render.
        /// </summary>
        private const string SelectedCss = "tw-bg-primary tw-bg-opacity-10 tw-font-bold tw-rounded-lg";

        /// <summary>
        /// The trailing space matters: SettingItemCss is concatenated directly with
        /// SelectedSettingCss, and without it the last class here and the first selected class
        /// would merge into one token.
        /// </summary>
        private const string SettingItemCss = "tw-py-4 tw-flex tw-items-center tw-text-headertext tw-cursor-pointer ";

        private const string SettingLabelCss = "tw-uppercase tw-font-Roboto tw-text-sm";

        private const string UserInfoLineCss = "tw-text-headertext tw-font-Roboto tw-font-medium tw-text-xs tw-leading-relaxed";

        /// <summary>
        /// Inserted with AddMarkupContent between groups of items; markup content is emitted as raw
        /// HTML, so this string must stay well-formed.
        /// </summary>
        private const string SeparatorMarkup = "<div class=\"tw-mt-4 tw-mb-2 tw-px-3\"><div class=\"tw-border-t tw-border-gray-600\"></div></div>";

        /// <summary>
        /// The icon constants are raw SVG inserted as markup content; fill="currentColor" makes
        /// each icon take the text colour of the row it sits in, so the selected styling also
        /// colours the icon.
        /// </summary>
        private const string LogoIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4 tw-mx-3\" fill=\"currentColor\"><path d=\"M14 9l-2.519 4-2.481-1.96-5 6.96h16l-6-9zm8-5v16h-20v-16h20zm2-2h-24v20h24v-20zm-20 6c0-1.104.896-2 2-2s2 .896 2 2c0 1.105-.896 2-2 2s-2-.895-2-2z\"></path></svg>";

        private const string ThemeColorsIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4 tw-mx-3\" fill=\"currentColor\"><path d=\"M8.997 13.985c.01 1.104-.88 2.008-1.986 2.015-1.105.009-2.005-.88-2.011-1.984-.01-1.105.879-2.005 1.982-2.016 1.106-.007 2.009.883 2.015 1.985zm-.978-3.986c-1.104.008-2.008-.88-2.015-1.987-.009-1.103.877-2.004 1.984-2.011 1.102-.01 2.008.877 2.012 1.982.012 1.107-.88 2.006-1.981 2.016zm7.981-4.014c.004 1.102-.881 2.008-1.985 2.015-1.106.01-2.008-.879-2.015-1.983-.011-1.106.878-2.006 1.985-2.015 1.101-.006 2.005.881 2.015 1.983zm-12 15.847c4.587.38 2.944-4.492 7.188-4.537l1.838 1.534c.458 5.537-6.315 6.772-9.026 3.003zm14.065-7.115c1.427-2.239 5.846-9.748 5.846-9.748.353-.623-.429-1.273-.975-.813 0 0-6.572 5.714-8.511 7.525-1.532 1.432-1.539 2.086-2.035 4.447l1.68 1.4c2.227-.915 2.868-1.04 3.995-2.811zm-12.622 4.806c-2.084-1.82-3.42-4.479-3.443-7.447-.044-5.51 4.406-10.03 9.92-10.075 3.838-.021 6.479 1.905 6.496 3.447l1.663-1.456c-1.01-2.223-4.182-4.045-8.176-3.992-6.623.055-11.955 5.466-11.903 12.092.023 2.912 1.083 5.57 2.823 7.635.958.492 2.123.329 2.62-.204zm12.797-1.906c1.059 1.97-1.351 3.37-3.545 3.992-.304.912-.803 1.721-1.374 2.311 5.255-.591 9.061-4.304 6.266-7.889-.459.685-.897 1.197-1.347 1.586z\"></path></svg>";

        private const string GlobeIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4 tw-mx-3\"><path d=\"M21.721 12.752a9.711 9.711 0 00-.945-5.003 12.754 12.754 0 01-4.339 2.708 18.991 18.991 0 01-.214 4.772 17.165 17.165 0 005.498-2.477zM14.634 15.55a17.324 17.324 0 00.332-4.647c-.952.227-1.945.347-2.966.347-1.021 0-2.014-.12-2.966-.347a17.515 17.515 0 00.332 4.647 17.385 17.385 0 005.268 0zM9.772 17.119a18.963 18.963 0 004.456 0A17.182 17.182 0 0112 21.724a17.18 17.18 0 01-2.228-4.605zM7.777 15.23a18.87 18.87 0 01-.214-4.774 12.753 12.753 0 01-4.34-2.708 9.711 9.711 0 00-.944 5.004 17.165 17.165 0 005.498 2.477zM21.356 14.752a9.765 9.765 0 01-7.478 6.817 18.64 18.64 0 001.988-4.718 18.627 18.627 0 005.49-2.098zM2.644 14.752c1.682.971 3.53 1.688 5.49 2.099a18.64 18.64 0 001.988 4.718 9.765 9.765 0 01-7.478-6.816zM13.878 2.43a9.755 9.755 0 016.116 3.986 11.267 11.267 0 01-3.746 2.504 18.63 18.63 0 00-2.37-6.49zM12 2.276a17.152 17.152 0 012.805 7.121c-.897.23-1.837.353-2.805.353-.968 0-1.908-.122-2.805-.353A17.151 17.151 0 0112 2.276zM10.122 2.43a18.629 18.629 0 00-2.37 6.49 11.266 11.266 0 01-3.746-2.504 9.754 9.754 0 016.116-3.985z\"></path></svg>";

        private const string EmailIcon = "<svg class=\"tw-w-4 tw-h-4 tw-mx-3\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M0 3v18h24v-18h-24zm6.623 7.929l-4.623 5.712v-9.458l4.623 3.746zm-4.141-5.929h19.035l-9.517 7.713-9.518-7.713zm5.694 7.188l3.824 3.099 3.83-3.104 5.612 6.817h-18.779l5.513-6.812zm9.208-1.264l4.616-3.741v9.348l-4.616-5.607z\"></path></svg>";

        private const string CopilotIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4 tw-mx-3\"><path d=\"M4.913 2.658c2.075-.27 4.19-.408 6.337-.408 2.147 0 4.262.139 6.337.408 1.922.25 3.291 1.861 3.405 3.727a4.403 4.403 0 00-1.032-.211 50.89 50.89 0 00-8.42 0c-2.358.196-4.04 2.19-4.04 4.434v4.286a4.47 4.47 0 002.433 3.984L7.28 21.53A.75.75 0 016 21v-4.03a48.527 48.527 0 01-1.087-.128C2.905 16.58 1.5 14.833 1.5 12.862V6.638c0-1.97 1.405-3.718 3.413-3.979z\"></path><path d=\"M15.75 7.5c-1.376 0-2.739.057-4.086.169C10.124 7.797 9 9.103 9 10.609v4.285c0 1.507 1.128 2.814 2.67 2.94 1.243.102 2.5.157 3.768.165l2.782 2.781a.75.75 0 001.28-.53v-2.39l.33-.026c1.542-.125 2.67-1.433 2.67-2.94v-4.286c0-1.505-1.125-2.811-2.664-2.94A49.392 49.392 0 0015.75 7.5z\"></path></svg>";

        private const string SecurityIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4 tw-mx-3\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 1l-12 5v6c0 5.55 3.84 10.74 9 12 2.16-.74 4-2.15 5.37-4h-2.87c-1.12.88-2.430 1.54-3.87 1.91-4.06-1.3-6.63-5.21-6.63-9.91v-4.64l9-3.75 9 3.75v4.64c0 .77-.08 1.53-.24 2.25h2.08c.11-.73.16-1.49.16-2.25v-6l-9-5zm-1 6h2v6h-2v-6zm0 8h2v2h-2v-2z\"></path></svg>";

        private const string TimeoutIcon = "<svg fill=\"currentColor\" class=\"tw-w-4 tw-h-4 tw-mx-3\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M3.28 2.22a.75.75 0 1 0-1.06 1.06l3.993 3.994a8.5 8.5 0 1 0 12.013 12.013l2.493 2.494a.75.75 0 0 0 1.061-1.061L3.28 2.22Zm9.336 11.457a.75.75 0 0 1-1.36-.325l-.006-.102v-.94l1.366 1.367ZM12.75 8.75v.818l7.128 7.129A8.5 8.5 0 0 0 8.803 5.622l2.634 2.633a.75.75 0 0 1 1.306.393l.007.102Z\"></path><path d=\"m19.17 5.123.082.061 1.149 1a.75.75 0 0 1-.904 1.193l-.081-.061-1.149-1a.75.75 0 0 1 .903-1.193ZM14.25 2.5a.75.75 0 0 1 .102 1.493L14.25 4h-4.5a.75.75 0 0 1-.102-1.493L9.75 2.5h4.5Z\"></path></svg>";

        private const string ApiKeyIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4 tw-mx-3\"><path fill-rule=\"evenodd\" d=\"M15.75 1.5a6.75 6.75 0 00-6.651 7.906c.067.39-.032.717-.221.906l-6.5 6.499a3 3 0 00-.878 2.121v2.818c0 .414.336.75.75.75H6a.75.75 0 00.75-.75v-1.5h1.5A.75.75 0 009 19.5V18h1.5a.75.75 0 00.53-.22l2.658-2.658c.19-.189.517-.288.906-.22A6.75 6.75 0 1015.75 1.5zm0 3a.75.75 0 000 1.5A2.25 2.25 0 0118 8.25a.75.75 0 001.5 0 3.75 3.75 0 00-3.75-3.75z\" clip-rule=\"evenodd\"></path></svg>";

        private const string PreReleaseIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4 tw-mx-3\"><path d=\"M12 2l1.6 4.6L18 8l-4.4 1.4L12 14l-1.6-4.6L6 8l4.4-1.4L12 2zm6 10l1 2.4L21 15l-2 .6-1 2.4-1-2.4L15 15l2-.6L18 12zM5 14l.8 2L8 16.6l-2.2.6L5 19l-.8-1.8L2 16.6l2.2-.6L5 14z\"></path></svg>";

        /// <summary>
        /// Sized at tw-h-10 tw-w-10, larger than the row icons, because it heads the user block;
        /// the empty tw-w-10 spacer below is there to match this width.
        /// </summary>
        private const string UserIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-object-contain tw-h-10 tw-w-10 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M12 0c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm0 22c-3.123 0-5.914-1.441-7.749-3.69.259-.588.783-.995 1.867-1.246 2.244-.518 4.459-.981 3.393-2.945-3.155-5.82-.899-9.119 2.489-9.119 3.322 0 5.634 3.177 2.489 9.119-1.035 1.952 1.1 2.416 3.393 2.945 1.082.25 1.61.655 1.871 1.241-1.836 2.253-4.628 3.695-7.753 3.695z\"></path></svg>";

        /// <summary>
        /// Unlike the other icons it sets a fixed 12 by 12 size and puts the fill on the path
        /// instead of on the svg element.
        /// </summary>
        private const string VersionIcon = "<svg width=\"12\" height=\"12\" viewBox=\"0 0 12 12\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M6 0C2.69166 0 0 2.69166 0 6C0 9.30834 2.69166 12 6 12C9.30834 12 12 9.30834 12 6C12 2.69166 9.30834 0 6 0ZM7.00001 9.75C7.00001 9.88819 6.88819 10 6.75 10H5.25C5.11181 10 4.99999 9.88819 4.99999 9.75V6H4.74998C4.6118 6 4.49998 5.88818 4.49998 5.74999V4.74998C4.49998 4.6118 4.6118 4.49998 4.74998 4.49998H6.75C6.88819 4.49998 7.00001 4.6118 7.00001 4.74998V9.75ZM6 4.00001C5.44849 4.00001 4.99999 3.55153 4.99999 3C4.99999 2.44847 5.44849 1.99999 6 1.99999C6.55151 1.99999 7.00001 2.44847 7.00001 3C7.00001 3.55153 6.55151 4.00001 6 4.00001Z\" fill=\"currentColor\"></path></svg>";

        /// <summary>
        /// Supplies the tenant and user queries used both when the data source is built and when
        /// the user summary is rendered.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Used to subscribe to TenantLoadedEvent in OnInitialized and to unsubscribe in Dispose.
        /// </summary>
        [Inject] public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Every label is looked up again on each render through the indexer's Value, so a culture
        /// change appears on the next render.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Holds the enum's default value until OnInitialized sets it to Regional;
        /// HandleOnClickSettingItem is the only other writer.
        /// </summary>
        private SettingItems SelectedSettingItem { get; set; }
        /// <summary>
        /// Stays null until a tenant is available; while null the content column renders the
        /// loading message instead of any panel.
        /// </summary>
        private TenantSettingsDataSource? TenantDataSource { get; set; }
        /// <summary>
        /// Ids returned by SessionBus.Subscribe, kept so that Dispose can unsubscribe each one.
        /// </summary>
        private List<Guid> _subscriptions = new();

        protected override void OnInitialized()
        {
            // The bus callback may run outside the renderer's synchronization context, so the
            // re-render is requested through InvokeAsync rather than by calling StateHasChanged
            // directly.
            _subscriptions.Add(SessionBus.Subscribe<TenantLoadedEvent>(x =>
            {
                // Replaces the data source with a new instance for the newly loaded tenant; the
                // next render passes that instance to the active panel as a changed DataSource
                // parameter.
                InitializeTenantDataSource();
                InvokeAsync(StateHasChanged);
            }));

            // Regional is the panel shown on first render, and its row starts highlighted.
            SelectedSettingItem = SettingItems.Regional;
            // Called after subscribing so that a tenant already loaded before this page opened is
            // picked up at once; otherwise the TenantLoadedEvent handler fills the data source
            // later.
            InitializeTenantDataSource();
        }

        private void InitializeTenantDataSource()
        {
            // Without a tenant the method leaves TenantDataSource unchanged: null on the first
            // call, or the previous instance if one was built earlier.
            if (!ApplicationState.HasTenant())
            {
                return;
            }

            var tenantId = ApplicationState.GetCurrentTenantId();
            // A missing tenant name becomes "Unknown" so the data source always receives a
            // non-null name.
            var tenantName = ApplicationState.GetCurrentTenantName() ?? "Unknown";
            TenantDataSource = new TenantSettingsDataSource(tenantId, tenantName);
        }

        private void HandleOnClickSettingItem(SettingItems selectedItem)
        {
            // Changing this value is enough to swap the content panel and move the highlight,
            // because both are derived from it during rendering.
            SelectedSettingItem = selectedItem;
            StateHasChanged();
        }

        private string SelectedSettingCss(SettingItems selectedItem)
        {
            // For example, with Regional selected the Regional row's class becomes SettingItemCss
            // plus SelectedCss, and every other row gets SettingItemCss with an empty suffix.
            if (SelectedSettingItem.Equals(selectedItem))
            {
                return SelectedCss;
            }
            return string.Empty;
        }

        /// <summary>
        /// The tree is built by hand with literal sequence numbers. Blazor's diff matches frames by
        /// these numbers across renders, so each call site keeps a fixed number even inside
        /// conditional blocks, and numbers must not repeat within the same scope.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Outer flex row that holds the navigation column and the content column side by side.
            builder.AddAttribute(1, "class", "tw-bg-gray-90 tw-flex tw-w-full tw-h-full tw-min-h-full tw-space-x-2");

            // Navigation column
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-pt-10 tw-px-8 tw-bg-containerwrapper-alternate tw-p-4 tw-rounded-lg tw-h-full tw-flex tw-flex-col tw-flex-1 tw-max-w-lg");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-py-4 tw-flex tw-flex-shrink-0");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(8, L["Settings.Title"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(9, "div");
            // Scrolls the item list vertically; the min-height:0 on the inner flex child lets it
            // shrink below its content so the overflow actually scrolls.
            builder.AddAttribute(10, "class", "tw-h-4/5 tw-overflow-y-auto");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex-col tw-flex-1");
            builder.AddAttribute(13, "style", "min-height:0;");

            // Each AddSettingItem call takes one outer sequence number and opens a region, so the
            // numbers 0 to 6 it uses internally do not clash with numbers used here.
            AddSettingItem(builder, 14, SettingItems.Logo, LogoIcon, L["Settings.Logo"].Value);
            AddSettingItem(builder, 15, SettingItems.ApplicationColors, ThemeColorsIcon, L["Settings.ThemeColors"].Value);
            builder.AddMarkupContent(16, SeparatorMarkup);
            AddSettingItem(builder, 17, SettingItems.Regional, GlobeIcon, L["Settings.Regional"].Value);
            builder.AddMarkupContent(18, SeparatorMarkup);
            AddSettingItem(builder, 19, SettingItems.Email, EmailIcon, L["Settings.Email"].Value);
            builder.AddMarkupContent(20, SeparatorMarkup);
            AddSettingItem(builder, 21, SettingItems.valdetorCopilot, CopilotIcon, L["Settings.Copilot"].Value);

            // The web search entry is only offered outside the desktop build, and it reuses the
            // globe icon from the Regional row.
            if (!CyraNexStaticInfo.IsDesktop)
            {
                AddSettingItem(builder, 22, SettingItems.WebSearch, GlobeIcon, L["Settings.WebSearch"].Value);
            }

            // The separator, the security row and the session timeout row are all omitted on
            // desktop, so the desktop list goes straight from the Copilot group to the API key
            // separator.
            if (!CyraNexStaticInfo.IsDesktop)
            {
                builder.AddMarkupContent(23, SeparatorMarkup);
                AddSettingItem(builder, 24, SettingItems.SecuritySettings, SecurityIcon, L["Settings.SecuritySettings"].Value);
                AddSettingItem(builder, 25, SettingItems.ApplicationTimeout, TimeoutIcon, L["Settings.SessionTimeout"].Value);
            }

            builder.AddMarkupContent(26, SeparatorMarkup);

            // The API key row is shown only to users who satisfy ApiKeysPolicy. No NotAuthorized
            // content is supplied, so other users see nothing in its place.
            builder.OpenComponent<AuthorizeView>(27);
            builder.AddComponentParameter(28, "Policy", "ApiKeysPolicy");
            // The Authorized fragment renders into its own builder, which is why sequence 0 can be
            // reused for this AddSettingItem call.
            builder.AddComponentParameter(29, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
                AddSettingItem(authorizedBuilder, 0, SettingItems.ApiKey, ApiKeyIcon, L["Settings.ApiKeys"].Value)));
            builder.CloseComponent();

            builder.AddMarkupContent(30, SeparatorMarkup);
            // This label is a literal string rather than a localizer lookup, so it reads the same
            // in every culture.
            AddSettingItem(builder, 31, SettingItems.PreReleaseFeatures, PreReleaseIcon, "Pre-Release Features");

            builder.CloseElement();
            builder.CloseElement();

            // The user summary needs both a tenant and a user; if either is missing the navigation
            // column ends after the item list.
            if (ApplicationState.HasTenant() && ApplicationState.HasUser())
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "tw-border-t-2 tw-py-3");

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "tw-flex tw-items-center tw-p-2 tw-px-2 tw-space-x-3");
                builder.AddMarkupContent(36, UserIcon);
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "tw-text-headertext tw-font-Poppins tw-font-medium tw-text-md");
                // Shows the user's display name beside the large user icon; the email, tenant and
                // role lines follow in a separate row below.
                builder.AddContent(39, ApplicationState.GetCurrentUserDisplayName());
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "tw-flex tw-items-center tw-p-2 tw-px-2 tw-space-x-3");
                // Empty spacer matching UserIcon's width, so the email, tenant and role lines line
                // up under the display name rather than under the icon.
                builder.AddMarkupContent(42, "<div class=\"tw-w-10\"></div>");
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "tw-flex-col");

                builder.OpenElement(45, "p");
                builder.AddAttribute(46, "class", UserInfoLineCss);
                builder.AddContent(47, ApplicationState.GetCurrentUserEmail());
                builder.CloseElement();

                builder.OpenElement(48, "p");
                builder.AddAttribute(49, "class", UserInfoLineCss);
                // The localized tenant label, a single space and the tenant display name are
                // written as three separate content frames and appear as one line of text.
                builder.AddContent(50, L["Settings.Tenant"].Value);
                builder.AddContent(51, " ");
                builder.AddContent(52, ApplicationState.GetCurrentTenantDisplayName());
                builder.CloseElement();

                builder.OpenElement(53, "p");
                builder.AddAttribute(54, "class", UserInfoLineCss);
                builder.AddContent(55, ApplicationState.GetCurrentRoleName());
                builder.CloseElement();

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "tw-flex tw-items-center tw-space-x-2 tw-mt-3 tw-text-bodytext");
                builder.AddMarkupContent(58, VersionIcon);
                builder.OpenElement(59, "span");
                builder.AddAttribute(60, "class", "tw-font-Roboto tw-text-tiny tw-leading-relaxed");
                // Prefixes the product version with "V.", so the line reads as "V." followed
                // directly by ProductVersion.
                builder.AddContent(61, "V.");
                builder.AddContent(62, CyraNexStaticInfo.ProductVersion);
                builder.CloseElement();
                builder.CloseElement();

                // These three closes end, in order, the flex-col text block, the indented row and
                // the bordered user-summary wrapper.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the navigation column opened at sequence 2, whether or not the user summary
            // was rendered.
            builder.CloseElement();

            // Content column
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "tw-pt-10 tw-px-8 tw-bg-containerwrapper-alternate tw-p-4 tw-rounded-lg tw-h-full tw-flex tw-flex-col tw-flex-1");

            // The loading message takes priority over the selection, so no panel is created until
            // a tenant data source exists.
            if (TenantDataSource == null)
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "tw-flex tw-items-center tw-justify-center tw-h-full");
                builder.OpenElement(67, "p");
                builder.AddAttribute(68, "class", "tw-text-bodytext");
                builder.AddContent(69, L["Common.Loading"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // AddDataSourcePanel uses both sequence and sequence+1, which is why data-source
                // cases step by two; for example, Regional takes 70 for the component and 71 for
                // its DataSource parameter, so Time starts at 72. Cases without parameters take a
                // single number.
                switch (SelectedSettingItem)
                {
                    case SettingItems.Regional:
                        AddDataSourcePanel<RegionalSettingsPanel>(builder, 70);
                        break;
                    case SettingItems.Time:
                        AddDataSourcePanel<UnifiedTimeZoneSettingsPanel>(builder, 72);
                        break;
                    case SettingItems.Currency:
                        AddDataSourcePanel<UnifiedCurrencySettingsPanel>(builder, 74);
                        break;
                    case SettingItems.NumberFormat:
                        AddDataSourcePanel<UnifiedNumberFormatSettingsPanel>(builder, 76);
                        break;
                    case SettingItems.DateFormat:
                        AddDataSourcePanel<UnifiedDateTimeFormatSettingsPanel>(builder, 78);
                        break;
                    case SettingItems.ExecuteInBackground:
                        // This component is opened without parameters and does not receive the
                        // tenant data source.
                        builder.OpenComponent<ExecuteInBackgroundComponent>(80);
                        builder.CloseComponent();
                        break;
                    case SettingItems.Logo:
                        AddDataSourcePanel<UnifiedLogoSettingsPanel>(builder, 81);
                        break;
                    case SettingItems.valdetorCopilot:
                        AddDataSourcePanel<UnifiedCopilotSettingsPanel>(builder, 83);
                        break;
                    case SettingItems.ApiKey:
                        // The API key component is likewise rendered without a DataSource
                        // parameter.
                        builder.OpenComponent<APIKeyComponent>(85);
                        builder.CloseComponent();
                        break;
                    case SettingItems.Email:
                        AddDataSourcePanel<UnifiedEmailSettingsPanel>(builder, 86);
                        break;
                    case SettingItems.ApplicationTimeout:
                        AddDataSourcePanel<UnifiedTimeoutSettingsPanel>(builder, 88);
                        break;
                    case SettingItems.ApplicationColors:
                        AddDataSourcePanel<UnifiedThemeSettingsPanel>(builder, 90);
                        break;
                    case SettingItems.WebSearch:
                        // The web search panel is also rendered without the tenant data source.
                        builder.OpenComponent<BraveSearchSettingsPanel>(92);
                        builder.CloseComponent();
                        break;
                    case SettingItems.SecuritySettings:
                        AddDataSourcePanel<UnifiedSecuritySettingsPanel>(builder, 93);
                        break;
                    case SettingItems.PreReleaseFeatures:
                        AddDataSourcePanel<UnifiedPreReleaseSettingsPanel>(builder, 95);
                        break;
                }
            }

            // The first close ends the content column and the second ends the outer two-column
            // container.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps one clickable navigation row in a region, so its internal sequence numbers restart
        /// at 0 and only the caller's single number has to be unique in the parent.
        /// </summary>
        private void AddSettingItem(RenderTreeBuilder builder, int sequence, SettingItems item, string iconMarkup, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            // The class is recomputed on every render, so the highlight follows
            // SelectedSettingItem without any per-row state.
            builder.AddAttribute(1, "class", SettingItemCss + SelectedSettingCss(item));
            // The lambda captures this row's item, so each row's click selects its own value;
            // using this component as the receiver ties the callback to this component's event
            // handling.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnClickSettingItem(item)));
            builder.AddMarkupContent(3, iconMarkup);
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", SettingLabelCss);
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Passes the current TenantDataSource under the parameter name "DataSource". The component
        /// type must declare a parameter with that name and a compatible type, or Blazor rejects it
        /// when parameters are set. It is only called from the branch where the data source is
        /// non-null.
        /// </summary>
        private void AddDataSourcePanel<TPanel>(RenderTreeBuilder builder, int sequence) where TPanel : IComponent
        {
            builder.OpenComponent<TPanel>(sequence);
            builder.AddComponentParameter(sequence + 1, "DataSource", (ISettingsDataSource?)TenantDataSource);
            builder.CloseComponent();
        }

        public void Dispose()
        {
            // Releases every subscription taken in OnInitialized so the bus stops invoking the
            // handler, and with it InitializeTenantDataSource and StateHasChanged, after this
            // component is removed.
            foreach (var subscriptionId in _subscriptions)
            {
                SessionBus.Unsubscribe(subscriptionId);
            }
        }
    }
}
