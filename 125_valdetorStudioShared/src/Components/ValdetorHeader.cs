using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;

namespace valdetor.Studio.Shared.Components
{
    /// <summary>
    /// The studio's top bar: the product name, the navigation of the studio's main pages once a
    /// project is loaded, and the signed-in user's menu. On the unauthorized page only the name and
    /// the user menu are shown. It re-renders on UpdateValdetorHeaderEvent, which the application
    /// state publishes when the tenant, project or user changes.
    /// </summary>
    public class ValdetorHeader : ComponentBase, IDisposable
    {
        private const string NavLinkClass = "tw-px-3 tw-py-2 tw-rounded-lg tw-text-sm tw-font-semibold tw-text-headertext hover:tw-text-headertext-hover";

        private const string MenuItemClass = "tw-flex tw-items-center tw-px-4 tw-py-2 tw-cursor-pointer hover:tw-text-headertext-hover";

        /// <summary>
        /// The main pages, by route and resource key, in the order they are shown.
        /// </summary>
        private static readonly (string Href, string Key)[] StudioPages =
        {
            ("investigations", "Nav.Investigations"),
            ("dashboards", "Nav.Dashboards"),
            ("manage-datasets", "Nav.Datasets"),
            ("actions", "Nav.Actions"),
            ("applications", "Nav.Apps"),
        };

        [Parameter]
        public bool UnAuthorized { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        public bool ShowTenantInformationDialog { get; private set; }

        private Guid? SubscriptionId { get; set; }

        protected override void OnInitialized()
        {
            SubscriptionId = SessionBus.Subscribe<UpdateValdetorHeaderEvent>(async _ => await InvokeAsync(StateHasChanged));
        }

        public void Dispose()
        {
            if (SubscriptionId.HasValue)
            {
                SessionBus.Unsubscribe(SubscriptionId.Value);
            }
        }

        /// <summary>
        /// Impersonation is offered to users whose own role (not the impersonated one) is administrator.
        /// </summary>
        private bool CanImpersonate()
        {
            var originalRole = ApplicationState.ApplicationStateContainer?.OriginalUserRole;
            return originalRole != null && valdetor.Roles.ValdetorRole.IsAdministrator(originalRole.GetRoleName());
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "header");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-bg-background tw-shadow tw-font-Poppins tw-z-10");

            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", "");
            builder.AddAttribute(4, "class", "tw-text-lg tw-font-black tw-text-primary");
            builder.AddContent(5, CyraNexStaticInfo.ServerSettings.ProductDisplayName);
            builder.CloseElement();

            if (!UnAuthorized && ApplicationState?.ApplicationStateContainer?.CurrentProject != null)
            {
                builder.OpenElement(6, "nav");
                builder.AddAttribute(7, "class", "tw-flex tw-flex-1 tw-items-center tw-space-x-2 tw-px-6");
                foreach (var (href, key) in StudioPages)
                {
                    builder.OpenComponent<NavLink>(8);
                    builder.SetKey(href);
                    builder.AddComponentParameter(9, "class", NavLinkClass);
                    builder.AddComponentParameter(10, "href", href);
                    builder.AddComponentParameter(11, "ActiveClass", "tw-bg-containerwrapper");
                    builder.AddAttribute(12, "ChildContent", (RenderFragment)(link => link.AddContent(13, L[key].Value)));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }

            builder.OpenComponent<ValdetorDropdown>(14);
            builder.AddComponentParameter(15, "HorizontalAnchor", DropdownHorizontalAnchor.Right);
            builder.AddAttribute(16, "DropdownToggleTemplate", (RenderFragment)BuildUserToggle);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)BuildUserMenu);
            builder.CloseComponent();
            builder.CloseElement();

            if (ShowTenantInformationDialog)
            {
                builder.OpenComponent<CyraNexInfoDialog>(18);
                builder.AddComponentParameter(19, "OnClose", EventCallback.Factory.Create(this, () => { ShowTenantInformationDialog = false; }));
                builder.CloseComponent();
            }
        }

        private void BuildUserToggle(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-cursor-pointer tw-text-sm tw-font-medium tw-text-headertext");
            builder.AddContent(2, ApplicationState?.ApplicationStateContainer?.CurrentUser?.DisplayName);
            builder.CloseElement();
        }

        /// <summary>
        /// The dialog items publish the toggle events the layout listens to; the layout owns the
        /// dialogs themselves.
        /// </summary>
        private void BuildUserMenu(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ValdetorDropdownItemsContainer>(0);
            builder.AddComponentParameter(1, "class", "tw-absolute tw-bg-background tw-w-max tw-rounded-lg tw-shadow-lg tw-z-20 tw-text-xs tw-text-headertext");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(items =>
            {
                if (!UnAuthorized)
                {
                    BuildItem(items, 3, L["Nav.BlockErrors"].Value, () => SessionBus.Publish(new ToggleBlockErrorDialogEvent()));
                    if (CanImpersonate())
                    {
                        BuildItem(items, 4, L["Impersonate.ImpersonateRole"].Value, () => SessionBus.Publish(new ToggleImpersonateRoleDialogEvent()));
                    }
                    if (CyraNexStaticInfo.ServerSettings.ShowTermsOfService)
                    {
                        BuildItem(items, 5, L["Nav.TermsOfService"].Value, () => SessionBus.Publish(new ToggleTermsOfServiceDialogEvent()));
                    }
                }
                BuildItem(items, 6, $"{L["Nav.About"].Value} {CyraNexStaticInfo.ServerSettings.ProductDisplayName}", () => { ShowTenantInformationDialog = true; });

                // Sign-out goes to the server's route, and only local sign-in has one.
                if (CyraNexStaticInfo.AuthenticationMethod == AuthenticationType.Identity)
                {
                    items.OpenComponent<ValdetorDropdownItem>(7);
                    items.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<NavLink>(9);
                        item.AddComponentParameter(10, "class", MenuItemClass);
                        item.AddComponentParameter(11, "href", "Account/Signout");
                        item.AddAttribute(12, "ChildContent", (RenderFragment)(link => link.AddContent(13, L["Nav.SignOut"].Value)));
                        item.CloseComponent();
                    }));
                    items.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        private void BuildItem(RenderTreeBuilder builder, int sequence, string text, Action onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ValdetorDropdownItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(0, "div");
                item.AddAttribute(1, "class", MenuItemClass);
                item.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                item.AddContent(3, text);
                item.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
