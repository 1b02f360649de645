/*
 * Turns a chosen activity or edge of a process map into a case filter block, and lets the user add
 * it to a notebook or remove it through the parent's callbacks. The component renders its child
 * content inside a fixed cascading value of itself, followed by a dropdown that lists FilterItems.
 * Picking an entry stores it as SelectedFilter and builds a FilterBlock for its ActivityFilter
 * kind. It then writes that block, an existence flag and the notebook into the entry's
 * ComponentParameters. CheckIfExisting scans the notebook's filter blocks for one equivalent to
 * what the entry would generate, and its answer decides whether an Add or a Remove button is
 * shown. Each Generate* method has a matching CheckIf*Existing predicate, so the two must agree on
 * filter type, column, flag polarity and which ActivityName parameter holds the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Follows;

namespace valdetor.BlockViews.CommonViews.Process.Filters
{
    /// <summary>
    /// Blazor component whose markup is built by hand in BuildRenderTree; its view state lives in
    /// the properties below and is changed by the click handlers wired up there.
    /// </summary>
    public class ProcessMapQuickFilter : ComponentBase
    {
        /// <summary>
        /// Entries shown in the dropdown menu. The list is created empty in OnInitialized, this
        /// class never adds to it, and the render loop lists whatever entries it holds, in order.
        /// </summary>
        public List<QuickFilterItemComponent> FilterItems { get; private set; }

        /// <summary>
        /// Raised by HandleAddFilter with a newly built block; afterwards the existence check is
        /// rerun, so the button switches to Remove if the handler has put an equivalent block into
        /// Notebook.Blocks.
        /// </summary>
        [Parameter]
        public EventCallback<FilterBlock> OnAddFilter { get; set; }

        /// <summary>
        /// Raised by HandleRemoveFilter with ExistingFilter, the notebook block that last matched
        /// the selected entry.
        /// </summary>
        [Parameter]
        public EventCallback<FilterBlock> OnRemoveFilter { get; set; }

        /// <summary>
        /// Rendered first and inside the cascading value, so descendants can receive this component
        /// as a cascading parameter.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Supplies the event table's activity column name, which every generated filter except the
        /// repeat filter writes and every matching check except the repeat check compares against.
        /// </summary>
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        /// <summary>
        /// Its Blocks are scanned for existing FilterBlocks, and it is also handed to the selected
        /// entry through ComponentParameters. When it or its Blocks is null, nothing counts as
        /// existing.
        /// </summary>
        [Parameter]
        public ValdetorNotebook Notebook { get; set; }

        /// <summary>
        /// Fragment rendered below the dropdown while an entry is selected; it is left out of the
        /// tree while RefreshGenerateComponent is true.
        /// </summary>
        public RenderFragment GeneratedComponent { get; set; }

        /// <summary>
        /// Whether the dropdown menu is open; the dropdown button toggles it and picking an entry
        /// closes it.
        /// </summary>
        public bool ShowFilter { get; private set; }

        public int MyProperty { get; set; }

        /// <summary>
        /// Entry currently chosen; it drives the button label, the highlighted menu row, and the
        /// entry whose ActivityName parameters every Generate* method and the edge branches of
        /// CheckIfExisting read.
        /// </summary>
        public QuickFilterItemComponent SelectedFilter { get; set; }

        /// <summary>
        /// Chooses the button rendered under the dropdown: Remove when true, Add when false. It is
        /// recomputed after selecting, adding and removing.
        /// </summary>
        public bool IsExistingFilter { get; private set; }

        /// <summary>
        /// Assigned whenever CheckIfExisting finds a match; a later miss leaves the previous value
        /// in place.
        /// </summary>
        public FilterBlock ExistingFilter { get; private set; }

        /// <summary>
        /// True only inside GenerateSelectedComponent, between its two renders, so
        /// GeneratedComponent drops out of the tree for one render.
        /// </summary>
        public bool RefreshGenerateComponent { get; private set; }

        /// <summary>
        /// Creates the list before the first render so the menu loop has something to iterate.
        /// </summary>
        protected override void OnInitialized()
        {
            FilterItems = new List<QuickFilterItemComponent>();
        }

        /// <summary>
        /// Handles a click on a menu entry. SelectedFilter must be assigned before anything else,
        /// because GenerateSelectedComponent and the WithThis/WithoutThis branches of
        /// CheckIfExisting read from it.
        /// </summary>
        private async Task HandleItemSelected(QuickFilterItemComponent quickFilter)
        {
            SelectedFilter = quickFilter;
            await GenerateSelectedComponent();
            IsExistingFilter = CheckIfExisting(quickFilter);
            // Yields and re-renders so the new label, highlight and Add/Remove choice appear.
            // ShowFilter is cleared last; that change shows in the re-render the event callback
            // triggers after this handler finishes.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            ShowFilter = false;
        }

        /// <summary>
        /// Looks in Notebook for a filter block equivalent to what GenerateFilter would build for
        /// this entry. Candidates are first narrowed by the exact runtime type name of the block's
        /// Filter, so a subclass would not match. The first candidate that passes the matching
        /// CheckIf*Existing predicate wins and is stored on both the entry's FilterBlock and
        /// ExistingFilter. Each negative kind uses the same predicate as its positive partner, with
        /// removeFilter set to true.
        /// </summary>
        private bool CheckIfExisting(QuickFilterItemComponent quickFilter)
        {
            if (quickFilter == null)
                return false;

            // Collects the notebook's FilterBlocks; a null Notebook or Blocks makes the whole
            // chain null, and the method then returns false.
            var filters = Notebook?.Blocks?.Where(x => x is FilterBlock)?.Select(x => x as FilterBlock).ToList();

            if (filters == null)
                return false;

            switch (quickFilter.ActivityFilter)
            {
                // With and Without look for equality attribute filters on ActivityName1.
                case ValidActivityFilters.With:
                    var filterWith = filters.Where(x => x.Filter.GetType().Name == "FilterAttribute");

                    if (filterWith.Any())
                    {
                        var existFilterWith = filterWith.FirstOrDefault(x => CheckIfFilterAttributeExisting(x.Filter as FilterAttribute, quickFilter));
                        if (existFilterWith != null)
                        {
                            quickFilter.FilterBlock = existFilterWith;
                            ExistingFilter = existFilterWith;
                            return true;
                        }
                    }
                    return false;
                case ValidActivityFilters.Without:
                    var filterWithout = filters.Where(x => x.Filter.GetType().Name == "FilterAttribute");

                    if (filterWithout.Any())
                    {
                        var existFilterWithout = filterWithout.FirstOrDefault(x => CheckIfFilterAttributeExisting(x.Filter as FilterAttribute, quickFilter, true));
                        if (existFilterWithout != null)
                        {
                            quickFilter.FilterBlock = existFilterWithout;
                            ExistingFilter = existFilterWithout;
                            return true;
                        }
                    }
                    return false;
                // Starts-with and ends-with kinds compare the first column value against
                // ActivityName1.
                case ValidActivityFilters.StartsWith:
                    var filterStartsWith = filters.Where(x => x.Filter.GetType().Name == "FilterStartsWith");

                    if (filterStartsWith.Any())
                    {
                        var existFilterStartsWith = filterStartsWith.FirstOrDefault(x => CheckIfFilterStartsWithExisting(x.Filter as FilterStartsWith, quickFilter));
                        if (existFilterStartsWith != null)
                        {
                            quickFilter.FilterBlock = existFilterStartsWith;
                            ExistingFilter = existFilterStartsWith;
                            return true;
                        }
                    }
                    return false;
                case ValidActivityFilters.DoesntStartWith:
                    var filterDoesntStartWith = filters.Where(x => x.Filter.GetType().Name == "FilterStartsWith");

                    if (filterDoesntStartWith.Any())
                    {
                        var existFilterDoesntStartWith = filterDoesntStartWith.FirstOrDefault(x => CheckIfFilterStartsWithExisting(x.Filter as FilterStartsWith, quickFilter, true));
                        if (existFilterDoesntStartWith != null)
                        {
                            quickFilter.FilterBlock = existFilterDoesntStartWith;
                            ExistingFilter = existFilterDoesntStartWith;
                            return true;
                        }
                    }
                    return false;
                case ValidActivityFilters.EndsWith:
                    var filterEndsWith = filters.Where(x => x.Filter.GetType().Name == "FilterEndsWith");

                    if (filterEndsWith.Any())
                    {
                        var existFilterEndsWith = filterEndsWith.FirstOrDefault(x => CheckIfFilterEndsWithExisting(x.Filter as FilterEndsWith, quickFilter));
                        if (existFilterEndsWith != null)
                        {
                            quickFilter.FilterBlock = existFilterEndsWith;
                            ExistingFilter = existFilterEndsWith;
                            return true;
                        }
                    }
                    return false;
                case ValidActivityFilters.DoesntEndWith:
                    var filterDoesntEndWith = filters.Where(x => x.Filter.GetType().Name == "FilterEndsWith");

                    if (filterDoesntEndWith.Any())
                    {
                        var existFilterDoesntEndWith = filterDoesntEndWith.FirstOrDefault(x => CheckIfFilterEndsWithExisting(x.Filter as FilterEndsWith, quickFilter, true));
                        if (existFilterDoesntEndWith != null)
                        {
                            quickFilter.FilterBlock = existFilterDoesntEndWith;
                            ExistingFilter = existFilterDoesntEndWith;
                            return true;
                        }
                    }
                    return false;
                // Repeat kinds look for FilterActivityMoreThan blocks, whose polarity is carried
                // by KeepSelected rather than RemoveFilter; see CheckIfFilterRepeatsExisting.
                case ValidActivityFilters.Repeat:
                    var filterRepeat = filters.Where(x => x.Filter.GetType().Name == "FilterActivityMoreThan");

                    if (filterRepeat.Any())
                    {
                        var existFilterRepeat = filterRepeat.FirstOrDefault(x => CheckIfFilterRepeatsExisting(x.Filter as FilterActivityMoreThan, quickFilter));
                        if (existFilterRepeat != null)
                        {
                            quickFilter.FilterBlock = existFilterRepeat;
                            ExistingFilter = existFilterRepeat;
                            return true;
                        }
                    }
                    return false;
                case ValidActivityFilters.DoesntRepeat:
                    var filterDoesntRepeat = filters.Where(x => x.Filter.GetType().Name == "FilterActivityMoreThan");

                    if (filterDoesntRepeat.Any())
                    {
                        var existFilterDoesntRepeat = filterDoesntRepeat.FirstOrDefault(x => CheckIfFilterRepeatsExisting(x.Filter as FilterActivityMoreThan, quickFilter, true));
                        if (existFilterDoesntRepeat != null)
                        {
                            quickFilter.FilterBlock = existFilterDoesntRepeat;
                            ExistingFilter = existFilterDoesntRepeat;
                            return true;
                        }
                    }
                    return false;
                // The edge names are read from SelectedFilter; every caller passes SelectedFilter
                // or the entry just assigned to it, so the two agree. The filter type searched
                // mirrors GenerateWithThisFilter: "~Start" as ActivityName1 means starts-with,
                // "~End" as ActivityName2 means ends-with, and any other pair means
                // directly-follows.
                case ValidActivityFilters.WithThis:
                    var edgeActivityName1 = SelectedFilter.ComponentParameters.GetValueOrDefault("ActivityName1") as string;
                    var edgeActivityName2 = SelectedFilter.ComponentParameters.GetValueOrDefault("ActivityName2") as string;
                    if (!string.IsNullOrEmpty(edgeActivityName1) && edgeActivityName1 == "~Start")
                    {
                        var filterWithThis = filters.Where(x => x.Filter.GetType().Name == "FilterStartsWith");

                        if (filterWithThis.Any())
                        {
                            var existFilterWithThis = filterWithThis.FirstOrDefault(x => CheckIfFilterHasEdgeExisting(x.Filter as FilterStartsWith, quickFilter));
                            if (existFilterWithThis != null)
                            {
                                quickFilter.FilterBlock = existFilterWithThis;
                                ExistingFilter = existFilterWithThis;
                                return true;
                            }
                        }
                        return false;
                    }
                    else if (!string.IsNullOrEmpty(edgeActivityName2) && edgeActivityName2 == "~End")
                    {
                        var filterWithThis = filters.Where(x => x.Filter.GetType().Name == "FilterEndsWith");

                        if (filterWithThis.Any())
                        {
                            var existFilterWithThis = filterWithThis.FirstOrDefault(x => CheckIfFilterHasEdgeExisting(x.Filter as FilterEndsWith, quickFilter));
                            if (existFilterWithThis != null)
                            {
                                quickFilter.FilterBlock = existFilterWithThis;
                                ExistingFilter = existFilterWithThis;
                                return true;
                            }
                        }
                        return false;
                    }
                    else
                    {
                        var filterWithThis = filters.Where(x => x.Filter.GetType().Name == "FilterFollows");

                        if (filterWithThis.Any())
                        {
                            var existFilterWithThis = filterWithThis.FirstOrDefault(x => CheckIfFilterHasEdgeExisting(x.Filter as FilterFollows, quickFilter));
                            if (existFilterWithThis != null)
                            {
                                quickFilter.FilterBlock = existFilterWithThis;
                                ExistingFilter = existFilterWithThis;
                                return true;
                            }
                        }
                        return false;
                    }
                // Same three-way split as WithThis, but removeFilter is true, so only blocks that
                // remove matching cases count.
                case ValidActivityFilters.WithoutThis:
                    var edgeActivityName3 = SelectedFilter.ComponentParameters.GetValueOrDefault("ActivityName1") as string;
                    var edgeActivityName4 = SelectedFilter.ComponentParameters.GetValueOrDefault("ActivityName2") as string;
                    if (!string.IsNullOrEmpty(edgeActivityName3) && edgeActivityName3 == "~Start")
                    {
                        var filterWithThis = filters.Where(x => x.Filter.GetType().Name == "FilterStartsWith");

                        if (filterWithThis.Any())
                        {
                            var existFilterWithThis = filterWithThis.FirstOrDefault(x => CheckIfFilterHasEdgeExisting(x.Filter as FilterStartsWith, quickFilter, true));
                            if (existFilterWithThis != null)
                            {
                                quickFilter.FilterBlock = existFilterWithThis;
                                ExistingFilter = existFilterWithThis;
                                return true;
                            }
                        }
                        return false;
                    }
                    else if (!string.IsNullOrEmpty(edgeActivityName4) && edgeActivityName4 == "~End")
                    {
                        var filterWithThis = filters.Where(x => x.Filter.GetType().Name == "FilterEndsWith");

                        if (filterWithThis.Any())
                        {
                            var existFilterWithThis = filterWithThis.FirstOrDefault(x => CheckIfFilterHasEdgeExisting(x.Filter as FilterEndsWith, quickFilter, true));
                            if (existFilterWithThis != null)
                            {
                                quickFilter.FilterBlock = existFilterWithThis;
                                ExistingFilter = existFilterWithThis;
                                return true;
                            }
                        }
                        return false;
                    }
                    else
                    {
                        var filterWithThis = filters.Where(x => x.Filter.GetType().Name == "FilterFollows");

                        if (filterWithThis.Any())
                        {
                            var existFilterWithThis = filterWithThis.FirstOrDefault(x => CheckIfFilterHasEdgeExisting(x.Filter as FilterFollows, quickFilter, true));
                            if (existFilterWithThis != null)
                            {
                                quickFilter.FilterBlock = existFilterWithThis;
                                ExistingFilter = existFilterWithThis;
                                return true;
                            }
                        }
                        return false;
                    }
                // Kinds with no generator here never count as existing.
                default:
                    return false;
            }
        }
        /// <summary>
        /// Matches a directly-follows filter on the activity column with the same RemoveFilter
        /// flag, with ActivityFirst equal to ActivityName1 and ActivityFollows equal to
        /// ActivityName2. The static Equals treats two nulls as equal and compares strings by their
        /// characters.
        /// </summary>
        private bool CheckIfFilterHasEdgeExisting(FilterFollows filter, QuickFilterItemComponent quickFilter, bool removeFilter = false)
        {
            if (filter.AttributeName != CaseView.Log.EventTable.ActivityColumnName)
                return false;

            if (filter.FollowMethod != FollowMethodEnum.DirectlyFollows)
                return false;

            if (filter.RemoveFilter != removeFilter)
                return false;

            if (!Equals(filter.ActivityFirst, quickFilter.ComponentParameters.GetValueOrDefault("ActivityName1")))
                return false;

            if (!Equals(filter.ActivityFollows, quickFilter.ComponentParameters.GetValueOrDefault("ActivityName2")))
                return false;

            return true;
        }
        /// <summary>
        /// Edge form of the starts-with check: the first column value is compared with
        /// ActivityName2, the activity after "~Start", whereas CheckIfFilterStartsWithExisting
        /// compares with ActivityName1. ElementAtOrDefault(0) gives null for an empty list.
        /// </summary>
        private bool CheckIfFilterHasEdgeExisting(FilterStartsWith filter, QuickFilterItemComponent quickFilter, bool removeFilter = false)
        {
            if (filter.ColumnName != CaseView.Log.EventTable.ActivityColumnName)
                return false;



            if (filter.RemoveFilter != removeFilter)
                return false;

            if (!Equals(filter.ColumnValues.ElementAtOrDefault(0), quickFilter.ComponentParameters.GetValueOrDefault("ActivityName2")))
                return false;

            return true;
        }
        /// <summary>
        /// Edge form of the ends-with check: the first column value must equal ActivityName1, the
        /// activity before "~End", the same parameter CheckIfFilterEndsWithExisting compares.
        /// </summary>
        private bool CheckIfFilterHasEdgeExisting(FilterEndsWith filter, QuickFilterItemComponent quickFilter, bool removeFilter = false)
        {
            if (filter.ColumnName != CaseView.Log.EventTable.ActivityColumnName)
                return false;



            if (filter.RemoveFilter != removeFilter)
                return false;

            if (!Equals(filter.ColumnValues.ElementAtOrDefault(0), quickFilter.ComponentParameters.GetValueOrDefault("ActivityName1")))
                return false;

            return true;
        }
        /// <summary>
        /// Only a count of exactly 1 matches, the value GenerateRepeatFilter writes. Polarity is
        /// inverted compared with the other checks: KeepSelected must equal !removeFilter, so for
        /// DoesntRepeat (removeFilter true) the block needs KeepSelected false. No column is
        /// compared because GenerateRepeatFilter sets none.
        /// </summary>
        private bool CheckIfFilterRepeatsExisting(FilterActivityMoreThan filter, QuickFilterItemComponent quickFilter, bool removeFilter = false)
        {
            if (filter.MoreThanCount != 1)
                return false;

            if (filter.KeepSelected != !removeFilter)
                return false;

            if (!Equals(filter.ActivityValue, quickFilter.ComponentParameters.GetValueOrDefault("ActivityName1")))
                return false;

            return true;
        }

        /// <summary>
        /// Matches an ends-with filter on the activity column with the same RemoveFilter flag whose
        /// first value equals ActivityName1; a block with null ColumnValues never matches. Only the
        /// first value is compared, so a block listing further values after it still matches.
        /// </summary>
        private bool CheckIfFilterEndsWithExisting(FilterEndsWith filter, QuickFilterItemComponent quickFilter, bool removeFilter = false)
        {
            if (filter.ColumnName != CaseView.Log.EventTable.ActivityColumnName)
                return false;

            if (filter.ColumnValues == null)
                return false;

            if (filter.RemoveFilter != removeFilter)
                return false;

            if (!Equals(filter.ColumnValues.ElementAtOrDefault(0), quickFilter.ComponentParameters.GetValueOrDefault("ActivityName1")))
                return false;

            return true;
        }

        /// <summary>
        /// Same rule as the ends-with check, applied to starts-with filters: activity column,
        /// non-null values, same RemoveFilter flag, and a first value equal to ActivityName1.
        /// </summary>
        private bool CheckIfFilterStartsWithExisting(FilterStartsWith filter, QuickFilterItemComponent quickFilter, bool removeFilter = false)
        {
            if (filter.ColumnName != CaseView.Log.EventTable.ActivityColumnName)
                return false;

            if (filter.ColumnValues == null)
                return false;



            if (filter.RemoveFilter != removeFilter)
                return false;

            if (!Equals(filter.ColumnValues.ElementAtOrDefault(0), quickFilter.ComponentParameters.GetValueOrDefault("ActivityName1")))
                return false;

            return true;
        }

        /// <summary>
        /// Matches an Equal comparison on the activity column with the same RemoveFilter flag whose
        /// CompareValue equals ActivityName1; any other compare method on the same value does not
        /// count.
        /// </summary>
        private bool CheckIfFilterAttributeExisting(FilterAttribute filter, QuickFilterItemComponent quickFilter, bool removeFilter = false)
        {
            if (filter.ColumnName != CaseView.Log.EventTable.ActivityColumnName)
                return false;

            if (filter.CompareMethod != CompareMethodEnum.Equal)
                return false;

            if (filter.RemoveFilter != removeFilter)
                return false;

            return string.Equals(filter.CompareValue, quickFilter.ComponentParameters.GetValueOrDefault("ActivityName1"));
        }

        /// <summary>
        /// Returns CSS classes for a menu row: background and darker text for the row whose Id
        /// equals the selected entry's Id, plain gray text otherwise, including when nothing is
        /// selected.
        /// </summary>
        private string IsSelected(Guid id)
        {
            if (SelectedFilter == null)
            {
                return "tw-text-gray-700";
            }

            if (SelectedFilter.Id != id)
            {
                return "tw-text-gray-700";
            }
            else
            {
                return "tw-bg-gray-100 tw-text-gray-900";
            }
        }

        /// <summary>
        /// Rebuilds the selected entry's parameters across two renders. The first render runs with
        /// RefreshGenerateComponent true, so GeneratedComponent leaves the tree. The parameters are
        /// then written, and the second render puts the fragment back, so what it renders is
        /// created again with the new values. The one-millisecond delays yield so each render can
        /// run before the next step.
        /// </summary>
        private async Task GenerateSelectedComponent()
        {
            RefreshGenerateComponent = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            // Order matters here. GenerateFilter sets SelectedFilter.FilterBlock to a new block,
            // and CheckIfExisting then replaces it with the notebook's matching block when there
            // is one. The "FilterBlock" parameter keeps the newly built block either way, and is
            // null for a kind GenerateFilter does not handle.
            SelectedFilter.ComponentParameters["FilterBlock"] = GenerateFilter(SelectedFilter.ActivityFilter);
            SelectedFilter.ComponentParameters["Exist"] = CheckIfExisting(SelectedFilter);
            SelectedFilter.ComponentParameters["Notebook"] = Notebook;
            RefreshGenerateComponent = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Sends the matched notebook block to the parent, then reruns the check. If the parent
        /// removed the block from Notebook.Blocks before its callback finished, the check fails and
        /// the Add button returns. Does nothing when no match has been recorded.
        /// </summary>
        private async Task HandleRemoveFilter()
        {
            if (ExistingFilter != null)
            {
                await OnRemoveFilter.InvokeAsync(ExistingFilter);
                IsExistingFilter = CheckIfExisting(SelectedFilter);
            }
        }
        /// <summary>
        /// Maps each ActivityFilter kind to its generator; each negative kind calls the positive
        /// generator with removeCases true. Other kinds return null, which HandleAddFilter treats
        /// as nothing to add. Every generator also assigns its block to SelectedFilter.FilterBlock.
        /// </summary>
        private FilterBlock GenerateFilter(ValidActivityFilters validActivityFilters)
        {
            FilterBlock filterBlock = null;

            switch (validActivityFilters)
            {
                case ValidActivityFilters.With:
                    filterBlock = GenerateWithFilter();
                    break;
                case ValidActivityFilters.Without:
                    filterBlock = GenerateWithFilter(true);
                    break;
                case ValidActivityFilters.StartsWith:
                    filterBlock = GenerateStartsWithFilter();
                    break;
                case ValidActivityFilters.DoesntStartWith:
                    filterBlock = GenerateStartsWithFilter(true);
                    break;
                case ValidActivityFilters.EndsWith:
                    filterBlock = GenerateEndsWithFilter();
                    break;
                case ValidActivityFilters.DoesntEndWith:
                    filterBlock = GenerateEndsWithFilter(true);
                    break;
                case ValidActivityFilters.Repeat:
                    filterBlock = GenerateRepeatFilter();
                    break;
                case ValidActivityFilters.DoesntRepeat:
                    filterBlock = GenerateRepeatFilter(true);
                    break;
                case ValidActivityFilters.WithThis:
                    filterBlock = GenerateWithThisFilter();
                    break;
                case ValidActivityFilters.WithoutThis:
                    filterBlock = GenerateWithThisFilter(true);
                    break;
                default:
                    break;
            }
            return filterBlock;
        }
        /// <summary>
        /// Builds a fresh block instead of reusing the one in ComponentParameters, hands it to the
        /// parent, and reruns the existence check so the Remove button shows once the block is in
        /// the notebook.
        /// </summary>
        private async Task HandleAddFilter()
        {
            if (SelectedFilter != null)
            {
                var filterBlock = GenerateFilter(SelectedFilter.ActivityFilter);

                if (filterBlock != null)
                {
                    await OnAddFilter.InvokeAsync(filterBlock);
                    IsExistingFilter = CheckIfExisting(SelectedFilter);
                }
            }
        }

        /// <summary>
        /// Builds a filter for a map edge from ActivityName1 to ActivityName2. For example,
        /// "~Start" to "A" gives a starts-with filter on A labeled "A is the first activity", "A"
        /// to "~End" gives an ends-with filter on A, and "A" to "B" gives a directly-follows filter
        /// labeled "B follows activity: A". The "~Start" test runs first, so a "~Start" to "~End"
        /// edge takes the starts-with branch.
        /// </summary>
        private FilterBlock GenerateWithThisFilter(bool removeCases = false)
        {
            var edgeActivityName1 = SelectedFilter.ComponentParameters.GetValueOrDefault("ActivityName1") as string;
            var edgeActivityName2 = SelectedFilter.ComponentParameters.GetValueOrDefault("ActivityName2") as string;
            if (!string.IsNullOrEmpty(edgeActivityName1) && edgeActivityName1 == "~Start")
            {
                var filter = new FilterStartsWith()
                {
                    ColumnName = CaseView.Log.EventTable.ActivityColumnName,
                    ColumnValues = new List<string>() { edgeActivityName2 ?? "" },
                    RemoveFilter = removeCases
                };
                // removeCases sets RemoveFilter and switches the label to the negative wording; a
                // null ActivityName2 was stored above as an empty string.
                var filterBlock = new FilterBlock(removeCases ? edgeActivityName2 + " isn't the first activity" : edgeActivityName2 + " is the first activity", filter);
                SelectedFilter.FilterBlock = filterBlock;
                return filterBlock;
            }
            else if (!string.IsNullOrEmpty(edgeActivityName2) && edgeActivityName2 == "~End")
            {
                var filter = new FilterEndsWith()
                {
                    ColumnName = CaseView.Log.EventTable.ActivityColumnName,
                    ColumnValues = new List<string>() { edgeActivityName1 ?? "" }.ToArray(),
                    RemoveFilter = removeCases
                };
                var filterBlock = new FilterBlock(removeCases ? edgeActivityName1 + " isn't the last activity" : edgeActivityName1 + " is the last activity", filter);
                SelectedFilter.FilterBlock = filterBlock;
                return filterBlock;
            }
            else
            {
                var filter = new FilterFollows()
                {
                    ActivityFirst = edgeActivityName1,
                    ActivityFollows = edgeActivityName2,
                    FollowMethod = FollowMethodEnum.DirectlyFollows,
                    AttributeName = CaseView.Log.EventTable.ActivityColumnName,
                    RemoveFilter = removeCases
                };
                // The label names the following activity first, then the one it follows.
                var filterBlock = new FilterBlock(removeCases ? edgeActivityName2 + " doesn't follow activity: " + edgeActivityName1 : edgeActivityName2 + " follows activity: " + edgeActivityName1, filter);
                SelectedFilter.FilterBlock = filterBlock;
                return filterBlock;
            }
        }

        /// <summary>
        /// Starts-with filter on the selected node's ActivityName1. The value is
        /// string-interpolated, so any stored object becomes its string form and a null one becomes
        /// an empty string.
        /// </summary>
        private FilterBlock GenerateStartsWithFilter(bool removeCases = false)
        {
            var nodeActivityName = SelectedFilter.ComponentParameters.GetValueOrDefault("ActivityName1");
            var filter = new FilterStartsWith()
            {
                ColumnName = CaseView.Log.EventTable.ActivityColumnName,
                ColumnValues = new List<string>() { $"{nodeActivityName}" },
                RemoveFilter = removeCases
            };
            var filterBlock = new FilterBlock(removeCases ? $"Doesn't starts with activity: {nodeActivityName}" : $"Starts with activity: {nodeActivityName}", filter);
            SelectedFilter.FilterBlock = filterBlock;
            return filterBlock;
        }

        /// <summary>
        /// Same as GenerateStartsWithFilter but for the last activity; here the column values are
        /// passed as an array.
        /// </summary>
        private FilterBlock GenerateEndsWithFilter(bool removeCases = false)
        {
            var nodeActivityName = SelectedFilter.ComponentParameters.GetValueOrDefault("ActivityName1");
            var filter = new FilterEndsWith()
            {
                ColumnName = CaseView.Log.EventTable.ActivityColumnName,
                ColumnValues = new List<string>() { $"{nodeActivityName}" }.ToArray(),
                RemoveFilter = removeCases
            };
            var filterBlock = new FilterBlock(removeCases ? $"Doesn't ends with activity: {nodeActivityName}" : $"Ends with activity: {nodeActivityName}", filter);
            SelectedFilter.FilterBlock = filterBlock;
            return filterBlock;
        }

        /// <summary>
        /// Builds a FilterActivityMoreThan with count 1 and KeepSelected true, or false for
        /// DoesntRepeat; these exact values are what CheckIfFilterRepeatsExisting looks for. The as
        /// cast turns a non-string parameter into a null ActivityValue.
        /// </summary>
        private FilterBlock GenerateRepeatFilter(bool removeCases = false)
        {
            var nodeActivityName = SelectedFilter.ComponentParameters.GetValueOrDefault("ActivityName1");
            var filter = new FilterActivityMoreThan()
            {
                ActivityValue = nodeActivityName as string,
                MoreThanCount = 1,
                KeepSelected = !removeCases,
            };

            var filterBlock = new FilterBlock(removeCases ? $"{nodeActivityName} doesn't repeat" : $"{nodeActivityName} repeats", filter);
            SelectedFilter.FilterBlock = filterBlock;
            return filterBlock;
        }

        /// <summary>
        /// Equality filter on the activity column that passes ActivityName1 as the raw object
        /// rather than a string; Without sets RemoveFilter.
        /// </summary>
        private FilterBlock GenerateWithFilter(bool removeCases = false)
        {
            var nodeActivityName = SelectedFilter.ComponentParameters.GetValueOrDefault("ActivityName1");
            var filter = new FilterAttribute()
            {
                ColumnName = CaseView.Log.EventTable.ActivityColumnName,
                CompareMethod = CompareMethodEnum.Equal,
                CompareValue = nodeActivityName,
                RemoveFilter = removeCases
            };

            var filterBlock = new FilterBlock(removeCases ? $"Without activity: {nodeActivityName}" : $"With activity: {nodeActivityName}", filter);
            SelectedFilter.FilterBlock = filterBlock;
            return filterBlock;
        }

        /// <summary>
        /// Hand-written render tree: a CascadingValue of this component wraps the child content,
        /// the dropdown and, once an entry is selected, the generated fragment and the Add or
        /// Remove button. IsFixed means descendants receive this instance once and are not
        /// re-rendered through the cascade when it changes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<ProcessMapQuickFilter>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(4, ChildContent);
                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "tw-w-full tw-flex tw-flex-col tw-space-y-2 tw-text-sm");
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "tw-z-50");
                content.OpenElement(10, "div");
                content.AddAttribute(11, "class", "tw-relative tw-inline-block tw-text-left tw-w-full tw-font-Poppins tw-bg-background tw-rounded");
                content.OpenElement(12, "div");
                content.AddMarkupContent(13, "<div class=\"tw-text-xs tw-font-medium tw-pb-1 tw-text-secondary\">Filter Cases</div>");
                content.OpenElement(14, "button");
                content.AddAttribute(15, "type", "button");
                // Toggles the menu; stopping propagation keeps the click from reaching onclick
                // handlers on enclosing elements.
                content.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowFilter = !ShowFilter; }));
                content.AddEventStopPropagationAttribute(17, "onclick", true);
                content.AddAttribute(18, "class", "tw-inline-flex tw-rounded tw-border tw-justify-between tw-w-full tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-text-gray-700 hover:tw-bg-gray-50 focus:tw-outline-none focus:tw-border-2 focus:tw-border-containerwrapper");
                content.AddAttribute(19, "id", "menu-button");
                content.AddAttribute(20, "aria-expanded", "true");
                content.AddAttribute(21, "aria-haspopup", "true");
                // The button label is the selected entry's display name, or a prompt before
                // anything is chosen.
                if (SelectedFilter != null)
                {
                    content.AddContent(22, SelectedFilter.DisplayName ?? "");
                }
                else
                {
                    content.AddContent(23, "Select option...");
                }
                content.AddMarkupContent(24, "<svg class=\"tw--mr-1 tw-ml-2 tw-h-4 tw-w-4\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" aria-hidden=\"true\"><path fill-rule=\"evenodd\" d=\"M5.293 7.293a1 1 0 011.414 0L10 10.586l3.293-3.293a1 1 0 111.414 1.414l-4 4a1 1 0 01-1.414 0l-4-4a1 1 0 010-1.414z\" clip-rule=\"evenodd\"></path></svg>");
                content.CloseElement();
                content.CloseElement();
                // The menu is built only while ShowFilter is true.
                if (ShowFilter)
                {
                    content.OpenElement(25, "div");
                    content.AddAttribute(26, "class", "tw-bg-background tw-origin-top-right tw-absolute tw-right-0 tw-w-full tw-rounded tw-shadow-lg tw-bg-background tw-ring-1 tw-ring-black tw-ring-opacity-5 tw-divide-y tw-divide-gray-100 focus:tw-outline-none");
                    content.AddAttribute(27, "role", "menu");
                    content.AddAttribute(28, "aria-orientation", "vertical");
                    content.AddAttribute(29, "aria-labelledby", "menu-button");
                    content.AddAttribute(30, "tabindex", "-1");
                    if (FilterItems != null)
                    {
                        content.OpenElement(31, "div");
                        content.AddAttribute(32, "class", "tw-py-1");
                        content.AddAttribute(33, "role", "none");
                        foreach (var quickFilter in FilterItems)
                        {
                            content.OpenElement(34, "div");
                            // Each loop iteration has its own quickFilter variable, so every row's
                            // handler receives its own entry.
                            content.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleItemSelected(quickFilter)));
                            content.AddEventStopPropagationAttribute(36, "onclick", true);
                            content.AddAttribute(37, "class", "tw-text-gray-700 tw-block tw-px-3 tw-text-xs tw-py-1 tw-cursor-pointer hover:tw-bg-containerwrapper-alternate " + IsSelected(quickFilter.Id));
                            content.AddAttribute(38, "role", "menuitem");
                            content.AddAttribute(39, "tabindex", "-1");
                            content.AddAttribute(40, "id", "menu-item-0");
                            content.AddContent(41, quickFilter.DisplayName);
                            content.CloseElement();
                        }
                        content.CloseElement();
                    }
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();
                // Nothing below the dropdown renders until an entry is chosen.
                if (SelectedFilter != null)
                {
                    // Skipped during the first of GenerateSelectedComponent's two renders.
                    if (!RefreshGenerateComponent)
                    {
                        content.AddContent(42, GeneratedComponent);
                    }
                    // Add is shown when no equivalent block is in the notebook and Remove when one
                    // is; each calls the parent through its callback.
                    if (!IsExistingFilter)
                    {
                        content.OpenElement(43, "button");
                        content.AddAttribute(44, "class", "tw-rounded tw-border tw-border-primary tw-text-xs tw-font-Roboto tw-flex tw-items-center tw-space-x-2 tw-w-full tw-h-10 tw-justify-center focus:tw-outline-none hover:tw-bg-primary tw-text-primary hover:tw-text-white");
                        content.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAddFilter));
                        content.AddMarkupContent(46, "<i class=\"fas fa-plus-circle tw-text-lg\"></i>");
                        content.AddMarkupContent(47, "<span>Add Filter Selection</span>");
                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(48, "button");
                        content.AddAttribute(49, "class", "tw-rounded tw-border tw-border-danger tw-text-xs tw-font-Roboto tw-flex tw-items-center tw-space-x-2 tw-w-full tw-h-10 tw-justify-center focus:tw-outline-none hover:tw-bg-danger tw-text-danger hover:tw-text-white");
                        content.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRemoveFilter));
                        content.AddMarkupContent(51, "<i class=\"fas fa-plus-circle tw-text-lg\"></i>");
                        content.AddMarkupContent(52, "<span>Remove Filter Selection</span>");
                        content.CloseElement();
                    }
                }
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
