using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.Studio.Shared.Pages.Notebook.Components;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews.CommonViews.Process;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.Notebook.Views
{
    public partial class ExploreView
    {
        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        /// <summary>
        /// Holds an entity of the type ValdetorNotebook.
        /// </summary>
        [Parameter]
        public ValdetorNotebook? Notebook { get; set; }
        [Parameter]
        public List<TabItem>? Tabs { get; set; }
        [Parameter]
        public TabItem? CurrentTab { get; set; }

        [Parameter]
        public bool ReadOnly { get; set; }

        [Parameter]
        public ENotebookViewType? InitialViewType { get; set; }

        [Inject]
        public ILogger<ExploreView>? Log { get; set; }

        /// <summary>
        /// Holds an entity of the type EventCallback<TabItem>.
        /// </summary>
        [Parameter]
        public EventCallback<TabItem> OnTabUpdated { get; set; }

        [Parameter]
        public EventCallback<TabItem> OnNotebookPinned { get; set; }

        [Parameter]
        public EventCallback<ValdetorProcessMapSettings> OnProcessMapSettingsChanged { get; set; }

        [Parameter]
        public ValdetorProcessMapSettings? ProcessMapSettings { get; set; }

        [Parameter]
        public bool IsBaseKnowledge { get; set; }

        [Inject]
        public MessageService? MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        public NotebookOutputContent? NotebookOutputContentReference { get; set; }

        public NotebookWrapperComponent? NotebookWrapperReference { get; set; }

        public bool RefreshingOutput { get; private set; }

        public Guid? TempNotebookId { get; private set; }

        /// <summary>
        /// Set before OnParametersSetAsync runs so the initial notebook is not treated as a switch
        /// that refreshes the output.
        /// </summary>
        protected override void OnInitialized()
        {
            TempNotebookId = Notebook?.NotebookId;

            // Indicates that we are initializing tabs for the first time
            InitializeTabs();

            // InitializeTabs must run first. A view missing from Tabs, such as Explore or Dashboard on a base
            // knowledge notebook, opens the first tab.
            if (InitialViewType == null)
            {
                CurrentTab = Tabs?.FirstOrDefault();
            }
            else
            {
                CurrentTab = Tabs?.FirstOrDefault(x => x.View == InitialViewType.Value) ?? Tabs?.FirstOrDefault();
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            try
            {
                // Only a different notebook id resets the tab and output. Other parameter updates
                // keep the user's current tab.
                if (TempNotebookId != Notebook?.NotebookId)
                {
                    TempNotebookId = Notebook?.NotebookId;

                    if (Notebook != null)
                    {
                        if (Notebook.NotebookType == null)
                        {
                            CurrentTab = Tabs?.FirstOrDefault();
                        }
                        else
                        {
                            // NotebookType is matched against the view enum's integer value. A view
                            // without a tab of its own (an analysis saved in the Explore view) opens
                            // the first tab, as on the first notebook.
                            CurrentTab = Tabs?.FirstOrDefault(x => (int)x.View == Notebook.NotebookType.Value) ?? Tabs?.FirstOrDefault();
                        }
                    }
                    // This runs even when Notebook is now null, leaving CurrentTab unchanged.
                    await UpdateOutput();
                }
            }
            catch (Exception ex)
            {
                // With no MessageService the exception is not shown anywhere.
                MessageService?.ShowError(ex);
            }
        }

        /// <summary>
        /// This replaces any Tabs passed in by the parent. It runs only once, so a later change to
        /// IsBaseKnowledge does not rebuild the list.
        /// </summary>
        private void InitializeTabs()
        {
            var allTabs = new List<TabItem>
            {
                new TabItem { DisplayName = L["ExploreView.Tab.Notebook"], View = ENotebookViewType.Notebook },
                new TabItem { DisplayName = L["ExploreView.Tab.Dashboard"], View = ENotebookViewType.Dashboard },
                new TabItem { DisplayName = L["ExploreView.Tab.ProcessMap"], View = ENotebookViewType.Map },
                new TabItem { DisplayName = L["ExploreView.Tab.VariantDNA"], View = ENotebookViewType.MultipleVariations },
                new TabItem { DisplayName = L["ExploreView.Tab.DataOverview"], View = ENotebookViewType.Overview },
                new TabItem { DisplayName = L["ExploreView.Tab.CaseExplorer"], View = ENotebookViewType.ShowData }
            };

            if (IsBaseKnowledge)
            {
                // Filter out ENotebookViewType.Dashboard for base knowledge notebooks
                Tabs = allTabs.Where(t => t.View != ENotebookViewType.Dashboard).ToList();
            }
            else
            {
                Tabs = allTabs;
            }
        }

        private async Task HandleTabChanged(TabItem tab)
        {
            CurrentTab = tab;
            // CurrentTab is set locally before the parent is told, so a parent that re-renders
            // passes back the same tab.
            await OnTabUpdated.InvokeAsync(CurrentTab);
        }

        /// <summary>
        /// Updates the model output and triggers state change.
        /// </summary>
        /// <remarks>
        /// This method sets the <see cref="RefreshingOutput"/> flag to true, waits for 1 millisecond, and then triggers the 
        /// <see cref="StateHasChanged"/> method to update the UI. After another 1 millisecond delay, it sets the 
        /// <see cref="RefreshingOutput"/> flag back to false and triggers the <see cref="StateHasChanged"/> method again to update the UI.
        /// 
        /// It doesn't re-execute the notebook.
        /// </remarks>
        public async Task UpdateOutput()
        {
            // While this is true the markup shows a loading indicator instead of
            // NotebookOutputContent, so the child is discarded and rebuilt.
            // NotebookOutputContentReference then points to the new instance.
            RefreshingOutput = true;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            RefreshingOutput = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleAddFilter(FilterBlock block)
        {

            if (Notebook != null)
            {
                // The creator and date are stamped before the block is added and saved, so the
                // stored block carries them.
                block.CreatedByUserId =  ApplicationState!.GetCurrentUserId();
                block.DateCreated = DateTime.UtcNow;

                Notebook.ModifiedByUserId = ApplicationState!.GetCurrentUserId();
                Notebook.AddBlock(block, false);
                ApplicationState?.SaveNotebook(Notebook);

                // Saving comes first, so if ExecuteNeeded throws the filter change is already
                // stored.
                Notebook.ExecuteNeeded();

                // This only re-renders and does not call UpdateOutput, so the output child is not
                // rebuilt.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task HandleRemoveFilter(FilterBlock block)
        {
            if (Notebook != null)
            {
                Notebook.RemoveBlock(block, false);
                ApplicationState?.SaveNotebook(Notebook);

                Notebook.ExecuteNeeded();

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Null while the output is being refreshed, because the child is not rendered then.
        /// </summary>
        public string? GetThumbnailContainerId() => NotebookOutputContentReference?.GetThumbnailContainerId();
    }
}
