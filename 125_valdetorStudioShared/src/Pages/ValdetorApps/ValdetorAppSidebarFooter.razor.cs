/*
 * Renders a sidebar footer as a dropdown whose toggle shows the current user's display name and
 * whose menu holds theme settings, back-to-apps, sign-out and about entries. The theme and
 * back-to-apps entries depend on two flags that start false and are set only once, in
 * OnAfterRender on the first render, from the user's original role and app permissions, followed
 * by a forced re-render. BuildRenderTree builds the dropdown from nested render fragments (toggle,
 * item container, menu items), and each entry is built by either BuildClickableItem or
 * BuildSignOutItem. The about entry sets a flag that makes BuildRenderTree add an info dialog next
 * to the dropdown, and the dialog's close callback clears that flag again.
 */
namespace valdetor.Studio.Shared.Pages.ValdetorApps;

using DatabaseRepository;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.CoPilot;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Types;
using Services;


public class ValdetorAppSidebarFooter : ComponentBase
{
    /// <summary>
    /// Shared by the clickable rows and the sign-out link, so every menu row has the same layout
    /// and hover style.
    /// </summary>
    private const string MenuItemClass = "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-group hover:tw-text-headertext-hover";

    private const string MenuItemTextClass = "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold";

    private const string ItemsContainerClass = "tw-absolute tw-bg-background tw-w-max tw-rounded-lg tw-shadow-lg tw-z-20 tw-font-Poppins tw-text-xs tw-text-headertext tw-overflow-hidden";

    private const string UserIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-w-6 tw-h-6 tw-shrink-0\" viewBox=\"0 0 24 24\"><path d=\"M12 0c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm0 22c-3.123 0-5.914-1.441-7.749-3.69.259-.588.783-.995 1.867-1.246 2.244-.518 4.459-.981 3.393-2.945-3.155-5.82-.899-9.119 2.489-9.119 3.322 0 5.634 3.177 2.489 9.119-1.035 1.952 1.1 2.416 3.393 2.945 1.082.25 1.61.655 1.871 1.241-1.836 2.253-4.628 3.695-7.753 3.695z\"></path></svg>";

    private const string OpenMenuIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-6 tw-h-6 tw-text-white tw-cursor-pointer\"><title>Open Menu</title><path fill-rule=\"evenodd\" d=\"M8.22 5.22a.75.75 0 0 1 1.06 0l4.25 4.25a.75.75 0 0 1 0 1.06l-4.25 4.25a.75.75 0 0 1-1.06-1.06L11.94 10 8.22 6.28a.75.75 0 0 1 0-1.06Z\" clip-rule=\"evenodd\"></path></svg>";

    private const string ThemeIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4\"><path d=\"M8.997 13.985c.01 1.104-.88 2.008-1.986 2.015-1.105.009-2.005-.88-2.011-1.984-.01-1.105.879-2.005 1.982-2.016 1.106-.007 2.009.883 2.015 1.985zm-.978-3.986c-1.104.008-2.008-.88-2.015-1.987-.009-1.103.877-2.004 1.984-2.011 1.102-.01 2.008.877 2.012 1.982.012 1.107-.88 2.006-1.981 2.016zm7.981-4.014c.004 1.102-.881 2.008-1.985 2.015-1.106.01-2.008-.879-2.015-1.983-.011-1.106.878-2.006 1.985-2.015 1.101-.006 2.005.881 2.015 1.983zm-12 15.847c4.587.38 2.944-4.492 7.188-4.537l1.838 1.534c.458 5.537-6.315 6.772-9.026 3.003zm14.065-7.115c1.427-2.239 5.846-9.748 5.846-9.748.353-.623-.429-1.273-.975-.813 0 0-6.572 5.714-8.511 7.525-1.532 1.432-1.539 2.086-2.035 4.447l1.68 1.4c2.227-.915 2.868-1.04 3.995-2.811zm-12.622 4.806c-2.084-1.82-3.42-4.479-3.443-7.447-.044-5.51 4.406-10.03 9.92-10.075 3.838-.021 6.479 1.905 6.496 3.447l1.663-1.456c-1.01-2.223-4.182-4.045-8.176-3.992-6.623.055-11.955 5.466-11.903 12.092.023 2.912 1.083 5.57 2.823 7.635.958.492 2.123.329 2.62-.204zm12.797-1.906c1.059 1.97-1.351 3.37-3.545 3.992-.304.912-.803 1.721-1.374 2.311 5.255-.591 9.061-4.304 6.266-7.889-.459.685-.897 1.197-1.347 1.586z\"></path></svg>";

