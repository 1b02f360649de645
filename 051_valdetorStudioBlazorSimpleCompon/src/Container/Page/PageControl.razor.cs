/*
 * Splits Items into pages of MaxCount elements and reports the current page's slice through
 * PagedItemsChanged. OnInitializedAsync computes the page count by ceiling division and publishes
 * page zero. The previous and next handlers shift CurrentPage by one and republish. Exceptions are
 * logged with the type and method name, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;


namespace valdetor.Studio.Blazor.SimpleComponents.Container.Page
{
    public partial class PageControl<TItem> : ComponentBase
    {
        [Parameter]
        public List<TItem> Items { get; set; } = null;


        [Parameter]
        public List<TItem> PagedItems { get; set; } = null;


        [Parameter]
        public EventCallback<List<TItem>> PagedItemsChanged { get; set; }


        [Parameter]
        public int MaxCount { get; set; }


        [Inject]
        private ILogger<PageControl<TItem>> Logger { get;set; } = null;


        /// <summary>
        /// Zero-based; page n starts at element n * MaxCount.
        /// </summary>
        private int CurrentPage { get; set; } = 0;


        private int TotalPage { get; set; } = 0;



        protected override async Task OnInitializedAsync()
        {
            try {
                // A null Items leaves an empty page and a TotalPage of 0.
                this.PagedItems = new List<TItem>();
                this.CurrentPage = 0;
                this.TotalPage = 0;

                if (this.Items != null) {

                    // Ceiling division: 23 items with MaxCount 10 gives 2 full pages plus a
                    // remainder of 3, so TotalPage is 3. A MaxCount of 0 throws
                    // DivideByZeroException, which the catch logs.
                    this.TotalPage = this.Items.Count() / this.MaxCount;

                    if (this.Items.Count() % this.MaxCount > 0) {
                        this.TotalPage += 1;
                    }

                    await SetPagedItems();
                }
            } catch (Exception e) {
                this.Logger.LogError(e,$"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }


        private async Task SetPagedItems()
        {
            if (this.Items == null)
            {
                return;
            }
            // The count from the page start to the end of the list, capped at MaxCount: with 23
            // items and MaxCount 10, page 2 starts at 20 and yields 3.
            int itemRemaining = this.Items.Count() - (this.CurrentPage * this.MaxCount);
            if (itemRemaining > this.MaxCount) {
                itemRemaining = this.MaxCount;
            }

            this.PagedItems = this.Items.Skip(this.CurrentPage * this.MaxCount).Take(itemRemaining).ToList();

            // Pushes the new slice to the parent; an EventCallback with no bound handler completes
            // without doing anything.
            await this.PagedItemsChanged.InvokeAsync(this.PagedItems);
        }


        private async Task HandleOnPreviousClicked()
        {
            try
            {
                // SetPagedItems recomputes the slice from the updated CurrentPage.
                this.CurrentPage -= 1;
                await SetPagedItems();

            }
            catch (Exception e)
            {
                this.Logger.LogError(e, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }


        private async Task HandleOnNextClicked()
        {
            try
            {
                this.CurrentPage += 1;
                await SetPagedItems();

            }
            catch (Exception e)
            {
                this.Logger.LogError(e, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }
    }
}
