/*
 * Renders a full-screen startup screen with two areas. The left column holds the application logo,
 * a localized starting message and the SuperLoadingComponent. The right panel holds a localized
 * heading, a tagline and a static product image. The logo URL is read once from the server
 * settings helper on initialization and reused by every later render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Components;

public class LoadingLayoutComponent : ComponentBase
{
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public required ServerSettingsHelper ServerSettingsHelper { get; set; }

    public string? LogoUrl { get; private set; }

    protected override void OnInitialized()
    {
        // Read only here, so a changed setting appears only in a newly initialized instance.
        LogoUrl = ServerSettingsHelper.GetApplicationLogo();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each builder call has a fixed sequence number that the renderer uses to match frames
        // between renders. A newly added element needs numbers that don't collide with 0 to 24.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-h-full tw-w-full tw-min-h-screen tw-flex tw-p-6 tw-space-x-6 tw-font-Poppins tw-text-headertext");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex-1 tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-6");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-h-16 tw-flex tw-items-center tw-justify-center tw-mb-8");
        builder.OpenElement(6, "img");
        builder.AddAttribute(7, "class", "tw-h-full tw-object-contain");
        // A null LogoUrl drops the src attribute, because the renderer omits null string
        // attributes on elements.
        builder.AddAttribute(8, "src", LogoUrl);
        builder.AddAttribute(9, "alt", "Logo");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-font-medium tw-text-center");
        // A localizer lookup for a missing key returns the key name itself, so a missing entry
        // shows the key instead of throwing.
        builder.AddContent(12, L["Loading.ApplicationStarting"].Value);
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "tw-mx-auto tw-w-full tw-flex tw-items-center tw-justify-center");
        builder.OpenComponent<SuperLoadingComponent>(15);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(16, "div");
        // tw-hidden combined with lg:tw-flex hides the promotional panel below the large
        // breakpoint, so narrow screens show only the left column.
        builder.AddAttribute(17, "class", "tw-hidden lg:tw-flex tw-bg-gradient-to-r tw-from-primary/20 tw-to-primary/90 tw-rounded-2xl tw-w-2/3 tw-flex-col tw-items-center tw-justify-center tw-space-y-6 tw-px-6");

        builder.OpenElement(18, "h1");
        builder.AddAttribute(19, "class", "tw-text-white tw-font-bold tw-text-5xl tw-text-center");
        builder.AddContent(20, L["Loading.MapAnalyzeOptimize"].Value);
        builder.CloseElement();

        builder.OpenElement(21, "p");
        builder.AddAttribute(22, "class", "tw-text-white tw-font-medium tw-w-3/5 tw-text-center");
        builder.AddContent(23, L["Loading.MarketingTagline"].Value);
        builder.CloseElement();

        // Raw markup is emitted as a single frame and never diffed in detail, which fits content
        // that never depends on state.
        builder.AddMarkupContent(24, "<div class=\"tw-w-3/5 tw-flex tw-items-center tw-justify-center tw-pt-8\"><img class=\"tw-w-full tw-object-contain\" src=\"_content/valdetor.Studio.Shared/images/product/valdetor-chat-ui.png\" alt=\"cyraNex product image\"></div>");

        builder.CloseElement();

        builder.CloseElement();
    }
}
