/*
 * Blazor component that lets a user build a list of filters over a SuperCaseView and shows how
 * many cases survive them. On initialization it wraps each incoming filter in a FilterBlock.
 * Adding and editing go through the session bus, first a block selector dialog and then a block
 * editor, whose AddBlock and UpdateBlock callbacks feed results back. Every add, update or remove
 * rebuilds a SuperFilterList from FilterBlocks, runs it against CaseView to refresh the
 * remaining-case texts, and hands the list to OnFiltersChanged. FilterBlocks is the state shared
 * by the event handlers and BuildRenderTree.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Shared.Events;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.BlockViews.CommonViews.Filter
{
    public class SuperFilter: ComponentBase
    {
        /// <summary>
        /// Source rows that each rebuilt filter list is executed against; when null, no
        /// remaining-case figures are computed and filter names fall back to generated or mapper
        /// names.
        /// </summary>
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        /// <summary>
        /// Raised after each add, update or remove with a freshly built SuperFilterList holding the
        /// filter of every block that has one, in FilterBlocks order.
        /// </summary>
        [Parameter]
        public EventCallback<SuperFilterList> OnFiltersChanged { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Read only in OnInitialized, so a later change to this parameter leaves FilterBlocks as
        /// it is.
        /// </summary>
        [Parameter]
        public SuperFilterList Filters { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Looks up a mapper by filter type, whose DisplayName names filters that lack an English
        /// description.
        /// </summary>
        [Inject]
        public required ValdetorViewFactory ViewFactory { get; set; }

        protected override void OnInitialized()
        {
            SuperFilterId = Guid.NewGuid();
            // The list is created before the loop because GetFilterName consults FilterBlocks
            // while it is being filled: the first filter sees an empty list and skips the
            // numbered-name step, later ones do not.
            this.FilterBlocks = new List<Engine.Blocks.FilterBlock>();

            if (Filters?.List != null)
            {
                foreach (var filter in Filters.List)
                {
                    var filterBlock = new Engine.Blocks.FilterBlock(GetFilterName(filter), filter);
                    FilterBlocks.Add(filterBlock);
                }
            }

            // The returned list is discarded here; the call is made for its side effect of
            // computing OutputCaseView and the remaining-case texts before the first render.
            GenerateFilterList(FilterBlocks);
        }

        /// <summary>
        /// Working set of filters as blocks; the source for GenerateFilterList, the count badge and
        /// the rendered rows.
        /// </summary>
        public List<Engine.Blocks.FilterBlock> FilterBlocks { get; set; }

        public Guid SuperFilterId { get; set; }

        /// <summary>
        /// First step of adding a filter: asks the session bus to show a selector limited to filter
        /// block types, which calls HandleNewBlockDialogItemSelected with the chosen operation
        /// name.
        /// </summary>
        private void HandleOpenBlockSelector() 
        {
            SessionBus?.Publish(new ShowBlockSelectorDialogEvent
            {
                PublishId = Guid.NewGuid(),
                BlockType = Studio.Types.EBlockType.FilterBlockType,
                OnBlockSelected = ShowBlockSelectorDialogEvent.CreateCallback(this, HandleNewBlockDialogItemSelected),
            });
        }

        /// <summary>
        /// Result of the last filter execution; reset to null on each recalculation and left null
        /// when CaseView or the list is null.
        /// </summary>
        public SuperCaseView OutputCaseView { get; private set; }
        /// <summary>
        /// These two texts are written only when a calculation runs, so they are null before the
        /// first one and keep their earlier values when CaseView is null.
        /// </summary>
        public string RemainingPercentageText { get; private set; }
        public string RemainingCountText { get; private set; }

        /// <summary>
        /// Second step of adding: publishes a request to open the block editor with ExternalView
        /// set for the selected operator; the editor reports back through AddBlock for a new block
        /// or UpdateBlock for an edited one.
        /// </summary>
        public async Task HandleNewBlockDialogItemSelected((string operationName, bool selected) args)
        {
            SessionBus?.Publish(new OpenBlockEditorEvent
            {
                OpenBlockEditorEventId = Guid.NewGuid(),
                CaseView = this.CaseView,
                ExternalView = true,
                SelectedBlockType = (int)Studio.Types.EBlockType.FilterBlockType,
                SelectedMapperOperatorName = args.operationName, 
                OnAddBlock = OpenBlockEditorEvent.CreateCallback(this, AddBlock),
                OnUpdateBlock = OpenBlockEditorEvent.CreateCallback(this, UpdateBlock),
            });

            await Task.CompletedTask;
        }
        
        /// <summary>
        /// Accepts only filter blocks that carry a filter; anything else is ignored without
        /// notifying the parent. The block is appended, so its filter comes last in the rebuilt
        /// list.
        /// </summary>
        private async Task AddBlock(Engine.Blocks.BaseBlock block)
        {
            if (block is Engine.Blocks.FilterBlock filterBlock && filterBlock.Filter != null)
            {
                this.FilterBlocks?.Add(filterBlock);
                await this.OnFiltersChanged.InvokeAsync(GenerateFilterList(FilterBlocks));
            }
        }
        
        /// <summary>
        /// Collects the non-null filters of the blocks in order, recomputes the remaining cases
        /// from them and returns the list; a null input yields an empty list, which is still
        /// executed against CaseView.
        /// </summary>
        private SuperFilterList? GenerateFilterList(List<Engine.Blocks.FilterBlock>? filterBlocks)
        {
            var superFilterList = new SuperFilterList();
            
            if(filterBlocks != null)
            {
                foreach(var filterBlock in filterBlocks)
                {
                    var filter = filterBlock?.Filter;
                    if(filter != null)
                    {
                        superFilterList.Add(filter);
                    }
                }
            }
            
            CalculateRemainingCases(superFilterList);
            return superFilterList;
        }
        

        /// <summary>
        /// Matches the edited block to an existing one by BlockId and copies in its filter, keeping
        /// the existing block and its position; when no block matches, nothing changes and no event
        /// is raised.
        /// </summary>
        private async Task UpdateBlock(Engine.Blocks.BaseBlock block)
        {
            if (block is Engine.Blocks.FilterBlock filterBlock && filterBlock.Filter != null)
            {
                var existingFilterBlock = FilterBlocks?.FirstOrDefault(x => x.BlockId == filterBlock.BlockId);
                if (existingFilterBlock != null)
                {
                    existingFilterBlock.Filter = filterBlock.Filter;
                    await this.OnFiltersChanged.InvokeAsync(GenerateFilterList(FilterBlocks));
                }
            }
        }

        /// <summary>
        /// Removes the given block and notifies the parent with the rebuilt filters.
        /// </summary>
        private async Task RemoveFilter(Engine.Blocks.FilterBlock filter)
        {
            this.FilterBlocks?.Remove(filter);
            await this.OnFiltersChanged.InvokeAsync(GenerateFilterList(FilterBlocks));
        }

        /// <summary>
        /// Opens the block editor with this block and its operator type name; the same AddBlock and
        /// UpdateBlock callbacks are wired, so the editor's result decides whether this block's
        /// filter is replaced or a new block is appended.
        /// </summary>
        private async Task UpdateFilter(Engine.Blocks.FilterBlock filterBlock)
        {
            SessionBus?.Publish(new OpenBlockEditorEvent
            {
                Block = filterBlock,
                OpenBlockEditorEventId = Guid.NewGuid(),
                CaseView = this.CaseView,
                ExternalView = true, 
                SelectedBlockType = (int)Studio.Types.EBlockType.FilterBlockType,
                SelectedMapperOperatorName = filterBlock.GetOperatorTypeName(), 
                OnAddBlock = OpenBlockEditorEvent.CreateCallback(this, AddBlock),
                OnUpdateBlock = OpenBlockEditorEvent.CreateCallback(this, UpdateBlock),
            });

            await Task.CompletedTask;
        }

        /// <summary>
        /// Picks a display name in three tiers: the filter's English description against CaseView,
        /// then a generated name when any blocks exist, then the mapper's DisplayName, which can
        /// still come back null if no mapper is found.
        /// </summary>
        private string GetFilterName(IFilter filter)
        {
            var filterName = string.Empty;
            if (this.CaseView != null)
            {
                filterName = filter.ToEnglish(this.CaseView);
            }
            
            if (string.IsNullOrWhiteSpace(filterName))
            {
                if (this.FilterBlocks?.Any() == true)
                {
                    var count = 1;
                    // count starts at 1 on every call, so a generated name is either the bare base
                    // name or that name followed by 1.
                    filterName = GenerateFilterBlockName(filter, this.FilterBlocks.Select(x => x.Filter), count);
                }
                
                if (string.IsNullOrWhiteSpace(filterName))
                {
                    filterName = this.ViewFactory?.GetMapper(filter.GetType())?.DisplayName;
                }
            }

            return filterName;
        }
        
        /// <summary>
        /// Takes the mapper DisplayName of the filter's type as base name, defaulting to filter. If
        /// any listed filter's mapper name starts with that base name, ignoring case, the count is
        /// appended: with base name X and count 1 the result is X 1, since count++ yields the value
        /// passed in.
        /// </summary>
        private string GenerateFilterBlockName(IFilter filter, IEnumerable<IFilter> filters, int count)
        {
            var blockName = "filter";

            var mapper =this.ViewFactory.GetMapper(filter.GetType());
            if (!string.IsNullOrEmpty(mapper?.DisplayName))
            {
                blockName = mapper.DisplayName;
            }
            
            if (filters.Any(x => this.ViewFactory.GetMapper(x.GetType()).DisplayName.StartsWith(blockName, StringComparison.OrdinalIgnoreCase)))
            {
                return $"{blockName} {count++}";
            }

            return blockName;
        }
        
        // Calculate the percentage of remaining cases
        private void CalculateRemainingCases(SuperFilterList filterList)
        {
            // Cleared first so an early return leaves no output view from an earlier run.
            this.OutputCaseView = null;
            if (this.CaseView == null)
            {
                return;
            }

            if(filterList == null)
            {
                return;
            }

            // Runs the whole filter list against the source view; the input and output row counts
            // feed both texts.
            this.OutputCaseView = filterList.Execute(this.CaseView);

            // Example: 200 rows in and 50 out gives 0.25, which the P1 format shows as 25.0% of
            // cases (culture-dependent), and the count text reads 50 of 200.
            var remainingPercentage = CalculatePercent(this.CaseView.Rows.Count, this.OutputCaseView.Rows.Count);

            this.RemainingPercentageText = $"{remainingPercentage:P1} of cases";
            this.RemainingCountText = $"{this.OutputCaseView.Rows.Count} of {this.CaseView.Rows.Count}";
   
            // Requests a re-render so the new texts show when this runs from an event callback
            // rather than from a render cycle.
            StateHasChanged();
        }
        
        /// <summary>
        /// Fraction of rows kept, between 0 and 1 when the output has no more rows than the input.
        /// Zero input rows returns 0 instead of dividing by zero; equal counts return exactly 1;
        /// otherwise, for example, 37 of 40 gives 0.925.
        /// </summary>
        public double CalculatePercent(int caseCountBefore, int caseCountAfter)
        {
            if(caseCountBefore == 0)
            {
                return 0;
            }
            if(caseCountBefore == caseCountAfter)
            {
                return 1;
            }
            return (double)caseCountAfter / (double)caseCountBefore;
        }

        /// <summary>
        /// Markup is built by hand with fixed sequence numbers that Blazor's diffing uses to match
        /// elements between renders, so each call site must keep its number when this is edited.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-font-Poppins tw-space-y-3 tw-w-full");

            // Header row
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-rounded-lg tw-border tw-overflow-hidden tw-w-full");

            __builder.OpenElement(4, "div");
            // The colour of the left bar signals whether any filter block exists.
            var indicatorColor = this.FilterBlocks?.Any() == true ? "tw-bg-danger-light-alternate" : "tw-bg-primary";
            __builder.AddAttribute(5, "class", "tw-h-11 tw-w-2 " + indicatorColor);
            __builder.CloseElement();
            __builder.AddMarkupContent(6, "\r\n        ");

            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "tw-flex tw-items-center tw-space-x-6 tw-flex-1 tw-px-3 tw-py-1.5");
            __builder.AddMarkupContent(9, "<span class=\"tw-font-Poppins tw-font-semibold tw-text-base tw-text-headertext tw-truncate\">Filters</span>");

            // The count badge appears only when at least one block exists.
            if (this.FilterBlocks?.Any() == true)
            {
                __builder.OpenElement(10, "span");
                __builder.AddAttribute(11, "class", "tw-w-5 tw-h-5 tw-flex tw-items-center tw-justify-center tw-text-white tw-font-semibold tw-rounded-full tw-text-xs tw-bg-secondary");
                __builder.AddContent(12, this.FilterBlocks?.Count);
                __builder.CloseElement();
            }

            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "tw-flex tw-flex-col");
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "tw-font-Poppins tw-font-semibold tw-text-xs tw-text-headertext tw-truncate");
            // Empty until a calculation with a non-null CaseView has run.
            __builder.AddContent(17, this.RemainingPercentageText);
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\r\n                ");
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "tw-font-Poppins tw-font-medium tw-text-xs tw-text-headertext-hover tw-truncate");
            __builder.AddContent(21, this.RemainingCountText);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\r\n        ");

            // Add filter button
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "tw-flex tw-space-x-2 tw-px-3 tw-items-center tw-cursor-pointer");
            // Clicking here starts the add flow through HandleOpenBlockSelector.
            __builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(HandleOpenBlockSelector)));
            __builder.AddMarkupContent(26, "<span class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext tw-truncate\">Add Filter</span>\r\n            ");
            __builder.AddMarkupContent(27, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m12.002 2c5.518 0 9.998 4.48 9.998 9.998 0 5.517-4.48 9.997-9.998 9.997-5.517 0-9.997-4.48-9.997-9.997 0-5.518 4.48-9.998 9.997-9.998zm-.747 9.25h-3.5c-.414 0-.75.336-.75.75s.336.75.75.75h3.5v3.5c0 .414.336.75.75.75s.75-.336.75-.75v-3.5h3.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75h-3.5v-3.5c0-.414-.336-.75-.75-.75s-.75.336-.75.75z\" fill-rule=\"nonzero\"></path></svg>");
            __builder.CloseElement();
            __builder.CloseElement();

            // Filter list
            if (this.FilterBlocks != null && this.FilterBlocks.Any())
            {
                // Each row reuses the same sequence numbers on every iteration, as Blazor expects
                // for a loop body.
                foreach (var filterBlock in this.FilterBlocks)
                {
                    __builder.OpenElement(28, "div");
                    __builder.AddAttribute(29, "class", "tw-flex tw-p-3 tw-space-x-3 tw-rounded-lg tw-border tw-justify-between");
                    __builder.AddMarkupContent(30, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M2.628 1.601C5.028 1.206 7.49 1 10 1s4.973.206 7.372.601a.75.75 0 0 1 .628.74v2.288a2.25 2.25 0 0 1-.659 1.59l-4.682 4.683a2.25 2.25 0 0 0-.659 1.59v3.037c0 .684-.31 1.33-.844 1.757l-1.937 1.55A.75.75 0 0 1 8 18.25v-5.757a2.25 2.25 0 0 0-.659-1.591L2.659 6.22A2.25 2.25 0 0 1 2 4.629V2.34a.75.75 0 0 1 .628-.74Z\" clip-rule=\"evenodd\"></path></svg>\r\n                        ");

                    __builder.OpenElement(31, "div");
                    __builder.AddAttribute(32, "class", "tw-flex-1 tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext tw-truncate");
                    // The name is recomputed from the filter on each render instead of being read
                    // from the block, so it follows edits to the filter.
                    __builder.AddContent(33, GetFilterName(filterBlock.Filter));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(34, "\r\n                        ");

                    // Edit icon
                    __builder.OpenElement(35, "svg");
                    // The lambda captures this iteration's block, so each row's icon edits its own
                    // filter.
                    __builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateFilter(filterBlock)));
                    __builder.AddAttribute(37, "class", "tw-w-4 tw-h-4 tw-cursor-pointer");
                    __builder.AddAttribute(38, "fill", "currentColor");
                    __builder.AddAttribute(39, "xmlns", "http://www.w3.org/2000/svg");
                    __builder.AddAttribute(40, "viewBox", "0 0 24 24");
                    __builder.AddMarkupContent(41, "<title>Edit</title>\r\n                            <path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path>");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(42, "\r\n                        ");

                    // Remove icon
                    __builder.OpenElement(43, "svg");
                    // Also bound to this row's block; removal rebuilds the list and notifies the
                    // parent.
                    __builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFilter(filterBlock)));
                    __builder.AddAttribute(45, "class", "tw-w-4 tw-h-4 tw-cursor-pointer");
                    __builder.AddAttribute(46, "fill", "currentColor");
                    __builder.AddAttribute(47, "clip-rule", "evenodd");
                    __builder.AddAttribute(48, "fill-rule", "evenodd");
                    __builder.AddAttribute(49, "stroke-linejoin", "round");
                    __builder.AddAttribute(50, "stroke-miterlimit", "2");
                    __builder.AddAttribute(51, "viewBox", "0 0 24 24");
                    __builder.AddAttribute(52, "xmlns", "http://www.w3.org/2000/svg");
                    __builder.AddMarkupContent(53, "<title>Remove</title>\r\n                            <path d=\"m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z\" fill-rule=\"nonzero\"></path>");
                    __builder.CloseElement();

                    __builder.CloseElement();
                }
            }

            __builder.CloseElement();
        }
    }
}
