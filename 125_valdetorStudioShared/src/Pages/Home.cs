/*
 * Renders the authenticated landing page at the root route: a localized welcome heading with the
 * product display name, an optional subtitle, and a spinner with loading text while no project is
 * selected. On initialization it subscribes to header-update events on the session bus and keeps
 * the returned id so Dispose can unsubscribe. Each event re-renders the page, so the loading block
 * disappears once the cascaded application state has a current project. When a current tenant is
 * already set, initialization also requires the user's tenant list to be present.
 */
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Serilog;

namespace valdetor.Studio.Shared.Pages;

[Authorize(Policy = "LoggedInPolicy")]
[Route("/")]
public class Home : ComponentBase, IDisposable
{
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject] public NavigationManager Navigator { get; set; }

    [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }

    [Inject] public ISessionBus SessionBus { get; set; }

    /// <summary>
    /// Holds the bus subscription id, which is set only when SessionBus was injected; it stays null
    /// otherwise, and Dispose then does nothing.
    /// </summary>
    public Guid? SubscriptionId { get; private set; }

    #region initialization

    protected override void OnInitialized()
    {
        // The handler only re-renders and ignores the event payload, so any header update
        // refreshes the whole page.
        SubscriptionId = SessionBus?.Subscribe<UpdateValdetorHeaderEvent>(async (x) => await UpdateHeader(x));

        // Validation runs only once a tenant is selected; before that a missing tenant list is
        // accepted.
        if (ApplicationState?.ApplicationStateContainer?.CurrentTenant != null)
        {
           

            Log.Information("Home.OnInitializedAsync");

            if (ApplicationState == null)
            {
                Log.Error("ApplicationState is null");
                throw new ArgumentNullException(nameof(ApplicationState));
            }

            if (ApplicationState?.ApplicationStateContainer == null)
            {
                Log.Error("ApplicationState.ApplicationStateContainer is null");
                throw new ArgumentNullException(nameof(ApplicationState.ApplicationStateContainer));
            }

            // A selected tenant with no tenant list is treated as a broken state and stops
            // initialization with an ArgumentNullException.
            if (ApplicationState?.ApplicationStateContainer?.UserTenants == null)
            {
                Log.Error("ApplicationState.ApplicationStateContainer.UserTenants is null");
                throw new ArgumentNullException(nameof(ApplicationState.ApplicationStateContainer.UserTenants));
            }
        }
    }

    /// <summary>
    /// Bus callbacks may arrive off the renderer's context, so InvokeAsync moves StateHasChanged
    /// onto the component's dispatcher.
    /// </summary>
    private async Task UpdateHeader(UpdateValdetorHeaderEvent x)
    {
        // Yields briefly before requesting the re-render, so the render does not run inline inside
        // the bus callback.
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        if (SubscriptionId.HasValue)
            SessionBus?.Unsubscribe(SubscriptionId.Value);
    }

    #endregion

    #region html

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Typed as the non-generic IStringLocalizer so the indexer results can be cast to string
        // or passed to string.Format directly.
        IStringLocalizer localizer = L;

        // The sequence numbers are fixed constants per source position; the renderer diffs on
        // them, so they must not depend on runtime values.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-4 tw-items-center tw-justify-center tw-font-Poppins");

        __builder.OpenElement(2, "h1");
        __builder.AddAttribute(3, "class", "tw-text-5xl tw-font-black tw-text-secondary");
        // The localized text is a format string whose {0} placeholder receives the product display
        // name.
        __builder.AddContent(4, string.Format(localizer["Home.WelcomeTo"], CyraNexStaticInfo.ServerSettings.ProductDisplayName));
        __builder.CloseElement();

        if (CyraNexStaticInfo.IsValdetorSass)
        {
            __builder.OpenElement(5, "h4");
            __builder.AddAttribute(6, "class", "tw-text-primary tw-font-bold");
            __builder.AddContent(7, (string)localizer["Home.ProcessMiningSimplified"]);
            __builder.CloseElement();
        }

        // Shown while no project is selected; it is removed on a later render triggered by an
        // UpdateValdetorHeaderEvent.
        if (ApplicationState?.ApplicationStateContainer?.CurrentProject == null)
        {
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "tw-py-16 tw-w-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-3 tw-justify-center");

            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-3 tw-font-Roboto");
            __builder.AddMarkupContent(12, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-text-primary tw-h-12 tw-w-12 tw-animate-spin\" viewBox=\"0 0 24 24\"><path d=\"M13.75 22c0 .966-.783 1.75-1.75 1.75s-1.75-.784-1.75-1.75.783-1.75 1.75-1.75 1.75.784 1.75 1.75zm-1.75-22c-1.104 0-2 .896-2 2s.896 2 2 2 2-.896 2-2-.896-2-2-2zm10 10.75c.689 0 1.249.561 1.249 1.25 0 .69-.56 1.25-1.249 1.25-.69 0-1.249-.559-1.249-1.25 0-.689.559-1.25 1.249-1.25zm-22 1.25c0 1.105.896 2 2 2s2-.895 2-2c0-1.104-.896-2-2-2s-2 .896-2 2zm19-8c.551 0 1 .449 1 1 0 .553-.449 1.002-1 1-.551 0-1-.447-1-.998 0-.553.449-1.002 1-1.002zm0 13.5c.828 0 1.5.672 1.5 1.5s-.672 1.501-1.502 1.5c-.826 0-1.498-.671-1.498-1.499 0-.829.672-1.501 1.5-1.501zm-14-14.5c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2zm0 14c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2z\"></path></svg>\r\n                ");

            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-5");

            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "tw-font-Poppins tw-font-semibold tw-text-lg tw-text-primary");
            __builder.AddContent(17, (string)localizer["Home.LoadingProjects"]);
            __builder.CloseElement();

            __builder.AddMarkupContent(18, "\r\n                    ");

            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "tw-font-Poppins tw-font-semibold tw-text-md tw-text-secondary tw-text-center");
            __builder.AddContent(21, (string)localizer["Home.GettingReady"]);
            __builder.CloseElement();

            // These three closes end the text column, the spinner container and the loading
            // wrapper, in that order.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Closes the root div opened first, so the tree stays balanced whether or not either
        // optional block was emitted.
        __builder.CloseElement();
    }

    #endregion
}
