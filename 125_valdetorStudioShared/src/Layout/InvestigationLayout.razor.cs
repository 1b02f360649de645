/*
 * Builds the frame for investigation pages by hand through a render tree, inside ValdetorLayout.
 * The outer element is a full-height padded column. Outside app mode, it starts with a grid
 * holding the investigation bar and the dataset bar. It then has a flex row that puts a sidebar
 * section outlet before the routed page body.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using valdetor.Studio.Shared.Components.Dataset;
using valdetor.Studio.Shared.Components.Investigation;
using valdetor.Studio.Shared.Sections;

namespace valdetor.Studio.Shared.Layout
{
    /// <summary>
    /// InvestigationLayout provides consistent structure for all investigation sub-pages with:
    /// - Investigation and dataset information bars (hidden in app mode)
    /// - A sidebar section outlet next to the page body
    /// - Consistent spacing
    /// </summary>
    [Layout(typeof(ValdetorLayout))]
    public class InvestigationLayout : LayoutComponentBase
    {
        /// <summary>
        /// Cascaded from an ancestor and read on every render, so a change to app mode adds or
        /// removes the whole bars grid.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-overflow-hidden tw-h-full tw-w-full tw-p-3 tw-space-y-3");

            // Sequence numbers 2 to 9 appear only in this branch; fixed numbers let Blazor's diff
            // match the rest of the tree when the branch flips.
            if (!ApplicationState.ValdetorAppMode)
            {
                builder.OpenElement(2, "div");
                // On narrow screens the two bars stack; from xl up, the five columns split three
                // to two.
                builder.AddAttribute(3, "class", "tw-grid tw-gap-3 tw-grid-cols-1 xl:tw-grid-cols-5");

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "xl:tw-col-span-3");
                builder.OpenComponent<InvestigationInformationBar>(6);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "xl:tw-col-span-2");
                builder.OpenComponent<DatasetInformationBar>(9);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(10, "div");
            // tw-min-h-0 lets this flex child shrink below its content height, so the page body
            // has to handle its own overflow.
            builder.AddAttribute(11, "class", "tw-flex-1 tw-flex tw-space-x-3 tw-min-h-0");
            // Whatever a page registers for this section id renders here, to the left of Body.
            builder.OpenComponent<SectionOutlet>(12);
            builder.AddComponentParameter(13, "SectionId", ValdetorUISections.InvestigationLayoutSideBar);
            builder.CloseComponent();
            builder.AddContent(14, Body);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
