/*
 * A collapsible sidebar group built directly in a render tree: a full-width header button shows
 * Title and a chevron, and a body wrapping ChildContent is emitted only while expanded. The
 * expanded flag starts from DefaultExpanded in OnInitialized and is then flipped by each header
 * click. The click callback is bound to this component, so every toggle triggers a re-render that
 * swaps both the chevron and the presence of the body.
 */
#pragma warning disable 1591

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Pages.AIStudio.Components
{
    public class AIStudioSidebarSection : ComponentBase
    {
        [Parameter]
        public string Title { get; set; } = "Section";

        [Parameter]
        public bool DefaultExpanded { get; set; } = true;

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        private bool IsExpanded { get; set; }

        /// <summary>
        /// DefaultExpanded is read only once per component instance, so later changes to that
        /// parameter do not override the state the user has toggled.
        /// </summary>
        protected override void OnInitialized()
        {
            IsExpanded = DefaultExpanded;
        }

        private void ToggleExpanded()
        {
            IsExpanded = !IsExpanded;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The chevron points down while expanded and right while collapsed.
            string chevron = IsExpanded ? "fa-chevron-down" : "fa-chevron-right";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-mb-1");

            // Header button toggling the section
            builder.OpenElement(2, "button");
            // The callback is created with this component as its receiver, so after ToggleExpanded
            // runs the component re-renders with the flipped state.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpanded));
            builder.AddAttribute(4, "class", "tw-w-full tw-flex tw-items-center tw-justify-between tw-px-3 tw-py-2 tw-text-xs tw-font-semibold tw-uppercase tw-tracking-wider tw-text-headertext-inactive hover:tw-text-headertext tw-transition-colors");
            builder.OpenElement(5, "span");
            builder.AddContent(6, Title);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n        ");
            builder.OpenElement(8, "i");
            builder.AddAttribute(9, "class", "fas " + chevron + " tw-text-[10px]");
            builder.CloseElement();
            builder.CloseElement();

            // Section body
            if (IsExpanded)
            {
                // Sequence numbers 10 to 12 appear only when expanded; they stay fixed, so the
                // diff removes or restores just this body on each toggle.
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-space-y-0.5");
                builder.AddContent(12, ChildContent);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
