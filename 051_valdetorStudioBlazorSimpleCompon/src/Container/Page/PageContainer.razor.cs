/*
 * Detects whether the Items list or MaxCount changed between renders and, when either has,
 * schedules one extra render after the current one. OnInitialized records the starting values and
 * raises Reset. OnParametersSet compares incoming parameters with the recorded ones to decide
 * Reset. OnAfterRenderAsync then clears Reset, records the current values and triggers
 * StateHasChanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;


namespace valdetor.Studio.Blazor.SimpleComponents.Container.Page
{
    public partial class PageContainer<TItem> : ComponentBase
    {
        [Parameter]
        public List<TItem> Items { get; set; } = null;


        [Parameter]
        public string Title { get; set; } = null;


        [Parameter]
        public RenderFragment<TItem> ChildTemplate { get; set; }


        [Parameter]
        public int MaxCount { get; set; }


        private List<TItem> SubItems { get; set; }


        private List<TItem> PreviousItems { get; set; }


        private int PreviousMaxCount { get; set; }


        /// <summary>
        /// Shared flag: OnParametersSet raises it and OnAfterRenderAsync consumes it.
        /// </summary>
        private bool Reset { get; set; }



        protected override void OnInitialized()
        {
            this.SubItems = new List<TItem>();
            this.PreviousItems = Items;
            this.PreviousMaxCount = MaxCount;
            this.Reset = true;
        }


        protected override void OnParametersSet()
        {
            // While a reset is pending, the comparison is skipped so a later parameter set cannot
            // clear it before a render acts on it.
            if (Reset == false)
            {
                // A switch between a null and a non-null list counts as a change on its own.
                if (this.Items == null && this.PreviousItems != null)
                {
                    this.Reset = true;
                    return;
                }

                if (this.Items != null && this.PreviousItems == null)
                {
                    this.Reset = true;
                    return;
                }

                if (this.Items != null && this.PreviousItems != null)
                {
                    // Reset only when Items holds an element not in PreviousItems, when the
                    // number of items changed, or when MaxCount changed.
                    var missingItems = Items.Except(PreviousItems);
                    // Example: Items [a,c] against PreviousItems [a,b] with the same MaxCount
                    // makes Except yield c, so Reset becomes true.
                    this.Reset = missingItems.Any() || Items.Count != PreviousItems.Count || PreviousMaxCount != MaxCount;
                }
            }
        }


        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender || this.Reset)
            {
                // Recording the values before re-rendering means the next OnParametersSet compares
                // against them, so the extra render does not repeat.
                this.Reset = false;
                this.PreviousItems = this.Items;
                this.PreviousMaxCount = this.MaxCount;
                // Yielding briefly lets the current render finish before InvokeAsync queues
                // StateHasChanged on the renderer's dispatcher.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }
    }
}
