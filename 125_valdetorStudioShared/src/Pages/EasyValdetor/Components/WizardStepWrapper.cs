namespace valdetor.Studio.Shared.Pages.EasyValdetor.Components
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Super.Components.Button;

    /// <summary>
    /// Wrapper component for wizard steps that provides consistent header, navigation buttons, and layout.
    /// </summary>
    public class WizardStepWrapper : ComponentBase
    {
        /// <summary>
        /// The step title displayed in the header.
        /// </summary>
        [Parameter]
        public required string Title { get; set; }

        /// <summary>
        /// An optional subtitle displayed below the title.
        /// </summary>
        [Parameter]
        public string? Subtitle { get; set; }

        /// <summary>
        /// Explanation of why this step matters, displayed in a highlighted box.
        /// </summary>
        [Parameter]
        public string? WhyItMatters { get; set; }

        /// <summary>
        /// Content to display on the right side of the header (e.g., document link).
        /// </summary>
        [Parameter]
        public RenderFragment? HeaderActions { get; set; }

        /// <summary>
        /// The main content of the wizard step.
        /// </summary>
        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// Whether to show the Back button. Default is true.
        /// </summary>
        [Parameter]
        public bool ShowBack { get; set; } = true;

        /// <summary>
        /// Whether to show the Skip button. Default is true.
        /// </summary>
        [Parameter]
        public bool ShowSkip { get; set; } = true;

        /// <summary>
        /// Whether to show the Next button. Default is true.
        /// </summary>
        [Parameter]
        public bool ShowNext { get; set; } = true;

        /// <summary>
        /// Text for the Next button. Default is "Next".
        /// </summary>
        [Parameter]
        public string NextButtonText { get; set; } = "Next";

        /// <summary>
        /// Whether the step is currently loading/transitioning.
        /// </summary>
        [Parameter]
        public bool IsLoading { get; set; }

        /// <summary>
        /// Callback for when the Back button is clicked.
        /// </summary>
        [Parameter]
        public EventCallback OnBack { get; set; }

        /// <summary>
        /// Callback for when the Skip button is clicked.
        /// </summary>
        [Parameter]
        public EventCallback OnSkip { get; set; }

        /// <summary>
        /// Callback for when the Next button is clicked.
        /// </summary>
        [Parameter]
        public EventCallback OnNext { get; set; }

        /// <summary>
        /// String localizer for translations.
        /// </summary>
        [Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; } = null!;

        /// <summary>
        /// Renders the header, optional explanation box, step content and navigation bar.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position, and Blazor's diff matches frames
            // across renders by them. Numbers inside a conditional block stay reserved whether or
            // not it renders, so never compute them or reuse them.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-flex tw-flex-col tw-font-Poppins");

            // Header
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-mb-6");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-start tw-justify-between");
            builder.OpenElement(6, "div");
            builder.OpenElement(7, "h1");
            builder.AddAttribute(8, "class", "tw-text-2xl tw-font-bold tw-text-headertext");
            builder.AddContent(9, Title);
            builder.CloseElement();
            // A null or empty Subtitle renders no paragraph at all, rather than an empty one.
            if (!string.IsNullOrEmpty(Subtitle))
            {
                builder.OpenElement(10, "p");
                builder.AddAttribute(11, "class", "tw-text-bodytext tw-mt-1");
                builder.AddContent(12, Subtitle);
                builder.CloseElement();
            }
            builder.CloseElement();
            // The actions wrapper is emitted only when a fragment is supplied; justify-between
            // then pushes it to the right of the title block.
            if (HeaderActions != null)
            {
                builder.OpenElement(13, "div");
                builder.AddContent(14, HeaderActions);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Why it matters box
            if (!string.IsNullOrEmpty(WhyItMatters))
            {
                // The whole box is skipped for null or empty WhyItMatters. The heading comes from
                // the localizer, and the body is the caller's text.
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "tw-mb-6 tw-p-4 tw-rounded-lg tw-border tw-border-primary/20 tw-bg-primary/5");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "tw-flex tw-items-start tw-space-x-3");
                // This is a constant icon string, so it goes in as raw markup. Caller text
                // elsewhere uses AddContent, which HTML-encodes it.
                builder.AddMarkupContent(19, "<div class=\"tw-text-primary tw-mt-0.5\"><i class=\"fas fa-lightbulb tw-text-lg\"></i></div>");
                builder.OpenElement(20, "div");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-font-semibold tw-text-headertext tw-text-sm");
                builder.AddContent(23, L["EasyValdetor.Common.WhyThisMatters"].Value);
                builder.CloseElement();
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-text-bodytext tw-text-sm tw-mt-1");
                builder.AddContent(26, WhyItMatters);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Step content
            builder.OpenElement(27, "div");
            // flex-1 plus overflow-auto inside the h-full column makes only this area scroll,
            // keeping the header and navigation bar in view.
            builder.AddAttribute(28, "class", "tw-flex-1 tw-overflow-auto");
            builder.AddContent(29, ChildContent);
            builder.CloseElement();

            // Navigation
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-mt-6 tw-pt-4 tw-border-t tw-border-containerwrapper");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-flex tw-items-center tw-justify-between");

            // The left cell is opened even when ShowBack is false, so justify-between still places
            // the Skip/Next group on the right.
            builder.OpenElement(34, "div");
            if (ShowBack)
            {
                builder.OpenComponent<SuperButton>(35);
                builder.AddComponentParameter(36, "ButtonStyle", ButtonStyle.Secondary);
                // This adapts the parameterless OnBack to the MouseEventArgs signature that a
                // click handler receives.
                builder.AddComponentParameter(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
                builder.AddAttribute(38, "ChildContent", (RenderFragment)(backContent =>
                {
                    backContent.AddMarkupContent(39, "<i class=\"fas fa-arrow-left tw-mr-2\"></i>");
                    backContent.AddContent(40, L["Action.Back"].Value);
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "tw-flex tw-items-center tw-space-x-3");
            if (ShowSkip)
            {
                // Skip is a plain button without a loading state. Only Next receives IsLoading, so
                // Back and Skip stay clickable while a step is loading.
                builder.OpenElement(43, "button");
                builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSkip));
                builder.AddAttribute(45, "class", "tw-text-sm tw-text-bodytext hover:tw-text-headertext tw-underline");
                builder.AddContent(46, L["EasyValdetor.Common.SkipThisStep"].Value);
                builder.CloseElement();
            }
            if (ShowNext)
            {
                builder.OpenComponent<SuperButton>(47);
                builder.AddComponentParameter(48, "Loading", IsLoading);
                builder.AddComponentParameter(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNext));
                builder.AddAttribute(50, "ChildContent", (RenderFragment)(nextContent =>
                {
                    nextContent.AddContent(51, NextButtonText);
                    nextContent.AddMarkupContent(52, "<i class=\"fas fa-arrow-right tw-ml-2\"></i>");
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
