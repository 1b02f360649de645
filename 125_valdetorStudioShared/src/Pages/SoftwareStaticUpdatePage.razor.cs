/*
 * Shows a full-screen progress screen while an update installer is launched, and sends the browser
 * back to the site's base address a few seconds later. Initialisation does the work once per
 * instance: it hides the disconnect indicator, picks the version to display, and starts the
 * installer only when its configured path names an existing file. If the path is blank or the file
 * is missing, the page switches to an error state instead. Rendering then reads Error to choose
 * between version details with a loading spinner and a generic error with a link home.
 */
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Installer;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components.Status;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages;


[Authorize]
[Layout(typeof(BlankLayout))]
[Route("/updater")]
public class SoftwareStaticUpdatePage : ComponentBase
{
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
    /// <summary>
    /// Filled from the query string, e.g. /updater?CurrentVersion=a&amp;NewVersion=b; a missing
    /// value stays null and renders as empty text.
    /// </summary>
    [SupplyParameterFromQuery] public string? CurrentVersion { get; set; }
    [SupplyParameterFromQuery] public string? NewVersion { get; set; }
    /// <summary>
    /// When present and not blank, it replaces NewVersion for display. It is passed to the
    /// installer as-is, so the installer can receive null or blank.
    /// </summary>
    [SupplyParameterFromQuery] public string? TargetVersion { get; set; }

    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
    [Inject] public required NavigationManager Navigator { get; set; }

    /// <summary>
    /// Set only in OnInitialized and read in BuildRenderTree to pick the success or error branches;
    /// nothing sets it back to false.
    /// </summary>
    public bool Error { get; private set; } = false;

    protected override void OnInitialized()

    {
        CurrentProgressMessage = L["Upgrade.UpdateInProgress"];
        // The flag is set on the cascaded shared state rather than on this page, so it stays set
        // for anything else that reads that state.
        ApplicationState.HideDisconnect = true;
        // Captured for the refresh meta tag, which needs an absolute target; BaseUri ends with a
        // slash, so the page is sent to the site root.
        SiteBaseURL = Navigator.BaseUri;
        if (!string.IsNullOrWhiteSpace(TargetVersion))
        {
            NewVersion = TargetVersion;
        }
        // A blank path short-circuits before File.Exists. A path that is set but absent on disk
        // also leads to the error branch instead of an installer call.
        if (!string.IsNullOrWhiteSpace(CyraNexStaticInfo.UpdateInstallerPath) && File.Exists(CyraNexStaticInfo.UpdateInstallerPath))
        {
            InstallerRunHelper.MS_StartUpdate(CyraNexStaticInfo.UpdateInstallerPath, TargetVersion);
        }
        else
        {
            Error = true;
            // Overwrites the in-progress text set at the start, so the large heading shows the
            // error text.
            CurrentProgressMessage= L["Common.Error"];
        }
    }

    public string? CurrentProgressMessage { get; set; }

    public string? SiteBaseURL { get; private set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each fragment runs on its own builder, so its sequence numbers (2 here, 6–8 below) do
        // not clash with the outer ones.
        RenderFragment titleContent = title => title.AddContent(2, L["Upgrade.PageTitle"].Value);
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", titleContent);
        builder.CloseComponent();

        // Send the browser back to the site once the update has had time to restart it
        RenderFragment headContent = head =>
        {
            head.OpenElement(6, "meta");
            head.AddAttribute(7, "http-equiv", "Refresh");
            // "5; url=" followed by the base URI tells the browser to wait five seconds and then
            // load that address. The tag is emitted in both the success and error states.
            head.AddAttribute(8, "content", "5; url=" + SiteBaseURL);
            head.CloseElement();
        };
        builder.OpenComponent<HeadContent>(4);
        builder.AddAttribute(5, "ChildContent", headContent);
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-h-screen tw-w-screen tw-overflow-hidden tw-flex tw-flex-col tw-space-y-8 tw-items-center tw-justify-center tw-bg-sitebackground");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tw-h-10 tw-flex tw-items-center tw-justify-center");
        builder.OpenElement(14, "img");
        builder.AddAttribute(15, "class", "tw-h-full tw-object-contain");
        builder.AddAttribute(16, "src", ApplicationState?.LogoUrl);
        // Alt text is the configured product display name followed by " Logo".
        builder.AddAttribute(17, "alt", CyraNexStaticInfo.ServerSettings.ProductDisplayName + " Logo");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "tw-bg-gradient-to-t tw-shadow-lg tw-from-primary/20 tw-to-primary/90 tw-text-white tw-rounded-2xl  tw-flex tw-flex-col tw-space-y-2 tw-p-12 tw-items-center tw-justify-center");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "tw-font-bold tw-text-4xl tw-text-center tw-pb-12");
        builder.AddContent(23, CurrentProgressMessage);
        builder.CloseElement();
        // Success shows the new version, then the current one, each as a localized label, ": " and
        // the query value.
        if (!Error)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-font-medium tw-text-lg");
            builder.AddContent(26, L["Upgrade.NewVersion"].Value);
            builder.AddContent(27, ": ");
            builder.AddContent(28, NewVersion);
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-font-medium tw-text-lg");
            builder.AddContent(32, L["Upgrade.CurrentVersion"].Value);
            builder.AddContent(33, ": ");
            builder.AddContent(34, CurrentVersion);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-font-medium tw-text-lg");
            builder.AddContent(37, L["Error.GenericError"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "tw-flex tw-items-center tw-flex-col tw-space-y-4 tw-justify-center");
        if (!Error)
        {
            builder.OpenElement(41, "div");
            builder.OpenComponent<SuperLoadingComponent>(42);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // In the error state the spinner is replaced by a NavLink to the root, so the user can
            // leave before the five-second refresh.
            RenderFragment homeLinkContent = link => link.AddContent(46, L["Error.GoHome"].Value);
            builder.OpenComponent<NavLink>(43);
            builder.AddComponentParameter(44, "href", "/");
            builder.AddAttribute(45, "ChildContent", homeLinkContent);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