    private const string BackIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M9 15 3 9m0 0 6-6M3 9h12a6 6 0 0 1 0 12h-3\"></path></svg>";

    private const string SignOutIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M16 9v-4l8 7-8 7v-4h-8v-6h8zm-16-7v20h14v-2h-12v-16h12v-2h-14z\"></path></svg>";

    private const string InfoIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M2.25 12c0-5.385 4.365-9.75 9.75-9.75s9.75 4.365 9.75 9.75-4.365 9.75-9.75 9.75S2.25 17.385 2.25 12Zm8.706-1.442c1.146-.573 2.437.463 2.126 1.706l-.709 2.836.042-.02a.75.75 0 0 1 .67 1.34l-.04.022c-1.147.573-2.438-.463-2.127-1.706l.71-2.836-.042.02a.75.75 0 1 1-.671-1.34l.041-.022ZM12 9a.75.75 0 1 0 0-1.5.75.75 0 0 0 0 1.5Z\" clip-rule=\"evenodd\"></path></svg>";

    [CascadingParameter] 
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required valdetor.Shared.Services.MessageService MessageService { get; set; }

    [Inject]
    public required NavigationManager Navigator { get; set; }

    public ValdetorDropdown MainDropdown { get; set; }

    /// <summary>
    /// Set by the about entry and cleared by the dialog's OnClose callback; while true,
    /// BuildRenderTree appends the info dialog.
    /// </summary>
    public bool ShowTenantInformationDialog { get; private set; } = false;

    /// <summary>
    /// True for any original role other than User; it controls whether the theme settings entry is
    /// rendered.
    /// </summary>
    public bool ShowAdvancedSettings { get; private set; } = false;

    /// <summary>
    /// True only when the user has permissions for more than one app; it controls the back-to-apps
    /// entry.
    /// </summary>
    public bool ShowBackToIndex { get; private set; } = false;

    /// <summary>
    /// Called after the component is rendered. The user access rights are checked only after the first render.
    /// </summary>
    /// <param name="firstRender">Indicates if the component has been rendered for the first time.</param>
    protected override void OnAfterRender( bool firstRender )
    {
        // Runs once, so a role or permission change during this component's lifetime is not picked
        // up; until then both flags are false and the menu renders without those two entries.
        if ( firstRender )
        {
            try
            {
                var originalUserRole = ApplicationState.GetUserOriginalRole();
                // The original role is used here, not any other role held in the application
                // state.
                ShowAdvancedSettings = !originalUserRole.IsCurrentRole( Roles.ValdetorRole.User );
                var appPermissions = DbService.Database.AppPermissions.GetUserPermissions( ApplicationState.GetCurrentUserId() );
                // A null array or a single entry hides the entry: with 2 permission entries the
                // flag is true, with 1 or 0 it stays false.
                ShowBackToIndex = appPermissions != null && appPermissions.Length > 1;
                // Changes made in OnAfterRender do not trigger a render by themselves; the render
                // started here calls this method again with firstRender false, so there is no
                // loop.
                StateHasChanged();
            }
            catch ( Exception ex )
            {
                // Any failure in the role or permission lookup is shown to the user. A flag
                // assigned before the failure keeps its value, but StateHasChanged is skipped, so
                // it only shows on a later render.
                MessageService.ShowError( ex );
            }

        }
    }

