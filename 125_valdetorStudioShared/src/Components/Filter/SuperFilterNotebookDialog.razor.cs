/*
 * A Blazor dialog that edits a SuperFilterList by showing each filter as a block in a temporary,
 * in-memory notebook. On initialization it replaces a null FilterList with an empty one, builds an
 * investigation and notebook with one FilterBlock per filter, and sets options that hide the
 * alert, calculator, thumbnail and title controls and disable the execution queue. The body
 * renders a NotebookView over that notebook. The footer's update button collects the filters of
 * the notebook's FilterBlocks into a new list and passes it to OnFiltersChanged. Closing only
 * invokes OnClose, so edits reach the caller only through the update button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Pages.Notebook;
using valdetor.Studio.Shared.Pages.Notebook.Views;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.Filter
{
    public class SuperFilterNotebookDialog : ComponentBase
    {
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public SuperFilterList FilterList { get; set; }

        [Parameter]
        public EventCallback<SuperFilterList> OnFiltersChanged { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public ValdetorViewFactory ValdetorViewFactory { get; set; }

        /// <summary>
        /// GenerateFilterBlockName reads display names from this factory; when it is null, every
        /// block name falls back to "filter".
        /// </summary>
        [Inject]
        public ValdetorViewFactory ViewFactory { get; set; }

        /// <summary>
        /// Created in GenerateTempNotebook and read by HandleFiltersUpdated, so the blocks the user
        /// adds or removes in the NotebookView decide the list sent back.
        /// </summary>
        public ValdetorNotebook FilterNotebook { get; set; }
        /// <summary>
        /// Assigned by the component reference capture when the NotebookView renders.
        /// </summary>
        public NotebookView NotebookViewReference { get; set; }

        public NotebookComponentOptions NotebookOptions { get; private set; }

        protected override void OnInitialized()
        {
            // The empty replacement is written back to the parameter property, so later code sees
            // a list instead of null.
            if (FilterList == null)
            {
                FilterList = new SuperFilterList();
            }

            GenerateTempNotebook(FilterList);
            NotebookOptions = new NotebookComponentOptions
            {
                HideAddAlertButton = true,
                HideAddCalculatorButton = true,
                HideGenerateThumbnailButton = true,
                HideEditorTitleDescription = true,
                DisableExecutionQueue = true
            };
        }

        private void GenerateTempNotebook(SuperFilterList filterList)
        {
            // The investigation gets the case view's log when a CaseView is supplied, otherwise
            // null; the notebook is tied to the investigation's output block and then added to it.
            ValdetorInvestigation valdetorInvestigation = new ValdetorInvestigation("SuperFilterInvestigation", CaseView?.Log);
            FilterNotebook = new ValdetorNotebook("FilterNotebook", valdetorInvestigation.OutputBlock);
            valdetorInvestigation.AddNotebook(FilterNotebook);

            // With no list the notebook still exists but stays empty, so the dialog body still
            // renders a NotebookView.
            if (filterList?.List == null)
            {
                return;
            }

            // count starts at 1 and rises once per filter, whether or not a given name uses it.
            int count = 1;
            foreach (var filter in filterList.List)
            {
                var filterBlock = new FilterBlock(GenerateFilterBlockName(filter, FilterNotebook, count++), filter);
                FilterNotebook.AddBlock(filterBlock, false);
            }
        }

        /// <summary>
        /// The name is the mapper's display name or "filter", with a number suffix only when an
        /// existing block title already starts with that name, ignoring case. For example, the
        /// first filter with display name "Range" (count 1) is named "Range"; if that block's title
        /// starts with "Range", the second (count 2) becomes "Range 2". The increment on return
        /// changes only this method's copy of count.
        /// </summary>
        private string GenerateFilterBlockName(IFilter filter, ValdetorNotebook filterNotebook, int count)
        {
            if (filterNotebook == null)
            {
                throw new System.ArgumentNullException(nameof(filterNotebook));
            }
            string blockName = "filter";
            if (ViewFactory != null)
            {
                var mapper = ViewFactory.GetMapper(filter.GetType());

                if (!string.IsNullOrEmpty(mapper?.DisplayName))
                {
                    blockName = mapper.DisplayName;
                }
            }

            // This is a prefix match, so an existing title such as "Filter 3" also counts as a
            // clash for the name "filter".
            if (filterNotebook.Blocks.Any(x => x.Title != null && x.Title.StartsWith(blockName, StringComparison.OrdinalIgnoreCase)))
            {
                return $"{blockName} {count++}";
            }
            return blockName;
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Requests one extra render right after the first; later renders do not repeat it.
            if (firstRender)
            {
                StateHasChanged();
            }
        }

        private async System.Threading.Tasks.Task HandleFiltersUpdated()
        {
            if (FilterNotebook != null)
            {
                // Build a SuperFilterList from the individual FilterBlocks
                var filterList = new SuperFilterList();

                // Only FilterBlock instances are kept, and blocks with a null Filter are skipped
                // below, so the result can have fewer entries than the notebook has blocks.
                var filterBlocks = FilterNotebook.Blocks?
                    .Where(x => x is FilterBlock)
                    .OfType<FilterBlock>();

                if (filterBlocks != null)
                {
                    foreach (var filterBlock in filterBlocks)
                    {
                        if (filterBlock?.Filter != null)
                        {
                            filterList.List.Add(filterBlock.Filter);
                        }
                    }
                }

                // Sends a newly built list and leaves FilterList unchanged; the dialog does not
                // close itself here.
                await OnFiltersChanged.InvokeAsync(filterList);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Height", "95%");
            builder.AddComponentParameter(2, "Width", "90%");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, async () =>
            {
                // Closing passes no filters back; any unsaved notebook edits are simply not
                // reported.
                await OnClose.InvokeAsync(EventCallback.Empty);
            }));
            builder.AddAttribute(5, "Body", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenElement(6, "div");
                bodyBuilder.AddAttribute(7, "class", "tw-w-full tw-h-full tw-flex");
                bodyBuilder.OpenElement(8, "div");
                bodyBuilder.AddAttribute(9, "class", "tw-flex-1 tw-overflow-hidden");
                if (FilterNotebook != null)
                {
                    bodyBuilder.OpenComponent<NotebookView>(10);
                    bodyBuilder.AddComponentParameter(11, "NotebookOptions", NotebookOptions);
                    bodyBuilder.AddComponentParameter(12, "Notebook", FilterNotebook);
                    bodyBuilder.AddComponentParameter(13, "InMemory", true);
                    bodyBuilder.AddComponentReferenceCapture(14, value => NotebookViewReference = (NotebookView)value);
                    bodyBuilder.CloseComponent();
                }
                bodyBuilder.CloseElement();
                bodyBuilder.CloseElement();
            }));
            builder.AddAttribute(15, "Footer", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenElement(16, "div");
                footerBuilder.AddAttribute(17, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
                footerBuilder.OpenComponent<SuperButton>(18);
                // Clicking the localized "Action.Update" button runs HandleFiltersUpdated.
                footerBuilder.AddComponentParameter(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleFiltersUpdated));
                footerBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddContent(21, (string)L["Action.Update"]);
                }));
                footerBuilder.CloseComponent();
                footerBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
