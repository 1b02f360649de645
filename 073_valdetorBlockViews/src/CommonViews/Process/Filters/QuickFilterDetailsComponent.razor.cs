/*
 * Holds display data for one quick-filter detail: two activity names, a filter block, a notebook
 * and an existence flag, all supplied as parameters. The enclosing ProcessMapQuickFilter comes in
 * as a cascading value.
 */
using valdetor.Engine.Blocks;
using valdetor.Studio.ApplicationThemeManager;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;


namespace valdetor.BlockViews.CommonViews.Process.Filters
{
    public partial class QuickFilterDetailsComponent : ComponentBase
    {
        [Parameter]
        public string Display { get; set; }
        [Parameter]
        public string ActivityName1 { get; set; }
        [Parameter]
        public string ActivityName2 { get; set; }
        [Parameter]
        public FilterBlock FilterBlock { get; set; }
        [Parameter]
        public ValdetorNotebook Notebook { get; set; }
        [Parameter]
        public bool Exist { get; set; }
        /// <summary>
        /// Supplied by an ancestor that cascades a ProcessMapQuickFilter, not by a markup
        /// attribute; it is null if no ancestor provides one.
        /// </summary>
        [CascadingParameter]
        public ProcessMapQuickFilter ProcessMapQuickFilter { get; set; }

        public string CountPercentage { get; private set; }
        public string CaseCount { get; private set; }
        protected override void OnInitialized()
        {
        }
    }
}
