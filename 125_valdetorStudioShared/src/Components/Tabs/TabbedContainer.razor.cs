/*
 * Hosts a tab strip whose tabs register themselves through the cascaded container and shows the
 * active tab's content below the strip. Tabs from ChildContent call AddTab after their first
 * render, and AddTab activates the first one added. Clicking a header calls SetActiveTab, which
 * stores that tab and its content fragment and re-renders. The strip styles a header as active
 * when its TabId matches CurrentTab.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Components.Tabs
{
    public class TabbedContainer : ComponentBase
    {
        /// <summary>
        /// Holds the fragment taken at activation time. A later change to the tab's ChildContent
        /// shows only after that tab is activated again.
        /// </summary>
        public RenderFragment? CurrentTabContent { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// Kept in registration order, which sets the header order in the strip.
        /// </summary>
        public List<TabbedContainerTab> Tabs { get; set; } = new List<TabbedContainerTab>();

        public TabbedContainerTab? CurrentTab { get; set; }

        private string GetActiveClass(TabbedContainerTab tab)
        {
            var activeClass = "tw-bg-headertext tw-text-white";
            var inActiveClass = "tw-bg-containerwrapper-alternate tw-shadow-inner hover:tw-bg-containerwrapper hover:text-bodytext tw-text-headertext";

            // Compares by TabId, so no header is styled active while CurrentTab is null.
            if (CurrentTab != null && CurrentTab.TabId == tab.TabId)
            {
                return activeClass;
            }

            return inActiveClass;
        }

        public void SetActiveTab(TabbedContainerTab tab)
        {
            CurrentTab = tab;
            CurrentTabContent = tab.ChildContent;
            StateHasChanged();
        }

        public void AddTab(TabbedContainerTab tabbedContainerTab)
        {
            Tabs.Add(tabbedContainerTab);

            // Only the first registration switches the content; later tabs are added without
            // changing the current one.
            if (Tabs.Count == 1)
            {
                SetActiveTab(tabbedContainerTab);
            }

            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<TabbedContainer>>(0);
            builder.AddAttribute(1, "Value", this);
            // IsFixed means the tabs are not re-rendered when the container re-renders, which
            // matters because they register only once.
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                // Renders the tab components themselves; their content appears only through
                // CurrentTabContent below.
                contentBuilder.AddContent(4, ChildContent);
            }));
            builder.CloseComponent();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-w-full tw-h-full tw-flex");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex-1 tw-flex tw-flex-col tw-overflow-hidden tw-bg-containerwrapper-alternate tw-shadow-inner tw-space-y-3 tw-rounded-lg");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-w-full tw-bg-containerwrapper-alternate");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex tw-font-Poppins tw-text-xs tw-font-bold tw-space-x-3");
            // On the first pass the list is still empty, since tabs register after rendering and
            // AddTab then triggers a second render.
            if (Tabs != null)
            {
                foreach (var tab in Tabs)
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "tw-px-4 tw-py-2 tw-rounded-t-lg tw-flex-1 tw-flex tw-items-center tw-justify-center tw-cursor-pointer " + GetActiveClass(tab));
                    builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetActiveTab(tab)));
                    builder.AddContent(17, tab.DisplayName);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-flex-1 tw-h-full tw-overflow-y-auto tw-p-3");
            builder.AddContent(21, CurrentTabContent);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
