/*
 * Renders a full-screen modal progress dialog driven entirely by parameters that the parent sets
 * on each render. Nothing is drawn while IsVisible is false. When visible, the dialog shows the
 * logo, then either a step counter with an overall bar or a fixed 0% placeholder. An optional
 * detail panel with its own bar follows, and an elapsed-time note appears after ten seconds. Only
 * the logo URL comes from server settings, read once on initialization.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components;

public class LoadingModal : ComponentBase, IDisposable
{
    [Parameter]
    public bool IsVisible { get; set; }

    [Parameter]
    public int StepNumber { get; set; }

    [Parameter]
    public int TotalSteps { get; set; }

    [Parameter]
    public string? CurrentOperation { get; set; }

    [Parameter]
    public int PercentComplete { get; set; }

    [Parameter]
    public string? DetailDescription { get; set; }

    [Parameter]
    public string? DetailItemCount { get; set; }

    /// <summary>
    /// -1 means no detail bar. Any value of zero or more draws one, so 0 shows an empty bar rather
    /// than none.
    /// </summary>
    [Parameter]
    public int DetailPercent { get; set; } = -1;

    [Parameter]
    public int ElapsedSeconds { get; set; }

    [Inject]
    public required ServerSettingsHelper ServerSettingsHelper { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    private string LogoUrl { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        LogoUrl = ServerSettingsHelper.GetApplicationLogo();
        base.OnInitialized();
    }

    public void Dispose()
    {
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before adding any frame leaves an empty render tree, which removes the whole
        // overlay until IsVisible becomes true again.
        if (!IsVisible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-bg-black/60 tw-z-50 tw-flex tw-items-center tw-justify-center tw-font-Poppins");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        // Both branches below give their title div the id loading-modal-title, so the dialog
        // always has a label while visible.
        builder.AddAttribute(4, "aria-labelledby", "loading-modal-title");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-bg-background tw-rounded-2xl tw-shadow-2xl tw-p-12 tw-w-[90vw] tw-max-w-[1200px] tw-min-h-[700px] tw-max-h-[85vh] tw-flex tw-flex-col tw-justify-center");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "tw-h-20 tw-flex tw-items-center tw-justify-center tw-mb-12");
        builder.OpenElement(9, "img");
        builder.AddAttribute(10, "class", "tw-h-full tw-object-contain");
        builder.AddAttribute(11, "src", LogoUrl);
        builder.AddAttribute(12, "alt", "valdetor Logo");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "tw-w-full tw-space-y-4 tw-h-[180px] tw-flex tw-flex-col tw-justify-center tw-mb-8");
        // Both counters must be positive. For example, StepNumber 2 with TotalSteps 0 falls back
        // to the placeholder branch. Sequence numbers 15 to 35 here and 36 to 44 in the else
        // branch stay distinct, so the diff can tell the branches apart.
        if (StepNumber > 0 && TotalSteps > 0)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "id", "loading-modal-title");
            builder.AddAttribute(17, "class", "tw-text-center tw-font-semibold tw-text-2xl tw-text-headertext");
            // StepNumber fills placeholder {0} and TotalSteps fills {1} of the localized text. For
            // example, 2 and 5 give step two of five.
            builder.AddContent(18, string.Format(L["Loading.StepOfTotal"].Value, StepNumber, TotalSteps));
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-text-center tw-font-medium tw-text-lg tw-text-headertext/70");
            builder.AddContent(21, CurrentOperation);
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-w-full tw-bg-headertext/10 tw-rounded-full tw-h-2.5");
            builder.AddAttribute(24, "role", "progressbar");
            // PercentComplete is used as given for aria-valuenow, the bar width and the label, so
            // the caller keeps it within the declared 0 to 100 range.
            builder.AddAttribute(25, "aria-valuenow", PercentComplete);
            builder.AddAttribute(26, "aria-valuemin", "0");
            builder.AddAttribute(27, "aria-valuemax", "100");
            builder.AddAttribute(28, "aria-label", "Overall progress");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tw-bg-primary tw-h-2.5 tw-rounded-full tw-transition-all tw-duration-300");
            // A value of 40 yields 'width: 40%', and the transition classes animate the change
            // from the previous render.
            builder.AddAttribute(31, "style", "width: " + PercentComplete + "%");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-text-center tw-text-base tw-text-headertext/60");
            builder.AddContent(34, PercentComplete);
            builder.AddContent(35, "%");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "id", "loading-modal-title");
            builder.AddAttribute(38, "class", "tw-text-center tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(39, L["Status.Loading"].Value);
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "tw-text-center tw-font-medium tw-text-lg tw-text-headertext/70");
            builder.AddContent(42, L["Status.Initializing"].Value);
            builder.CloseElement();

            // Static markup mirrors the step branch's bar and label at a fixed 0%. The
            // fixed-height container above holds either branch.
            builder.AddMarkupContent(43, "<div class=\"tw-w-full tw-bg-headertext/10 tw-rounded-full tw-h-2.5\"><div class=\"tw-bg-primary tw-h-2.5 tw-rounded-full tw-transition-all tw-duration-300\" style=\"width: 0%\"></div></div>");
            builder.AddMarkupContent(44, "<div class=\"tw-text-center tw-text-base tw-text-headertext/60\">0%</div>");
        }
        builder.CloseElement();

        // The detail panel appears at step 3 even without a description, or at any step once a
        // description is given. A null description falls back to the localized project-components
        // text. An empty string is not null, so at step 3 it shows blank text rather than the
        // fallback.
        if (StepNumber == 3 || !string.IsNullOrEmpty(DetailDescription))
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "tw-w-full tw-p-6 tw-bg-containerwrapper/40 tw-rounded-xl tw-border tw-border-headertext/20 tw-backdrop-blur-sm");
            // Polite live-region updates let screen readers announce detail changes without
            // interrupting current speech.
            builder.AddAttribute(47, "aria-live", "polite");

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "tw-space-y-3");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-text-center tw-text-base tw-font-medium tw-text-headertext");
            builder.AddContent(52, DetailDescription ?? L["Status.LoadingProjectComponents"].Value);
            builder.CloseElement();

            // The item-count line is skipped when the count is null or empty.
            if (!string.IsNullOrEmpty(DetailItemCount))
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "tw-text-center tw-text-sm tw-text-headertext/70");
                builder.AddContent(55, DetailItemCount);
                builder.CloseElement();
            }

            if (DetailPercent >= 0)
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "tw-w-full tw-bg-headertext/10 tw-rounded-full tw-h-2");
                builder.AddAttribute(58, "role", "progressbar");
                builder.AddAttribute(59, "aria-valuenow", DetailPercent);
                builder.AddAttribute(60, "aria-valuemin", "0");
                builder.AddAttribute(61, "aria-valuemax", "100");
                builder.AddAttribute(62, "aria-label", "Detail progress");
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "tw-bg-success tw-h-2 tw-rounded-full tw-transition-all tw-duration-300");
                builder.AddAttribute(65, "style", "width: " + DetailPercent + "%");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "tw-text-center tw-text-xs tw-text-headertext/60");
                builder.AddContent(68, DetailPercent);
                builder.AddContent(69, "%");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // The elapsed note appears from 10 seconds on. For example, 9 shows nothing, while 12
        // shows the localized text with 12 as {0}.
        if (ElapsedSeconds >= 10)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "tw-text-center tw-text-sm tw-text-headertext-inactive tw-mt-12");
            builder.AddContent(72, string.Format(L["Loading.ElapsedTime"].Value, ElapsedSeconds));
            builder.CloseElement();
        }

        // Closes the dialog card first, then the backdrop opened at the start.
        builder.CloseElement();
        builder.CloseElement();
    }
}
