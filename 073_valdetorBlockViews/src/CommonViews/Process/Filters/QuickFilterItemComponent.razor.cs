/*
 * Registers each filter item with the cascading ProcessMapQuickFilter when it initialises and
 * removes it on disposal. While an item is alive, its own instance is in the parent's FilterItems
 * collection.
 */
using valdetor.Engine.Blocks;
using Microsoft.AspNetCore.Components;
using Serilog;
using System;
using System.Collections.Generic;

namespace valdetor.BlockViews.CommonViews.Process.Filters
{
    public partial class QuickFilterItemComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// A new Guid is assigned in OnInitialized, so it is empty until then and differs for every
        /// instance.
        /// </summary>
        public Guid Id { get; private set; }

        [CascadingParameter]
        public ProcessMapQuickFilter QuickFilter { get; set; }
        [Parameter]
        public string DisplayName { get; set; }
        public FilterBlock FilterBlock { get; set; }
        [Parameter]
        public ValidActivityFilters ActivityFilter { get; set; }
        [Parameter]
        public Type ComponentType { get; set; }
        [Parameter]
        public Dictionary<string, object> ComponentParameters { get; set; }

        #region Dispose

        /// <summary>
        /// Undoes the Add in OnInitialized, so the parent's FilterItems does not keep items that
        /// have been removed from the UI.
        /// </summary>
        public void Dispose()
        {
            if (QuickFilter != null)
            {
                QuickFilter?.FilterItems?.Remove(this);
            }
        }

        #endregion

        protected override void OnInitialized()
        {
            Id = Guid.NewGuid();
            if (QuickFilter != null)
            {
                // Nothing is added when there is no cascading QuickFilter or when its FilterItems
                // is null.
                QuickFilter?.FilterItems?.Add(this);
            }
        }
    }
}
