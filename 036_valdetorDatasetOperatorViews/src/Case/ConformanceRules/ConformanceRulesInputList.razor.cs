/*
 * A generic component that takes a list and a column count as parameters and renders a fixed
 * heading, whatever values those parameters hold.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.ConformanceRules
{
    public class ConformanceRulesInputList<TItem> : ComponentBase
    {
        [Parameter]
        public List<TItem> DataContainer { get; set; }

        [Parameter]
        public int NumberOfColumns { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3>ConformanceRulesInputList</h3>");
        }
    }
}
