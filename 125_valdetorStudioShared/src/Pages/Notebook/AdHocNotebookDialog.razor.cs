/*
 * Hosts a temporary notebook built from a list of blocks. On initialization it creates a new
 * investigation over the cached log of the target notebook's dataset, copies the given blocks into
 * a new notebook and selects the last block for display and editing. After the first render it
 * executes the whole notebook and reads the selected block's parameters through its editor type.
 * Editing publishes an OpenBlockEditorEvent, and the matching UpdateBlockNotebookEvent re-executes
 * from the changed block; the subscription made in OnInitialized is released in Dispose. The
 * blocks can then be copied into the target notebook, or saved as a new notebook in the target's
 * investigation.
 */
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Components;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.TenantCache;
using valdetor.SolutionIO;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.Notebook
{
    public partial class AdHocNotebookDialog : ComponentBase, IDisposable
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Parameter]
        public required EventCallback OnClose { get; set; }

        [Parameter]
        public required List<BaseBlock> Blocks { get; set; }

        [Parameter]
        public required string Title { get; set; }

        [Parameter]
        public ValdetorNotebook? TargetNotebook { get; set; }

        [Parameter]
        public bool DisplayOnly { get; set; } = false;

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ValdetorViewFactory ValdetorViewFactory { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Holds the ids returned by SessionBus.Subscribe, which Dispose unsubscribes. It stays
        /// null if OnInitialized returned early or no bus was injected.
        /// </summary>
        public List<Guid>? Subscriptions { get; private set; } = null;

        public ValdetorNotebook? CurrentNotebook { get; set; }
        public BaseBlock? Block { get; private set; }
        public Dictionary<string, object>? BlockParameters { get; private set; }
        public ValdetorViewMapper? CurrentMapper { get; private set; }
        /// <summary>
        /// A new Guid is made on each EditBlock call and sent as the event's
        /// OpenBlockEditorEventId.
        /// </summary>
        public Guid EditBlockEventId { get; private set; } = Guid.Empty;
        /// <summary>
        /// True only between the two renders inside Refresh.
        /// </summary>
        public bool Refreshing { get; private set; } = false;

        protected override void OnInitialized()
        {
            // A missing target notebook, investigation or dataset id gives null here.
            // GenerateInvestigation then returns null, so initialization stops before
            // CurrentNotebook is created or any subscription is made.
            var datasetId = TargetNotebook?.Investigation?.DatasetId;

            var investigation = GenerateInvestigation(datasetId);
            if (investigation == null)
                return;

            // A blank or whitespace title falls back to "Analysis".
            CurrentNotebook = new ValdetorNotebook(string.IsNullOrWhiteSpace(Title) ? "Analysis" : Title, investigation.OutputBlock);
            if (Blocks != null)
            {
                // Only the last block is selected. An empty list returns here, so the notebook is
                // never added to the investigation and no subscription is made.
                Block = Blocks.LastOrDefault();
                if (Block == null)
                    return;
                CurrentMapper = ValdetorViewFactory?.GetMapper(Block.GetOperatorTypeName(), false);
                foreach (var block in Blocks)
                {
                    CurrentNotebook.AddBlock(block, false);
                }
            }

            investigation.AddNotebook(CurrentNotebook);

            if (SessionBus != null)
            {
                // The handler checks the event's notebook id, so updates meant for other notebooks
                // are ignored.
                Subscriptions = [
                    SessionBus.Subscribe<UpdateBlockNotebookEvent>(async (x) => {
                        await UpdateBlock(x);
                    })
                ];
            }
        }

        private async Task UpdateBlock(UpdateBlockNotebookEvent x)
        {
            // Events with no notebook id or no block are dropped.
            if (x.NotebookId == null) return;
            if (x.Block == null) return;
            if (x.NotebookId == CurrentNotebook?.NotebookId)
            {
                await UpdateBlock(x.Block);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Execution waits for the first render, and parameters are read only after it,
                // from the executed blocks.
                CurrentNotebook?.ExecuteAll();
                await SetBlockParameters(Block);
                // The one-millisecond delay yields before the re-render, which InvokeAsync runs on
                // the renderer's dispatcher.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task SetBlockParameters(BaseBlock? block)
        {
            if (block == null)
            {
                // A null block yields a single "Error" entry with an empty value, the same shape
                // that is used when GetParameters throws.
                this.BlockParameters = new Dictionary<string, object>(){
                    {"Error", "" }
                    };
                return;
            }

            // With no mapper or editor type, BlockParameters keeps its previous value, but the
            // component still re-renders below.
            if (CurrentMapper?.EditorType != null)
            {
                // The editor is made only to read parameters from the block; a type that does not
                // derive from ValdetorEditorBase leaves BlockParameters unchanged.
                var editor = Activator.CreateInstance(CurrentMapper.EditorType) as ValdetorEditorBase;
                if (editor != null)
                {
                    try
                    {
                        BlockParameters = editor.GetParameters(block);
                    }
                    catch (Exception)
                    {
                        BlockParameters = new Dictionary<string, object>(){
                        {"Error", "" }
                        };
                    }
                }
            }
            await Task.Delay(1);
            await InvokeAsync(() => StateHasChanged());
        }

        private ValdetorInvestigation? GenerateInvestigation(Guid? datasetId)
        {
            if (datasetId == null)
                return null;

            var loadedLog = ValdetorCache.GetLoadedLog(datasetId.Value);
            // Appending a new Guid keeps each generated investigation name distinct.
            return new ValdetorInvestigation($"Investigation - {Guid.NewGuid()}", loadedLog)
            {
                DatasetId = datasetId.Value,
                CreatedByUserId = ApplicationState.GetCurrentUserId(),
                DateCreated = DateTime.UtcNow,
                CreatedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName()
            };
        }

        private ValdetorNotebook? CreateNotebookFromMcl(string mcltext)
        {
            // Nothing is created without the target's investigation, because the new notebook
            // needs its output block and is saved into it.
            if (TargetNotebook?.Investigation == null)
                return null;

            MclReader reader = new MclReader();
            var newNotebook = reader.CreateNotebookFromMclWithoutDashboard(mcltext, TargetNotebook.Investigation.OutputBlock, false);

            SaveNotebookToInvestigation(newNotebook);
            return newNotebook;
        }

        private void EditBlock()
        {
            if (Block == null)
                return;

            if (this.CurrentMapper == null)
                return;

            // EditBlock returns early without a selected block or mapper.
            this.EditBlockEventId = Guid.NewGuid();
            this.SessionBus?.Publish(new OpenBlockEditorEvent()
            {
                Block = Block,
                CaseView = Block.OutputCaseView,
                ExternalView = false,
                Notebook = this.CurrentNotebook,
                OpenBlockEditorEventId = EditBlockEventId,
                SelectedBlockType = (int)CurrentMapper.BlockType,
                SelectedMapperOperatorName = Block.GetOperatorTypeName(),
            });
        }

        private async Task UpdateBlock(BaseBlock block)
        {
            if (CurrentNotebook == null)
                return;
            try
            {
                // User ids and the modification time are stamped before execution. Feedback is
                // cleared.
                CurrentNotebook.ModifiedByUserId = ApplicationState.GetCurrentUserId();
                block.ModifiedByUserId = ApplicationState.GetCurrentUserId();
                block.DateModified = DateTime.UtcNow;
                block.FeedbackRequired = false;

                if (block.AutoTitle)
                {
                    var title = block.OperatorToEnglish();
                    if (!String.IsNullOrWhiteSpace(title))
                    {
                        // Auto titles are capped at 300 characters, so a 450-character description
                        // keeps its first 300. A blank description leaves the existing title.
                        if (title.Length > 300)
                        {
                            title = title.Substring(0, 300);
                        }
                        block.Title = title;
                    }
                }

                // Re-executes the notebook starting at the changed block.
                CurrentNotebook.ExecuteFromBlock(block);

                // Block is replaced before Refresh, so the parameters are read from the updated
                // block.
                Block = block;
                await Refresh();
            }
            catch (Exception ex)
            {
                // Any exception from stamping, titling or execution is shown as an error. In that
                // case Block is left unchanged and no refresh happens.
                MessageService?.ShowError(ex);
            }
        }

        private void AddBlockToNotebook()
        {
            if (CurrentNotebook != null)
            {
                // Every block of the temporary notebook is copied into the target notebook, and
                // the whole target is then re-executed.
                foreach (var block in CurrentNotebook.Blocks)
                {
                    TargetNotebook?.AddBlock(block, false);
                }

                TargetNotebook?.ExecuteAll();
                MessageService?.ShowSuccess(L["Notebook.BlocksAdded"]);
            }
        }

        private void CreateNewAnalysis()
        {
            if (CurrentNotebook != null)
            {
                // The notebook is serialized to MCL text and read back into a new notebook that is
                // bound to the target investigation's output block.
                var mclText = MclWriter.SaveNotebookToJson(CurrentNotebook);
                CreateNotebookFromMcl(mclText);
                MessageService?.ShowSuccess(L["Notebook.AnalysisCreated"]);
            }
        }

        private async Task Refresh()
        {
            // Refreshing is true for the first render and false for the second, with the parameter
            // reload in between.
            Refreshing = true;
            await Task.Delay(1);
            await InvokeAsync(() => StateHasChanged());
            await SetBlockParameters(Block);
            Refreshing = false;
            await Task.Delay(1);
            await InvokeAsync(() => StateHasChanged());
        }

        private void SaveNotebookToInvestigation(ValdetorNotebook newNotebook)
        {
            if (TargetNotebook?.Investigation == null)
                return;
            if (newNotebook == null)
                return;

            // The name is made unique within the investigation before the notebook is added and
            // saved.
            newNotebook.Name = TargetNotebook.Investigation.CreateNewUniqueNotebookName(newNotebook.Name);

            TargetNotebook.Investigation.AddNotebook(newNotebook);
            // The notebook is persisted under the current project, and then its dashboard and
            // panels are saved.
            var notebookIO = new NotebookIO(ApplicationState.GetCurrentProjectId(), DbService.Database);
            notebookIO.SaveNotebook(TargetNotebook.Investigation.InvestigationId, newNotebook);
            ApplicationState.SaveDashboardAndPanels(newNotebook.NotebookDashboard, true);
        }

        public void Dispose()
        {
            // Releases each bus subscription so the handler stops calling into a disposed
            // component.
            Subscriptions?.ForEach(x => SessionBus?.Unsubscribe(x));
        }
    }
}