    private async Task HandleShowTenantInfoDialog()
    {
        this.ShowTenantInformationDialog = true;
        // MainDropdown stays null until the reference capture runs after the first render. The
        // dialog flag is set first, so the dialog still opens when there is no dropdown to notify.
        if ( this.MainDropdown != null )
            await this.MainDropdown.HandleSelect();
    }

    private async Task HandleShowAppThemeEditor()
    {
        await this.ApplicationState.TriggerAppThemeFlyout();
    }

    private void NavigateToAppsIndex()
    {
        // The relative path is resolved against the app's base URI, with no forced full page load
        // and no replacement of the current history entry.
        this.Navigator.NavigateTo( "applications", false, false );
    }

    protected override void BuildRenderTree( RenderTreeBuilder builder )
    {
        // Sequence numbers are fixed literals so the renderer can match frames between renders;
        // each nested fragment has its own builder and numbers its frames again from 0.
        builder.OpenElement( 0, "div" );
        builder.AddAttribute( 1, "class", "tw-flex tw-w-full tw-px-4 tw-py-2 tw-items-center tw-justify-between" );
        builder.OpenComponent<ValdetorDropdown>( 2 );
        builder.AddComponentParameter( 3, "AutoElevate", (bool?)true );
        builder.AddComponentParameter( 4, "Positioning", "w-full tw-relative" );
        builder.AddComponentParameter( 5, "HorizontalAnchor", DropdownHorizontalAnchor.Right );
        builder.AddComponentParameter( 6, "VerticalAnchor", DropdownVerticalAnchor.Bottom );
        // The toggle and menu are passed as RenderFragment delegates, so the dropdown decides when
        // to invoke them and they read the current flag values each time.
        builder.AddAttribute( 7, "DropdownToggleTemplate", (RenderFragment)BuildDropdownToggle );
        builder.AddAttribute( 8, "ChildContent", (RenderFragment)BuildDropdownItems );
        // Stores the rendered dropdown instance for HandleShowTenantInfoDialog; it is assigned
        // after rendering, not while the tree is built.
        builder.AddComponentReferenceCapture( 9, value => MainDropdown = (ValdetorDropdown)value );
        builder.CloseComponent();
        builder.CloseElement();

        // The dialog sits outside the wrapper div and uses sequence numbers 10 and 11, after the
        // dropdown's range.
        if ( ShowTenantInformationDialog )
        {
            builder.OpenComponent<CyraNexInfoDialog>( 10 );
            // The callback is created with this component as receiver, so after it clears the flag
            // the component re-renders and the dialog is removed.
            builder.AddComponentParameter( 11, "OnClose", EventCallback.Factory.Create( this, () => { ShowTenantInformationDialog = false; } ) );
            builder.CloseComponent();
        }
    }

    private void BuildDropdownToggle( RenderTreeBuilder builder )
    {
        builder.OpenElement( 0, "div" );
        builder.AddAttribute( 1, "class", "tw-flex tw-w-full tw-h-full tw-items-center tw-cursor-pointer tw-space-x-3 tw-p-2 tw-overflow-hidden" );
        builder.AddMarkupContent( 2, UserIcon );
        builder.OpenElement( 3, "div" );
        builder.AddAttribute( 4, "class", "tw-flex tw-flex-1 tw-space-x-3 tw-items-center tw-truncate tw-overflow-hidden" );
        builder.OpenElement( 5, "div" );
        builder.AddAttribute( 6, "class", "tw-text-base tw-font-medium tw-flex-1 tw-truncate" );
        // The null-conditional chain renders empty text instead of throwing when the state
        // container or the current user is missing.
        builder.AddContent( 7, ApplicationState.ApplicationStateContainer?.CurrentUser?.DisplayName );
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent( 8, OpenMenuIcon );
        builder.CloseElement();
    }

    private void BuildDropdownItems( RenderTreeBuilder builder )
    {
        builder.OpenComponent<ValdetorDropdownItemsContainer>( 0 );
        builder.AddComponentParameter( 1, "class", ItemsContainerClass );
        builder.AddAttribute( 2, "ChildContent", (RenderFragment)BuildMenuItems );
        builder.CloseComponent();
    }

