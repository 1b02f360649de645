/*
 * Renders the notebook's command strip, a row of clickable icon-and-label items that report the
 * chosen command to the parent through OnCommandButtonClicked. The parent carries out the action.
 * When ReadOnly is true nothing is rendered at all. MiniMode shrinks the text and the paste icon
 * and tightens the spacing. The Paste item appears only when DisablePasteButton is false, while
 * the Add item appears whenever the bar renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Enums;
using valdetor.Studio.Shared.Resources;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    public class EnrichmentNotebookCommandBar : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public bool MiniMode { get; set; } = false;

        [Parameter]
        public bool DisableActivitiesButton { get; set; } = false;

        [Parameter]
        public bool DisableCleanUpButton { get; set; } = false;

        [Parameter]
        public bool DisablePerformanceButton { get; set; } = false;

        [Parameter]
        public bool DisableConformanceButton { get; set; } = false;

        [Parameter]
        public bool DisablePasteButton { get; set; } = false;

        [Parameter]
        public bool DisableAttributesButton { get; set; } = false;

        [Parameter]
        public bool ReadOnly { get; set; } = false;

        [Parameter]
        public EventCallback<EEnrichmentNotebookCommand> OnCommandButtonClicked { get; set; }

        /// <summary>
        /// Forwards the command enum to the parent; when no callback is bound,
        /// EventCallback.InvokeAsync completes without doing anything.
        /// </summary>
        private async Task HandleCommandButtonClicked(EEnrichmentNotebookCommand command) => await this.OnCommandButtonClicked.InvokeAsync(command);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning before any element is opened yields an empty render, so read-only
            // notebooks show no commands.
            if (ReadOnly)
            {
                return;
            }

            // Example: MiniMode true gives "tw-text-xs tw-font-bold", and false gives "tw-text-sm
            // tw-font-bold".
            var textClass = (MiniMode ? "tw-text-xs" : "tw-text-sm") + " tw-font-bold";
            const string buttonClass = "tw-flex tw-items-center tw-space-x-1 tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer tw-group";

            builder.OpenElement(0, "div");
            // Example: MiniMode true produces "tw-flex tw-space-x-3 tw-justify-center
            // tw-items-center", so the row is centered and more tightly spaced.
            builder.AddAttribute(1, "class", "tw-flex " + (MiniMode ? "tw-space-x-3 tw-justify-center" : "tw-space-x-4") + " tw-items-center");

            // Sequence numbers 2 to 15 belong to this optional block, so the Add item keeps 16 and
            // up whether or not Paste is rendered, which keeps the diffing stable.
            if (!DisablePasteButton)
            {
                builder.OpenElement(2, "div");
                // Each lambda captures its own enum value, so the parent receives PasteBlock here
                // and AddBlock for the next item.
                builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleCommandButtonClicked(EEnrichmentNotebookCommand.PasteBlock)));
                builder.AddAttribute(4, "class", buttonClass);
                builder.AddAttribute(5, "title", L["Enrichment.PasteBlock"].Value);
                builder.OpenElement(6, "svg");
                builder.AddAttribute(7, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(8, "viewBox", "0 0 20 20");
                builder.AddAttribute(9, "fill", "currentColor");
                // Paste icon size follows MiniMode, giving 16px in mini mode and 20px otherwise.
                builder.AddAttribute(10, "class", MiniMode ? "tw-w-4 tw-h-4" : "tw-w-5 tw-h-5");
                builder.AddMarkupContent(11, "<path fill-rule=\"evenodd\" d=\"M13.887 3.182c.396.037.79.08 1.183.128C16.194 3.45 17 4.414 17 5.517V16.75A2.25 2.25 0 0114.75 19h-9.5A2.25 2.25 0 013 16.75V5.517c0-1.103.806-2.068 1.930-2.207.393-.048.787-.09 1.183-.128A3.001 3.001 0 019 1h2c1.373 0 2.531.923 2.887 2.182zM7.5 4A1.5 1.5 0 019 2.5h2A1.5 1.5 0 0112.5 4v.5h-5V4z\" clip-rule=\"evenodd\"></path>");
                builder.CloseElement();
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", textClass);
                builder.AddContent(15, L["Action.Paste"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The Add item is not behind any flag, so it renders whenever ReadOnly is false.
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleCommandButtonClicked(EEnrichmentNotebookCommand.AddBlock)));
            builder.AddAttribute(18, "class", buttonClass);
            builder.AddAttribute(19, "title", L["Enrichment.AddNewBlock"].Value);
            // Inline SVG markup with a fixed small size class; unlike the paste icon, it does not
            // change with MiniMode.
            builder.AddMarkupContent(20, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zm.75-11.25a.75.75 0 00-1.5 0v2.5h-2.5a.75.75 0 000 1.5h2.5v2.5a.75.75 0 001.5 0v-2.5h2.5a.75.75 0 000-1.5h-2.5v-2.5z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", textClass);
            builder.AddContent(23, L["Enrichment.AddNew"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the outer flex container opened at the top, after whichever items were
            // rendered.
            builder.CloseElement();
        }
    }
}
