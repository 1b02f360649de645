/*
 * Renders the filters in Filters as a vertical list, each row pairing a delete icon with a
 * DynamicFilterDialog that edits that filter. The list is not changed here: the icon raises
 * OnRemoveFilter with the row's filter, and a save in the dialog raises OnSaved with the filter's
 * position and the saved filter, leaving the change to whoever handles these callbacks.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;

namespace valdetor.FilterViews.Logical.Or
{
    public class DynamicFilterBlockContainer : ComponentBase
    {
        [Parameter]
        public ValdetorViewFactory ViewFactory { get; set; }
        
        [Parameter]
        public List<IFilter> Filters { get; set; }
        
        [Parameter]
        public EventCallback<IFilter> OnRemoveFilter { get; set; }
        
        [Parameter]
        public SuperCaseView CaseView { get; set; }
        
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }
        
        [Parameter]
        public EventCallback<KeyValuePair<int, IFilter>> OnSaved { get; set; }
        
        /// <summary>
        /// The title is the 1-based position plus, when the factory has a mapper for the filter's
        /// runtime type, its display name: the third filter with a mapper named Range gets "Filter
        /// 3: Range", otherwise "Filter 3".
        /// </summary>
        private string GetFilterName(IFilter filter)
        {
            if (ViewFactory != null)
            {
                var filterMapper = ViewFactory.GetMapper(filter.GetType());
                if (filterMapper != null)
                {
                    return $"Filter {Filters.IndexOf(filter) + 1}: {filterMapper.DisplayName}";
                }
            }

            return $"Filter {Filters.IndexOf(filter) + 1}";
        }
        
        /// <summary>
        /// A null filter is ignored; an exception thrown while starting the callback goes to
        /// OnException.
        /// </summary>
        private void HandleOnDelete(IFilter args)
        {
            try
            {
                if (args != null)
                    OnRemoveFilter.InvokeAsync(args);
            }
            catch (Exception e)
            {
                OnException.InvokeAsync(e);
            }
        }

        /// <summary>
        /// Packs the index and the filter into one pair so a single callback carries both; a null
        /// filter is dropped.
        /// </summary>
        private void HandleOnSaved(int index, IFilter args)
        {
            try
            {
                if (args != null)
                    OnSaved.InvokeAsync(new KeyValuePair<int, IFilter>(index,args));
            }
            catch (Exception e)
            {
                OnException.InvokeAsync(e);
            }
        }

        /// <summary>
        /// With no list nothing renders, not even the outer div.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Filters == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-w-full tw-h-full");

            foreach (var filter in Filters)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-items-center");

                builder.OpenElement(4, "i");
                builder.AddAttribute(5, "class", "fas fa-times tw-cursor-pointer");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => HandleOnDelete(filter)));
                builder.CloseElement();

                builder.OpenComponent<DynamicFilterDialog>(7);
                builder.AddAttribute(8, "CaseView", CaseView);
                builder.AddAttribute(9, "Filter", filter);
                builder.AddAttribute(10, "IsNew", false);
                builder.AddAttribute(11, "Title", GetFilterName(filter));
                builder.AddAttribute(12, "OperatorType", filter.GetType());
                // IndexOf runs when the save fires, not at render, so the index is the filter's
                // position in Filters at that moment.
                builder.AddAttribute(13, "OnSaved", EventCallback.Factory.Create<IFilter>(this, x => HandleOnSaved(Filters.IndexOf(filter), x)));
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
