/*
 * Edits a logical AND filter by hosting a SuperFilter child where the user builds the list of
 * sub-filters. After the first render the working FilterList is seeded, from the existing block
 * when editing. The child is then removed and recreated so it binds to that list. Changes from the
 * child are copied into FilterList as serialized text. ValidateInputSettings copies FilterList's
 * filters into the FilterAnd, runs the validator and tells the parent whether the settings are
 * valid. GetParameters sums up a saved block by its sub-filter count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;
using valdetor.Engine.Model.Super;

namespace valdetor.FilterViews.Logical.And
{
    public class FilterAndEditor : ValdetorFilterEditorBase
    {
        private SuperFilterList FilterList { get; set; }

        private FilterAnd Filter { get; set; }

        private FilterAndValidator Validator { get; set; }

        private bool Refresh { get; set; }


        protected override void OnInitialized()
        {
            // Filter exists with an empty list from the start, so GetFilter and
            // ValidateInputSettings have an object before any defaults load.
            Filter = new FilterAnd()
            {
                FilterList = new SuperFilterList()
            };
            Validator = new FilterAndValidator();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // FilterList is still null during the first render, so the child first
                    // received no list.
                    SetDefaultValues(EditorWrapper.CaseView);
                    // Setting Refresh removes the SuperFilter for one render, and clearing it adds
                    // a new one bound to the freshly loaded FilterList. Each delay yields so that
                    // render can happen.
                    Refresh = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    Refresh = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception e)
                {
                    RaiseException(e);
                }
            }
        }

        /// <summary>
        /// Allow the filter type to automatically generate their titles
        /// </summary>
        public override async Task AutoGenerateTitle()
        {
            await Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var filterBlock = block as FilterBlock;
            // Other block or filter types fall through both casts to an empty dictionary.
            var filter = filterBlock?.Filter as FilterAnd;
            if (filter?.FilterList != null)
            {
                // Example: an AND block holding three sub-filters yields {"Filter Count": 3}.
                return new Dictionary<string, object>
                    { { "Filter Count", filter.FilterList.List.Count() } };
            }

            return new Dictionary<string, object>();
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            FilterList = new SuperFilterList();
            // Add state keeps the empty list; Edit state relies on ExistingBlock being a
            // FilterBlock.
            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var filterBlock = EditorWrapper.ExistingBlock as FilterBlock;
                var filter = filterBlock.Filter as FilterAnd;

                // If the stored list is not a List<IFilter>, the as cast yields null and editing
                // starts with an empty list.
                FilterList = ConvertOrFiltersToSuperFilterList(filter?.FilterList.List as List<IFilter>);
            }
        }

        private void HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                if (filterList != null)
                {
                    // Loading the child's serialized settings keeps the same FilterList instance
                    // that is bound to the SuperFilter instead of swapping references; a null
                    // FilterList is left as it is.
                    FilterList?.LoadSettingsFromText(filterList.SaveSettingsToString());
                }
                else
                {
                    FilterList = new SuperFilterList();
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Adds each filter in order to a new SuperFilterList; null input gives an empty list.
        /// </summary>
        private SuperFilterList ConvertOrFiltersToSuperFilterList(List<IFilter> filters)
        {
            var list = new SuperFilterList();

            if (filters == null)
            {
                return list;
            }

            foreach (var filter in filters)
            {
                list.Add(filter);
            }

            return list;
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        public override void ValidateInputSettings()
        {
            // Messages from an earlier run are cleared so only this run's errors decide the
            // notification.
            ValidationErrorMessages.Clear();

            var filterList = GenerateFilters(FilterList);
            if (filterList == null)
            {
                Filter.FilterList = new SuperFilterList();
            }
            else
            {
                // A new SuperFilterList is built on each call, so filters removed in the editor
                // are not kept in Filter.
                Filter.FilterList = new SuperFilterList();
                foreach (var filter in filterList)
                {
                    Filter.FilterList.Add(filter);
                }
            }

            // FilterAndValidator declares no rules, so as written the result is valid and the
            // parent is told the settings are valid.
            var result = Validator.Validate(Filter);
            if (!result.IsValid)
            {
                ValidationErrorMessages.AddRange(result.Errors.Select(e => e.ErrorMessage));
            }

            NotifyParent(ValidationErrorMessages.Any() == false);
        }

        private List<IFilter> GenerateFilters(SuperFilterList filterList)
        {
            // Returns the list object itself, not a copy; a null editor list or inner List gives a
            // new empty list.
            if (filterList?.List == null)
            {
                return new List<IFilter>();
            }

            return filterList.List;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While Refresh is true nothing is rendered, which disposes the current SuperFilter so
            // the next render builds a new one.
            if (!Refresh)
            {
                builder.OpenComponent<SuperFilter>(0);
                builder.AddAttribute(1, "Filters", FilterList);
                builder.AddAttribute(2, "CaseView", EditorWrapper.CaseView);
                // The callback is bound to this component, so the framework re-renders it after
                // HandleOnFilterListChanged runs.
                builder.AddAttribute(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
                builder.CloseComponent();
            }
        }
    }



}
