/*
 * Renders a full-screen page, behind the login policy and a blank layout, telling a signed-in user
 * that their tenant has expired, with a support contact and action buttons. OnInitialized runs
 * before the first render and sets HasOtherTenants from the cascaded application state.
 * BuildRenderTree reads that flag to decide whether to draw a button that leads to tenant
 * selection. The sign-out button is drawn in every case; its handler picks an endpoint from the
 * configured authentication method and forces a full page load to it. All visible text comes from
 * the injected localizer, while the product name and logo come from server settings and
 * application state.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.TenantExpired
{
    /// <summary>
    /// Page displayed when a user's tenant has expired.
    /// Provides options to select another tenant or log out.
    /// </summary>
    [Authorize(Policy = "LoggedInPolicy")]
    [Layout(typeof(BlankLayout))]
    [Route("/tenant-expired")]
    public class TenantExpiredPage : ComponentBase
    {
        /// <summary>
        /// Localizer over the shared resources; every user-facing string in the render tree is
        /// looked up here by key, so new text needs a matching resource entry.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// Supplied by an ancestor component as a cascading value rather than by injection;
        /// OnInitialized and the logo image both read it through null-conditional access.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Computed once in OnInitialized and never refreshed, so a change to the tenant list while
        /// the page stays open does not add or remove the select button.
        /// </summary>
        public bool HasOtherTenants { get; private set; }

        protected override void OnInitialized()
        {
            // Check if user has other tenants they can switch to
            if (ApplicationState?.ApplicationStateContainer?.UserTenants != null)
            {
                // True when at least one tenant is neither disabled nor reported expired by
                // TenantService. An empty list gives false. If the container or the list is null,
                // the assignment is skipped and the flag keeps its default false, which leaves
                // only the sign-out button.
                HasOtherTenants = ApplicationState.ApplicationStateContainer.UserTenants
                    .Any(t => !t.TenantDisabled && !Services.TenantService.IsTenantExpired(t));
            }
        }

        private void NavigateToSelectTenant()
        {
            // With forceLoad false, navigation stays inside the client-side router, and with
            // replace false a new history entry is pushed, so the browser back button returns
            // here.
            Navigator.NavigateTo("/selecttenant", forceLoad: false, replace: false);
        }

        private void SignOut()
        {
            var signoutEndpoint = GenerateSignoutEndpoint();
            // forceLoad true makes the browser send a real request instead of routing on the
            // client, so a server-side sign-out endpoint receives it. For Desktop or any unlisted
            // method the endpoint is empty, which NavigationManager resolves against the base URI
            // and so reloads the app root.
            Navigator?.NavigateTo(signoutEndpoint ?? "", forceLoad: true);
        }

        private string GenerateSignoutEndpoint()
        {
            // Only Identity authentication maps to a relative sign-out path; Desktop and any other
            // value fall through to an empty string.
            return CyraNexStaticInfo.AuthenticationMethod switch
            {
                AuthenticationType.Desktop => string.Empty,
                AuthenticationType.Identity => "Account/Signout",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Built by hand rather than from markup. Each sequence number is a fixed literal that the
        /// renderer uses to match frames between renders. Numbers must stay unique and in source
        /// order, so inserting elements means renumbering the calls that follow.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Read once and reused for both the browser title and the logo's alt text.
            var productName = CyraNexStaticInfo.ServerSettings.ProductDisplayName;

            builder.OpenComponent<PageTitle>(0);
            // PageTitle takes its text as a ChildContent fragment; the fragment writes into its
            // own builder but continues the same numbering. For a title of "Tenant Expired" and a
            // product of "Studio", the tab shows "Tenant Expired - Studio".
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L["TenantExpired.PageTitle"].Value);
                title.AddContent(3, " - ");
                title.AddContent(4, productName);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n\r\n");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-h-screen tw-w-screen tw-overflow-hidden tw-relative tw-bg-sitebackground");
            // Raw markup is emitted as-is without encoding. It draws the red gradient band across
            // the top two thirds, behind the z-20 content layer opened next.
            builder.AddMarkupContent(8,
                "<div class=\"tw-absolute tw-z-10 tw-top-0 tw-left-0 tw-w-full tw-h-2/3 tw-p-6\">" +
                "<div class=\"tw-bg-gradient-to-r tw-from-red-500/20 tw-to-red-600/90 tw-rounded-2xl tw-w-full tw-h-full\"></div>" +
                "</div>\r\n    ");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-absolute tw-overflow-hidden tw-flex tw-z-20 tw-flex-col tw-items-center tw-justify-center tw-space-y-4 xl:tw-space-y-8 tw-font-Poppins tw-w-full tw-h-full tw-p-8");

            // Header with logo, title and subtitle
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-flex-col tw-justify-center tw-items-center tw-space-y-1 xl:tw-space-y-2");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-h-8 xl:tw-h-10 tw-mb-2 xl:tw-mb-4 tw-flex tw-items-center tw-justify-center");
            builder.OpenElement(15, "img");
            builder.AddAttribute(16, "class", "tw-h-full tw-object-contain");
            builder.AddAttribute(17, "src", ApplicationState?.LogoUrl);
            builder.AddAttribute(18, "alt", productName + " Logo");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n            ");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-text-white tw-font-bold tw-text-2xl xl:tw-text-5xl tw-text-center");
            // AddContent HTML-encodes the localized text, unlike the AddMarkupContent calls used
            // for static fragments, so a translation is shown literally rather than parsed as
            // HTML.
            builder.AddContent(22, L["TenantExpired.Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n            ");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-text-white tw-font-medium tw-text-center tw-text-sm xl:tw-text-base");
            builder.AddContent(26, L["TenantExpired.Subtitle"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n\r\n        ");

            // Card with explanation and actions
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-bg-background tw-overflow-auto tw-shadow-lg tw-rounded-2xl tw-flex tw-flex-col tw-w-full tw-mx-auto tw-max-w-lg tw-p-6 tw-space-y-4");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-4 tw-text-center");
            // Static icon circle at the top of the card; its SVG is fixed markup with no localized
            // parts.
            builder.AddMarkupContent(32,
                "<div class=\"tw-p-4 tw-rounded-full tw-bg-red-100\">" +
                "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-12 tw-h-12 tw-text-red-600\">" +
                "<path fill-rule=\"evenodd\" d=\"M12 2.25c-5.385 0-9.75 4.365-9.75 9.75s4.365 9.75 9.75 9.75 9.75-4.365 9.75-9.75S17.385 2.25 12 2.25ZM12.75 6a.75.75 0 0 0-1.5 0v6c0 .414.336.75.75.75h4.5a.75.75 0 0 0 0-1.5h-3.75V6Z\" clip-rule=\"evenodd\"></path>" +
                "</svg></div>\r\n\r\n                ");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "tw-space-y-2");
            builder.OpenElement(35, "h2");
            builder.AddAttribute(36, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(37, L["TenantExpired.WhatHappened"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n                    ");
            builder.OpenElement(39, "p");
            builder.AddAttribute(40, "class", "tw-text-sm tw-text-bodytext");
            builder.AddContent(41, L["TenantExpired.WhatHappenedDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n\r\n                <div class=\"tw-w-full tw-border-t tw-border-containerwrapper tw-my-2\"></div>\r\n\r\n                ");

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "tw-space-y-2");
            builder.OpenElement(45, "h2");
            builder.AddAttribute(46, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(47, L["TenantExpired.WhatCanYouDo"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n                    ");
            builder.OpenElement(49, "p");
            builder.AddAttribute(50, "class", "tw-text-sm tw-text-bodytext");
            builder.AddContent(51, L["TenantExpired.WhatCanYouDoDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(52, "\r\n\r\n                ");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "tw-p-4 tw-bg-blue-50 tw-rounded-lg tw-w-full");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "tw-text-sm tw-font-medium tw-text-blue-800");
            builder.AddContent(57, L["TenantExpired.ContactSupport"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n                    ");
            // Support contact link as fixed raw markup; changing the contact means editing both
            // the href and the visible text.
            builder.AddMarkupContent(59,
                "<a href=\"mailto:support@vendor.example\" class=\"tw-text-blue-600 hover:tw-text-blue-700 tw-underline tw-text-sm\">\r\n" +
                "                        support@vendor.example\r\n" +
                "                    </a>");
            // Closes the contact box and then the centered inner column, so the action buttons
            // below sit inside the card but outside that column.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(60, "\r\n\r\n            ");

            // Action buttons
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "tw-pt-4 tw-flex tw-flex-col tw-space-y-2");
            // Sequence numbers 63 to 67 are emitted only when the flag is set. Because they are
            // fixed, the diff can tell an added or removed select button apart from the sign-out
            // button that follows.
            if (HasOtherTenants)
            {
                builder.OpenComponent<SuperButton>(63);
                // Passing this as the receiver means the component re-renders after the handler
                // runs.
                builder.AddComponentParameter(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToSelectTenant));
                builder.AddComponentParameter(65, "ButtonClassColor", "primary");
                builder.AddAttribute(66, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(67, L["TenantExpired.SelectAnotherTenant"].Value);
                }));
                builder.CloseComponent();
            }
            builder.OpenComponent<SuperButton>(68);
            builder.AddComponentParameter(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignOut));
            builder.AddComponentParameter(70, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(71, "ButtonClassColor", "danger");
            builder.AddAttribute(72, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(73, L["TenantExpired.SignOut"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Closes, in order, the card, the content layer and the outer full-screen container
            // opened at the top of the method.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