    /// <summary>
    /// Entries always appear in this order: theme, back-to-apps, sign-out, about. Each conditional
    /// block has its own sequence pair (0-1, 2-3, 4-5, 6-7), so adding or removing one entry leaves
    /// the others' frames matched.
    /// </summary>
    private void BuildMenuItems( RenderTreeBuilder builder )
    {
        if ( ShowAdvancedSettings )
        {
            builder.OpenComponent<ValdetorDropdownItem>( 0 );
            builder.AddAttribute( 1, "ChildContent", (RenderFragment)( item => BuildClickableItem( item,
                EventCallback.Factory.Create<MouseEventArgs>( this, HandleShowAppThemeEditor ),
                ThemeIcon,
                L["App.ThemeSettings"].Value ) ) );
            builder.CloseComponent();
        }

        if ( ShowBackToIndex )
        {
            builder.OpenComponent<ValdetorDropdownItem>( 2 );
            builder.AddAttribute( 3, "ChildContent", (RenderFragment)( item => BuildClickableItem( item,
                EventCallback.Factory.Create<MouseEventArgs>( this, NavigateToAppsIndex ),
                BackIcon,
                L["App.GoToApps"].Value ) ) );
            builder.CloseComponent();
        }

        // Sign-out is shown only for Identity authentication and is rendered as a link to the
        // sign-out path instead of a click handler.
        if ( CyraNexStaticInfo.AuthenticationMethod == AuthenticationType.Identity )
        {
            builder.OpenComponent<ValdetorDropdownItem>( 4 );
            builder.AddAttribute( 5, "ChildContent", (RenderFragment)BuildSignOutItem );
            builder.CloseComponent();
        }

        // The about entry is always rendered; its label joins the localized "Nav.About" text and
        // the product display name with one space.
        builder.OpenComponent<ValdetorDropdownItem>( 6 );
        builder.AddAttribute( 7, "ChildContent", (RenderFragment)( item => BuildClickableItem( item,
            EventCallback.Factory.Create<MouseEventArgs>( this, HandleShowTenantInfoDialog ),
            InfoIcon,
            $"{L["Nav.About"].Value} {CyraNexStaticInfo.ServerSettings.ProductDisplayName}" ) ) );
        builder.CloseComponent();
    }

    private void BuildSignOutItem( RenderTreeBuilder builder )
    {
        builder.OpenComponent<NavLink>( 0 );
        builder.AddComponentParameter( 1, "class", MenuItemClass );
        builder.AddComponentParameter( 2, "href", "Account/Signout" );
        // This nested fragment numbers its frames 4 to 7 inside its own builder, separate from the
        // outer frames 0 to 3.
        builder.AddAttribute( 3, "ChildContent", (RenderFragment)( link =>
        {
            link.AddMarkupContent( 4, SignOutIcon );
            link.OpenElement( 5, "div" );
            link.AddAttribute( 6, "class", MenuItemTextClass );
            link.AddContent( 7, L["Nav.SignOut"].Value );
            link.CloseElement();
        } ) );
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it uses only the style constants and its parameters; every clickable row has
    /// the same structure and differs only in callback, icon and text.
    /// </summary>
    private static void BuildClickableItem( RenderTreeBuilder builder, EventCallback<MouseEventArgs> onClick, string icon, string text )
    {
        builder.OpenElement( 0, "div" );
        builder.AddAttribute( 1, "onclick", onClick );
        builder.AddAttribute( 2, "class", MenuItemClass );
        // The icon is inserted as raw markup, while the label below goes in as text content and is
        // encoded by the renderer.
        builder.AddMarkupContent( 3, icon );
        builder.OpenElement( 4, "div" );
        builder.AddAttribute( 5, "class", MenuItemTextClass );
        builder.AddContent( 6, text );
        builder.CloseElement();
        builder.CloseElement();
    }
}
