/*
 * Code-behind for a Blazor component that lists columns: FilteredItems follows Items and
 * SearchText, and is recomputed whenever parameters arrive or OnSearch is called.
 */
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components.Web;


namespace valdetor.CalculatorViews.Pivot.PivotOneRow
{
    public partial class CategoryList : ComponentBase
    {

        [Parameter]
        public List<SuperColumn> Items { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public EventCallback<SuperColumn> OnDragStart { get; set; }

        public string SearchText { get; set; }

        public List<SuperColumn> FilteredItems { get; set; }

        // Runs before the first render too, when the empty search text shows all items.
        protected override void OnParametersSet()
        {
            OnSearch();
        }

        public void OnSearch()
        {
            // A non-empty search keeps items whose DisplayName contains it, ignoring case, skips
            // null items and names, and sorts by name. An empty search makes FilteredItems the
            // Items list itself, unsorted, and a null Items stays null.
            FilteredItems = !string.IsNullOrEmpty(SearchText)
                ? Items?.Where(x => x?.DisplayName != null && x.DisplayName.Contains(SearchText, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(x => x.DisplayName).ToList()
                : Items;
        }
    }
}
