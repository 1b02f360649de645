/*
 * Hosts one notebook's block list and turns block commands into notebook edits, saves and
 * dashboard panels. Commands reach HandleNotebookCommand and CommandCallbackHandler from the
 * rendered NotebookBlockPanelsContainer, or arrive as session-bus events subscribed in
 * OnInitialized. Editors and pickers are opened by publishing bus events, and their callbacks
 * return to AddBlockToNotebook, UpdateBlock or Cancel. Fields such as CurrentBlock, ParentBlock,
 * TargetBlock, InsertBefore and ActiveCaseView carry a choice from the command that starts an add
 * or edit to the callback that finishes it. Unless InMemory is set, changes are persisted. Dispose
 * unsubscribes the bus handlers.
 */
using valdetor.Actions;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Exceptions;
using valdetor.Shared.Extensions;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Copy;
using valdetor.Shared.Services.Sortable;
using valdetor.Studio.Dashboard;
using valdetor.Studio.ExportData;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Shared.Components.Copy;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.SuperLogging;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Toast;
using valdetor.SolutionIO;
using valdetor.SolutionIO.MCL;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Notebook.Components;

/// <summary>
/// Implements IDisposable so the session-bus subscriptions made in OnInitialized can be removed
/// when Blazor disposes the component. The markup is built by hand in BuildRenderTree.
/// </summary>
public class NotebookWrapperComponent : ComponentBase, IDisposable
{
	[Inject] public required ValdetorViewFactory ValdetorViewFactory { get; set; }
	[Inject] public required ISessionBus SessionBus { get; set; }
	[Inject] public required ILogger<NotebookWrapperComponent> Log { get; set; }
	[Inject] public required MessageService MessageService { get; set; }
	[Inject] public required ValdetorDbService DbService { get; set; }
	[Inject] public required IStringLocalizer<SharedResources> L { get; set; }
	[Inject] public required NavigationManager Navigator { get; set; }
	[Inject] public required IJSRuntime JSRuntime { get; set; }
	[Inject] public required ActionLogScopedService ActionLogScoped { get; set; }
	[Inject] public required ExportDataJsInterop ExportDataService { get; set; }
	[Inject] public required ClipboardService Clipboard { get; set; }
	/// <summary>
	/// Supplies the current user, project and tenant, and performs notebook saves and dashboard
	/// panel deletions. It is read in OnInitialized, so it must already be cascaded when the
	/// component initializes.
	/// </summary>
	[CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

	/// <summary>
	/// The notebook this component edits. Most handlers assume it is non-null: they either guard
	/// with ArgumentNullException.ThrowIfNull inside a try or dereference it directly.
	/// </summary>
	[Parameter] public ValdetorNotebook Notebook { get; set; }
	[Parameter] public bool KeepPanelsOpen { get; set; }
	[Parameter] public bool HideAddCalculatorButton { get; set; }
	[Parameter] public bool Collapsible { get; set; }
	[Parameter] public bool HideAddFilterButton { get; set; }
	[Parameter] public bool HideAddAlertButton { get; set; }
	[Parameter] public bool Scrollable { get; set; }
	[Parameter] public bool HidePasteBlockButton { get; set; }
	[Parameter] public bool HideCommandBar { get; set; }
	[Parameter] public bool HideGenerateThumbnailButton { get; set; }
	[Parameter] public bool HideDatasetButton { get; set; }
	[Parameter] public bool HideFilters { get; set; }
	[Parameter] public bool HideCopyButton { get; set; }
	[Parameter] public bool HideShareButton { get; set; }
	[Parameter] public bool EditOnlyMenu { get; set; }
	[Parameter] public bool DisableReOrdering { get; set; }
	[Parameter] public bool MiniMode { get; set; }
	[Parameter] public bool HideClearFilterButton { get; set; }
	/// <summary>
	/// When true, edits change only the in-memory notebook: SaveNotebook calls and Blocks-table
	/// deletes are skipped. Dashboard block panel deletion in RemoveBlockFromNotebook and panel
	/// saving in CreateDashboardPanel still run.
	/// </summary>
	[Parameter] public bool InMemory { get; set; }
	[Parameter] public bool ReadOnlyMode { get; set; }
	[Parameter] public bool IsBaseKnowledge { get; set; }
	[Parameter] public bool BlockMode { get; set; }
	[Parameter] public EventCallback OnFirstRendered { get; set; }
	[Parameter] public EventCallback UpdateParent { get; set; }
	[Parameter] public EventCallback OnNotebookEvent { get; set; }
	[Parameter] public bool IsMainNotebook { get; set; }
	[Parameter] public Guid BlockId { get; set; }
	[Parameter] public bool CompareMode { get; set; }
	[Parameter] public bool HideBlockParameters { get; set; }
	[Parameter] public bool LeadNotebook { get; set; }
	[Parameter] public bool? HideTitleDescription { get; set; }
	/// <summary>
	/// When true, ExecuteNotebook runs ExecuteNeeded on the caller's thread instead of placing the
	/// notebook on the shared ExecutionQueue.
	/// </summary>
	[Parameter] public bool DisableExecutionQueue { get; set; }
	[Parameter] public bool ChatBotEnabled { get; set; }
	[Parameter] public NotebookComponentOptions NotebookOptions { get; set; }
	/// <summary>
	/// Bound from the "shared" query string parameter. The scroll-to-thumbnail step in
	/// OnAfterRender checks the URI text itself rather than this value.
	/// </summary>
	[Parameter][SupplyParameterFromQuery(Name = "shared")] public bool Shared { get; set; }
	/// <summary>
	/// Raised after most block commands, and with ChangeView after a block is added. It carries the
	/// command, the block and this notebook so the parent can follow along.
	/// </summary>
	[Parameter] public EventCallback<(EBlockCommand command, BaseBlock? baseBlock, ValdetorNotebook? notebook)> OnNotebookCommandEvent { get; set; }
	[Parameter] public EventCallback OnGenerateThumbnailClicked { get; set; }

	/// <summary>
	/// Block targeted by the open editor, template dialog or delete confirmation. CloseDialog and
	/// CloseEditorDialog reset it to null.
	/// </summary>
	public BaseBlock CurrentBlock { get; set; }
	public RenderFragment PreviewPanel { get; private set; }

	/// <summary>
	/// Source block for a new dashboard selector block, handed to the editor as its ParentBlock.
	/// </summary>
	public BaseBlock ParentBlock { get; set; }
	/// <summary>
	/// Investigation that owns Notebook, found by GetInvestigationDataset. It is passed to the
	/// block selector as the target and supplies the id for the data dialog.
	/// </summary>
	private ValdetorInvestigation Investigation { get; set; }
	public TblDataset Dataset { get; set; }
	public bool TemplateDialogVisible { get; set; } = false;
	public bool IsComfirmDeleteVisible { get; set; } = false;
	public EBlockType SelectedBlockType { get; set; }
	public string SelectedMapperOperatorName { get; private set; }
	public string ConfirmDeleteTitle { get; private set; }
	public string ConfirmDeleteMessage { get; private set; }
	/// <summary>
	/// Holds either "block" or "analysis" between showing the confirmation dialog and its confirm
	/// click, which passes it back into RemoveItemConfirmation.
	/// </summary>
	public string ConfirmDeleteType { get; set; }
	/// <summary>
	/// Sent to the block editor. It is set from HideTitleDescription when that parameter is given,
	/// otherwise from the command or selector that opened the editor.
	/// </summary>
	public bool ExternalView { get; set; } = false;

	public string Link { get; private set; }
	public bool ShareLinkVisible { get; set; }
	/// <summary>
	/// Case view the next editor works against. Null makes GetCurrentCaseView fall back to the
	/// output case view of the notebook's output block.
	/// </summary>
	private SuperCaseView ActiveCaseView { get; set; }
	private bool AnalysisTabEdit { get; set; } = false;
	public string CurrentAnalysisName { get; set; }
	public string CurrentAnalysisDescription { get; set; }
	public string AnalysisEditDialogErrors { get; set; }
	public Stopwatch AddActionStopWatch { get; set; } = new Stopwatch();
	public Stopwatch EditActionStopWatch { get; set; } = new Stopwatch();
	/// <summary>
	/// Ids returned by SessionBus.Subscribe, kept so Dispose can unsubscribe each handler.
	/// </summary>
	public List<Guid> Subscriptions { get; private set; } = new List<Guid>();
	public NotebookBlockPanelsContainer ValdetorBlockPanel { get; set; }
	public List<TblBlockTemplate> BlockTemplates { get; private set; }
	public List<TemplateCalculatorPair> TemplateCalculatorPairs { get; private set; }
	public HashSet<TemplateCalculatorPair> TemplateCalculatorPairsHash { get; private set; }
	public bool EditDashboardPanelDialogVisible { get; private set; } = false;
	public TblBlockTemplate CurrentTemplate { get; private set; }
	public bool UpdateDashbardPanelNoteDialogVisible { get; private set; } = false;
	public DashboardPanelBase CurrentDashboardPanel { get; private set; }
	public bool UpdateDashbardPanelDialogVisible { get; private set; }
	public bool EditTemplateDialogVisible { get; set; } = false;
	/// <summary>
	/// Set while AddDefaultTemplatedDashboardBlocks adds several blocks, so each nested
	/// AddBlockToNotebook skips OnNotebookEvent. The event then fires once after the loop.
	/// </summary>
	public bool BulkBlockAdd { get; set; } = false;
	public bool InvestigationFilterDialogVisible { get; private set; } = false;
	/// <summary>
	/// Hides the block container in BuildRenderTree from OnInitialized until the first-render
	/// background task has looked up the investigation and dataset.
	/// </summary>
	private bool IsLoading { get; set; } = false;
	public string AddBlockTitle { get; private set; }

	// dashboard update dialog
	private Dictionary<Guid, string> CurrentDashboardPanelNames { get; set; } = new Dictionary<Guid, string>();
	public ValdetorDashboard CurrentDashboard { get; private set; }

	public bool IsGeneratingImage { get; private set; } = false;
	/// <summary>
	/// Block next to which the next added block is placed. Null means the block is appended at the
	/// end.
	/// </summary>
	public BaseBlock TargetBlock { get; private set; }
	/// <summary>
	/// True inserts before TargetBlock. False or null inserts after it.
	/// </summary>
	public bool? InsertBefore { get; private set; }
	/// <summary>
	/// Shows the Filter/Calculator chooser opened by the InsertDuplicateBlock commands.
	/// </summary>
	public bool ShowBlockTypeSelection { get; private set; }

	private DataTable TemplateDialogGridData { get; set; }
	private bool PasteBlockDialogVisible { get; set; }

	/// <summary>
	/// DOM id passed to the block container so that several notebooks on one page get distinct ids.
	/// </summary>
	public string ContainerId { get; set; }

	public bool EditorWrapperLoading { get; private set; }

	/// <summary>
	/// Handshake with SaveBlockDisplaySettings. It is set after AddBlockToNotebook saves the
	/// notebook, so the display-settings callback that follows for an existing block does not save
	/// again.
	/// </summary>
	public bool DisableCallbackSave { get; private set; }


	public TblUser CurrentUser { get; private set; }
	public ValdetorProject CurrentProject { get; private set; }
	public TblTenant CurrentTenant { get; private set; }

	/// <summary>
	/// New for every Add request and sent as the selector dialog's PublishId.
	/// </summary>
	public Guid BlockSelectorPublishId { get; private set; }

	/// <summary>
	/// New GUID for each editor opened from the block selector, sent as OpenBlockEditorEventId.
	/// </summary>
	public Guid EditBlockEventId { get; private set; }

	/// <summary>
	/// Extra options for the next calculator panel. AddCalculatorViewToDashboard sets it before
	/// adding the block, and SetPanelExtraOptions reads it while that same add creates the panel.
	/// </summary>
	public Dictionary<string, object> ExtraPanelSettings { get; private set; }

	/// <summary>
	/// Sets the container id, caches user, project and tenant for rendering, and registers the bus
	/// handlers. IsLoading stays true until OnAfterRender's background task clears it.
	/// </summary>
	protected override void OnInitialized()
	{
		if (Notebook != null)
		{
			// The id is stable per notebook, for example notebook-block-panel-<NotebookId>.
			// Without a notebook, a random GUID keeps the id unique.
			ContainerId = $"notebook-block-panel-{Notebook.NotebookId}";
		}
		else
		{
			ContainerId = $"notebook-block-panel-{Guid.NewGuid()}";
		}

		try
		{
			// These are read once for the container's parameters. Other handlers ask
			// ApplicationState again whenever they need the project or user.
			CurrentUser = ApplicationState.GetCurrentUser();
			CurrentProject = ApplicationState.GetCurrentProject();
			CurrentTenant = ApplicationState.GetCurrentTenant();
			IsLoading = true;
			if (SessionBus is not null)
			{
				// Every component on the session receives every event of these types. Handlers
				// that edit a notebook therefore compare the event's notebook, list or block id
				// with this notebook where the event carries one.
				Subscriptions = new List<Guid>
				{
					SessionBus.Subscribe<CloneDashboardPanelEvent>(async (x) => await CloneDashboardPanelEventHandler(x)),
					SessionBus.Subscribe<SortableJSEvent>(async (x) => await ReorderUpdate(x)),
					SessionBus.Subscribe<UpdateDisplaySettings>(async (x) => await SaveBlockDisplaySettings(x)),
					SessionBus.Subscribe<AddRecommendationPanelEvent>(async (x) => await RecommendationCommandHandler(x)),
					SessionBus.Subscribe<AddRecommendationSentencePanelEvent>(async (x) => await RecommendationSentenceCommandHandler(x)),
					SessionBus.Subscribe<UpdateBlockEvent>(async (x) => await UpdateBlock(x)),
					SessionBus.Subscribe<SaveNotebookEvent>((x) => SaveNotebook(x)),
					SessionBus.Subscribe<ScrollToElementEvent>(async (x) => await ScrollToElement(x?.ElementId))
				};
			}

		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// With DisableExecutionQueue set, runs the notebook's pending blocks immediately and tolerates
	/// a null notebook. Otherwise it adds the notebook to the process-wide ExecutionQueue, or moves
	/// it to the front if it is already there.
	/// </summary>
	private void ExecuteNotebook(ValdetorNotebook notebook)
	{
		if (DisableExecutionQueue)
		{
			notebook?.ExecuteNeeded();
			return;
		}
		ExecutionQueue.Instance.AddOrMoveToFrontOfQueue(notebook);
	}

	/// <summary>
	/// Saves only when the event names this component's notebook. It does so even in InMemory mode.
	/// </summary>
	private void SaveNotebook(SaveNotebookEvent args)
	{
		if (args is not null)
		{
			if (args.NotebookId == Notebook.NotebookId)
				ApplicationState.SaveNotebook(Notebook);
		}
	}

	/// <summary>
	/// Turns a dashboard panel into a block template. The panel's InputBlockId locates the
	/// notebook's dashboard block, which is sent as a TemplateClone command through
	/// CommandCallbackHandler to CreateBlockTemplate. A panel without an input block is only
	/// re-rendered.
	/// </summary>
	private async Task CloneDashboardPanelEventHandler(CloneDashboardPanelEvent eventArgs)
	{
		CurrentDashboard = ApplicationState.GetCurrentProject().FindDashboardById(eventArgs.DashboardId);

		if (CurrentDashboard is not null)
		{
			CurrentDashboardPanel =
				CurrentDashboard.DashboardPanels.FirstOrDefault(d => d.Id == eventArgs.PanelId);

			if (CurrentDashboardPanel is null)
			{
				MessageService.ShowError("Panel not found.");
				return;
			}

			if (CurrentDashboardPanel.InputBlockId != Guid.Empty)
			{
				// If this notebook has no dashboard block with that id, the block is null and
				// CreateBlockTemplate reports that it is not a DashboardBlock.
				var dashboardBlock = Notebook.DashboardBlocks.FirstOrDefault(x => x.BlockId == CurrentDashboardPanel.InputBlockId);
				var args = (EBlockCommand.TemplateClone, (BaseBlock)dashboardBlock);
				await CommandCallbackHandler(args);
			}

			// The short delay yields before the re-render is marshalled onto the renderer's
			// context with InvokeAsync, because bus handlers are not guaranteed to run there. The
			// same pairing recurs throughout this class.
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}
		else
		{
			MessageService.ShowError("Dashboard not found.");
		}
	}

	/// <summary>
	/// Work that needs the component to be on screen runs once, after the first render: pending
	/// execution, the investigation lookup, clearing IsLoading, scrolling to a shared thumbnail or
	/// a linked block, and raising OnFirstRendered.
	/// </summary>
	protected override void OnAfterRender(bool firstRender)
	{
		if (firstRender)
		{
			if (Notebook is not null)
			{
				// Only a notebook not yet executed is run, so mounting an executed notebook again
				// does not run it again.
				if (!Notebook.IsExecuted)
				{
					ExecuteNotebook(Notebook);
				}
			}

			// The remaining steps run on a thread-pool task so the render callback returns at
			// once. UI updates go back through InvokeAsync.
			_ = Task.Run(async () =>
			{
				try
				{
					// Runs before IsLoading is cleared, so the container's first real render
					// already has Investigation and Dataset set.
					GetInvestigationDataset();
					_ = Task.Run(async () =>
					{
						IsLoading = false;
						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);
					});

					_ = Task.Run(async () =>
					{
						// Scroll to the saved thumbnail if Navigator.Uri has "shared=true" query string
						if (Notebook is not null)
						{
							// This matches only when shared=true is the first query parameter. The
							// 500 ms wait gives the thumbnail element time to appear before the JS
							// scroll.
							if (Navigator.Uri.Contains("?shared=true"))
							{
								await Task.Delay(500);
								await JSRuntime.InvokeVoidAsync("scrollToComponent", $"notebook-thumbnail-{Notebook.NotebookId}");
							}
						}

						// Scroll to and highlight the specific block if BlockId is set (not empty)
						// First, try to use the BlockId parameter set by the parent
						Guid blockIdToScrollTo = BlockId;

						// If BlockId parameter is not set (empty), try to parse from URL
						// This handles cases where the Notebook component renders independently
						if (blockIdToScrollTo == Guid.Empty)
						{
							// Extract potential block ID from URL - look for a GUID-like pattern after "/block/"
							var blockMatch = Regex.Match(Navigator.Uri, @"/block/([a-fA-F0-9-]+)", RegexOptions.IgnoreCase);
							// For .../block/<guid> the group captures the GUID text. A path like
							// /block/abc passes the regex but fails Guid.TryParse, so nothing is
							// highlighted.
							if (blockMatch.Success && Guid.TryParse(blockMatch.Groups[1].Value, out var parsedGuid))
							{
								blockIdToScrollTo = parsedGuid;
							}
						}

						if (blockIdToScrollTo != Guid.Empty)
						{
							// The BlockId parameter takes precedence over the URL. With neither
							// set, no block is highlighted.
							await JSRuntime.InvokeVoidAsync("scrollToAndHighlightBlock", blockIdToScrollTo.ToString());
						}
					});

					await Task.Delay(1);
					// OnFirstRendered is raised on the renderer's context once the IsLoading task
					// has been started, not after it has finished.
					await InvokeAsync(() =>
					{
						OnFirstRendered.InvokeAsync();
					});
				}
				catch (Exception ex)
				{
					MessageService.ShowError(ex);
				}
			});
		}
	}

	/// <summary>
	/// Handler for ScrollToElementEvent. The delayed scroll runs on a separate task that is not
	/// awaited, so the publisher is not held for the wait.
	/// </summary>
	private async Task ScrollToElement(string elementId)
	{
		_ = Task.Run(async () =>
		{
			// A null element id or missing JS runtime does nothing.
			if (JSRuntime is not null && elementId is not null)
			{
				// Check if this is a block element (starts with "block-")
				if (elementId.StartsWith("block-"))
				{
					// Extract the GUID portion from the element ID (e.g., "block-{guid}" -> "{guid}")
					string blockId = elementId.Substring(6); // Remove "block-" prefix

					// Wait for the notebook component to be fully rendered and the element to be available
					// The ScrollToElementEvent is published before the component loads it
					await Task.Delay(1500);

					// Call the highlight function which handles both scrolling AND highlighting
					await JSRuntime.InvokeVoidAsync("scrollToAndHighlightBlock", blockId);
				}
				else
				{
					// For non-block elements, use simple scrollToComponent
					await Task.Delay(1000);
					await JSRuntime.InvokeVoidAsync("scrollToComponent", elementId);
				}
			}
		});
	}

	/// <summary>
	/// Renames the notebook inside an action-log scope: StartLogAction opens the entry, and exactly
	/// one of OutcomeSuccess or OutcomeError closes it. A null Notebook throws into the catch and
	/// is reported instead of propagating.
	/// </summary>
	private void UpdateNotebookName(string notebookName)
	{
		var actionItems = ActionLogScoped.StartLogAction("Edit", "NotebookComponent.UpdateNotebookName", "Notebook");
		try
		{
			ArgumentNullException.ThrowIfNull(Notebook, nameof(Notebook));

			Notebook.Name = notebookName;
			Notebook.ModifiedByUserId = ApplicationState.GetCurrentUserId();
			if (!InMemory)
			{
				ApplicationState.SaveNotebook(Notebook);
			}
			ActionLogScoped.OutcomeSuccess(actionItems);
		}
		catch (Exception ex)
		{
			ActionLogScoped.OutcomeError(actionItems, ex);
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Same flow as UpdateNotebookName, applied to the description.
	/// HandleAnalysisEditDialogSaveClick may call both in a row, which saves twice.
	/// </summary>
	private void UpdateNotebookDescription(string notebookDescription)
	{
		var actionItems = ActionLogScoped.StartLogAction("Edit", "NotebookComponent.UpdateNotebookDescription", "Notebook");
		try
		{
			ArgumentNullException.ThrowIfNull(Notebook, nameof(Notebook));

			Notebook.Description = notebookDescription;
			Notebook.ModifiedByUserId = ApplicationState.GetCurrentUserId();
			if (!InMemory)
			{
				ApplicationState.SaveNotebook(Notebook);
			}
			ActionLogScoped.OutcomeSuccess(actionItems);
		}
		catch (Exception ex)
		{
			ActionLogScoped.OutcomeError(actionItems, ex);
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Finds the investigation that lists this notebook, falling back to one whose MainNotebook it
	/// is, and loads that investigation's dataset for the current project. With no match,
	/// Investigation becomes null and Dataset keeps its previous value.
	/// </summary>
	private void GetInvestigationDataset()
	{
		try
		{
			ArgumentNullException.ThrowIfNull(Notebook, nameof(Notebook));

			var project = ApplicationState.GetCurrentProject();
			Investigation =
				project.Investigations.FirstOrDefault(x => x.NotebookList.Contains(Notebook)) ??
				project.Investigations.FirstOrDefault(x => x.MainNotebook == Notebook);

			if (Investigation is not null)
			{
				Dataset = DbService.Database.Datasets.Find(ApplicationState.GetCurrentProjectId(), Investigation.DatasetId);
			}
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Opens the block editor by publishing an OpenBlockEditorEvent that snapshots the selection
	/// fields. The editor answers through its callbacks: AddBlockToNotebook for a new block,
	/// UpdateBlock(BaseBlock) for an edit, Cancel on close. Callers set CurrentBlock, ParentBlock,
	/// SelectedBlockType, SelectedMapperOperatorName, ExternalView and EditBlockEventId beforehand.
	/// </summary>
	private async Task OpenEditorDialog()
	{
		SessionBus?.Publish(new OpenBlockEditorEvent
		{
			Block = CurrentBlock,
			ParentBlock = ParentBlock,
			CaseView = GetCurrentCaseView(),
			ExternalView = ExternalView,
			Notebook = Notebook,
			OpenBlockEditorEventId = EditBlockEventId,
			SelectedBlockType = (int)SelectedBlockType,
			SelectedMapperOperatorName = SelectedMapperOperatorName,
			OnAddBlock = OpenBlockEditorEvent.CreateCallback(this, AddBlockToNotebook),
			OnUpdateBlock = OpenBlockEditorEvent.CreateCallback(this, UpdateBlock),
			OnClose = OpenBlockEditorEvent.CreateCloseCallback(this, Cancel)
		});
		// Completes synchronously once the event is published.
		await Task.CompletedTask;
	}

	/// <summary>
	/// Entry point for adding or editing a block of one type. For Add it sets a dialog title and
	/// publishes ShowBlockSelectorDialogEvent; the chosen operator comes back through
	/// HandleNewBlockDialogItemSelected, which opens the editor. For Edit the editor opens straight
	/// away.
	/// </summary>
	private async Task OpenEditorDialog(EBlockType blockType, ESettingsViewState viewState)
	{
		try
		{
			SelectedBlockType = blockType;
			ShowBlockTypeSelection = false;
			// A set HideTitleDescription overrides any ExternalView chosen by the caller.
			if (HideTitleDescription is not null)
			{
				ExternalView = (bool)HideTitleDescription;
			}

			ActionLogScoped.LogSimpleAction(viewState == ESettingsViewState.Add ? "AddBegin" : "EditBegin",
				$"NotebookComponent.OpenEditorDialog:{blockType}", "Block");

			switch (blockType)
			{
				case EBlockType.FilterBlockType:
					if (viewState == ESettingsViewState.Add)
					{
						AddBlockTitle = "Filters";
					}

					break;
				case EBlockType.CalculatorBlockType:
					if (viewState == ESettingsViewState.Add)
					{
						AddBlockTitle = "Calculators";
					}

					break;
				// Dashboard blocks open the editor directly in both Add and Edit, keeping whatever
				// ParentBlock and CurrentBlock the caller set.
				case EBlockType.DashboardBlockType:
					ExternalView = true;
					await OpenEditorDialog();
					return;
				case EBlockType.AlertBlockType:
					if (viewState == ESettingsViewState.Add)
					{
						AddBlockTitle = "Alert";
					}

					break;
			}

			if (viewState == ESettingsViewState.Add)
			{
				BlockSelectorPublishId = Guid.NewGuid();
				SessionBus?.Publish(new ShowBlockSelectorDialogEvent
				{
					BlockType = SelectedBlockType,
					OnBlockSelected = ShowBlockSelectorDialogEvent.CreateCallback(this, HandleNewBlockDialogItemSelected),
					PublishId = BlockSelectorPublishId,
					TargetInvestigation = Investigation
				});
				return;
			}

			await OpenEditorDialog();
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Also clears TargetBlock and InsertBefore, so any block added afterwards is appended at the
	/// end. AddBlockToNotebook therefore calls it only after inserting.
	/// </summary>
	public void CloseBlockTypeSelectionDialog()
	{
		ShowBlockTypeSelection = false;
		TargetBlock = null;
		InsertBefore = null;
	}

	/// <summary>
	/// Common end point for every add: the editor callback, paste, the direct insert commands,
	/// templated blocks and calculator views. It stamps the creator, places the block, executes if
	/// needed, saves, and runs type-specific follow-up. Calculators may add default dashboard
	/// blocks by calling back into this method, and dashboard blocks get a panel. It then scrolls
	/// and notifies the parent. A null block or notebook is ignored.
	/// </summary>
	public async Task AddBlockToNotebook(BaseBlock block)
	{
		try
		{
			if (block is null) return;
			if (Notebook is null) return;

			// The loading state is rendered before the synchronous insert, execute and save work
			// below.
			EditorWrapperLoading = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			var currentUserId = ApplicationState.GetCurrentUserId();
			block.CreatedByUserId = currentUserId;
			block.DateCreated = DateTime.UtcNow;
			Notebook.ModifiedByUserId = currentUserId;
			InsertBlockIntoNotebook(block);
			GenerateBlockTitle(block);
			CloseBlockTypeSelectionDialog();

			// When the notebook has already been executed, nothing is started here. The insert
			// calls above received Notebook.IsExecuted as their last argument instead.
			if (!Notebook.IsExecuted)
			{
				if (block is not DashboardBlock)
				{
					ExecuteNotebook(Notebook);
				}
				else
				{
					// A dashboard block is executed on its own with a new id instead of running
					// the whole notebook.
					block.Execute(Guid.NewGuid());
				}

			}

			if (!InMemory)
			{
				ApplicationState.SaveNotebook(Notebook);
				// Marks that the next display-settings callback should not save.
				// SaveBlockDisplaySettings clears this flag when it skips that callback.
				DisableCallbackSave = true;
			}

			EditorWrapperLoading = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			// For a calculator this may call AddBlockToNotebook once per default template.
			// TargetBlock was cleared above, so those dashboard blocks are appended at the end.
			await HandleBlockTypeSpecificActions(block);
			AddActionStopWatch?.Reset();
			// Nested adds from AddDefaultTemplatedDashboardBlocks skip this, and that method
			// raises the event once itself.
			if (!BulkBlockAdd) await OnNotebookEvent.InvokeAsync();
			await ScrollToNewBlock(block);
			// Tells the parent to switch its view to the new block.
			var args = (EBlockCommand.ChangeView, block, Notebook);
			await OnNotebookCommandEvent.InvokeAsync(args);
			// Cleared so the next editor falls back to the output block's case view.
			ActiveCaseView = null;
		}
		catch (Exception ex)
		{
			// The loading state is cleared on failure as well, so the editor does not stay busy.
			EditorWrapperLoading = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			MessageService?.ShowError(ex);
		}
	}

	/// <summary>
	/// With Blocks [A, B, C] and TargetBlock B, InsertBefore true puts the block before B. With
	/// false, the index is 1 + 1 = 2 and the block goes before C, giving [A, B, new, C]. With
	/// TargetBlock C, index 3 is past the end, ElementAtOrDefault returns null and the block is
	/// appended.
	/// </summary>
	private void InsertBlockIntoNotebook(BaseBlock block)
	{
		ArgumentNullException.ThrowIfNull(Notebook, nameof(Notebook));

		if (TargetBlock is not null)
		{
			if (InsertBefore ?? false)
			{
				Notebook.InsertBlockBefore(block, TargetBlock, Notebook.IsExecuted);
			}
			else
			{
				// When TargetBlock is not found, IndexOf returns -1 and the index becomes 0, so
				// the new block goes before the first block.
				var blockIndex = Array.IndexOf(Notebook.Blocks, TargetBlock);
				// shift the index down by one so the new block goes after the target
				blockIndex = blockIndex + 1;
				var afterTargetBlock = Notebook.Blocks.ElementAtOrDefault(blockIndex);
				if (afterTargetBlock is not null)
				{
					Notebook.InsertBlockBefore(block, afterTargetBlock, Notebook.IsExecuted);
				}
				else
				{
					Notebook.AddBlock(block, Notebook.IsExecuted);
				}
			}
		}
		else
		{
			Notebook.AddBlock(block, Notebook.IsExecuted);
		}
	}

	/// <summary>
	/// Only AutoTitle blocks are renamed, from OperatorToEnglish. A blank result keeps the old
	/// title, and a 450-character result is cut to its first 300 characters.
	/// </summary>
	private void GenerateBlockTitle(BaseBlock block)
	{
		if (block.AutoTitle)
		{
			var translatedBlockName = block.OperatorToEnglish();
			if (!string.IsNullOrWhiteSpace(translatedBlockName))
			{
				block.Title = translatedBlockName.Length <= 300
					? translatedBlockName
					: translatedBlockName.Substring(0, 300);
			}
		}
	}

	/// <summary>
	/// Looks up the block's type through the view-factory mapper for its operator name. An unknown
	/// mapper leaves blockType null, so an error is shown and nothing else runs. Filter and alert
	/// blocks are only logged, and opportunity and insight types fall through untouched.
	/// </summary>
	private async Task HandleBlockTypeSpecificActions(BaseBlock? block)
	{
		if (block is null) return;

		var blockType = ValdetorViewFactory?.GetMapper(block.GetOperatorTypeName(), false)?.BlockType;

		if (!blockType.HasValue)
		{
			EditorWrapperLoading = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			MessageService?.ShowError($"Unable to add block. Blocktype cannot be found {blockType}");
		}

		if (blockType.HasValue)
		{
			switch (blockType)
			{
				case EBlockType.FilterBlockType:
					LogAction("AddEnded", "NotebookComponent.AddBlockToNotebook", "FilterBlock");
					break;

				case EBlockType.CalculatorBlockType:
					LogAction("AddEnded", "NotebookComponent.AddBlockToNotebook", "CalculatorBlock");
					// Adds the calculator's default templated dashboard blocks before the outer
					// add notifies the parent.
					await AddDefaultTemplatedDashboardBlocks(block as CalculatorBlock);
					break;

				case EBlockType.DashboardBlockType:
					LogAction("AddEnded", "NotebookComponent.AddBlockToNotebook", "DashboardBlock");
					// The panel goes on the notebook's own dashboard. CreateDashboardPanel reports
					// its own errors, so a panel failure still leaves the block added.
					CreateDashboardPanel(block as DashboardBlock, Notebook.NotebookDashboard);
					break;

				case EBlockType.AlertBlockType:
					LogAction("AddEnded", "NotebookComponent.AddBlockToNotebook", "AlertBlock");
					break;
			}
		}
	}

	private void LogAction(string activityName, string component, string entityType)
	{
		ActionLogScoped?.LogSimpleAction(activityName, component, entityType);
	}

	/// <summary>
	/// Dashboard blocks are skipped; the container is rendered with HideDashboardPanels set. The
	/// 1000 ms wait gives the new element time to render, and JS errors such as a missing element
	/// are swallowed so the add is not reported as failed.
	/// </summary>
	private async Task ScrollToNewBlock(BaseBlock block)
	{
		if (block is not DashboardBlock and not null)
		{
			if (JSRuntime is null) return;
			try
			{
				await Task.Delay(1000);
				await JSRuntime.InvokeVoidAsync("scrollToComponent", $"block-{block.BlockId}");
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// Adds one dashboard block for each related template marked SelectedByDefault for the
	/// calculator's operator. A template is skipped when any dashboard block in the notebook
	/// already uses its id, so a second calculator of the same operator gets none of the defaults
	/// the first one received.
	/// </summary>
	private async Task AddDefaultTemplatedDashboardBlocks(CalculatorBlock calculatorBlock)
	{
		var blockTemplates = DbService.Database.BlockTemplates.GetRelatedTemplates([calculatorBlock.GetOperatorTypeName()]);
		if (blockTemplates.Any())
		{
			BulkBlockAdd = true;

			foreach (var template in blockTemplates)
			{
				if (template.SelectedByDefault && !this.Notebook.DashboardBlocks.Any(x => x?.TemplateId == template.BlockTemplateId))
				{
					var dashboardBlock = CreateTemplatedDashboardBlock(template, calculatorBlock);
					await AddTemplatedBlockToNotebook(dashboardBlock);
				}
			}
			BulkBlockAdd = false;
			await OnNotebookEvent.InvokeAsync();
		}
	}

	/// <summary>
	/// Public entry used by ConfirmDelete. It stores the block in CurrentBlock because the private
	/// overload reads it from there.
	/// </summary>
	public async Task RemoveBlockFromNotebook(BaseBlock block)
	{
		CurrentBlock = block;
		await RemoveBlockFromNotebook();
	}

	/// <summary>
	/// Deletes CurrentBlock. Type-specific cleanup comes first: a calculator's dependent dashboard
	/// blocks, those whose ParentBlock is it, lose their panels and database rows when persisted,
	/// and a dashboard block loses its panels even in InMemory mode. Then the block is removed from
	/// the notebook and, when persisted, from the Blocks table. CloseDialog must come after every
	/// use of CurrentBlock, since it nulls it.
	/// </summary>
	private async Task RemoveBlockFromNotebook()
	{
		var actionItems = ActionLogScoped.StartLogAction("Delete", "NotebookComponent.RemoveBlockFromNotebook", "Block");
		try
		{
			// The mapper result is dereferenced directly, so an unmapped operator throws and is
			// logged as an error outcome before anything is removed.
			var blockType = ValdetorViewFactory.GetMapper(CurrentBlock?.GetOperatorTypeName(), false).BlockType;
			switch (blockType)
			{
				case EBlockType.FilterBlockType:
					actionItems.EntityType = "FilterBlock";
					break;

				case EBlockType.CalculatorBlockType:
					actionItems.EntityType = "CalculatorBlock";
					if (!InMemory)
					{
						var dependentBlocks = this.Notebook.DashboardBlocks.Where(x => x.ParentBlock is not null && x.ParentBlock.BlockId == CurrentBlock.BlockId).ToList();
						foreach (var block in dependentBlocks)
						{
							await ApplicationState.DeleteDashboardBlockPanels(block.BlockId);
							DbService.Database.Blocks.Delete(block.BlockId);
						}
					}
					break;

				case EBlockType.DashboardBlockType:
					actionItems.EntityType = "DashboardBlock";
					await ApplicationState.DeleteDashboardBlockPanels(CurrentBlock.BlockId);
					break;

				case EBlockType.AlertBlockType:
					actionItems.EntityType = "AlertBlock";
					break;
			}

			Notebook?.RemoveBlock(CurrentBlock, true);

			if (!InMemory)
			{
				// The row is looked up first, so a block that was never saved is skipped without
				// error.
				var block = DbService.Database.Blocks.Find(CurrentBlock.BlockId);
				if (block is not null)
				{
					DbService.Database.Blocks.Delete(block.BlockId);
				}
			}

			ActionLogScoped.OutcomeSuccess(actionItems);
			await CloseDialog();
			// Published after the removal so thumbnails are rebuilt from the reduced notebook.
			SessionBus.Publish(new DashboardThumbnailUpdateEvent());
			await OnNotebookEvent.InvokeAsync();
		}
		catch (Exception ex)
		{
			ActionLogScoped.OutcomeError(actionItems, ex);
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Deletes the whole notebook from the project and the database, then navigates to its
	/// investigation. The investigation id is read first, while the notebook is still part of the
	/// project, and used only for the navigation at the end.
	/// </summary>
	private async Task DeleteNotebook()
	{
		var actionItems = ActionLogScoped.StartLogAction("Delete", "NotebookComponent.DeleteNotebook", "Notebook");
		try
		{
			var investigationId = ApplicationState.GetCurrentProject().FindInvestigationFromNotebook(Notebook.NotebookId).InvestigationId;
			actionItems.EntityId = Notebook.NotebookId;
			actionItems.EntityName = Notebook.Name;

			ApplicationState.GetCurrentProject().RemoveNotebook(Notebook.NotebookId);
			DbService.Database.Notebooks.Delete(Notebook.NotebookId);

			await CloseDialog();
			ActionLogScoped.OutcomeSuccess(actionItems);
			// A relative path, resolved by NavigationManager against the app's base URI, for
			// example investigations/<id>.
			Navigator.NavigateTo($"investigations/{investigationId}");
		}
		catch (Exception ex)
		{
			ActionLogScoped.OutcomeError(actionItems, ex);
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Two-step delete. Called with confirmRemove false, it fills ConfirmDeleteTitle and
	/// ConfirmDeleteMessage and shows the confirmation dialog. That dialog's confirm button calls
	/// it again with true and the stored ConfirmDeleteType, which performs the delete. CurrentBlock
	/// must be set even for an "analysis" delete, because that null check comes first.
	/// </summary>
	private async Task RemoveItemConfirmation(bool confirmRemove = false, string objectType = default)
	{
		try
		{
			if (CurrentBlock is null)
			{
				MessageService.ShowError("Cannot find block.");
				return;
			}

			ConfirmDeleteType = objectType;

			if (objectType == "block")
			{
				if (confirmRemove)
				{
					await RemoveBlockFromNotebook();
					return;
				}
				SelectedBlockType = ValdetorViewFactory.GetMapper(CurrentBlock.GetOperatorTypeName(), false).BlockType;
				ConfirmDeleteTitle = $"Remove {SelectedBlockType.GetDisplayName()} Block";
				ArgumentNullException.ThrowIfNull(Notebook, nameof(Notebook));
				// For a calculator, the warning about related dashboard blocks appears only if
				// some dashboard block has it as ParentBlock, the same set RemoveBlockFromNotebook
				// deletes. Any unlisted type keeps the previous message.
				ConfirmDeleteMessage = SelectedBlockType switch
				{
					EBlockType.FilterBlockType => "Are you sure you want to remove filter block?",
					EBlockType.CalculatorBlockType => Notebook.DashboardBlocks.Any(x => x.ParentBlock is not null && x.ParentBlock.BlockId == CurrentBlock.BlockId) ? "Removing calculator block will also remove all related dashboard blocks. Continue?" : "Are you sure you want to remove calculator block?",
					EBlockType.OpportunityBlockType => "Removing current block will also remove related opportunity. Continue?",
					EBlockType.InsightBlockType => "Removing current block will also remove related insight. Continue?",
					EBlockType.DashboardBlockType => "Are you sure you want to remove dashboard block?",
					EBlockType.AlertBlockType => "Are you sure you want to remove alert block?",
					_ => ConfirmDeleteMessage
				};
			}

			if (objectType == "analysis")
			{
				if (confirmRemove)
				{
					await DeleteNotebook();
					return;
				}
				ConfirmDeleteTitle = $"Remove Analysis";
				ConfirmDeleteMessage = $"Remove current Analysis, {Notebook.Name}";
			}

			IsComfirmDeleteVisible = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Adapter from the selector dialog's tuple callback to NewBlockDialogItemSelected.
	/// </summary>
	private async Task HandleNewBlockDialogItemSelected((string operatorName, bool externalView) args)
	{
		await NewBlockDialogItemSelected(args.operatorName, args.externalView);
	}

	/// <summary>
	/// Called when the user picks an operator in the block selector. It records the operator name,
	/// resets dialog state, settles ExternalView and opens the editor under a new EditBlockEventId.
	/// Without a TargetBlock, ActiveCaseView is reset so the editor uses the notebook's output case
	/// view. An insert next to a block keeps the case view chosen by the insert command.
	/// </summary>
	private async Task NewBlockDialogItemSelected(string operatorName, bool externalView = false)
	{
		try
		{
			SelectedMapperOperatorName = operatorName;

			if (TargetBlock is null)
			{
				ActiveCaseView = null;
				GetCurrentCaseView();
			}

			// CloseDialog also clears CurrentBlock and ParentBlock, so the editor opened below
			// starts a new block with no parent.
			await CloseDialog();

			if (HideTitleDescription is not null)
			{
				ExternalView = (bool)HideTitleDescription;
			}
			else
			{
				ExternalView = externalView;
			}

			EditBlockEventId = Guid.NewGuid();
			await OpenEditorDialog();

		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Saves an edited block. It stamps the modifier and clears FeedbackRequired. AutoTitle blocks
	/// are retitled with the same 300-character cap as GenerateBlockTitle. The notebook is
	/// re-executed from this block, saved, and the edit is logged by block type. A dashboard block
	/// also publishes UpdateDashboardPanelEvent carrying the edited block.
	/// </summary>
	private async Task UpdateBlock(BaseBlock block)
	{
		var actionItems = ActionLogScoped.StartLogAction("Edit", "NotebookComponent.UpdateBlock", "Block", block.BlockId, block.Title);
		try
		{
			ArgumentNullException.ThrowIfNull(Notebook, nameof(Notebook));

			actionItems.ParentEntityName = Notebook.Name;
			actionItems.ParentEntityId = Notebook.NotebookId;

			EditorWrapperLoading = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			var currentUserId = ApplicationState.GetCurrentUserId();
			Notebook.ModifiedByUserId = currentUserId;
			block.ModifiedByUserId = currentUserId;
			block.DateModified = DateTime.UtcNow;
			block.FeedbackRequired = false;

			if (block.AutoTitle)
			{
				var translatedBlockName = block.OperatorToEnglish();
				if (!string.IsNullOrWhiteSpace(translatedBlockName))
				{
					block.Title = translatedBlockName.Length <= 300
						? translatedBlockName
						: translatedBlockName.Substring(0, 300);
				}
			}

			// Execution starts at the edited block, unlike ReorderUpdate, which runs the whole
			// notebook.
			Notebook.ExecuteFromBlock(block);

			if (!InMemory)
			{
				ApplicationState.SaveNotebook(Notebook);
			}

			var blockType = ValdetorViewFactory.GetMapper(block.GetOperatorTypeName(), false).BlockType;

			switch (blockType)
			{
				case EBlockType.FilterBlockType:
					actionItems.EntityType = "FilterBlock";
					break;

				case EBlockType.CalculatorBlockType:
					actionItems.EntityType = "CalculatorBlock";
					break;

				case EBlockType.OpportunityBlockType:
					actionItems.EntityType = "OpportunityBlock";
					break;

				case EBlockType.InsightBlockType:
					actionItems.EntityType = "InsightBlock";
					break;
				case EBlockType.DashboardBlockType:
					actionItems.EntityType = "DashboardBlock";
					SessionBus.Publish(new UpdateDashboardPanelEvent
					{
						DashboardId = Notebook.NotebookId,
						DashboardBlock = block as DashboardBlock
					});
					break;
			}

			await OnNotebookEvent.InvokeAsync();
			ActionLogScoped.OutcomeSuccess(actionItems);
			ActiveCaseView = null;
		}
		catch (Exception ex)
		{
			EditorWrapperLoading = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			ActionLogScoped.OutcomeError(actionItems, ex);
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Prefers the case view chosen by the last data, insert or duplicate command, otherwise the
	/// notebook output block's case view.
	/// </summary>
	private SuperCaseView GetCurrentCaseView()
	{
		if (ActiveCaseView is not null)
			return ActiveCaseView;
		else return Notebook.OutputBlock.OutputCaseView;
	}

	/// <summary>
	/// Stopwatches are reset so a cancelled add or edit does not carry elapsed time into the next
	/// one.
	/// </summary>
	private async Task Cancel()
	{
		AddActionStopWatch?.Reset();
		EditActionStopWatch?.Reset();
		await CloseDialog();
	}

	/// <summary>
	/// Common reset after a dialog ends. It hides the delete confirmation, clears the selected
	/// blocks and the editor loading flag, then re-renders.
	/// </summary>
	private async Task CloseDialog()
	{
		IsComfirmDeleteVisible = false;
		CurrentBlock = null;
		ParentBlock = null;
		EditorWrapperLoading = false;

		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}

	private async Task CloseUpdateDashboardPanel()
	{
		UpdateDashbardPanelDialogVisible = false;
		CurrentDashboardPanel = null;

		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Runs the event's command with no block, and only for the notebook the event names.
	/// </summary>
	private async Task RecommendationCommandHandler(AddRecommendationPanelEvent eventArgs)
	{
		if (eventArgs.NotebookId == Notebook.NotebookId)
		{
			var args = (eventArgs.Command, (BaseBlock)null);
			await CommandCallbackHandler(args);
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}
	}

	private async Task RecommendationSentenceCommandHandler(AddRecommendationSentencePanelEvent args)
	{
		//Assuming that the notebook id is correct since the recommendation is pushed to it.
		if (args is not null && args.CurrentBlock is not null)
		{
			// The command is applied to the block carried by the event.
			var eventArgs = (args.Command, args.CurrentBlock);
			await CommandCallbackHandler(eventArgs);
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// Saves a dashboard block's configuration as a reusable TblBlockTemplate. The operator
	/// settings are split into FormatSettings (FormatText, DefaultPanelSize, DefaultPanelType) and
	/// the remaining BlockSettings. The template is keyed to the parent block's operator name,
	/// which AddDefaultTemplatedDashboardBlocks later passes to GetRelatedTemplates. After a
	/// successful add, the block's panel is rebuilt through UpdateDashboard.
	/// </summary>
	public async Task CreateBlockTemplate(BaseBlock baseBlock)
	{
		try
		{
			if (baseBlock is not DashboardBlock dashboardBlock)
			{
				throw new InvalidCastException("The provided base block is not a DashboardBlock.");
			}

			// Deserialize block settings from JSON and handle extracting format settings
			var blockSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(dashboardBlock.SaveOperatorSettingsToString());
			ArgumentNullException.ThrowIfNull(blockSettings, "blockSettings");

			// Extract and remove only format-related settings
			var formatSettings = ExtractFormatSettings(blockSettings, "FormatText", "DefaultPanelSize", "DefaultPanelType");
			ArgumentNullException.ThrowIfNull(formatSettings, "formatSettings");

			// Load settings into dashboardBlock.DataSelector before removing format settings
			ArgumentNullException.ThrowIfNull(dashboardBlock.DataSelector, "dashboardBlock.DataSelector");
			dashboardBlock.DataSelector.LoadSettingsFromText(dashboardBlock.SaveOperatorSettingsToString());

			// Remove the extracted format settings from the block settings
			RemoveFormatSettingsFromBlockSettings(blockSettings, formatSettings);

			ArgumentNullException.ThrowIfNull(dashboardBlock.ParentBlock, "dashboardBlock.ParentBlock");
			// Create a new TblBlockTemplate object
			var template = new TblBlockTemplate
			{
				BlockTitle = dashboardBlock.Title ?? "",
				BlockDescription = dashboardBlock.Description,
				BlockOperatorName = dashboardBlock.ParentBlock.GetOperatorTypeName(),
				SelectorOperatorName = dashboardBlock.DataSelector.GetType().Name,
				BlockTemplateId = Guid.NewGuid(),
				BlocktypeId = 3,
				CreatedBy = ApplicationState.GetCurrentUserId(),
				BlockSettings = Newtonsoft.Json.JsonConvert.SerializeObject(blockSettings),
				FormatSettings = Newtonsoft.Json.JsonConvert.SerializeObject(formatSettings),
			};

			// The block is linked to the new template id before the database add is attempted.
			dashboardBlock.TemplateId = template.BlockTemplateId;

			// Add the template to the database
			if (DbService.Database.BlockTemplates.Add(template) is null)
			{
				MessageService.ShowSuccess("Duplicate Template");
				return;
			}
			else
			{
				MessageService.ShowSuccess("Template Created");
			}

			await UpdateDashboard(dashboardBlock);
		}
		catch (Exception ex)
		{
			// Handle any errors by showing an error message
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Each requested key appears in the result, with null for keys the block lacks. For
	/// {FormatText:"x", Column:"A"} it returns {FormatText:"x", DefaultPanelSize:null,
	/// DefaultPanelType:null}.
	/// </summary>
	private Dictionary<string, object> ExtractFormatSettings(Dictionary<string, object> blockSettings, params string[] keys)
	{
		ArgumentNullException.ThrowIfNull(blockSettings, "blockSettings");
		ArgumentNullException.ThrowIfNull(keys, "keys");

		var formatSettings = new Dictionary<string, object>();

		foreach (var key in keys)
		{
			if (blockSettings.TryGetValue(key, out var value))
			{
				formatSettings[key] = value;
			}
			else
			{
				formatSettings[key] = null;
			}
		}

		return formatSettings;
	}

	/// <summary>
	/// Removing an absent key does nothing, so with the example above blockSettings ends as
	/// {Column:"A"}.
	/// </summary>
	private void RemoveFormatSettingsFromBlockSettings(Dictionary<string, object> blockSettings, Dictionary<string, object> formatSettings)
	{
		ArgumentNullException.ThrowIfNull(formatSettings, "formatSettings");
		foreach (var key in formatSettings.Keys)
		{
			blockSettings.Remove(key);
		}
	}

	/// <summary>
	/// Replaces the panel fed by this block on the notebook's dashboard. The old panel is deleted,
	/// then after a 100 ms pause an AddDashboardPanelEvent carrying the block is published. A block
	/// with no panel there is left without one.
	/// </summary>
	private async Task UpdateDashboard(DashboardBlock dashboardBlock)
	{
		ArgumentNullException.ThrowIfNull(Notebook, nameof(Notebook));
		ArgumentNullException.ThrowIfNull(Notebook.NotebookDashboard, nameof(Notebook.NotebookDashboard));
		var dashboardPanel = Notebook.NotebookDashboard.DashboardPanels.FirstOrDefault(x => x.InputBlockId == dashboardBlock.BlockId);
		if (dashboardPanel is not null)
		{
			await ApplicationState.DeleteDashboardPanel(dashboardPanel, Notebook.NotebookDashboard);

			await Task.Delay(100);

			SessionBus.Publish(new AddDashboardPanelEvent
			{
				DashboardId = Notebook.NotebookDashboard.DashboardId,
				DashboardBlock = dashboardBlock
			});
		}
	}

	/// <summary>
	/// Adds through the normal path, then closes template dialog state and clears CurrentBlock.
	/// </summary>
	private async Task AddTemplatedBlockToNotebook(BaseBlock baseBlock)
	{
		await AddBlockToNotebook(baseBlock);
		TemplateDialogVisible = false;
		CurrentBlock = null;
	}

	/// <summary>
	/// Builds an unsaved DashboardBlock from a template. The selector type is created by name, and
	/// BlockSettings and FormatSettings are merged into one JSON object and loaded into it,
	/// reversing the split made in CreateBlockTemplate. The calculator passed in becomes the
	/// block's ParentBlock.
	/// </summary>
	private DashboardBlock CreateTemplatedDashboardBlock(TblBlockTemplate template, CalculatorBlock calculator)
	{
		// Load parameters into the dasboardBlock.selector
		dynamic selector = GenerateSelector(template.SelectorOperatorName);
		var blockSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(template.BlockSettings);
		var formatSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(template.FormatSettings);
		// Union compares whole key/value pairs, so a pair found in both sources is kept once.
		// Templates made by CreateBlockTemplate have disjoint keys because the format keys were
		// removed from BlockSettings. A key present in both with different values would make
		// ToDictionary throw.
		var combinedSettings = blockSettings
		.Union(formatSettings)
		.ToDictionary(pair => pair.Key, pair => pair.Value);
		selector.LoadSettingsFromText(Newtonsoft.Json.JsonConvert.SerializeObject(combinedSettings));

		var dashboardBlock = new DashboardBlock
		{
			Title = template.BlockTitle,
			BlockId = Guid.NewGuid(),
			CreatedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName(),
			CreatedByUserId = ApplicationState.GetCurrentUserId(),
			Description = template.BlockDescription,
			DataSelector = selector,
			ParentBlock = calculator,
			TemplateId = template.BlockTemplateId,
		};

		return dashboardBlock;
	}

	/// <summary>
	/// Creates an instance of the first type, in any loaded assembly, whose simple name equals
	/// blockOperatorName. Namespaces are ignored, so when two assemblies define that name, assembly
	/// order decides. The type needs a public parameterless constructor for
	/// Activator.CreateInstance. An unknown name throws ArgumentException.
	/// </summary>
	public static object GenerateSelector(string blockOperatorName)
	{
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			foreach (Type type in assembly.GetTypes())
			{
				if (type.Name == blockOperatorName)
				{
					return Activator.CreateInstance(type);
				}
			}
		}
		throw new ArgumentException("Couldn't generate selector: " + blockOperatorName);
	}

	/// <summary>
	/// Command-bar handler wired to the container. The add commands open the Add flow of
	/// OpenEditorDialog and PasteBlock reads the clipboard. PasteBlockDialog and any other value do
	/// nothing here.
	/// </summary>
	public async Task HandleNotebookCommand(ENotebookCommand command)
	{
		switch (command)
		{
			case ENotebookCommand.AddFilter:
				await OpenEditorDialog(EBlockType.FilterBlockType, ESettingsViewState.Add);
				break;
			case ENotebookCommand.AddCalculator:
				await OpenEditorDialog(EBlockType.CalculatorBlockType, ESettingsViewState.Add);
				break;
			case ENotebookCommand.AddAlert:
				await OpenEditorDialog(EBlockType.AlertBlockType, ESettingsViewState.Add);
				break;
			case ENotebookCommand.PasteBlock:
				await HandleOnDirectPasteBlock();
				break;
			case ENotebookCommand.PasteBlockDialog:
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Dispatcher for per-block commands from the container and from the bus handlers above. Every
	/// command except Settings is refused while Notebook.Investigation.Log is null. Most cases set
	/// the selection fields and open a dialog or editor. Afterwards the command, block and notebook
	/// are forwarded to OnNotebookCommandEvent, except for Delete, which returns early, and for a
	/// refused command.
	/// </summary>
	public async Task CommandCallbackHandler((EBlockCommand command, BaseBlock? baseBlock) callbackHandler)
	{
		try
		{
			if (callbackHandler.command != EBlockCommand.Settings)
			{
				//Ok to make changes to settings block
				if (Notebook?.Investigation?.Log == null)
				{
					MessageService.ShowError("Cannot modify data while pending execution.");
					return;
				}
			}

			switch (callbackHandler.command)
			{
				case EBlockCommand.TemplateClone:
					await CreateBlockTemplate(callbackHandler.baseBlock);
					break;
				// The block menu's Edit raises Rename; both open the block's editor.
				case EBlockCommand.Rename:
				case EBlockCommand.Settings:
					CurrentBlock = callbackHandler.baseBlock;
					// A null block throws here, and the catch below reports it.
					SelectedMapperOperatorName = CurrentBlock.GetOperatorTypeName();
					ExternalView = false;
					await OpenEditorDialog(ValdetorViewFactory.GetMapper(SelectedMapperOperatorName, false).BlockType, ESettingsViewState.Edit);
					break;
				case EBlockCommand.TemplateEdit:
					CurrentBlock = callbackHandler.baseBlock;
					ShowEditTemplateDialog(CurrentBlock as DashboardBlock);
					break;
				case EBlockCommand.Delete:
					CurrentBlock = callbackHandler.baseBlock;
					await RemoveItemConfirmation(false, "block");
					// Returns before the parent is notified. Only the confirmed delete,
					// ConfirmDelete or the dialog's confirm button, removes the block.
					return;
				case EBlockCommand.ConfirmDelete:
					CurrentBlock = callbackHandler.baseBlock;
					//event comes from block panel container
					await RemoveBlockFromNotebook(CurrentBlock);
					break;
				case EBlockCommand.AddSingleValue:
				case EBlockCommand.AddSelectorSingleValue:
					// Each selector command records the source block as ParentBlock and names the
					// selector operator, then asks the mapper for that operator's block type. When
					// that type is DashboardBlockType, OpenEditorDialog opens the editor directly
					// and ParentBlock is kept.
					ParentBlock = callbackHandler.baseBlock;
					ExternalView = true;
					SelectedMapperOperatorName = "SelectorSingleValue";
					await OpenEditorDialog(ValdetorViewFactory.GetMapper(SelectedMapperOperatorName, false).BlockType, ESettingsViewState.Add);
					break;
				case EBlockCommand.AddSelectorSingleValueFromLabel:
					ParentBlock = callbackHandler.baseBlock;
					ExternalView = true;
					SelectedMapperOperatorName = "SelectorSingleValueFromLabel";
					await OpenEditorDialog(ValdetorViewFactory.GetMapper(SelectedMapperOperatorName, false).BlockType, ESettingsViewState.Add);
					break;
				case EBlockCommand.AddMultiValue:
				case EBlockCommand.AddSelectorMultiColumns:
					ParentBlock = callbackHandler.baseBlock;
					ExternalView = true;
					SelectedMapperOperatorName = "SelectorMultiColumns";
					await OpenEditorDialog(ValdetorViewFactory.GetMapper(SelectedMapperOperatorName, false).BlockType, ESettingsViewState.Add);
					break;
				case EBlockCommand.AddTableSingleValue:
				case EBlockCommand.AddSelectorDatatable:
					ParentBlock = callbackHandler.baseBlock;
					ExternalView = true;
					SelectedMapperOperatorName = "SelectorDatatable";
					await OpenEditorDialog(ValdetorViewFactory.GetMapper(SelectedMapperOperatorName, false).BlockType, ESettingsViewState.Add);
					break;
				case EBlockCommand.AddSelectorCaseView:
					ParentBlock = callbackHandler.baseBlock;
					ExternalView = true;
					SelectedMapperOperatorName = "SelectorCaseView";
					await OpenEditorDialog(ValdetorViewFactory.GetMapper(SelectedMapperOperatorName, false).BlockType, ESettingsViewState.Add);
					break;
				case EBlockCommand.AddSelectorWorldMap:
					ParentBlock = callbackHandler.baseBlock;
					ExternalView = true;
					SelectedMapperOperatorName = "SelectorWorldMap";
					await OpenEditorDialog(ValdetorViewFactory.GetMapper(SelectedMapperOperatorName, false).BlockType, ESettingsViewState.Add);
					break;
				case EBlockCommand.AddSelectorRecommendation:
					ParentBlock = callbackHandler.baseBlock;
					ExternalView = true;
					SelectedMapperOperatorName = "SelectorRecommendation";
					await OpenEditorDialog(ValdetorViewFactory.GetMapper(SelectedMapperOperatorName, false).BlockType, ESettingsViewState.Add);
					break;
				case EBlockCommand.AddSelectorRecommendationSentence:
					ParentBlock = callbackHandler.baseBlock;
					ExternalView = true;
					SelectedMapperOperatorName = "SelectorRecommendationSentence";
					await OpenEditorDialog(ValdetorViewFactory.GetMapper(SelectedMapperOperatorName, false).BlockType, ESettingsViewState.Add);
					break;
				case EBlockCommand.ShowData:
				case EBlockCommand.Data:
					// The block's output also becomes ActiveCaseView, so an editor opened later
					// without a reset works on this case view.
					ActiveCaseView = callbackHandler.baseBlock.OutputCaseView;
					SessionBus.Publish(new ShowDataDialogEvent { CaseView = ActiveCaseView, InvestigationId = Investigation?.InvestigationId });
					break;
				case EBlockCommand.CopyLink:
					var actionItems = ActionLogScoped.StartLogAction("Share", $"{MethodBase.GetCurrentMethod()}","Block", 
						callbackHandler.baseBlock?.BlockId, callbackHandler.baseBlock?.Title);
					try
					{
						// Builds a short link for the "block" route carrying the block, tenant and
						// notebook ids, and shows it in the share dialog rendered in
						// BuildRenderTree.
						TinyUrlGenerator tinyUrlGenerator = new TinyUrlGenerator(ApplicationState.GetCurrentUserId(), DbService.Database);

						// Create a dictionary for the parameters
						var parameters = new Dictionary<string, string>
						{
							{ "blockId", $"{callbackHandler.baseBlock.BlockId}" },
							{ "tenantId", $"{ApplicationState.GetCurrentTenantId()}" },
							{"analysisId", $"{Notebook.NotebookId}"}
						};

						var link = await tinyUrlGenerator.GenerateTinyLinkAsync(Navigator.BaseUri, "block", ETinyUrlSourceType.NotebookBlock, parameters);
						Link = link;
						actionItems.EntityId = callbackHandler.baseBlock.BlockId;
						actionItems.EntityName = callbackHandler.baseBlock.Title;
						actionItems.CustomValues = Link;
						ActionLogScoped.OutcomeSuccess(actionItems);
						ShareLinkVisible = true;
					}
					catch (Exception ex)
					{
						Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
						ActionLogScoped.OutcomeError(actionItems, ex);
						MessageService.ShowError("Error generating share link.");
					}
					break;
				case EBlockCommand.ExportData:
				case EBlockCommand.BlockData:
					// Both commands export the block's output as a CSV download.
					await HandleBlockSaveData(callbackHandler.baseBlock);
					break;
				case EBlockCommand.UpdateBlock:
					await UpdateBlock(callbackHandler.baseBlock);
					break;
				case EBlockCommand.InsertDuplicateBlockAbove:
					TargetBlock = callbackHandler.baseBlock;
					// Insert commands only record where the next block goes and open the
					// Filter/Calculator chooser. For an insert above, ActiveCaseView comes from
					// the target's parent block when it has one, otherwise from the target itself;
					// an insert below always uses the target's output.
					if (TargetBlock.ParentBlock is not null)
						ActiveCaseView = TargetBlock.ParentBlock.OutputCaseView;
					else
						ActiveCaseView = TargetBlock.OutputCaseView;
					InsertBefore = true;
					ShowBlockTypeSelection = true;
					break;

				case EBlockCommand.InsertDuplicateBlockBelow:
					TargetBlock = callbackHandler.baseBlock;
					ActiveCaseView = TargetBlock.OutputCaseView;
					InsertBefore = false;
					ShowBlockTypeSelection = true;
					break;

				case EBlockCommand.DirectInsertDuplicateBlockAbove:
					// The direct variants skip the chooser and the editor and call
					// AddBlockToNotebook at once with the block that came with the command.
					TargetBlock = callbackHandler.baseBlock;
					if (TargetBlock.ParentBlock is not null)
						ActiveCaseView = TargetBlock.ParentBlock.OutputCaseView;
					else
						ActiveCaseView = TargetBlock.OutputCaseView;
					InsertBefore = true;
					await AddBlockToNotebook(TargetBlock);
					break;

				case EBlockCommand.DirectInsertDuplicateBlockBelow:
					TargetBlock = callbackHandler.baseBlock;
					ActiveCaseView = TargetBlock.OutputCaseView;
					InsertBefore = false;
					await AddBlockToNotebook(TargetBlock);
					break;

				case EBlockCommand.CopyBlock:
					await CopyBlock(callbackHandler.baseBlock);
					break;
				default:
					break;
			}

			// The parent sees every command that was not refused and did not return early.
			var args = (callbackHandler.command, callbackHandler.baseBlock, Notebook);
			await OnNotebookCommandEvent.InvokeAsync(args);
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Turns a calculator's current on-screen view into a dashboard block. A SelectorFullCalculator
	/// records the calculator id, display type and display settings of the view. The new
	/// DashboardBlock, with the calculator as ParentBlock, goes through AddBlockToNotebook, which
	/// creates its panel. Nothing happens when the block, its mapper or an
	/// ICalculatorDashboardPanel view is missing.
	/// </summary>
	private async Task AddCalculatorViewToDashboard((CalculatorBlock calculatorBlock, object viewInstance) eventArgs)
	{
		try
		{
			// Reset before checking for CalculatorCaseStageDisplay as we want null otherwise.
			ExtraPanelSettings = null;

			Log.LogInformation("AddCalculatorViewToDashboard: BlockId={BlockId}, Title={Title}, NotebookIsNull={NotebookIsNull}, ViewInstanceType={ViewType}"
				, eventArgs.calculatorBlock?.BlockId, eventArgs.calculatorBlock?.Title, eventArgs.calculatorBlock?.Notebook == null
				, eventArgs.viewInstance?.GetType().Name);

			var block = eventArgs.calculatorBlock;
			if (block is not null)
			{
				var viewType = ValdetorViewFactory.GetMapper(block.GetOperatorTypeName(), false);

				if (viewType is not null)
				{
					var panel = eventArgs.viewInstance as ICalculatorDashboardPanel;

					if (panel is not null)
					{
						if (panel is valdetor.CalculatorViews.Performance.CaseStage.CalculatorCaseStageDisplay display)
						{
							// Case stage views in Edit or New mode get PanelDisableTitle. This
							// must be set before AddBlockToNotebook below, because
							// SetPanelExtraOptions reads ExtraPanelSettings while that add creates
							// the panel.
							if (display.DisplaySettings.ViewType == valdetor.CalculatorViews.Performance.CaseStage.CaseStateViewType.Edit || display.DisplaySettings.ViewType == valdetor.CalculatorViews.Performance.CaseStage.CaseStateViewType.New)
							{
								ExtraPanelSettings = new Dictionary<string, object>(){
									{"PanelDisableTitle", true},
								};
							}
						}

						var selector = new SelectorFullCalculator
						{
							DefaultPanelType = "DashboardPanelCalculator",
							CalculatorBlockId = block.BlockId,
							DisplayType = panel.GetCurrentDisplayType(),
							JsonText = panel.GetCurrentDisplaySettings(),
						};

						// Stays null when the calculator has no display settings, and SetPanelSize
						// then uses the panel's default size.
						string displaySettings = null;
						if (!string.IsNullOrEmpty(block.DisplaySettings))
						{
							//Bug 1363 - Make sure the notebook only passes in a simple PanelSettings object that only includes Size
							var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<PanelSettings>(block.DisplaySettings);
							if (settings is not null)
							{
								// The round trip through PanelSettings keeps only the properties
								// that type declares, such as the PanelSizeX and PanelSizeY read
								// by SetPanelSize.
								displaySettings = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
							}
						}

						var newCalculatorBlock = new DashboardBlock
						{
							Title = block.Title ?? "",
							BlockId = Guid.NewGuid(),
							CreatedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName(),
							CreatedByUserId = ApplicationState.GetCurrentUserId(),
							ParentBlock = block,
							DataSelector = selector,
							DisplaySettings = displaySettings,
						};

						await AddBlockToNotebook(newCalculatorBlock);
					}
				}
			}
		}
		catch (Exception ex)
		{
			Log.LogError(ex, "AddCalculatorViewToDashboard failed: BlockId={BlockId}, Title={Title}"
				, eventArgs.calculatorBlock?.BlockId, eventArgs.calculatorBlock?.Title);
			MessageService.ShowError(new ValdetorException($"Error adding calculator view to dashboard.", ex));
		}
	}

	/// <summary>
	/// Writes the block's MCL JSON, built by MclBlockWriter from the database record with this
	/// block id, to the clipboard. HandleOnDirectPasteBlock reads this format back.
	/// </summary>
	private async Task CopyBlock(BaseBlock block)
	{
		try
		{
			MclBlockWriter cw = new MclBlockWriter(DbService.Database);
			string mcl=cw.CreateBlockMclJson(block.BlockId);
			await Clipboard.WriteTextAsync(mcl);
			MessageService.ShowToast(new ToastMessage { Content = "Block Copied!", Type = EToastType.Success, Timeout = 3000, });
		}
		catch (Exception ex)
		{
			MessageService.ShowError("Error copying block.", ex);

		}
	}

	/// <summary>
	/// Loads the template linked to a dashboard block and shows the edit dialog. The TemplateId
	/// text is parsed back into a Guid for the lookup. If no template is found, an error is shown
	/// instead.
	/// </summary>
	private void ShowEditTemplateDialog(DashboardBlock dashboardBlock)
	{
		try
		{
			if (dashboardBlock?.TemplateId is not null)
			{
				var templateGuid = Guid.Parse(dashboardBlock.TemplateId.ToString());
				CurrentTemplate = DbService.Database.BlockTemplates.GetById(templateGuid);
			}
			if (CurrentTemplate is not null)
			{
				EditTemplateDialogVisible = true;
			}
			else
			{
				MessageService.ShowError("Cannot find template.");
			}
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Exports the block's output case view as CSV and hands the bytes to the browser download
	/// interop. The file name is the title plus a new GUID, for example Sales-&lt;guid&gt;.csv, so
	/// repeated exports get distinct names.
	/// </summary>
	private async Task HandleBlockSaveData(BaseBlock baseblock)
	{
		var actionItems = ActionLogScoped.StartLogAction("Export", "HandleBlockSaveData", "Dataset");
		try
		{
			if (baseblock is not null)
			{
				var csvFileName = $"{baseblock.Title}-{Guid.NewGuid()}.csv";

				var csv = new CsvHelper();
				byte[] memoryData = await csv.WriteToCsvMemoryArrayAsync(baseblock.OutputCaseView, CancellationToken.None);

				if (ExportDataService is not null && memoryData is not null)
				{
					await ExportDataService.DownloadData(memoryData, csvFileName);

					ActionLogScoped.OutcomeSuccess(actionItems);
				}
				else
				{
					MessageService.ShowError("Unable to export data.");
				}
			}
		}
		catch (Exception ex)
		{
			ActionLogScoped.OutcomeError(actionItems, ex);
			MessageService.ShowError(new ValdetorException($"Error saving block data", ex));

		}
	}

	/// <summary>
	/// Applies a drag-and-drop reorder. The sortable list id must parse to this notebook's id:
	/// other lists are ignored, and a non-GUID id throws into the catch. ListData holds the block
	/// ids as strings in their new order. After saving, the whole notebook runs again with
	/// ExecuteAll, bracketed by loading events.
	/// </summary>
	private async Task ReorderUpdate(SortableJSEvent reorderEvent)
	{
		try
		{
			if (Guid.Parse(reorderEvent.ListId) == Notebook.NotebookId)
			{
				SessionBus?.Publish(new LoadingEvent { IsLoading = true });
				Notebook.ReorderBlocks(reorderEvent.ListData.Select(Guid.Parse).ToArray(), false);
				Notebook.ModifiedByUserId = ApplicationState.GetCurrentUserId();
				Notebook.ModifiedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName();
				if (!InMemory)
				{
					ApplicationState.SaveNotebook(Notebook);
				}
				Notebook.ExecuteAll();
				SessionBus?.Publish(new LoadingEvent { IsLoading = false });
				await Task.Delay(1);
				await InvokeAsync(() => { OnNotebookEvent.InvokeAsync(); });
			}
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	//Notebook rename and description update
	private void HandleAnalysisEditDialogSaveClick()
	{
		// Only fields that differ from the notebook are saved: the name alone, the description
		// alone, or both. If neither changed, nothing is saved but the dialog still closes. An
		// empty name keeps the dialog open with an error, for example when the field was cleared.
		AnalysisEditDialogErrors = null;

		if (!string.IsNullOrEmpty(CurrentAnalysisName))
		{
			if (CurrentAnalysisName != Notebook.Name && CurrentAnalysisDescription == Notebook.Description)
			{
				UpdateNotebookName(CurrentAnalysisName);
			}
			else if (CurrentAnalysisName == Notebook.Name && CurrentAnalysisDescription != Notebook.Description)
			{
				UpdateNotebookDescription(CurrentAnalysisDescription);
			}
			else if (CurrentAnalysisName != Notebook.Name && CurrentAnalysisDescription != Notebook.Description)
			{
				UpdateNotebookName(CurrentAnalysisName);
				UpdateNotebookDescription(CurrentAnalysisDescription);
			}

			AnalysisTabEdit = false;
		}
		else
		{
			AnalysisEditDialogErrors = "Analysis Name cannot be empty.";
		}
	}
	/// <summary>
	/// Input values are captured on change and applied only when Save is clicked.
	/// </summary>
	private void OnAnalysisNameChanged(ChangeEventArgs e)
	{
		CurrentAnalysisName = e.Value.ToString();
	}
	private void OnAnalysisDescriptionChanged(ChangeEventArgs e)
	{
		CurrentAnalysisDescription = e.Value.ToString();
	}
	private void HandleOnAnalysisTabEditClose()
	{
		AnalysisEditDialogErrors = null;
		AnalysisTabEdit = false;
	}

	/// <summary>
	/// Copies the share link, then clears it and closes the dialog. A clipboard failure is reported
	/// and leaves the dialog open with its link.
	/// </summary>
	private async Task CopyLinkToClipboard()
	{
		try
		{
			await this.Clipboard.WriteTextAsync(Link);
			CloseLinkDialog();
			MessageService.ShowToast(new ToastMessage { Content = "Link Copied!", Type = EToastType.Success, Timeout = 3000, });
		}
		catch
		{
			MessageService.ShowError("Cannot write text to clipboard");
		}
	}

	private void CloseLinkDialog()
	{
		Link = null;
		ShareLinkVisible = false;
	}

	/// <summary>
	/// OnClose handler of the template edit dialog. It resets every editor and template field and
	/// replaces PreviewPanel with an empty div.
	/// </summary>
	private void CloseEditorDialog()
	{
		ParentBlock = null;
		PreviewPanel = builder =>
			{
				builder.OpenElement(0, "div");
				builder.CloseElement();
			};

		CurrentTemplate = null;
		CurrentBlock = null;

		//Clear out other fields if used
		CurrentDashboardPanel = null;
		SelectedMapperOperatorName = null;
		EditDashboardPanelDialogVisible = false;
		EditTemplateDialogVisible = false;
		TemplateDialogVisible = false;

		BlockTemplates = null;
		TemplateCalculatorPairs = null;
	}

	/// <summary>
	/// Handles display-setting updates for blocks of this notebook; ids it does not contain are
	/// ignored. While DisableCallbackSave is set, the next update for an existing block only clears
	/// the flag. Later updates that differ from the stored string are set on the block and, unless
	/// InMemory, saved for that block alone through BlockIO on a background task.
	/// </summary>
	private async Task SaveBlockDisplaySettings(UpdateDisplaySettings args)
	{
		try
		{
			ArgumentNullException.ThrowIfNull(Notebook, nameof(Notebook));
			var block = Notebook.Blocks.FirstOrDefault(x => x.BlockId == args.BlockId);
			if (block is not null && DisableCallbackSave)
			{
				DisableCallbackSave = false;
			}
			else if (block is not null)
			{
				if (!string.Equals(block.DisplaySettings, args.DisplaySettings))
				{
					await Task.Run(() =>
					{
						block.DisplaySettings = args.DisplaySettings;
						if (!InMemory)
						{
							var workspace = new BlockIO(ApplicationState.GetCurrentTenantId(), DbService.Database);
							workspace.SaveBlock(block, Notebook.NotebookId);
							DisableCallbackSave = false;
						}
					});
				}
			}
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}
	/// <summary>
	/// Bus handler that re-executes from the updated block and saves, off the renderer's thread. No
	/// notebook id is compared, and no re-render follows.
	/// </summary>
	private async Task UpdateBlock(UpdateBlockEvent args)
	{
		await Task.Run(() =>
		{
			Notebook.ExecuteFromBlock(args.UpdatedBlock);
			if (!InMemory)
			{
				ApplicationState.SaveNotebook(Notebook);
			}
		});
	}

	/// <summary>
	/// Pastes a block from the clipboard. Text that is blank or not wrapped in braces, such as
	/// plain text copied from elsewhere, only shows the localized copy-first hint. Otherwise
	/// MclReader rebuilds the block and AddBlockToNotebook inserts it; a block titled "Dashboard
	/// Filters", in any letter case, is refused. The outer finally clears the loading event and
	/// re-renders on every path, including the early returns.
	/// </summary>
	private async Task HandleOnDirectPasteBlock()
	{
		try
		{
			try
			{
				var data = await Clipboard.ReadTextAsync();
				if (string.IsNullOrWhiteSpace(data))
				{
					MessageService.ShowInformation(L["Notebook.PasteBlock.CopyFirst"]);
					return;
				}
				if (!data.StartsWith('{') || !data.EndsWith('}'))
				{
					MessageService.ShowInformation(L["Notebook.PasteBlock.CopyFirst"]);
					return;
				}
				SessionBus?.Publish(new LoadingEvent { IsLoading = true, Message = "Pasting..." });
				var block = new MclReader().CreateBlockFromMcl(data);
				if (String.Equals("Dashboard Filters", block.Title, StringComparison.OrdinalIgnoreCase))
				{
					MessageService.ShowError("Dashboard Filters should be changed from the dashboard");
					return;
				}
				if (block is not null)
				{
					await AddBlockToNotebook(block);
				}
			}
			catch (Exception ex)
			{
				MessageService.ShowError("Error creating block.", ex);
			}

		}
		finally
		{
			SessionBus?.Publish(new LoadingEvent { IsLoading = false });
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// OnPaste handler of the paste dialog. It copies the stored block with the chosen id into this
	/// notebook through BlockIO, then hides the dialog.
	/// </summary>
	private async Task HandleOnPasteBlock(CopyEntitySettings args)
	{
		try
		{
			if (args is not null)
			{
				var workspace = new BlockIO(DbService.Database);
				workspace.CopyBlock(args.Id, Notebook, ApplicationState.GetCurrentUserId());

				PasteBlockDialogVisible = false;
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
	/// Creates, sizes, places and saves a panel for a dashboard block. A block with HasError still
	/// gets a panel, but it skips sizing, placement and extra options, so size, row and column stay
	/// as the factory set them. The panel is saved to the database before it is added to the
	/// in-memory dashboard. Failures are reported here instead of thrown.
	/// </summary>
	public void CreateDashboardPanel(DashboardBlock dashboardBlock, ValdetorDashboard dashboard)
	{
		try
		{
			ArgumentNullException.ThrowIfNull(dashboardBlock, nameof(dashboardBlock));
			ArgumentNullException.ThrowIfNull(dashboardBlock.DataSelector, $"{nameof(dashboardBlock)}.{nameof(dashboardBlock.DataSelector)}");
			ArgumentNullException.ThrowIfNull(dashboardBlock.DataSelector.DefaultPanelType, $"{nameof(dashboardBlock)}.{nameof(dashboardBlock.DataSelector)}.{nameof(dashboardBlock.DataSelector.DefaultPanelType)}");
			ArgumentNullException.ThrowIfNull(dashboard);

			if (!dashboardBlock.HasError)
			{
				var panel = CreateAndInitializePanel(dashboardBlock, dashboard);

				SetPanelSize(panel, dashboardBlock);
				SetPanelProperties(panel, dashboardBlock, dashboard);
				SetPanelExtraOptions(panel, dashboardBlock);

				// FindEmptySpace receives the final size, so the spot it returns fits the panel as
				// sized above.
				var (column, row) = DashboardHelper.FindEmptySpace(dashboard.DashboardPanels, panel.SizeX, panel.SizeY);
				panel.Column = column;
				panel.Row = row;

				new DashboardPanelIO(DbService.Database).Save(panel, false);
				dashboard.AddDashboardPanel(panel, false);
			}
			else
			{
				var panel = CreateAndInitializePanel(dashboardBlock, dashboard);
				new DashboardPanelIO(DbService.Database).Save(panel, false);
				dashboard.AddDashboardPanel(panel, false);
			}
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// The panel class comes from DashboardPanelFactory by the selector's DefaultPanelType text,
	/// for example "DashboardPanelCalculator" for calculator views. Each call gives the panel a new
	/// Id and links it to the block through InputBlockId, which CloneDashboardPanelEventHandler and
	/// UpdateDashboard use to find the block again.
	/// </summary>
	private DashboardPanelBase CreateAndInitializePanel(DashboardBlock dashboardBlock, ValdetorDashboard dashboard)
	{
		ArgumentNullException.ThrowIfNull(dashboardBlock.DataSelector, $"{nameof(dashboardBlock)}.{nameof(dashboardBlock.DataSelector)}");
		ArgumentNullException.ThrowIfNull(dashboardBlock.DataSelector.DefaultPanelType, $"{nameof(dashboardBlock)}.{nameof(dashboardBlock.DataSelector)}.{nameof(dashboardBlock.DataSelector.DefaultPanelType)}");

		var panel = DashboardPanelFactory.Instance.CreateDashboardPanel(dashboardBlock.DataSelector.DefaultPanelType);
		ArgumentNullException.ThrowIfNull(panel);
		panel.Id = Guid.NewGuid();
		panel.Title = dashboardBlock.Title;
		panel.Description = dashboardBlock.Description;
		panel.DashboardId = dashboard.DashboardId;
		panel.CreatedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName();
		panel.CreatedByUserId = ApplicationState.GetCurrentUserId();
		panel.InputBlockId = dashboardBlock.BlockId;

		return panel;
	}

	/// <summary>
	/// Size comes from the block's DisplaySettings JSON when present. Missing, null or non-positive
	/// values use the panel type's defaults.
	/// </summary>
	private void SetPanelSize(DashboardPanelBase panel, DashboardBlock dashboardBlock)
	{
		// Bug 1095: There was an error when adding a Calculator Grid twice to a dashboard. PanelSettings was being passed in
		// to this method as a PanelSettings that was an empty Json {} that was causing nulls to come through the PanelSettings
		// object.  It's fixed now by the passing in of the PanelSettings properly but by using the display settings that do
		// not already exist in a block that is new, and adds a guard around the values to ensure they are not negative
		// numbers just in case in the future it happens again.
		if (!string.IsNullOrEmpty(dashboardBlock.DisplaySettings))
		{
			var panelSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<PanelSettings>(dashboardBlock.DisplaySettings);
			if (panelSettings is not null)
			{
				// Each axis falls back on its own. PanelSizeX 0 with PanelSizeY 3 gives the
				// default width and a height of 3.
				panel.SizeX = panelSettings.PanelSizeX > 0 ? panelSettings.PanelSizeX : panel.DefaultSizeX;
				panel.SizeY = panelSettings.PanelSizeY > 0 ? panelSettings.PanelSizeY : panel.DefaultSizeY;
			}
			else
			{
				panel.SizeX = panel.DefaultSizeX;
				panel.SizeY = panel.DefaultSizeY;
			}
		}
		else
		{
			panel.SizeX = panel.DefaultSizeX;
			panel.SizeY = panel.DefaultSizeY;
		}
	}

	/// <summary>
	/// Writes the same identifying fields as CreateAndInitializePanel and leaves Id unchanged.
	/// </summary>
	private void SetPanelProperties(DashboardPanelBase panel, DashboardBlock dashboardBlock, ValdetorDashboard dashboard)
	{
		panel.Title = dashboardBlock.Title;
		panel.Description = dashboardBlock.Description;
		panel.DashboardId = dashboard.DashboardId;
		panel.CreatedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName();
		panel.CreatedByUserId = ApplicationState.GetCurrentUserId();
		panel.InputBlockId = dashboardBlock.BlockId;
	}

	/// <summary>
	/// Reloads the selector from the block's saved operator settings, then copies selector-specific
	/// display options into panel.ExtraOptions: FormatText for single-value selectors, FormatText
	/// and Reversed for multi-column ones, and ExtraPanelSettings for full-calculator selectors
	/// when it is set. Other selectors leave ExtraOptions unchanged.
	/// </summary>
	private void SetPanelExtraOptions(DashboardPanelBase panel, DashboardBlock dashboardBlock)
	{
		ArgumentNullException.ThrowIfNull(dashboardBlock.DataSelector, $"{nameof(dashboardBlock)}.{nameof(dashboardBlock.DataSelector)}");
		dashboardBlock.DataSelector.LoadSettingsFromText(dashboardBlock.SaveOperatorSettingsToString());

		if (dashboardBlock.DataSelector is SelectorSingleValue singleValueSelector)
		{
			panel.ExtraOptions = new Dictionary<string, object>()
			{
				{ "FormatText", singleValueSelector.FormatText },
			};
		}
		else if (dashboardBlock.DataSelector is SelectorSingleValueFromLabel singleValueFromLabelSelector)
		{
			panel.ExtraOptions = new Dictionary<string, object>()
			{
				{ "FormatText", singleValueFromLabelSelector.FormatText },
			};
		}
		else if (dashboardBlock.DataSelector is SelectorMultiColumns multiColumnsSelector)
		{
			panel.ExtraOptions = new Dictionary<string, object>()
			{
				{ "FormatText", multiColumnsSelector.FormatText },
				{ "Reversed", multiColumnsSelector.PanelDataReversed }
			};
		}
		else if (dashboardBlock.DataSelector is SelectorFullCalculator)
		{
			// CalculatorCaseStageDisplay has it's own options which get set in AddCalculatorViewToDashboard
			// Any other calculators if we need to set them, set them here.
			if (ExtraPanelSettings is not null)
			{
				panel.ExtraOptions = ExtraPanelSettings;
			}
		}
	}

	/// <summary>
	/// Unsubscribes each id stored in OnInitialized and resets the stopwatches. Failures are logged
	/// through MessageService rather than rethrown.
	/// </summary>
	public void Dispose()
	{
		try
		{
			AddActionStopWatch?.Reset();
			EditActionStopWatch?.Reset();

			Subscriptions?.ForEach(x =>
			{
				SessionBus.Unsubscribe(x);
			});
		}
		catch (Exception ex)
		{
			MessageService.LogError(ex.Message, ex);
		}
	}

	/// <summary>
	/// Hand-built render tree: the block container, then dialogs that are each rendered only while
	/// their visibility flag is set. Sequence numbers are fixed literals so Blazor's diff can match
	/// frames between renders.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Hidden while IsLoading, that is, until the first-render task has finished
		// GetInvestigationDataset.
		if (!IsLoading)
		{
			builder.OpenComponent<NotebookBlockPanelsContainer>(0);
			builder.AddComponentParameter(1, "ContainerId", ContainerId);
			builder.AddComponentParameter(2, "Collapsible", Collapsible);
			builder.AddComponentParameter(3, "Scrollable", Scrollable);
			builder.AddComponentParameter(4, "HideParameters", HideBlockParameters);
			builder.AddComponentParameter(5, "Notebook", Notebook);
			builder.AddComponentParameter(6, "ReadOnlyMode", ReadOnlyMode);
			builder.AddComponentParameter(7, "IsBaseKnowledge", IsBaseKnowledge);
			builder.AddComponentParameter(8, "KeepPanelsOpen", KeepPanelsOpen);
			builder.AddComponentParameter(9, "DisableAlertButton", HideAddAlertButton);
			builder.AddComponentParameter(10, "DisableCalculatorButton", HideAddCalculatorButton);
			builder.AddComponentParameter(11, "DisableFilterButton", HideAddFilterButton);
			builder.AddComponentParameter(12, "HideCommandBar", HideCommandBar);
			builder.AddComponentParameter(13, "DisablePasteButton", HidePasteBlockButton);
			// The container's notebook and block commands flow back into HandleNotebookCommand and
			// CommandCallbackHandler.
			builder.AddComponentParameter(14, "OnNotebookCommandCallback", EventCallback.Factory.Create<ENotebookCommand>(this, HandleNotebookCommand));
			builder.AddComponentParameter(15, "OnCommandCallback", EventCallback.Factory.Create<(EBlockCommand, BaseBlock)>(this, CommandCallbackHandler));
			builder.AddComponentParameter(16, "UserId", CurrentUser?.UserId);
			builder.AddComponentParameter(17, "Project", CurrentProject);
			builder.AddComponentParameter(18, "TenantId", CurrentTenant.TenantId);
			builder.AddComponentParameter(19, "HideCopyButton", HideCopyButton);
			builder.AddComponentParameter(20, "HideShareButton", HideShareButton);
			builder.AddComponentParameter(21, "HideDashboardPanels", true);
			builder.AddComponentParameter(22, "UserDisplayName", CurrentUser?.DisplayName);
			// The container's add-to-dashboard action for calculator views lands in
			// AddCalculatorViewToDashboard.
			builder.AddComponentParameter(23, "OnAddCalculatorDashboardBlock", EventCallback.Factory.Create<(CalculatorBlock, object)>(this, AddCalculatorViewToDashboard));
			// Keying on the notebook makes Blazor replace the container instance, rather than
			// reuse it, when a different notebook object is passed.
			builder.SetKey(Notebook);
			// Captured so the container instance is reachable through ValdetorBlockPanel.
			builder.AddComponentReferenceCapture(24, container => ValdetorBlockPanel = (NotebookBlockPanelsContainer)container);
			builder.CloseComponent();
		}

		if (AnalysisTabEdit)
		{
			// The fields are bound one way with onchange, so their values reach
			// CurrentAnalysisName and CurrentAnalysisDescription when the browser commits the
			// change. Save applies them through HandleAnalysisEditDialogSaveClick.
			builder.OpenComponent<SuperDialog>(25);
			builder.AddComponentParameter(26, "Width", "50%");
			builder.AddComponentParameter(27, "IsDialogShown", AnalysisTabEdit);
			builder.AddAttribute(28, "Header", (RenderFragment)(header =>
			{
				header.OpenElement(29, "div");
				header.AddAttribute(30, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
				header.AddContent(31, L["Notebook.EditAnalysis"].Value);
				header.CloseElement();
			}));
			builder.AddAttribute(32, "Body", (RenderFragment)(body =>
			{
				body.OpenElement(33, "label");
				body.AddAttribute(34, "for", "AnalysisName");
				body.AddContent(35, L["Notebook.AnalysisName"].Value);
				body.AddMarkupContent(36, "<sup style=\"color:red\">*</sup>");
				body.CloseElement();
				body.OpenElement(38, "input");
				body.AddAttribute(39, "type", "text");
				body.AddAttribute(40, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
				body.AddAttribute(41, "id", "AnalysisName");
				body.AddAttribute(42, "value", CurrentAnalysisName);
				body.AddAttribute(43, "placeholder", L["Notebook.EnterAnalysisName"].Value);
				body.AddAttribute(44, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAnalysisNameChanged));
				body.CloseElement();
				if (AnalysisEditDialogErrors != null)
				{
					body.OpenElement(45, "div");
					body.AddAttribute(46, "class", "py-1");
					body.AddAttribute(47, "style", "color:red");
					body.AddContent(48, AnalysisEditDialogErrors);
					body.CloseElement();
				}
				body.OpenElement(49, "label");
				body.AddAttribute(50, "for", "AnalysisDescription");
				body.AddAttribute(51, "class", "mt-4");
				body.AddContent(52, L["Notebook.AnalysisDescription"].Value);
				body.CloseElement();
				body.OpenElement(54, "textarea");
				body.AddAttribute(55, "class", "form-control tw-resize-none");
				body.AddAttribute(56, "id", "AnalysisDescription");
				body.AddAttribute(57, "value", CurrentAnalysisDescription);
				body.AddAttribute(58, "placeholder", L["Notebook.EnterAnalysisDescription"].Value);
				body.AddAttribute(59, "rows", "6");
				body.AddAttribute(60, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAnalysisDescriptionChanged));
				body.CloseElement();
			}));
			builder.AddAttribute(61, "Footer", (RenderFragment)(footer =>
			{
				footer.OpenElement(62, "div");
				footer.AddAttribute(63, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
				footer.OpenComponent<SuperButton>(64);
				footer.AddComponentParameter(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnAnalysisTabEditClose));
				footer.AddComponentParameter(66, "ButtonStyle", ButtonStyle.Outline);
				footer.AddComponentParameter(67, "ButtonClassColor", "danger");
				footer.AddAttribute(68, "ChildContent", (RenderFragment)(content =>
				{
					content.AddContent(69, L["Action.Cancel"].Value);
				}));
				footer.CloseComponent();
				footer.OpenComponent<SuperButton>(71);
				footer.AddComponentParameter(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAnalysisEditDialogSaveClick));
				footer.AddAttribute(73, "ChildContent", (RenderFragment)(content =>
				{
					content.AddContent(74, L["Action.Save"].Value);
				}));
				footer.CloseComponent();
				footer.CloseElement();
			}));
			builder.CloseComponent();
		}

		if (IsComfirmDeleteVisible)
		{
			builder.OpenComponent<SuperConfirmationDialog>(75);
			builder.AddComponentParameter(76, "IsDialogShown", IsComfirmDeleteVisible);
			builder.AddComponentParameter(77, "Title", ConfirmDeleteTitle);
			builder.AddComponentParameter(78, "Text", ConfirmDeleteMessage);
			// Confirm passes the stored ConfirmDeleteType back with confirmRemove true. Cancel
			// runs CloseDialog, which also clears CurrentBlock.
			builder.AddComponentParameter(79, "OnConfirmClick", EventCallback.Factory.Create(this, () => RemoveItemConfirmation(true, ConfirmDeleteType)));
			builder.AddComponentParameter(80, "OnCancelClick", EventCallback.Factory.Create(this, CloseDialog));
			builder.CloseComponent();
		}

		if (ShareLinkVisible)
		{
			// Read-only field showing Link. Copy goes to CopyLinkToClipboard and Cancel to
			// CloseLinkDialog.
			builder.OpenComponent<SuperDialog>(81);
			builder.AddComponentParameter(82, "IsDialogShown", ShareLinkVisible);
			builder.AddComponentParameter(83, "HideCloseButton", true);
			builder.AddComponentParameter(84, "Width", "450px");
			builder.AddAttribute(85, "Header", (RenderFragment)(header =>
			{
				header.OpenElement(86, "div");
				header.AddAttribute(87, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
				header.AddContent(88, L["Notebook.ShareBlock"].Value);
				header.CloseElement();
			}));
			builder.AddAttribute(89, "Body", (RenderFragment)(body =>
			{
				body.OpenElement(90, "div");
				body.AddAttribute(91, "class", "tw-flex tw-w-full tw-items-center tw-space-x-2 tw-p-1");
				body.AddMarkupContent(92, "<div><i class=\"fas fa-link\"></i></div>");
				body.OpenElement(93, "input");
				body.AddAttribute(94, "type", "text");
				body.AddAttribute(95, "readonly");
				body.AddAttribute(96, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
				body.AddAttribute(97, "value", Link);
				body.CloseElement();
				body.AddMarkupContent(98, "<input type=\"hidden\" autofocus>");
				body.CloseElement();
			}));
			builder.AddAttribute(99, "Footer", (RenderFragment)(footer =>
			{
				footer.OpenElement(100, "div");
				footer.AddAttribute(101, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
				footer.OpenComponent<SuperButton>(102);
				footer.AddComponentParameter(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseLinkDialog));
				footer.AddComponentParameter(104, "ButtonStyle", ButtonStyle.Outline);
				footer.AddComponentParameter(105, "ButtonClassColor", "danger");
				footer.AddAttribute(106, "ChildContent", (RenderFragment)(content =>
				{
					content.AddContent(107, L["Action.Cancel"].Value);
				}));
				footer.CloseComponent();
				footer.OpenComponent<SuperButton>(109);
				footer.AddComponentParameter(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyLinkToClipboard));
				footer.AddAttribute(111, "ChildContent", (RenderFragment)(content =>
				{
					content.AddContent(112, L["Action.Copy"].Value);
				}));
				footer.CloseComponent();
				footer.CloseElement();
			}));
			builder.CloseComponent();
		}

		if (EditTemplateDialogVisible)
		{
			// Edits CurrentTemplate for the selected dashboard block. Closing runs
			// CloseEditorDialog, which clears the template and block.
			builder.OpenComponent<EditDashbaordPanelTemplateDialog>(113);
			builder.AddComponentParameter(114, "Block", CurrentBlock);
			builder.AddComponentParameter(115, "Panel", CurrentDashboardPanel);
			builder.AddComponentParameter(116, "Template", CurrentTemplate);
			builder.AddComponentParameter(117, "OnClose", EventCallback.Factory.Create(this, CloseEditorDialog));
			builder.CloseComponent();
		}

		if (ShowBlockTypeSelection)
		{
			// Shown by the insert commands. Filter and Calculator open the Add flow with
			// TargetBlock and InsertBefore still set, while Cancel and the dialog's own close
			// clear them.
			builder.OpenComponent<SuperDialog>(118);
			builder.AddComponentParameter(119, "IsDialogShown", ShowBlockTypeSelection);
			builder.AddComponentParameter(120, "HideCloseButton", true);
			builder.AddComponentParameter(121, "OnCloseDialog", EventCallback.Factory.Create(this, CloseBlockTypeSelectionDialog));
			builder.AddAttribute(122, "Body", (RenderFragment)(body =>
			{
				body.OpenElement(123, "div");
				body.AddAttribute(124, "class", "tw-flex tw-items-center tw-justify-center tw-space-x-8 tw-w-full tw-h-full tw-p-8");

				body.OpenElement(125, "div");
				body.AddAttribute(126, "class", "tw-flex tw-flex-col tw-space-y-4 tw-item-center tw-justify-center tw-group tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
				body.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditorDialog(EBlockType.FilterBlockType, ESettingsViewState.Add)));
				body.AddMarkupContent(128, "<div class=\"tw-flex tw-w-36 tw-item-center tw-justify-center tw-py-8 tw-px-6 tw-ring tw-ring-secondary group-hover:tw-ring-primary tw-rounded-2xl\"><i class=\"fas fa-filter tw-text-2xl\"></i></div>");
				body.OpenElement(129, "div");
				body.AddAttribute(130, "class", "tw-font-Poppins tw-font-bold tw-text-center");
				body.AddContent(131, L["Notebook.Filter"].Value);
				body.CloseElement();
				body.CloseElement();

				body.OpenElement(133, "div");
				body.AddAttribute(134, "class", "tw-flex tw-flex-col tw-space-y-4 tw-item-center tw-justify-center tw-group tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
				body.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditorDialog(EBlockType.CalculatorBlockType, ESettingsViewState.Add)));
				body.AddMarkupContent(136, "<div class=\"tw-flex tw-w-36 tw-item-center tw-justify-center tw-py-8 tw-px-6 tw-ring tw-ring-secondary group-hover:tw-ring-primary tw-rounded-2xl\"><i class=\"fas fa-calculator tw-text-2xl\"></i></div>");
				body.OpenElement(137, "div");
				body.AddAttribute(138, "class", "tw-font-Poppins tw-font-bold tw-text-center");
				body.AddContent(139, L["Notebook.Calculator"].Value);
				body.CloseElement();
				body.CloseElement();

				body.OpenElement(141, "div");
				body.AddAttribute(142, "class", "tw-flex tw-flex-col tw-space-y-4 tw-item-center tw-justify-center tw-group tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
				body.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseBlockTypeSelectionDialog));
				body.AddMarkupContent(144, "<div class=\"tw-flex tw-w-36 tw-item-center tw-justify-center tw-py-8 tw-px-6 tw-ring tw-ring-secondary group-hover:tw-ring-red-500 tw-rounded-2xl\"><i class=\"fas fa-times tw-text-2xl\"></i></div>");
				body.OpenElement(145, "div");
				body.AddAttribute(146, "class", "tw-font-Poppins tw-font-bold tw-text-center");
				body.AddContent(147, L["Action.Cancel"].Value);
				body.CloseElement();
				body.CloseElement();

				body.CloseElement();
			}));
			builder.CloseComponent();
		}

		if (PasteBlockDialogVisible)
		{
			// Pastes by stored block id through HandleOnPasteBlock, limited to notebook block
			// entities.
			builder.OpenComponent<PasteEntitySettingsDialog>(148);
			builder.AddComponentParameter(149, "Visible", PasteBlockDialogVisible);
			builder.AddComponentParameter(150, "Title", L["Notebook.PasteBlock"].Value);
			builder.AddComponentParameter(151, "OnClose", EventCallback.Factory.Create(this, () => { PasteBlockDialogVisible = false; }));
			builder.AddComponentParameter(152, "OnPaste", EventCallback.Factory.Create<CopyEntitySettings>(this, async (x) => await HandleOnPasteBlock(x)));
			builder.AddComponentParameter(153, "ExpectedType", CopyEntity.NotebookBlock);
			builder.CloseComponent();
		}
	}
}
