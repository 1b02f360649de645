/*
 * Code-behind for a Blazor component that shows one enrichment notebook and lets the user add,
 * edit, remove, copy, paste and reorder its blocks, download a block's execution package and
 * upload a model package for an AI prediction block. The markup reads the visibility flags and
 * selection properties kept here. Commands from the block panel arrive in CommandCallbackHandler,
 * and notebook-level commands arrive in NotebookCommandHandler. Changes are made to the in-memory
 * Notebook first and then saved through ApplicationState.SaveDatasetNotebook or EnrichmentBlockIO,
 * and most are announced with EnrichmentNotebookUpdatedEvent on the session bus. The dataset and
 * its SuperLog are resolved from Notebook.Enrichment through GetDataset and GenerateLog, and the
 * editor dialog needs CurrentCaseView loaded before it opens.
 */
using valdetor.Actions;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment.Operators.AI;
using valdetor.Engine.DatasetOperators.Standards;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.Engine.Storage;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Resources;
using valdetor.Compress;
using valdetor.Shared.Extensions;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Services;
using valdetor.Shared.Services.Copy;
using valdetor.Shared.Services.Sortable;
using valdetor.Studio.TenantCache;
using valdetor.SuperLogging;
using valdetor.Studio.Types;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Error;
using valdetor.Super.Components.Status;
using valdetor.Super.Components.Toast;
using valdetor.SolutionIO;
using valdetor.SolutionIO.MCL;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.IO.Compression;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    public partial class DerivedAttributesNotebook : ComponentBase
    {
        /// <summary>
        /// Cascaded from an ancestor component. It supplies the current tenant, project and user
        /// ids, and it saves the notebook after each change.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// The notebook being shown, changed in place by the add, remove, reorder and paste
        /// handlers. OnInitialized, OnAfterRenderAsync, GetDataset, ReorderUpdate and Refresh allow
        /// it to be null, while the other handlers use it directly.
        /// </summary>
        [Parameter]
        public required ValdetorEnrichmentNotebook Notebook { get; set; }

        /// <summary>
        /// Raised with no payload after a block update, a successful removal or a reorder, so the
        /// parent can react to the change.
        /// </summary>
        [Parameter]
        public required EventCallback OnNotebookEvent { get; set; }

        [Parameter]
        public bool HideBlockParameters { get; set; }

        /// <summary>
        /// Turns an operator name into a ValdetorViewMapper. The mapper's BlockType picks the
        /// dialog title and the editor type, and its ViewMapperList feeds GetEnrichmentMappers.
        /// </summary>
        [Inject]
        public required ValdetorViewFactory ValdetorViewFactory { get; set; }

        /// <summary>
        /// Used to subscribe to reorder and refresh events and to publish LoadingEvent,
        /// ShowDataDialogEvent and EnrichmentNotebookUpdatedEvent.
        /// </summary>
        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required ILogger<DerivedAttributesNotebook> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// StartLogAction returns an ActionLogItems record. Each such record here is closed with
        /// OutcomeSuccess, OutcomeNotSuccess or OutcomeError.
        /// </summary>
        [Inject]
        public required ActionLogScopedService ActionLogScoped { get; set; }

        /// <summary>
        /// Carries MCL JSON text from CopyEnrichmentBlock to HandleOnDirectPasteBlock.
        /// </summary>
        [Inject]
        public required ClipboardService Clipboard { get; set; }

        [Inject]
        public required ExportDataService ExportDataService { get; set; }

        [Inject]
        public required DatasetService DatasetService { get; set; }

        [Inject]
        public required EnrichmentModelService EnrichmentModelService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        public ValdetorDatasetNotebookComponent ValdetorBlockPanel { get; set; }

        /// <summary>
        /// True only while the first-render load in OnAfterRenderAsync is running.
        /// </summary>
        public bool IsLoading { get; set; } = false;

        /// <summary>
        /// Computed once in OnInitialized from the notebook type, so a later change of the Notebook
        /// parameter does not update it.
        /// </summary>
        public bool ReadOnlyMode { get; set; } = false;

        /// <summary>
        /// Set by OpenEditorDialog from the requested type and by RemoveItemConfirmation from the
        /// mapper of the block being removed.
        /// </summary>
        public EBlockType SelectedBlockType { get; private set; }

        public string ConfirmDeleteTitle { get; private set; }

        public string AddBlockTitle { get; private set; }

        /// <summary>
        /// CloseDialog clears this flag together with IsBlockEditorDialogVisible,
        /// IsComfirmDeleteVisible and IsPasteEnrichmentDialogVisible. It does not touch
        /// ShowBlockTypeSelection or the insertion anchor.
        /// </summary>
        public bool IsAddBlockDialogVisible { get; private set; } = false;

        /// <summary>
        /// Set from the picker choice when a new operator is chosen, and reset to false when an
        /// existing block is edited.
        /// </summary>
        public bool ExternalView { get; private set; } = false;

        public bool IsBlockEditorDialogVisible { get; private set; } = false;

        public bool IsComfirmDeleteVisible { get; private set; } = false;

        /// <summary>
        /// The block that an edit, remove or copy command acts on. CloseDialog sets it to null, so
        /// a newly picked operator opens the editor with no existing block.
        /// </summary>
        public EnrichmentBlock CurrentBlock { get; private set; } = null;

        private bool ShowCopyEnrichmentDialog { get; set; } = false;

        private bool IsPasteEnrichmentDialogVisible { get; set; }

        public EnrichmentBlock ParentBlock { get; private set; }

        /// <summary>
        /// Operator name used to open the editor. When the edited block has no operator it is an
        /// empty string.
        /// </summary>
        public string SelectedMapperOperatorName { get; private set; }

        /// <summary>
        /// Holds "block" or "analysis". It records which kind of object the open confirmation
        /// dialog is about.
        /// </summary>
        public string ConfirmDeleteType { get; private set; }

        public string ConfirmDeleteMessage { get; private set; }

        /// <summary>
        /// Ids returned by SessionBus.Subscribe. It stays null when no bus was injected.
        /// </summary>
        public List<Guid> Subscriptions { get; private set; }

        /// <summary>
        /// Turned on by the insert-before and insert-after commands. It is turned off by
        /// OpenEditorDialog, OpenPasteEnrichmentDialog and CloseBlockTypeSelectionDialog.
        /// </summary>
        public bool ShowBlockTypeSelection { get; private set; } = false;

        /// <summary>
        /// Records whether the paste dialog was opened for a direct clipboard paste.
        /// </summary>
        public bool DirectPaste { get; private set; } = false;

        /// <summary>
        /// Anchor for the next AddBlockToNotebook call. When it is null the new block is appended
        /// at the end of the notebook.
        /// </summary>
        public EnrichmentBlock TargetBlock { get; private set; }

        /// <summary>
        /// True inserts before TargetBlock, and false or null inserts after it. It is reset to null
        /// together with TargetBlock.
        /// </summary>
        public bool? InsertBefore { get; private set; }

        public bool AddBlockFromPaste { get; private set; } = false;

        /// <summary>
        /// Cache for GetDataset. Once it is set, GetDataset returns it without another lookup.
        /// </summary>
        public TblDataset CurrentDataset { get; private set; } = null;

        /// <summary>
        /// Filled by GetCaseView. If a later load finds no case view, the earlier value stays in
        /// place.
        /// </summary>
        public SuperCaseView CurrentCaseView { get; private set; }

        /// <summary>
        /// Subscribes once to SortableJS reorder events and to notebook refresh requests. Each
        /// event is forwarded to an async handler that filters by this notebook's id.
        /// </summary>
        protected override void OnInitialized()
        {
            if (SessionBus != null)
            {
                Subscriptions = new List<Guid>
                {
                    SessionBus.Subscribe<SortableJSEvent>(async x => await ReorderUpdate(x)),
                    SessionBus.Subscribe<RefreshSelectedNotebook>(async x => await Refresh(x))
                };
            }

            // Cache read-only status to avoid repeated checks during rendering
            this.ReadOnlyMode = valdetor.Engine.EnrichmentAPI.EngineSettingsConstants.IsEngineControlledNotebook(Notebook?.NotebookType);
        }

        /// <summary>
        /// Does all loading on the first render only, so that the component has already rendered
        /// once before any slow work starts.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    // Sets IsLoading, yields for a moment and re-renders, so that the loading
                    // state is visible before the awaited work begins.
                    IsLoading = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    if (Notebook != null)
                    {
                        // An engine-generated notebook with no blocks gets blocks from the
                        // standard dataset operator factory, which builds them from the dataset's
                        // log. The blocks get titles and replace the notebook's contents in
                        // memory; nothing here saves them.
                        if (Notebook.EngineGenerated && !Notebook.Blocks.Any())
                        {
                            var log = await GenerateLog();
                            var generatedNotebook = StandardDatasetOperatorFactory.GetStandardDatasetOperatorNotebook(log);
                            if (generatedNotebook?.Blocks != null && generatedNotebook.Blocks.Any())
                            {
                                var generatedBlocks = generatedNotebook.Blocks.ToArray();
                                SetInMemoryBlockTitle(generatedBlocks.ToList());
                                Notebook.ReplaceBlocks(generatedBlocks);
                            }
                        }

                        // GenerateLog above resolves the dataset but does not store it. This call
                        // fills the CurrentDataset cache, which later calls to GetDataset reuse.
                        CurrentDataset = GetDataset();
                    }
                    IsLoading = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                // Clears the loading flag on any failure and shows the error. A failure in
                // GetDataset leaves CurrentDataset null, so later calls repeat the lookup.
                IsLoading = false;
                MessageService.ShowError(ex);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Overwrites the title of every given block with the text from GenerateBlockTitle. It is
        /// used only for blocks generated in memory.
        /// </summary>
        private void SetInMemoryBlockTitle(List<EnrichmentBlock> blocks)
        {
            if (blocks.Any())
            {
                foreach (var block in blocks)
                {
                    block.Title = GenerateBlockTitle(block);
                }
            }
        }

        // HELPER TO EXTRACT TITLE CREATION
        private string GenerateBlockTitle(EnrichmentBlock block)
        {
            // Builds the title from the operator name and its serialized settings. For example,
            // the name "Trim" with settings {"Column":"Name","Max":5} gives "Trim (Column=Name,
            // Max=5)". A block with no operator gets an empty title.
            if (block.Operator == null)
                return string.Empty;

            var settings = block.Operator.SaveSettingsToString();
            if (string.IsNullOrWhiteSpace(settings))
                return block.Operator.OperatorName;

            // Settings text that is not a JSON object makes Deserialize throw, and the exception
            // reaches the caller. JSON null values print as "null", and nested objects print as
            // raw JSON text.
            var settingsDict = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(settings);
            if (settingsDict == null)
                return block.Operator.OperatorName;

            var keyValuePairs = string.Join(", ", settingsDict.Select(p => $"{p.Key}={p.Value ?? "null"}"));
            return $"{block.Operator.OperatorName} ({keyValuePairs})";
        }

        /// <summary>
        /// Loads the case view first because the editor body needs CurrentCaseView at its next
        /// render. Add opens the block picker with a type title. Edit opens the editor
        /// directly and leaves AddBlockTitle as it was.
        /// </summary>
        private async Task OpenEditorDialog(EBlockType blockType, ESettingsViewState viewState)
        {
            // A dataset lookup failure in GetCaseView throws and ends up in the catch below, so no
            // dialog opens. A log without a case view only logs an error, and the dialog still
            // opens.
            try
            {
                // SET SELECTED BLOCK TYPE
                await GetCaseView();

                // The block type is stored before the visibility flags are set, so the editor
                // reads the correct type on its next render.
                SelectedBlockType = blockType;

                ShowBlockTypeSelection = false;

                // LOG
                ActionLogScoped.LogSimpleAction("AddBegin", "DerivedAttributesNotebook.OpenEditorDialog:" + blockType.GetEnumName(), "Block");

                // GET TITLE
                if (viewState == ESettingsViewState.Add)
                    AddBlockTitle = GetBlockTypeDisplayName(blockType);

                // VIEW STATE
                if (viewState == ESettingsViewState.Add)
                    IsAddBlockDialogVisible = true;
                else if (viewState == ESettingsViewState.Edit)
                    IsBlockEditorDialogVisible = true;
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Only the five listed block types have a display title. Any other type gives an empty
        /// title.
        /// </summary>
        private string GetBlockTypeDisplayName(EBlockType blockType)
        {
            switch (blockType)
            {
                case EBlockType.Validation:
                    return EBlockType.Validation.GetDisplayName();
                case EBlockType.Attribute:
                    return EBlockType.Attribute.GetDisplayName();
                case EBlockType.DataCleanUp:
                    return EBlockType.DataCleanUp.GetDisplayName();
                case EBlockType.Analytics:
                    return EBlockType.Analytics.GetDisplayName();
                case EBlockType.AI:
                    return EBlockType.AI.GetDisplayName();
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Hides the block type picker before showing the paste dialog, so the two are not visible
        /// at the same time.
        /// </summary>
        private void OpenPasteEnrichmentDialog(bool directPaste)
        {
            ShowBlockTypeSelection = false;
            DirectPaste = directPaste;
            IsPasteEnrichmentDialogVisible = true;
        }

        /// <summary>
        /// Clears every dialog flag and the block selection before its first await. A caller that
        /// sets a flag right after calling it, as NewBlockDialogItemSelected does, keeps that
        /// value. The re-render happens after the short delay, and callers cannot await it.
        /// </summary>
        private async void CloseDialog()
        {
            IsBlockEditorDialogVisible = false;
            IsComfirmDeleteVisible = false;
            CurrentBlock = null;
            ParentBlock = null;
            IsAddBlockDialogVisible = false;
            IsPasteEnrichmentDialogVisible = false;

            // WAIT FOR DIALOG DEBOUNCE ANIMATION THEN UPDATE STATE
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Called when an operator is picked in the add dialog. It closes the picker, clears
        /// CurrentBlock and reopens the editor for the chosen operator in the requested view mode.
        /// </summary>
        private void NewBlockDialogItemSelected(string operatorName, bool externalView = false)
        {
            try
            {
                // ADD BLOCK TO NOTEBOOK
                AddBlockFromPaste = false;
                SelectedMapperOperatorName = operatorName;
                CloseDialog();
                ExternalView = externalView;
                IsBlockEditorDialogVisible = true;
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Resolves the dataset through GetDataset and loads its log through ValdetorCache.
        /// GetDataset throws when no dataset can be found, so this method throws as well.
        /// </summary>
        private async Task<SuperLog> GenerateLog()
        {
            var dataset = GetDataset();
            return await ValdetorCache.GetOrLoadLogAsync(dataset);
        }

        /// <summary>
        /// AddBlock opens the add dialog with DataCleanUp as the starting type. PasteBlock pastes
        /// straight from the clipboard, and any other command is ignored.
        /// </summary>
        private async Task NotebookCommandHandler(EEnrichmentNotebookCommand notebookCommand)
        {
            switch (notebookCommand)
            {
                case EEnrichmentNotebookCommand.PasteBlock:
                    await HandleOnDirectPasteBlock();
                    break;
                case EEnrichmentNotebookCommand.AddBlock:
                    await OpenEditorDialog(EBlockType.DataCleanUp, ESettingsViewState.Add);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles one command from a block in the panel; the tuple pairs the command with the
        /// block it targets. Every exception is shown as an error instead of being passed on.
        /// </summary>
        private async Task CommandCallbackHandler((EOperatorBlockCommand command, EnrichmentBlock targetBlock) callbackHandler)
        {
            try
            {
                switch (callbackHandler.command)
                {
                    case EOperatorBlockCommand.Edit:
                        CurrentBlock = callbackHandler.targetBlock;
                        // For example, a block whose operator is named "Trim" gives "Trim", and a
                        // block with no operator gives an empty name before the mapper lookup.
                        SelectedMapperOperatorName = CurrentBlock != null && CurrentBlock.Operator != null ? CurrentBlock.Operator.OperatorName : String.Empty;
                        ExternalView = false;
                        AddBlockFromPaste = false;
                        ValdetorViewMapper mapper = ValdetorViewFactory.GetMapper(SelectedMapperOperatorName, true);
                        // Edit mode opens the editor directly with the mapper's block type and
                        // leaves AddBlockTitle unchanged.
                        await OpenEditorDialog(mapper.BlockType, ESettingsViewState.Edit);
                        break;
                    case EOperatorBlockCommand.Remove:
                        CurrentBlock = callbackHandler.targetBlock;
                        // With confirmRemove false this only fills in and shows the confirmation
                        // dialog. The actual removal needs a second call with confirmRemove true.
                        await RemoveItemConfirmation(false, "block");
                        break;
                    case EOperatorBlockCommand.ShowData:
                        var log = await GenerateLog();
                        // With no log there is no case view to show, so the command ends quietly.
                        if (log == null) return;
                        SessionBus.Publish(new ShowDataDialogEvent { CaseView = log.CaseView });
                        break;
                    // Stores the anchor block and the direction, then shows the type picker. The
                    // block added later is placed by AddBlockToNotebook using these values.
                    case EOperatorBlockCommand.InsertBlockBefore:
                        TargetBlock = callbackHandler.targetBlock;
                        InsertBefore = true;
                        ShowBlockTypeSelection = true;
                        break;
                    case EOperatorBlockCommand.InsertBlockAfter:
                        TargetBlock = callbackHandler.targetBlock;
                        InsertBefore = false;
                        ShowBlockTypeSelection = true;
                        break;
                    case EOperatorBlockCommand.Copy:
                        CurrentBlock = callbackHandler.targetBlock;
                        await CopyEnrichmentBlock();
                        break;
                    case EOperatorBlockCommand.DownloadPackage:
                        await DownloadPackage(callbackHandler.targetBlock);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Uploads a zipped model for an AI case prediction block. The block must have an id and an
        /// OperatorAICasePrediction operator, otherwise it throws. Any upload failure is also
        /// thrown, not shown, so the caller has to handle it.
        /// </summary>
        public async Task HandlePackageUpload((EnrichmentBlock block, string zipFilePath) args)
        {
            ArgumentNullException.ThrowIfNull(args.block);
            ArgumentNullException.ThrowIfNull(args.block.EnrichmentBlockId);

            var aiPrediction = args.block.Operator as OperatorAICasePrediction;
            ArgumentNullException.ThrowIfNull(aiPrediction);

            // The file stream stays open for the whole upload and is disposed when the method
            // exits.
            await using var zipStream = File.OpenRead(args.zipFilePath);

            var result = await EnrichmentModelService.UploadModelAsync(
                ApplicationState.GetCurrentTenantId(),
                ApplicationState.GetCurrentProjectId(),
                Notebook.EnrichmentNotebookId,
                args.block.EnrichmentBlockId.Value,
                zipStream,
                Path.GetFileName(args.zipFilePath),
                createdBy: ApplicationState.GetCurrentUserId());

            // A failed result, or a result with no model id, becomes an exception that carries the
            // service's error message or a default text.
            if (!result.Success || result.EnrichmentModelId == null)
                throw new InvalidOperationException(result.ErrorMessage ?? "Model upload failed.");

            // The new model id is set only on the in-memory operator. Nothing in this method saves
            // the notebook.
            aiPrediction.EnrichmentModelId = result.EnrichmentModelId;
            Log.LogInformation("Uploaded model {ModelId} for block {BlockId} (extracted {Count} files)",
                result.EnrichmentModelId, args.block.EnrichmentBlockId, result.ExtractedFileCount);
        }

        /// <summary>
        /// Follows a chain of lookups: block id, then enrichment, then pipeline, then its latest
        /// queued execution, then the target dataset and tenant. If any link is missing,
        /// loadedPackage stays false and an error toast is shown instead of a download.
        /// </summary>
        private async Task DownloadPackage(EnrichmentBlock block)
        {
            try
            {
                bool loadedPackage = false;

                if (block.EnrichmentBlockId != null)
                {
                    var tblEnrichmentBlock = DbService.Database.Enrichments.GetEnrichmentFromBlock(block.EnrichmentBlockId);

                    if (tblEnrichmentBlock != null)
                    {
                        var pipeline = DbService.Database.DatasetPipelines.GetPipelineFromEnrichment(tblEnrichmentBlock.EnrichmentId);

                        if (pipeline != null)
                        {
                            var prevExecution = DbService.Database.DatasetPipelineQueue.GetLastestByPipeline(pipeline.DatasetPipelineId);

                            if (prevExecution != null)
                            {
                                var dataset = DbService.Database.Datasets.Get(pipeline.TargetDatasetId);
                                var tenant = DbService.Database.Tenants.GetTenantById(pipeline.TenantId);

                                if (tenant != null && dataset != null)
                                {
                                    loadedPackage = true;

                                    // Shows the loading overlay. On the success path it is cleared
                                    // after the download, and the catch below clears it on
                                    // failure.
                                    SessionBus.Publish(new LoadingEvent { IsLoading = true, Message = "Loading Package..." });

                                    // The execution directory is built from the tenant name, the
                                    // dataset's project id, the enrichment id, the execution id
                                    // and the block id.
                                    var enrichmentDir = new EnrichmentExecutionSettings(TenantStorageDirectory.GetProjectDirectory(tenant.Name, dataset.ProjectId), tblEnrichmentBlock.EnrichmentId, prevExecution.ExecutionId).GetEnrichmentBlockExecutionDir((Guid)block.EnrichmentBlockId);

                                    var pkgData = CompressionHelper.CompressDirectory(enrichmentDir);

                                    // Keeps the loading overlay up for half a second before the
                                    // download starts.
                                    await Task.Delay(500);

                                    // The download name is the block title with ".zip" added,
                                    // passed through SanitizeFileName.
                                    string fileName = FileNameHelper.SanitizeFileName($"{block.Title}.zip");

                                    await ExportDataService.Download(pkgData, fileName);

                                    SessionBus.Publish(new LoadingEvent { IsLoading = false });
                                }
                            }
                        }
                    }
                }

                if (loadedPackage)
                    MessageService.ShowToast(new ToastMessage { Content = "Package Downloaded Successfully.", Type = EToastType.Success, Timeout = 3000 });
                else
                    MessageService.ShowToast(new ToastMessage { Content = "Unable to download package.", Type = EToastType.Error, Timeout = 3000 });
            }
            catch (Exception ex)
            {
                // Clears the overlay here because an exception skips the clear on the success
                // path. A short wait comes before the error message is shown.
                SessionBus.Publish(new LoadingEvent { IsLoading = false });
                await Task.Delay(500);
                MessageService.ShowError("Unable to export package at this time.", ex);
            }
        }

        /// <summary>
        /// Copies the current block to the clipboard as MCL JSON. A block without an
        /// EnrichmentBlockId ends silently with no toast, because the JSON is built from that id.
        /// </summary>
        private async Task CopyEnrichmentBlock()
        {
            if (CurrentBlock != null)
            {
                try
                {
                    if (CurrentBlock.EnrichmentBlockId == null)
                        return;

                    // The MCL JSON is created from the block id alone, by MclEnrichmentWriter.
                    var mcl_json = new MclEnrichmentWriter().CreateEnrichmentBlockMclJson((Guid)CurrentBlock.EnrichmentBlockId);

                    if (mcl_json == null)
                    {
                        Log.LogError("Unknown error saving enrichment block");
                        MessageService.ShowToast(new ToastMessage { Content = "Error Generating Enrichment Block String.", Type = EToastType.Error, Timeout = 3000 });
                        return;
                    }

                    // COPY TO CLIPBOARD
                    await Clipboard.WriteTextAsync(mcl_json);
                    MessageService.ShowToast(new ToastMessage { Content = "Enrichment Block Copied!", Type = EToastType.Success, Timeout = 3000 });
                }
                catch (Exception ex)
                {
                    MessageService.ShowToast(new ToastMessage { Content = "Error Generating Enrichment Block String.", Type = EToastType.Error, Timeout = 3000 });
                    MessageService.ShowError(ex);
                }
            }
        }

        // HEADER EVENTS
        // ADD BLOCK
        public void AddBlockToNotebook(EnrichmentBlock block)
        {
            // Sets CreatedBy and places the block relative to the stored anchor. For example, with
            // TargetBlock B and InsertBefore true the order A,B becomes A,new,B; with no anchor
            // the block is appended. The anchor is then cleared so the next add appends again.
            try
            {
                if (block == null)
                    return;

                block.CreatedBy = ApplicationState.GetCurrentUserId();
                if (TargetBlock != null)
                {
                    if (InsertBefore == true)
                        Notebook.InsertBefore(TargetBlock, block);
                    else
                        Notebook.InsertAfter(TargetBlock, block);
                }
                else
                    Notebook.AddLast(block);
                TargetBlock = null;
                InsertBefore = null;
                // Saves the notebook and hides the editor before announcing the change, so
                // subscribers see the notebook after it is saved.
                ApplicationState.SaveDatasetNotebook(Notebook);
                IsBlockEditorDialogVisible = false;

                SessionBus.Publish(new EnrichmentNotebookUpdatedEvent { UpdatedNotebook = Notebook });
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        private async Task UpdateBlock(EnrichmentBlock block)
        {
            // The action log entry records the block id, the block title and the notebook id, and
            // is closed with success or error below.
            ActionLogItems actionItems = ActionLogScoped.StartLogAction("Edit", "DerivedAttributesNotebook.UpdateBlock", "Block", block.EnrichmentBlockId, block.Title, Notebook.EnrichmentNotebookId);
            try
            {
                // The block is expected to be in Notebook already. Only ModifiedBy is set here
                // before the whole notebook is saved.
                block.ModifiedBy = ApplicationState.GetCurrentUserId();
                ApplicationState.SaveDatasetNotebook(Notebook);
                CloseDialog();

                await OnNotebookEvent.InvokeAsync();

                ActionLogScoped.OutcomeSuccess(actionItems);
            }
            catch (Exception ex)
            {
                ActionLogScoped.OutcomeError(actionItems, ex);
                MessageService.ShowError(ex);
            }
        }

        // REMOVE
        private async Task RemoveItemConfirmation(bool confirmRemove = false, string objectType = null)
        {
            // Works in two phases: a first call with confirmRemove false fills in the dialog text
            // and shows it, and a later call with true acts on the choice. "block" with true
            // removes CurrentBlock, and "analysis" with true calls DeleteNotebook. Any other
            // objectType only shows the dialog with the text that was last set.
            try
            {
                if (CurrentBlock == null)
                {
                    MessageService.ShowError("Cannot find block.");
                    return;
                }

                ConfirmDeleteType = objectType;

                if (confirmRemove && objectType == "block")
                {
                    await RemoveBlockFromNotebook();
                }
                else
                {
                    // The title uses the display name of the block type found by the mapper. For a
                    // block without an operator name, the text from the last dialog stays in
                    // place.
                    if (!confirmRemove && objectType == "block" && CurrentBlock.Operator != null && CurrentBlock.Operator.OperatorName != null)
                    {
                        ValdetorViewMapper mapper = ValdetorViewFactory.GetMapper(CurrentBlock.Operator.OperatorName, false);
                        SelectedBlockType = mapper.BlockType;
                        var blockType = SelectedBlockType.GetDisplayName();

                        ConfirmDeleteTitle = $"Remove {blockType} Block";
                        ConfirmDeleteMessage = $"Are you sure you want to remove {blockType} block?";
                    }

                    if (confirmRemove && objectType == "analysis")
                    {
                        DeleteNotebook();
                        return;
                    }

                    if (!confirmRemove && objectType == "analysis")
                    {
                        ConfirmDeleteTitle = $"Remove Analysis";
                        ConfirmDeleteMessage = $"Remove current Analysis";
                    }

                    IsComfirmDeleteVisible = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Removes CurrentBlock from the in-memory notebook first and then from the database by id.
        /// The notebook is saved and the change announced only when the database reports success.
        /// </summary>
        private async Task RemoveBlockFromNotebook()
        {
            ActionLogItems actionItems = ActionLogScoped.StartLogAction("Delete", "DerivedAttributesNotebook.RemoveBlockFromNotebook", "Block");
            try
            {
                if (CurrentBlock == null || CurrentBlock.Operator == null || CurrentBlock.Operator.OperatorName == null)
                {
                    // A block with no operator or operator name cannot be mapped, so it ends in
                    // the catch and is logged as an error outcome.
                    throw new ArgumentNullException("CurrentBlock or its properties cannot be null.");
                }

                ValdetorViewMapper mapper = ValdetorViewFactory.GetMapper(CurrentBlock.Operator.OperatorName, false);
                var blockType = mapper.BlockType;
                ArgumentNullException.ThrowIfNull(CurrentBlock.EnrichmentBlockId, nameof(CurrentBlock.EnrichmentBlockId));

                Guid blockId = (Guid)CurrentBlock.EnrichmentBlockId;

                Notebook.Remove(CurrentBlock);

                if (DbService.Database.EnrichmentBlocks.Remove(blockId))
                {
                    ApplicationState.SaveDatasetNotebook(Notebook);
                    ActionLogScoped.OutcomeSuccess(actionItems);
                    CloseDialog();

                    SessionBus.Publish(new EnrichmentNotebookUpdatedEvent { UpdatedNotebook = Notebook });

                    await OnNotebookEvent.InvokeAsync(); ;
                }
                else
                {
                    // On a false database result the block stays out of Notebook in memory, the
                    // notebook is not saved, and the error message names the block's title.
                    ActionLogScoped.OutcomeNotSuccess(actionItems);
                    CloseDialog();

                    // Error message
                    MessageService.ShowError("Failed to remove block: " + CurrentBlock.Title + ".");
                }
            }
            catch (Exception ex)
            {
                ActionLogScoped.OutcomeError(actionItems, ex);
                MessageService.ShowError(ex);
            }
        }

        private void DeleteNotebook()
        {
            // Records a delete action against the notebook id, closes all dialogs and navigates to
            // the application root. It makes no repository call itself.
            ActionLogItems actionItems = ActionLogScoped.StartLogAction("Delete", "DerivedAttributesNotebook.DeleteNotebook", "Notebook");
            try
            {
                actionItems.EntityId = Notebook.EnrichmentNotebookId;
                CloseDialog();
                ActionLogScoped.OutcomeSuccess(actionItems);

                Navigator.NavigateTo("");
            }
            catch (Exception ex)
            {
                ActionLogScoped.OutcomeError(actionItems, ex);
                MessageService.ShowError(ex);
            }
        }

        // COPY
        private async Task HandleOnDirectPasteBlock()
        {
            // Reads MCL JSON from the clipboard, builds a block from it and gives it a title that
            // is not already used. The block is appended to the end of the notebook, ignoring any
            // insertion anchor, and is then saved through EnrichmentBlockIO.
            try
            {
                SessionBus.Publish(new LoadingEvent { IsLoading = true, Message = "Pasting..." });
                var mcl_json = await Clipboard.ReadTextAsync();

                try
                {
                    MclReader configReader = new MclReader();
                    var block = configReader.CreateEnrichmentBlockFromMcl(mcl_json);

                    // When the reader returns null, an error toast is shown and the method
                    // returns. The two finally blocks below still hide the paste dialog and clear
                    // the overlay.
                    if (block == null)
                    {
                        Log.LogError("Unknown error reading enrichment block");
                        MessageService.ShowToast(new ToastMessage { Content = "Error Reading Enrichment Block MCL.", Type = EToastType.Error, Timeout = 3000 });
                        return;
                    }

                    // SET BLOCK TITLE
                    block.Title = GenerateBlockTitleFromCopy(block);

                    // ADD TO NOTEBOOK
                    Notebook.AddLast(block);

                    // SAVE TO DATABASE
                    EnrichmentBlockIO enrichmentBlockIO = new EnrichmentBlockIO(DbService.Database, ActionLogScoped);
                    // The block is already in Notebook in memory when it is saved, and it is saved
                    // under the notebook's id.
                    enrichmentBlockIO.SaveBlock(block, Notebook.EnrichmentNotebookId);

                    SessionBus.Publish(new EnrichmentNotebookUpdatedEvent { UpdatedNotebook = Notebook });
                }
                catch (Exception ex)
                {
                    MessageService.ShowError(ex);
                }
                finally
                {
                    // Hides the paste dialog whether the paste succeeded or not.
                    IsPasteEnrichmentDialogVisible = false;

                    // WAIT FOR DIALOG DEBOUNCE ANIMATION THEN UPDATE STATE
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
            finally
            {
                // Clears the overlay in every case, including a failed clipboard read or an early
                // return.
                SessionBus.Publish(new LoadingEvent { IsLoading = false });

                // WAIT FOR DIALOG DEBOUNCE ANIMATION THEN UPDATE STATE
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Copies the block whose id is given in args into this notebook through
        /// EnrichmentBlockIO.CopyBlock, marking the current user as creator. A null args skips the
        /// copy, but the dialog is still hidden.
        /// </summary>
        private async Task HandleOnPasteEnrichmentBlock(CopyEntitySettings args)
        {
            try
            {
                if (args != null)
                {
                    EnrichmentBlockIO enrichmentBlockIO = new EnrichmentBlockIO(DbService.Database, ActionLogScoped);
                    enrichmentBlockIO.CopyBlock(args.Id, Notebook, ApplicationState.GetCurrentUserId());
                    SessionBus.Publish(new EnrichmentNotebookUpdatedEvent { UpdatedNotebook = Notebook });
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
            finally
            {
                IsPasteEnrichmentDialogVisible = false;

                // WAIT FOR DIALOG DEBOUNCE ANIMATION THEN UPDATE STATE
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Loads the log and caches its case view. With no case view it logs an error and returns
        /// null, and CurrentCaseView keeps its old value.
        /// </summary>
        private async Task<SuperCaseView> GetCaseView()
        {
            var log = await GenerateLog();

            if (log?.CaseView != null)
            {
                CurrentCaseView = log?.CaseView;
                return CurrentCaseView;
            }
            else
            {
                Log.LogError("A valid log is required to generate CaseView.");
                return null;
            }
        }

        /// <summary>
        /// Returns the cached case view without loading anything. It logs an error when nothing has
        /// been cached yet.
        /// </summary>
        private SuperCaseView GetCurrentCaseView()
        {
            if (CurrentCaseView != null)
                return CurrentCaseView;
            Log.LogError("A valid caseView is required.");
            return null;
        }

        /// <summary>
        /// Returns the cached dataset, or else looks it up from the notebook's enrichment id. A
        /// missing notebook, an empty id, a null result or a lookup failure are all rethrown as
        /// ArgumentNullException with the message "Unable to find the target dataset." and the
        /// original exception as its inner exception.
        /// </summary>
        private TblDataset GetDataset()
        {
            try
            {
                if (CurrentDataset != null)
                {
                    return CurrentDataset;
                }
                else if (Notebook != null && Notebook.Enrichment != null && Notebook.Enrichment.EnrichmentId != Guid.Empty)
                {
                    var dataset = DatasetService.GetDatasetFromEnrichment(Notebook.Enrichment.EnrichmentId);

                    if (dataset == null)
                        throw new ArgumentNullException($"A valid enrichment is required.");

                    return dataset;
                }
                throw new ArgumentNullException($"A valid enrichment is required.");
            }
            catch (Exception ex)
            {
                throw new ArgumentNullException($"Unable to find the target dataset.", ex);
            }
        }

        private string GenerateBlockTitleFromCopy(EnrichmentBlock block)
        {
            // A pasted block must carry a title. A null title throws before the notebook is
            // searched.
            ArgumentNullException.ThrowIfNull(block.Title);

            // Keeps the title when it is free. Otherwise, with "Trim" and "Trim - Copy" both
            // taken, the result is "Trim - Copy 1", or "Trim - Copy 2" when "Trim - Copy 1" is
            // taken too. A title that already ends in "- Copy" goes straight to the numbered form.
            var nameFound = Notebook.Blocks.FirstOrDefault(n => n.Title == block.Title);
            if (nameFound == null)
                return block.Title;

            var newName = block.Title;

            if (!newName.EndsWith("- Copy"))
            {
                newName = $"{block.Title} - Copy";
                nameFound = Notebook.Blocks.FirstOrDefault(n => n.Title == newName);
                if (nameFound == null)
                    return newName;
            }

            int suffixCounter = 1;

            while (Notebook.Blocks.FirstOrDefault(n => n.Title == $"{newName} {suffixCounter}") != null)
            {
                suffixCounter++;
            }

            return $"{newName} {suffixCounter}";
        }

        //REORDER
        private async Task ReorderUpdate(SortableJSEvent reorderEvent)
        {
            // Every sortable list on the bus raises this event, so only events whose ListId parses
            // to this notebook's id are handled. A ListId or list entry that is not a GUID makes
            // Guid.Parse throw, and the error is shown.
            try
            {
                if (Notebook != null && Guid.Parse(reorderEvent.ListId) == Notebook.EnrichmentNotebookId)
                {
                    SessionBus.Publish(new LoadingEvent() { IsLoading = true });
                    var guidListData = reorderEvent.ListData.Select(Guid.Parse).ToArray();
                    // Reorders the blocks in memory using the block ids in their new order.
                    Notebook.ReorderBlocks(guidListData, false);
                    // Loads the log before anything else happens. A null log is turned into an
                    // error, and the notebook is neither saved nor announced.
                    if (await GenerateLog() != null)
                    {
                        SessionBus.Publish(new LoadingEvent() { IsLoading = false });

                        await Task.Delay(1);
                        await InvokeAsync(() =>
                        {
                            OnNotebookEvent.InvokeAsync();
                        });

                        // The reordered notebook is saved only after the parent has been notified.
                        ApplicationState.SaveDatasetNotebook(Notebook);
                    }
                    else
                    {
                        throw new Exception("Unable to execute notebook. Log is null.");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        //REFRESH
        private async Task Refresh(RefreshSelectedNotebook args)
        {
            // Refresh requests for other notebooks are ignored. A matching request only triggers a
            // re-render.
            if (Notebook != null && args.NotebookId == Notebook.EnrichmentNotebookId)
            {
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Closes the type picker and drops the insertion anchor, so a later add appends at the
        /// end.
        /// </summary>
        public void CloseBlockTypeSelectionDialog()
        {
            ShowBlockTypeSelection = false;
            TargetBlock = null;
            InsertBefore = null;
        }

        /// <summary>
        /// Cancelling any dialog resets the same state as closing it.
        /// </summary>
        private void Cancel()
        {
            CloseDialog();
        }

        /// <summary>
        /// Offers every Analytics, Attribute, DataCleanUp and Validation mapper, and AI mappers
        /// only when they are not Hidden.
        /// </summary>
        private List<ValdetorViewMapper> GetEnrichmentMappers()
        {
            return (List<ValdetorViewMapper>)ValdetorViewFactory.ViewMapperList.Where(m => m.BlockType == EBlockType.Analytics || m.BlockType == EBlockType.Attribute || m.BlockType == EBlockType.DataCleanUp || m.BlockType == EBlockType.Validation || (m.BlockType == EBlockType.AI && !m.Hidden)).ToList();
        }

        /// <summary>
        /// Size of the editor dialog. The setters below fall back to these defaults when given an
        /// empty value.
        /// </summary>
        public string EditorWidth { get; private set; } = "50%";
        public string EditorHeight { get; private set; } = "auto";

        /// <summary>
        /// A null or empty width resets the editor to "50%", and any other value is used as given.
        /// The component then re-renders.
        /// </summary>
        private async Task SetEditorWidth(string width)
        {
            if (String.IsNullOrEmpty(width))
            {
                EditorWidth = "50%";
            }
            else
            {
                EditorWidth = width;
            }
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// A null or empty height resets the editor to "auto", and any other value is used as
        /// given. The component then re-renders.
        /// </summary>
        private async Task SetEditorHeight(string height)
        {
            if (String.IsNullOrEmpty(height))
            {
                EditorHeight = "auto";
            }
            else
            {
                EditorHeight = height;
            }
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }
}
