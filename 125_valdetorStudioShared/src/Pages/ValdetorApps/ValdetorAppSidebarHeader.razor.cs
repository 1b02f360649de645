/*
 * Shows the app logo in the sidebar header and decides which URL goes into the shared application
 * state. OnInitialized subscribes to the state's colour-refresh event and to TenantLoadedEvent on
 * the session bus, then loads the logo once before the first render. Both events run
 * RefreshHeader, which repeats the lookup and re-renders through InvokeAsync. Dispose removes the
 * event handler and unsubscribes every stored bus subscription id.
 */
using valdetor.DatabaseRepository;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Services.Impersonation;
using valdetor.Shared.Events;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService;
using valdetor.Studio.CoPilot;

namespace valdetor.Studio.Shared.Pages.ValdetorApps;

public class ValdetorAppSidebarHeader : ComponentBase, IDisposable
{
    [CascadingParameter] 
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required ISessionBus SessionBus { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required ServerSettingsHelper ServerSettingsHelper { get; set; }

    /// <summary>
    /// Holds the ids returned by SessionBus.Subscribe so Dispose can unsubscribe each one.
    /// </summary>
    public List<Guid> SubscriptionIds { get; private set; } = new List<Guid>();

    /// <inheritdoc/>
    public void Dispose()
    {
        if ( ApplicationState != null )
            ApplicationState.OnRefreshApplicationColors -= RefreshHeader;

        SubscriptionIds?.ForEach( id =>
        {
            SessionBus.Unsubscribe( id );
        } );
    }

	protected override void OnInitialized()
	{
        ApplicationState.OnRefreshApplicationColors += RefreshHeader;

        // Replaces the list with one subscription; any earlier ids in the list would not be
        // unsubscribed.
        SubscriptionIds = new List<Guid>
        {
            this.SessionBus.Subscribe<TenantLoadedEvent>( async x =>
            {
                await RefreshHeader();
            } )
        };
        // Runs synchronously during initialization, so the first render already has a logo URL.
        LoadLogo();
	}

    /// <summary>
    /// Precedence: a non-blank app logo setting, then a non-blank tenant logo, then the existing
    /// URL. Example: an empty app setting and a tenant logo "t.png" set the URL to t.png.
    /// </summary>
    private void LoadLogo()
    {
        if ( this.ApplicationState.CurrentApp != null )
        {
            var appLogo = this.DbService.Database.AppSettings.GetSettingValueAsString( this.ApplicationState.CurrentApp.AppId, AppSettingsKey.AppLogo, "" );
            if ( !String.IsNullOrWhiteSpace( appLogo ) )
            {
                this.ApplicationState.AppLogoUrl = appLogo;
                return; 
            }
        }

        if ( ApplicationState.HasTenant() )
        {
            var logoUrl = ServerSettingsHelper.GetTenantLogo( ApplicationState.GetCurrentTenantName() );

            if ( !String.IsNullOrWhiteSpace( logoUrl ) )
            {
                this.ApplicationState.AppLogoUrl = logoUrl;
                return;
            }
        }
        // The default is used only when no URL is present yet, so a URL chosen earlier stays in
        // place when both sources are later blank.
        if ( String.IsNullOrWhiteSpace( ApplicationState.AppLogoUrl ) )
            this.ApplicationState.AppLogoUrl = this.ApplicationState.DefaultAppLogoUrl;
    }

    private async Task RefreshHeader()
    {
        LoadLogo();
        await Task.Delay( 1 );
        // InvokeAsync moves the re-render onto the renderer's context, because the bus and state
        // events may fire outside it.
        await InvokeAsync( StateHasChanged );
    }

    protected override void BuildRenderTree( RenderTreeBuilder builder )
    {
        builder.OpenElement( 0, "div" );
        builder.AddAttribute( 1, "class", "tw-flex tw-h-16 tw-overflow-hidden tw-px-4 tw-py-3 tw-items-center" );
        builder.OpenElement( 2, "img" );
        builder.AddAttribute( 3, "class", "tw-h-full tw-w-full tw-object-contain" );
        builder.AddAttribute( 4, "src", ApplicationState.AppLogoUrl );
        builder.AddAttribute( 5, "alt", "App Logo" );
        builder.CloseElement();
        builder.CloseElement();
    }
}
