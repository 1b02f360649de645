using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.Tabs
{
    /// <summary>
    /// Tab strip that cascades itself to child ValdetorTabPage components. Pages register themselves
    /// here, the strip draws one header per page, and each page draws its own body only while it is
    /// active.
    /// </summary>
    public class ValdetorTab : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; } = default!;

        [Parameter]
        public RenderFragment<ValdetorTabPage>? TabTextTemplate { get; set; }

        [Parameter]
        public string ActiveClass { get; set; } = "tw-bg-headertext tw-text-white";
        
        [Parameter]
        public string NonActiveClass { get; set; } = "tw-bg-containerwrapper-alternate tw-shadow-inner hover:tw-bg-containerwrapper hover:text-bodytext tw-text-headertext";

        [Parameter]
        public string BaseClass { get; set; } = "tw-h-10 tw-w-full tw-rounded-t-lg tw-px-3 tw-py-1 tw-font-semibold tw-cursor-pointer border tw-text-xs";

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AllOtherAttributes { get; set; }

        /// <summary>
        /// Optional callback fired when a tab is activated, either via the header UI or through
        /// <see cref="SetActivePage"/>. Receives the newly-active <see cref="ValdetorTabPage"/>.
        /// </summary>
        [Parameter]
        public EventCallback<ValdetorTabPage> OnPageActivated { get; set; }

        public ValdetorTabPage? ActivePage { get; set; }

        private List<ValdetorTabPage> Pages = new List<ValdetorTabPage>();
        
        /// <summary>
        /// Each page calls this from its OnInitialized, so headers appear in declaration order and
        /// the first declared page becomes the default active tab.
        /// </summary>
        internal void AddPage(ValdetorTabPage tabPage)
        {
            Pages.Add(tabPage);
            if (Pages.Count == 1)
            {
                ActivePage = tabPage;
            }
            // The strip has usually rendered before its pages initialize, so it needs this
            // re-render to show the header of the page that just registered.
            StateHasChanged();
        }

        private string GetButtonClass(ValdetorTabPage page)
        {
            if (page != ActivePage)
            {
                return NonActiveClass;
            }

            return ActiveClass;
        }

        private async Task ActivatePage(ValdetorTabPage page)
        {
            // ActivePage is set before the callback runs, so a handler that reads ActivePage sees
            // the new page.
            ActivePage = page;
            await OnPageActivated.InvokeAsync(page);
        }

        /// <summary>
        /// Activate the tab whose <see cref="ValdetorTabPage.Name"/> matches <paramref name="name"/>
        /// programmatically and raise <see cref="OnPageActivated"/>. No-op if no matching page is found.
        /// </summary>
        public async Task SetActivePage(string name)
        {
            // The name match is exact and case-sensitive, and the first match wins if two pages
            // share a Name.
            var target = Pages?.FirstOrDefault(x => x.Name == name);
            if (target != null)
            {
                await ActivatePage(target);
                StateHasChanged();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<ValdetorTab>>(0);
            builder.AddAttribute(1, "Value", this);
            // Both the headers and ChildContent sit inside the cascade so that pages receive this
            // strip as their Parent. The cascade is not marked fixed, so a re-render of the strip
            // also reaches the pages and they re-check ActivePage.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(tabsBuilder =>
            {
                tabsBuilder.OpenElement(3, "div");
                tabsBuilder.AddMultipleAttributes(4, AllOtherAttributes);
                foreach (var tabPage in Pages)
                {
                    tabsBuilder.OpenElement(5, "div");
                    tabsBuilder.AddAttribute(6, "class", BaseClass + " " + GetButtonClass(tabPage));
                    // foreach gives each iteration its own tabPage, so every header activates its
                    // own page.
                    tabsBuilder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActivatePage(tabPage)));
                    if (TabTextTemplate != null)
                    {
                        tabsBuilder.AddContent(8, TabTextTemplate(tabPage));
                    }
                    else
                    {
                        tabsBuilder.AddContent(9, tabPage.TabTitle);
                    }
                    tabsBuilder.CloseElement();
                }
                tabsBuilder.CloseElement();
                // Page bodies render after the header row. Only the active page emits anything.
                tabsBuilder.AddContent(11, ChildContent);
            }));
            builder.CloseComponent();
        }
    }
}
