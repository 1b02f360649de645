/*
 * Blazor layout that hosts the routed page and is the one place where session-wide dialogs,
 * popups, editors and loading indicators are shown. In OnInitialized it attaches handlers to
 * application-state events, navigation and many session-bus events. Each handler stores the
 * event's data in a property, raises a visibility flag and requests a render, and a matching close
 * handler clears them again. BuildRenderTree is written by hand with RenderTreeBuilder and reads
 * those flags and properties to decide which components to emit around the page body, choosing a
 * studio frame or an app frame from the app-mode flag on ApplicationState. Some results go back
 * out through the bus, such as confirmations, filter lists and variant updates, and Dispose
 * detaches the events and every bus subscription held in Subscriptions.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.ComponentBus;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Repositories;
using valdetor.Email;
using valdetor.Engine.Blocks;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.Roles;
using valdetor.Services;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.SimpleComponents.Dialog;
using valdetor.Studio.CoPilot;
using valdetor.Studio.ErrorHandling;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.ActivityInfo;
using valdetor.Studio.Shared.Components.EdgeInfo;
using valdetor.Studio.Shared.Components.Filter;
using valdetor.Studio.Shared.Components.Variants;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Models;
using valdetor.Studio.Shared.Pages.ValdetorApps;
using valdetor.Studio.Shared.Pages.ValdetorApps.Components;
using valdetor.Studio.Shared.Pages.Notebook;
using valdetor.Studio.Types;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using valdetor.SolutionIO;
using valdetor.Studio.TenantCache;
using valdetor.Shared.Components;
using valdetor.BlockViews.CommonViews.ShowDataDialog;
using valdetor.Studio.Shared.Components.Recommendation;
using valdetor.Studio.Shared.Pages.Terms;
using valdetor.Super.Components.Popup;
using StudioComponents = valdetor.Studio.Shared.Components;
using StudioPages = valdetor.Studio.Shared.Pages;
using SuperUi = valdetor.Super.Components;

namespace valdetor.Studio.Shared.Layout
{
	/// <summary>
	/// Implementing IDisposable makes the framework call Dispose when the layout leaves the render
	/// tree, which is where the handlers attached to ApplicationState, NavigationManager and the
	/// session bus are removed again; otherwise they would keep pointing at this instance.
	/// </summary>
	public class ValdetorLayout : LayoutComponentBase, IDisposable
	{
		/// <summary>
		/// Visibility of the loading modal, driven by ProjectLoadingStateChangedEvent; the modal
		/// component is always emitted and this flag is passed as its IsVisible parameter.
		/// </summary>
		private bool _isLoadingModalVisible;
		/// <summary>
		/// Latest step report from ProjectLoadStatusChangedEvent; null until the first report
		/// arrives, and RenderLoadingModal then falls back to zeros, empty text or base-knowledge
		/// values.
		/// </summary>
		private ProjectLoadStatus _projectLoadStatus;
		/// <summary>
		/// Latest base-knowledge progress report; RenderLoadingModal reads it only where the
		/// project status is null or lacks the detail value.
		/// </summary>
		private BaseKnowledgeProgressUpdate _baseKnowledgeProgress;
		/// <summary>
		/// Seconds counted by _elapsedTimeTimer since loading began; set to 0 both when loading
		/// starts and when it ends.
		/// </summary>
		private int _elapsedSeconds;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why its handler
		/// requests rendering through InvokeAsync; null while no load is running.
		/// </summary>
		private System.Timers.Timer _elapsedTimeTimer;

		/// <summary>
		/// Supplied by an ancestor as a cascading value; OnInitialized attaches to its events at
		/// once, so it has to be present before this layout initializes.
		/// </summary>
		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		[Inject]
		public required ISessionBus SessionBus { get; set; }

		[Inject]
		public required IServerBus ServerBus { get; set; }

		[Inject]
		public required ActionLogScopedService ActionLogScoped { get; set; }

		[Inject]
		public required NavigationManager Navigator { get; set; }

		[Inject]
		public required ValdetorDbService DbService { get; set; }

		[Inject]
		public required MessageService MessageService { get; set; }

		[Inject]
		public required ILogger<ValdetorLayout> Log { get; set; }

		[Inject]
		public required IJSRuntime JSRuntime { get; set; }

		[Inject]
		public required IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

		public bool ShowProcessPopup { get; set; }
		/// <summary>
		/// Ids returned by SessionBus.Subscribe; Dispose hands each one back to Unsubscribe, so any
		/// new bus subscription must be added to this list to be released.
		/// </summary>
		private List<Guid> Subscriptions { get; set; }
		private List<Guid> ServerSubscriptions { get; set; }
		/// <summary>
		/// Drives the full-screen overlay drawn by RenderLoadingOverlay; it is only changed through
		/// SetLoadingState.
		/// </summary>
		private bool Loading { get; set; }
		private String ConfirmationDialogTitle { get; set; }
		private String ConfirmationDialogBody { get; set; }
		private bool ConfirmationDialogVisible { get; set; }
		private bool ConfirmationDialogSuccessfulNotificationVisible { get; set; }
		private bool ConfirmationDialogFailedNotificationVisible { get; set; }
		private String ConfirmationDialogSuccessMessage { get; set; }
		private String ConfirmationDialogFailedMessage { get; set; }
		/// <summary>
		/// Copied from ConfirmationDialogOnShowEvent.CloseDialogOnConfirmation; when false the
		/// dialog stays open after Yes until a succeed or failed event closes it.
		/// </summary>
		private bool CloseDialogOnApplyChanges { get; set; }

		private bool DashboardSelectorVisiblity { get; set; }

		/// <summary>
		/// Content shared by the process-map popup and the general popup; whichever show handler
		/// ran last decides what either popup displays.
		/// </summary>
		public RenderFragment CurrentComponent { get; set; }
		public PopupPosition ComponentPosition { get; set; }
		public bool ShowPopup { get; private set; }
		public Exception CurrentException { get; private set; }
		public DashboardPanelBase CurrentPanel { get; set; }
		public bool ShowExceptionDialog { get; private set; }
		public bool IsAlertListVisible { get; set; }

		private bool IsRecommendationsVisible { get; set; }
		public TblRecommendation CurrentRecommendation { get; set; }
		public OpenReadOnlyNotebookDialogEvent ReadOnlyNotebookDialogParameters { get; private set; }
		private bool IsAddRecommendationVisible { get; set; }
		private TblRecommendation RecommendationToAdd { get; set; }
		public bool NewAnalysisDialogVisible { get; private set; }
		public bool CaseViewDialogVisible { get; private set; }
		public bool FromSharedLink { get; private set; }
		public ValdetorInvestigation CurrentInvestigation { get; set; }
		public string CurrentCaseId { get; set; }
		public List<ShowDataObject> ShowDataObjects { get; private set; }

		public Engine.Model.Super.SuperCaseView CurrentCaseView { get; private set; }
		public string ShareLink { get; private set; }
		public bool ShareLinkDialogVisible { get; private set; }
		public List<TblEntityGroup> GroupList { get; private set; }
		public string LoadingMessage { get; private set; }

		public string VariantFullString { get; private set; }
		public Guid? CurrentDatasetId { get; private set; }
		public SuperLog CurrentLog { get; private set; }
		public bool VariantEditorVisible { get; private set; }

		public bool InactiveTimeoutDialogVisible { get; private set; }

		/// <summary>
		/// Notebook context handed to the recommendation dialog; reset to Guid.Empty when that
		/// dialog closes.
		/// </summary>
		private Guid RecommendationNotebookId { get; set; }

		/// <summary>
		/// Current EditActivityInfoEvent used to render ActivityInfoEditor
		/// </summary>
		public EditActivityInfoEvent CurrentEditActivityInfoEvent { get; private set; }
		/// <summary>
		/// If true, ActivityInfoEditor rendered
		/// </summary>
		public bool ActivityInfoEditorVisible { get; private set; }
		/// <summary>
		/// Current EditEdgeInfoEvent used to render EdgeInfoEditor
		/// </summary>
		public EditEdgeInfoEvent CurrentEditEdgeInfoEvent { get; private set; }
		/// <summary>
		/// If true, EdgeInfoEditor rendered
		/// </summary>
		public bool EdgeInfoEditorVisible { get; private set; }

		/// <summary>
		/// If true, hides <see cref="ValdetorHeader"/> and <see cref="ValdetorFooter"/>
		/// </summary>
		public bool IsMobileDevice { get; private set; }
		/// <summary>
		/// If true, ActivityInfoWizard rendered
		/// </summary>
		public bool ActivityInfoWizardVisible { get; private set; }

		public IEnumerable<SuperConformanceIssue> CurrentConformanceIssues { get; private set; }
		public bool ConformanceIssuesDialog { get; private set; }
		public bool ShowWarningUnloadTenantDialog { get; private set; }
		public string UnloadTargetTenantName { get; set; }

		public bool IsBlockErrorListVisible { get; set; }
		public bool TermsOfServiceDialogVisible { get; set; }
		public bool IsImpersonateRoleVisible { get; set; }
		/// <summary>
		/// Open filter dialogs keyed by the event's PublishId, so several can be open at once and a
		/// second event with an id already present is ignored.
		/// </summary>
		public Dictionary<Guid, ShowSuperFilterNotebookDialogEvent> SuperFilterNotebookEvents { get; private set; } = new Dictionary<Guid, ShowSuperFilterNotebookDialogEvent>();
		public bool IsBlockSearchDialogVisible { get; private set; }
		public bool ShowReportErrorDialog { get; private set; }
		public OpenAdhocNotebookEvent AdhocNotebookEvent { get; private set; }
		public bool AdhocNotebookVisible { get; private set; }
		public OpenContextMenu OpenContextMenuArgs { get; private set; }
		public bool ContextMenuVisible { get; private set; }
		public OpenDashboardPanelDescriptionEvent DashboardPanelDescriptionEvent { get; private set; }
		public bool DashboardPanelDescriptionDialogVisible { get; private set; }
		public ShowBlockSelectorDialogEvent BlockSelectorDialogEvent { get; private set;}
		public bool BlockSelectorVisible { get; private set; }
		/// <summary>
		/// Block editor dialogs currently open, one per distinct OpenBlockEditorEventId; the list
		/// is created on first use.
		/// </summary>
		public List<OpenBlockEditorEvent> EditorParameters { get; private set; }
		public AddActivityNoteEvent ActivityNoteEventData { get; private set; }
		public bool ActivityNoteDialogVisible { get; private set; }
		public OpenValdetorAppSelectorEvent CurrentAppSelectorArgs { get; private set; }
		public bool ValdetorAppSelectorVisible { get; private set; }
		public string DashboardRenderContainerId { get; private set; }
		public ValdetorDashboard CurrentExportDashboard { get; private set; }
		public bool ShowExportDashboard { get; private set; }
		public bool ExportImageDialogVisible { get; private set; }
		public string ExportImageId { get; private set; }
		public string ExportImageParentId { get; private set; }
		/// <summary>
		/// True while the current path is /unauthorized; computed at initialization and again on
		/// every navigation, then passed to the header.
		/// </summary>
		bool IsUnauthorizedPage { get; set; }

		/// <summary>
		/// Compares only the absolute path, case-insensitively: /Unauthorized and
		/// /unauthorized?from=x both match because the query is not part of AbsolutePath, while
		/// /unauthorized/details does not.
		/// </summary>
		private bool CheckIsUnauthorizedPage()
		{
			return Navigator.ToAbsoluteUri(Navigator.Uri).AbsolutePath.Equals("/unauthorized", StringComparison.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Runs once before the first render: attaches the application-state and navigation
		/// handlers and registers all bus handlers in one list so Dispose can undo them.
		/// </summary>
		protected override void OnInitialized()
		{
			IsUnauthorizedPage = CheckIsUnauthorizedPage();
			// The timeout, app-item loading, app-item loaded and layout-refresh notifications from
			// the shared state all end in a re-render of this layout; the timeout also opens its
			// dialog.
			ApplicationState.OnApplicationTimeoutTriggered += TriggerTimeout;
			ApplicationState.OnAppItemLoading += AppLoadRefresh;
			ApplicationState.OnAppItemLoaded += AppLoadRefresh;
			ApplicationState.OnRefreshLayout += AppLoadRefresh;
			Navigator.LocationChanged += OnLocationChanged;
			// The bus list is built only when SessionBus is present; each entry is the id returned
			// by its Subscribe call.
			if (SessionBus != null)
            {
				Subscriptions = new List<Guid>
				{
					SessionBus.Subscribe<ToggleAlertDialogEvent>(async x =>
					{
						await HandleToggleAlertDialog(x);
					}),
					SessionBus.Subscribe<ToggleBlockErrorDialogEvent>(async x =>
					{
						await HandleToggleBlockErrorDialog(x);
					}),
					SessionBus.Subscribe<ToggleBlockSearchDialogEvent>(async x =>
					{
						await HandleToggleBlockSearchDialog(x);
					}),
					SessionBus.Subscribe<ToggleTermsOfServiceDialogEvent>(async x =>
					{
						await HandleToggleTermsOfServiceDialog(x);
					}),
					SessionBus.Subscribe<ToggleRecommendationsDialogEvent>(async x =>
					{
						await HandleToggleRecommendationsDialog(x);
					}),
					SessionBus.Subscribe<ToggleImpersonateRoleDialogEvent>(async x =>
					{
						await HandleToggleImpersonateRoleDialog(x);
					}),
					SessionBus.Subscribe<LoadingEvent>(x =>
					{
						// Synchronous handlers like this one rely on the called method to request
						// the render through InvokeAsync.
						SetLoadingState(x);
					}),
					SessionBus.Subscribe<ShowExceptionDialogEvent>(x =>
					{
						HandleShowExceptionDialog(x);
					}),
					SessionBus.Subscribe<ConfirmationDialogOnShowEvent>(x =>
					{
						HandleOnOpenSaveChangesConfirmationDialog(x);
					}),
					SessionBus.Subscribe<ConfirmationDialogOnSucceedEvent>(x =>
					{
						HandleOnSaveChangesSucceed(x);
					}),
					SessionBus.Subscribe<ConfirmationDialogOnFailedEvent>(x =>
					{
						HandleOnSaveChangesFailed(x);
					}),
					SessionBus.Subscribe<ShowProcessMapPopUpEvent>(async x =>
					{
						await HandleShowProcessPopUp(x);
					}),
					SessionBus.Subscribe<ShowPopUpEvent>(async x =>
					{
						await HandleShowPopUp(x);
					}),
					SessionBus.Subscribe<OpenDashboardSelectorEvent>(x =>
					{
						HandleOpenDashboardSelector(x);
					}),
					SessionBus.Subscribe<OpenAlertDialogEvent>(async x =>
					{
						await HandleOpenAlertDialog(x);
					}),
					SessionBus.Subscribe<OpenRecommendationEvent>(async x =>
					{
						await HandleOnOpenRecommendations(x);
					}),
					SessionBus.Subscribe<OpenReadOnlyNotebookDialogEvent>(async x =>
					{
						await HandleOpenReadyOnlyNotebook(x);
					}),
					SessionBus.Subscribe<CreateAnalysisTakeActionEvent>(HandleCreateAnalysisAction),
					SessionBus.Subscribe<OpenCaseViewDialogEvent>(async x =>
					{
						await HandleOpenCaseViewDialog(x);
					}),
					SessionBus.Subscribe<ShowDataDialogEvent>(async x =>
					{
						await HandleShowDataDialog(x);
					}),
					SessionBus.Subscribe<OpenShareLinkEvent>(async x =>
					{
						await GenerateShareLink(x);
					}),
					SessionBus.Subscribe<EditActivityInfoEvent>(async x =>
					{
						await ShowActivityInfoEditor(x);
					}),
					SessionBus.Subscribe<EditEdgeInfoEvent>(async x =>
					{
						await ShowEdgeInfoEditor(x);
					}),
					SessionBus.Subscribe<OpenActivityInfoWizardEvent>(async x =>
					{
						await ShowActivityInfoWizard(x);
					}),
					SessionBus.Subscribe<ShowConformanceIssuesEvent>(async x =>
					{
						await ShowConformanceIssues(x);
					}),
					SessionBus.Subscribe<AnalysisExecutionEvent>(x =>
					{
						// Analysis execution and clear events resolve their notebook ids against
						// the current project and act on the notebooks directly.
						HandleExecuteAnalysis(x);

					}),					
					SessionBus.Subscribe<ClearAnalysisExecutionEvent>(x =>
					{
						HandleClearAnalysisExecution(x);

					}),
					SessionBus.Subscribe<OpenVariantEditorDialogEvent>(x =>
					{
						HandleOpenVariantEditor(x);
					}),
					SessionBus.Subscribe<OpenWarningDialogOnUnloadTenantEvent>(async x =>
					{
						await HandleOpenWarningUnloadTenantDialog(x);
					}),
					SessionBus.Subscribe<ShowSuperFilterNotebookDialogEvent>(async x => { await HandleSuperFilterNotebookDialog(x); }),
					SessionBus.Subscribe<OpenReportErrorDialogEvent>(async x => { await HandleOpenReportErrorDialog(x); }),
					SessionBus.Subscribe<OpenAdhocNotebookEvent>(async x => { await HandleOpenAdhocNotebookDialog(x); }),
					SessionBus.Subscribe<OpenBlockEditorEvent>(async x => { await HandleOpenBlockEditorDialog(x); }),
					SessionBus.Subscribe<OpenContextMenu>(async x => { await HandleOpenContextMenuDialog(x); }),
					SessionBus.Subscribe<OpenDashboardPanelDescriptionEvent>(async x => { await OpenDashboardPanelDescriptionDialog(x); }),
					SessionBus.Subscribe<ShowBlockSelectorDialogEvent>(async x => { await HandleShowBlockSelectorDialogEvent(x); }),
					SessionBus.Subscribe<OpenBPMNEditorEvent>(async x => { await HandleOpenBPMNEditorEvent(x); }),
					SessionBus.Subscribe<AddActivityNoteEvent>(async x => { await HandleAddActivityNoteEvent(x); }),
					SessionBus.Subscribe<OpenValdetorAppSelectorEvent>(async x => { await HandleOpenValdetorAppSelectorEvent(x); }),
					SessionBus.Subscribe<ExportDashboardImageEvent>(async x => { await HandleExportDashboardImageEvent(x); }),
					SessionBus.Subscribe<ExportImageDialogEvent>(async x => { await HandleExportImageDialogEvent(x); })
				};
			}

			// With no tenants the project-loading and base-knowledge subscriptions are skipped, so
			// the loading modal keeps its initial hidden state.
			if (ApplicationState.NoTenants)
			{
				return;
			}

			// Subscribe to project loading status changes
			Subscriptions.Add(SessionBus.Subscribe<ProjectLoadStatusChangedEvent>((e) => HandleProjectLoadStatusChanged(e.Status)));
			// OnLocationChanged publishes this same event with IsLoading false, so once
			// subscribed, each navigation hides the loading modal and stops its timer.
			Subscriptions.Add(SessionBus.Subscribe<ProjectLoadingStateChangedEvent>((e) => HandleProjectLoadingStateChanged(e.IsLoading)));

			// Subscribe to base knowledge progress updates
			Subscriptions.Add(SessionBus.Subscribe<valdetor.Studio.CoPilot.BaseKnowledgeProgressUpdatedEvent>((e) => HandleBaseKnowledgeProgressUpdated(e.Progress)));
		}

		/// <summary>
		/// Opens the image export dialog for the given element and parent ids. The one-millisecond
		/// delay yields before the render is queued through InvokeAsync, a pattern repeated by most
		/// open and close handlers below.
		/// </summary>
		private async Task HandleExportImageDialogEvent(ExportImageDialogEvent x)
		{
			ExportImageId = x.ElementId;
			ExportImageParentId = x.ParentElementId;
			ExportImageDialogVisible = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Also clears the hidden dashboard state, because closing this dialog is what ends an
		/// export started by HandleExportDashboardImageEvent.
		/// </summary>
		private async Task CloseExportImageDialog()
		{
			ExportImageDialogVisible = false;
			ShowExportDashboard = false;
			ExportImageId = null;
			ExportImageParentId = null;
			DashboardRenderContainerId = null;
			CurrentExportDashboard = null;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Two-stage export: a hidden copy of the dashboard is first rendered into a container with
		/// a fresh id, then the export dialog is opened against that container. The render request
		/// is awaited first so the container is already in the markup when the dialog that targets
		/// its id opens.
		/// </summary>
		private async Task HandleExportDashboardImageEvent(ExportDashboardImageEvent x)
		{
			// The id is renderContainer_ followed by a new Guid, so every export gets a distinct
			// element id.
			DashboardRenderContainerId = $"renderContainer_{Guid.NewGuid()}";
			CurrentExportDashboard = x.Dashboard;
			ShowExportDashboard = true;

			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			var exportDialogArgs = new ExportImageDialogEvent()
			{
				ElementId = DashboardRenderContainerId,
				ParentElementId = DashboardRenderContainerId
			};
			// The same id serves as both element and parent id because the hidden container is
			// itself the element to export.
			await HandleExportImageDialogEvent(exportDialogArgs);
		}

		/// <summary>
		/// Keeps the caller's entity id, title and type for the add-to-app dialog; both its close
		/// and submit callbacks go through CloseValdetorAppSelector.
		/// </summary>
		private async Task HandleOpenValdetorAppSelectorEvent(OpenValdetorAppSelectorEvent args)
		{
			CurrentAppSelectorArgs = args;
			ValdetorAppSelectorVisible = true;

			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		private async Task CloseValdetorAppSelector()
		{
			CurrentAppSelectorArgs = null;
			ValdetorAppSelectorVisible = false;

			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Writes the current project id and user display name onto the event object itself before
		/// showing the note dialog; a null event leaves the dialog hidden and requests no render.
		/// </summary>
		private async Task HandleAddActivityNoteEvent(AddActivityNoteEvent args)
		{
			ActivityNoteEventData = args;
			if (ActivityNoteEventData != null)
			{
				ActivityNoteEventData.ProjectId = ApplicationState.GetCurrentProjectId();
				ActivityNoteEventData.UserDisplayName = ApplicationState.GetCurrentUserDisplayName();
				ActivityNoteDialogVisible = true;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
			}

		}

		/// <summary>
		/// Close callback of the activity note dialog: drops the event data and hides the dialog.
		/// </summary>
		private async Task CloseMSTeamsDirectMessageDialog()
		{
			ActivityNoteEventData = null;
			ActivityNoteDialogVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Order matters here: the loading overlay is raised, the app navigates to the editor page,
		/// and only after a further pause is the diagram XML published in LoadBPMNEditorEvent, so
		/// the message goes out after the editor page has had time to render. A null or empty XML
		/// string stops before any of this with an error message.
		/// </summary>
		private async Task HandleOpenBPMNEditorEvent(OpenBPMNEditorEvent args)
		{
			try
			{
				if (String.IsNullOrEmpty(args.BPMNXML))
				{
					MessageService.ShowError("Cannot load empty BPMN Diagram.");
					return;
				}

				SessionBus.Publish(new LoadingEvent()
				{
					IsLoading = true,
					Message = "Loading..."
				});
				// Waits 1 s before navigating and 1.5 s after; any exception anywhere in the
				// sequence is reported as one generic error message.
				await Task.Delay(1000);
				Navigator.NavigateTo("bpmn-editor-v2");
				await Task.Delay(1500);
				SessionBus.Publish(new LoadBPMNEditorEvent()
				{
					BPMNXML = args.BPMNXML
				});
			} catch (Exception)
			{
				MessageService.ShowError("Unable to open BPMN Editor.");
			}
		}

		/// <summary>
		/// Keeps the event so its OnBlockSelected callback can be invoked once the user picks a
		/// block.
		/// </summary>
		private async Task HandleShowBlockSelectorDialogEvent(ShowBlockSelectorDialogEvent x)
		{
			BlockSelectorDialogEvent = x;
			BlockSelectorVisible = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		private async Task CloseBlockSelectorDialog()
		{
			BlockSelectorDialogEvent = null;
			BlockSelectorVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// The (string, bool) tuple from the selector is forwarded unchanged to the requester's
		/// callback, and the selector is closed whether or not an event was stored.
		/// </summary>
		private async Task HandleBlockSelection((string, bool) args)
		{
			if (BlockSelectorDialogEvent != null)
			{
				await BlockSelectorDialogEvent.OnBlockSelected.InvokeAsync(args);
			}
			await CloseBlockSelectorDialog();
		}

		/// <summary>
		/// Title and description are read from the stored event when
		/// RenderDashboardPanelDescription runs.
		/// </summary>
		private async Task OpenDashboardPanelDescriptionDialog(OpenDashboardPanelDescriptionEvent x)
		{
			DashboardPanelDescriptionEvent = x;
			DashboardPanelDescriptionDialogVisible = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		private async Task CloseDashboardPanelDescriptionDialog()
		{
			DashboardPanelDescriptionEvent = null;
			DashboardPanelDescriptionDialogVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Stores the latest step report; InvokeAsync lets bus callbacks from any thread request a
		/// render on the component's dispatcher.
		/// </summary>
		private void HandleProjectLoadStatusChanged(ProjectLoadStatus status)
		{
			_projectLoadStatus = status;
			InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Shows or hides the loading modal and runs the elapsed-seconds counter alongside it.
		/// Example: a load lasting about 4 s gives four timer ticks, so the modal's elapsed value
		/// climbs 1, 2, 3, 4 and then drops to 0 when the false event arrives and the timer is
		/// stopped and disposed.
		/// </summary>
		private void HandleProjectLoadingStateChanged(bool isLoading)
		{
			_isLoadingModalVisible = isLoading;

			if (isLoading)
			{
				// Start elapsed time timer when loading begins
				_elapsedSeconds = 0;
				// Interval of 1000 ms, so each Elapsed tick adds one second to the count.
				_elapsedTimeTimer = new System.Timers.Timer(1000);
				_elapsedTimeTimer.Elapsed += (sender, e) =>
				{
					_elapsedSeconds++;
					InvokeAsync(StateHasChanged);
				};
				_elapsedTimeTimer.Start();
			}
			else
			{
				// Stop and dispose elapsed time timer when loading completes
				_elapsedTimeTimer?.Stop();
				_elapsedTimeTimer?.Dispose();
				// Set to null so Dispose and the next start see no live timer.
				_elapsedTimeTimer = null;
				_elapsedSeconds = 0;
			}

			InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Stores the latest base-knowledge report, used by the modal as fallback detail values.
		/// </summary>
		private void HandleBaseKnowledgeProgressUpdated(BaseKnowledgeProgressUpdate progress)
		{
			_baseKnowledgeProgress = progress;
			InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Example: CompletedNotebooks 3 and TotalNotebooks 10 give 3 of 10; with no report yet the
		/// result is an empty string.
		/// </summary>
		private string GetDetailItemCount()
		{
			if (_baseKnowledgeProgress == null)
			{
				return "";
			}

			return $"{_baseKnowledgeProgress.CompletedNotebooks} of {_baseKnowledgeProgress.TotalNotebooks}";
		}
		/// <summary>
		/// Menu content, width and mouse position come from the event; RenderNotebookDialogs draws
		/// the menu only while both the flag and these args are set.
		/// </summary>
		private async Task HandleOpenContextMenuDialog(OpenContextMenu x)
		{
			OpenContextMenuArgs = x;
			ContextMenuVisible = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Shared close path for the context menu and the general popup: clears both flags and the
		/// shared component and position. The process-map popup keeps its own flag, but it also
		/// needs CurrentComponent and ComponentPosition to render, so it disappears too.
		/// </summary>
		private async Task ClosePopUp()
		{
			await Task.Delay(10);
			ContextMenuVisible = false;
			ShowPopup = false;
			OpenContextMenuArgs = null;
			CurrentComponent = null;
			ComponentPosition = null;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Adds a block editor dialog unless one with the same OpenBlockEditorEventId is already
		/// open; a repeated event is ignored and no render is requested.
		/// </summary>
		private async Task HandleOpenBlockEditorDialog(OpenBlockEditorEvent editorEvent)
		{
			if(EditorParameters == null)
            {
				EditorParameters = new List<OpenBlockEditorEvent>();
            }
			if (!EditorParameters.Exists(x => x.OpenBlockEditorEventId == editorEvent.OpenBlockEditorEventId))
			{
				EditorParameters.Add(editorEvent);
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Blocks, target notebook, title and display-only flag are read from the stored event when
		/// the ad hoc notebook dialog is rendered.
		/// </summary>
		private async Task HandleOpenAdhocNotebookDialog(OpenAdhocNotebookEvent x)
		{
			AdhocNotebookEvent = x;
			AdhocNotebookVisible = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Browser calls through JS interop run only after the first render, once the component is
		/// attached to the browser; the header update event is published before those calls.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				SessionBus.Publish(new UpdateValdetorHeaderEvent());
				await HideZohoButton();
				await SetBrowserLocal();
				await DetectMobileDevice();
			}
		}

		/// <summary>
		/// Calls a browser function that hides a chat button; a missing function or interop failure
		/// is only logged as a warning.
		/// </summary>
		private async Task HideZohoButton()
		{
			try
			{
				await JSRuntime.InvokeVoidAsync("hideZohoChatButton");
			}
			catch (Exception e)
			{
				MessageService.LogWarning("HideZohoButton", e);
			}
		}

		/// <summary>
		/// Reads the browser locale through JS and hands it to ApplicationState; on failure the
		/// warning is logged and SetBrowserLocal is not called.
		/// </summary>
		private async Task SetBrowserLocal()
		{
			try
			{
				// Get Browser Local using Javascript
				var locale = await JSRuntime.InvokeAsync<string>("getBrowserLocale");
				ApplicationState.SetBrowserLocal(locale);
			}
			catch (Exception e)
			{
				MessageService.LogWarning("SetBrowserLocal", e);
			}
		}

		/// <summary>
		/// The result sets IsMobileDevice, which removes the header and footer in RenderStudioMain;
		/// the explicit render is needed because this runs after the first render has already
		/// happened.
		/// </summary>
		private async Task DetectMobileDevice()
		{
			try
			{
				// Detect mobile device using Javascript
				var isMobileDevice = await JSRuntime.InvokeAsync<bool>("isMobileDevice");
				IsMobileDevice = isMobileDevice;
				await InvokeAsync(StateHasChanged);
			}
			catch (Exception e)
			{
				MessageService.LogWarning("DetectMobileDevice", e);
			}
		}

		/// <summary>
		/// Only raises the flag; the dialog's close and submit callbacks both just lower it again.
		/// </summary>
		private async Task HandleOpenReportErrorDialog(OpenReportErrorDialogEvent x)
		{
			ShowReportErrorDialog = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Registers a filter dialog under the event's PublishId; a second event with the same id
		/// leaves the first entry in place but still re-renders.
		/// </summary>
		private async Task HandleSuperFilterNotebookDialog(ShowSuperFilterNotebookDialogEvent args)
		{
			if (SuperFilterNotebookEvents == null)
			{
				SuperFilterNotebookEvents = new Dictionary<Guid, ShowSuperFilterNotebookDialogEvent>();
			}
			if (!SuperFilterNotebookEvents.ContainsKey(args.PublishId))
			{
				SuperFilterNotebookEvents.Add(args.PublishId, args);
			}

			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// The toggle handlers below flip a flag rather than set it, so a repeated event closes a
		/// dialog that is already open.
		/// </summary>
		private async Task HandleToggleImpersonateRoleDialog(ToggleImpersonateRoleDialogEvent x)
		{
			IsImpersonateRoleVisible = !IsImpersonateRoleVisible;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		private async Task HandleToggleRecommendationsDialog(ToggleRecommendationsDialogEvent x)
		{
			IsRecommendationsVisible = !IsRecommendationsVisible;
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Ignored entirely when the server setting ShowTermsOfService is off, so the terms dialog
		/// cannot appear then.
		/// </summary>
		private async Task HandleToggleTermsOfServiceDialog(ToggleTermsOfServiceDialogEvent x)
		{
			if (CyraNexStaticInfo.ServerSettings.ShowTermsOfService)
			{
				TermsOfServiceDialogVisible = !TermsOfServiceDialogVisible;
				await InvokeAsync(StateHasChanged);
			}
		}

		private async Task HandleToggleBlockSearchDialog(ToggleBlockSearchDialogEvent x)
		{
			IsBlockSearchDialogVisible = !IsBlockSearchDialogVisible;
			await InvokeAsync(StateHasChanged);
		}

		private async Task HandleToggleBlockErrorDialog(ToggleBlockErrorDialogEvent x)
		{
			IsBlockErrorListVisible = !IsBlockErrorListVisible;
			await InvokeAsync(StateHasChanged);
		}

		private async Task HandleToggleAlertDialog(ToggleAlertDialogEvent x)
		{
			IsAlertListVisible = !IsAlertListVisible;
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// A null event is ignored; otherwise the issues are shown in the conformance dialog until
		/// its close callback clears them.
		/// </summary>
		private async Task ShowConformanceIssues(ShowConformanceIssuesEvent x)
		{
			if (x != null)
			{
				CurrentConformanceIssues = x.ConformanceIssues;
				ConformanceIssuesDialog = true;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Runs from an EventCallback created with this component as receiver, which makes the
		/// framework re-render the layout afterwards, so no explicit StateHasChanged is needed.
		/// </summary>
		private void CloseConformanceIssueDialog()
		{
			CurrentConformanceIssues = null;
			ConformanceIssuesDialog = false;
		}

		/// <summary>
		/// Hides the editor and renders once before showing it again with the new event, so the
		/// framework removes the old EdgeInfoEditor instance and creates a fresh one instead of
		/// passing new parameters to a running one. Without the first render, a second edge request
		/// would reuse the editor already open.
		/// </summary>
		private async Task ShowEdgeInfoEditor(EditEdgeInfoEvent x)
		{
			EdgeInfoEditorVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			CurrentEditEdgeInfoEvent = x;
			EdgeInfoEditorVisible = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Same hide, render, show sequence as ShowEdgeInfoEditor, giving each activity request a
		/// new ActivityInfoEditor instance.
		/// </summary>
		private async Task ShowActivityInfoEditor(EditActivityInfoEvent x)
		{
			ActivityInfoEditorVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			CurrentEditActivityInfoEvent = x;
			ActivityInfoEditorVisible = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Same sequence for the wizard; the case view from the event is what the new wizard
		/// receives.
		/// </summary>
		private async Task ShowActivityInfoWizard(OpenActivityInfoWizardEvent x)
		{
			ActivityInfoWizardVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			CurrentCaseView = x.CaseView;
			ActivityInfoWizardVisible = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);	
		}

		/// <summary>
		/// Called with (null, false) and update false when the editor closes, and with the editor's
		/// tuple and update true when it saves. On save the process-map node is refreshed, the
		/// activity's colour is broadcast when Item1 is present, and when Item2 is true the
		/// pipeline is rerun for the event's dataset and awaited. CurrentEditActivityInfoEvent is
		/// cleared last because each of these steps reads it.
		/// </summary>
		private async Task CloseActivityInfoEditor((SuperActivityInfo, bool) args, bool update = false)
		{
			ActivityInfoEditorVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			if (update)
			{
				SessionBus.Publish(new UpdateProcessMapActivityNodeEvent()
				{
					ActivityName = CurrentEditActivityInfoEvent.ActivityName,
					ProcessMapId = CurrentEditActivityInfoEvent.ProcessMapId
				});
				if (args.Item1 != null)
				{
					SessionBus.Publish(new UpdateActivityInfoEvent()
					{
						ActivityName = args.Item1.ActivityName,
						Color = args.Item1.Color,
					});
				}
			}

			if (args.Item2)
			{
				await ApplicationState.RunPipelineAndRefreshTenant(CurrentEditActivityInfoEvent.DatasetId);
			}

			CurrentEditActivityInfoEvent = null;
		}

		/// <summary>
		/// The changes flag is not inspected; any save hides the wizard and publishes an update
		/// carrying a null case view.
		/// </summary>
		private async Task HandleOnActivityInfoWizardSaved(bool changes)
		{
			ActivityInfoWizardVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			SessionBus.Publish(new UpdateActivityInfoWizardEvent()
			{
				CaseView = null
			});
		}

		private async Task HandleOnActivityInfoWizardClosed()
		{
			ActivityInfoWizardVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// The close callback is created in its bool form, so the editor's OnClose value arrives
		/// here as update: closing with true also publishes an edge update. Save always passes
		/// true.
		/// </summary>
		private async Task CloseEdgeInfoEditor(bool update = false)
		{
			EdgeInfoEditorVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			if (update)
			{
				SessionBus.Publish(new UpdateProcessMapEdgeEvent()
				{
					FirstActivityName = CurrentEditEdgeInfoEvent.FirstActivityName,
					LastActivityName = CurrentEditEdgeInfoEvent.LastActivityName,
					ProcessMapId = CurrentEditEdgeInfoEvent.ProcessMapId
				});
			}

			CurrentEditEdgeInfoEvent = null;
		}

		/// <summary>
		/// Looks up each requested id in the current project, clears each notebook's execute-all
		/// state and hands it to the shared ExecutionQueue with AddOrMoveToFrontOfQueue, working
		/// through the ids in list order. A null id list does nothing.
		/// </summary>
		private void HandleExecuteAnalysis(AnalysisExecutionEvent eventArgs)
		{
			if (eventArgs.AnalysisIds != null)
			{
				List<ValdetorNotebook> notebooks = new List<ValdetorNotebook>();

				foreach (Guid notebookId in eventArgs.AnalysisIds)
				{
					ValdetorNotebook notebook = ApplicationState.ApplicationStateContainer.CurrentProject.FindNotebookById(notebookId);
					notebooks.Add(notebook);
				}

				// Loading is switched on and then off in the same synchronous pass with no await
				// in between, so the render that follows shows it off.
				SetLoadingState(new LoadingEvent { IsLoading = true });
				notebooks.ForEach(notebook =>
				{
					notebook.ClearExecuteAll();
					ExecutionQueue.Instance.AddOrMoveToFrontOfQueue(notebook);
				});

				SetLoadingState(new LoadingEvent { IsLoading = false });
				StateHasChanged();
			}
		}
		/// <summary>
		/// Same lookup as HandleExecuteAnalysis, but the notebooks are only cleared, not queued.
		/// </summary>
		private void HandleClearAnalysisExecution(ClearAnalysisExecutionEvent eventArgs)
		{
			if (eventArgs.AnalysisIds != null)
			{
				List<ValdetorNotebook> notebooks = new List<ValdetorNotebook>();

				foreach (Guid notebookId in eventArgs.AnalysisIds)
				{
					ValdetorNotebook notebook = ApplicationState.ApplicationStateContainer.CurrentProject.FindNotebookById(notebookId);
					notebooks.Add(notebook);
				}

				SetLoadingState(new LoadingEvent { IsLoading = true });
				notebooks.ForEach(x => x.ClearExecuteAll());
				SetLoadingState(new LoadingEvent { IsLoading = false });
				StateHasChanged();
			}
		}
		/// <summary>
		/// Appends one more data dialog, so several can be open together. A null event, a null case
		/// view, or an investigation or notebook id not found in the project throws inside the try,
		/// shows the exception message and adds nothing.
		/// </summary>
		private async Task HandleShowDataDialog(ShowDataDialogEvent eventArgs)
		{
			try
			{
				ArgumentNullException.ThrowIfNull(eventArgs, nameof(eventArgs));

				ShowDataObjects ??= new List<ShowDataObject>();
				ArgumentNullException.ThrowIfNull(eventArgs.CaseView);

				// The case view is rebuilt from the event's table and rows rather than storing the
				// event's own object.
				ShowDataObject dialogObject = new ShowDataObject()
				{
					Visible = eventArgs.Visible,
					ShowActivities = eventArgs.ShowActivities,
					CaseView = new SuperCaseView(eventArgs.CaseView.CaseTable, eventArgs.CaseView.Rows),
					UserId = ApplicationState.GetCurrentUserId(),
					HeaderContent = eventArgs.Title ?? ""
				};

				// Null and Guid.Empty both mean no investigation; when one is given, its id and
				// dataset id are copied onto the dialog.
				if (eventArgs.InvestigationId != null && eventArgs.InvestigationId != Guid.Empty)
				{
					ValdetorInvestigation investigation = ApplicationState.GetCurrentProject().FindInvestigationById(eventArgs.InvestigationId.Value);
					ArgumentNullException.ThrowIfNull(investigation, nameof(investigation));
					dialogObject.InvestigationId = investigation.InvestigationId;
					dialogObject.DatasetId = investigation.DatasetId;
				}

				if (eventArgs.NotebookId != null && eventArgs.NotebookId != Guid.Empty)
				{
					ValdetorNotebook notebook = ApplicationState.GetNotebookFromProject(eventArgs.NotebookId.Value);
					ArgumentNullException.ThrowIfNull(notebook, nameof(notebook));
					dialogObject.Notebook = notebook;
				}

				ShowDataObjects.Add(dialogObject);
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
			}
			catch (Exception ex)
			{
				MessageService.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Removes the exact object passed by that dialog's close callback; the EventCallback
		/// re-renders afterwards.
		/// </summary>
		private void HandleCloseShowDataDialog(ShowDataObject showDataObject)
		{
			ShowDataObjects?.Remove(showDataObject);
		}

		/// <summary>
		/// The investigation is looked up only when a project is loaded and an id is given;
		/// otherwise CurrentInvestigation keeps its current value, which the close handler resets
		/// to null.
		/// </summary>
		private async Task HandleOpenCaseViewDialog(OpenCaseViewDialogEvent eventArgs)
		{
			if (ApplicationState.HasProject())
			{
				if (eventArgs.InvestigationId != null)
				{
					CurrentInvestigation = ApplicationState.GetCurrentProject().FindInvestigationById((Guid)eventArgs.InvestigationId);
				}
			}

			CurrentCaseId = eventArgs.CaseId;
			CaseViewDialogVisible = true;
			FromSharedLink = eventArgs.FromSharedLink;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}
		private void HandleCloseCaseViewDialog()
		{
			CurrentInvestigation = null;
			CurrentCaseId = null;
			CaseViewDialogVisible = false;
			FromSharedLink = false;
		}
		private void HandleCloseAnalysisDialog()
		{
			CurrentInvestigation = null;
			NewAnalysisDialogVisible = false;
		}

		/// <summary>
		/// Looks up the investigation in the current project for the new-analysis dialog and shows
		/// it.
		/// </summary>
		private void HandleCreateAnalysisAction(CreateAnalysisTakeActionEvent args)
		{
			CurrentInvestigation = ApplicationState.GetCurrentProject().FindInvestigationById(args.InvestigationId);
			NewAnalysisDialogVisible = true;
			Task.Delay(1);
			InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Storing the parameters is enough to open the read-only notebook dialog, which is drawn
		/// only while they are non-null and their Visible is true; the wait here is 100 ms.
		/// </summary>
		private async Task HandleOpenReadyOnlyNotebook(OpenReadOnlyNotebookDialogEvent eventArgs)
		{
			ReadOnlyNotebookDialogParameters = eventArgs;
			await Task.Delay(100);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// With FilterGroupIds set, GroupList is narrowed to the entity groups whose GroupId is
		/// listed; example: ids {A} over groups A, B, C give [A]. With null ids GroupList is left
		/// as it was.
		/// </summary>
		private async Task HandleOpenAlertDialog(OpenAlertDialogEvent eventArgs)
		{
			List<Guid> groupListIds = eventArgs.FilterGroupIds;
			if (groupListIds != null)
			{
				GroupList = ApplicationState.EntityGroups.Where(x => groupListIds.Contains(x.GroupId)).ToList();
			}
			IsAlertListVisible = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// The alert list renders when either the local flag or ApplicationState.IsAlertListVisible
		/// is true, so both are cleared here.
		/// </summary>
		private void CloseAlertDialog()
		{
			IsAlertListVisible = false;
			ApplicationState.IsAlertListVisible = false;
		}

		/// <summary>
		/// The add-recommendation view opens only when OpenAddRecommendation is true, with a blank
		/// TblRecommendation when none is supplied; the list view opens in every case.
		/// </summary>
		private async Task HandleOnOpenRecommendations(OpenRecommendationEvent args)
		{
			if (args is { OpenAddRecommendation: true })
			{
				IsAddRecommendationVisible = true;
				RecommendationToAdd = args.Recommendation ?? new TblRecommendation();
			}
			IsRecommendationsVisible = true;
			RecommendationNotebookId = args.NotebookId;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}
		/// <summary>
		/// Resets every recommendation field, including the flag held on ApplicationState.
		/// </summary>
		private void HandleOnCloseRecommendations()
		{
			CurrentRecommendation = null;
			IsRecommendationsVisible = false;
			IsAddRecommendationVisible = false;
			RecommendationToAdd = null;
			ApplicationState.IsRecommendationsVisible = false;
			RecommendationNotebookId = Guid.Empty;
		}

		/// <summary>
		/// Only DashboardPanelBase panels open the selector; any other panel type is ignored.
		/// </summary>
		private void HandleOpenDashboardSelector(OpenDashboardSelectorEvent x)
		{
			if (x.PanelBase is DashboardPanelBase)
			{
				CurrentPanel = (DashboardPanelBase)x.PanelBase;
				DashboardSelectorVisiblity = true;
				InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Also serves as the close path: the dialog's close callback calls it with null args and
		/// closeDialog true, which returns before args is read. An event without an exception is
		/// ignored.
		/// </summary>
		private void HandleShowExceptionDialog(ShowExceptionDialogEvent args, bool closeDialog = false)
		{
			if(closeDialog)
			{
				CurrentException = null;
				ShowExceptionDialog = false;
				return;
			}

			if (args.Exception != null)
			{
				CurrentException = args.Exception;
				ShowExceptionDialog = true;
				Task.Delay(1);
				InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Shows the process-map popup; its close callback only clears ShowProcessPopup, leaving
		/// the shared component and position set.
		/// </summary>
		private async Task HandleShowProcessPopUp(ShowProcessMapPopUpEvent x)
		{
			CurrentComponent = x.Component;
			ComponentPosition = x.Position;
			ShowProcessPopup = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Shows the general popup; it is closed through ClosePopUp, which also clears the shared
		/// component and position.
		/// </summary>
		private async Task HandleShowPopUp(ShowPopUpEvent x)
		{
			CurrentComponent = x.Component;
			ComponentPosition = x.Position;
			ShowPopup = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Records a tenant edit in the action log. Example: a value that parses to a different
		/// tenant id updates SelectedTenantID and logs success with that tenant's name from
		/// UserTenants; the same id, or text that is not a Guid, logs not-successful and changes
		/// nothing.
		/// </summary>
		private void HandleTenantValueChanged(ChangeEventArgs args)
		{
			valdetor.SuperLogging.ActionLogItems actionItems = ActionLogScoped.StartLogAction("Edit", $"{nameof(ValdetorLayout)}.{nameof(HandleTenantValueChanged)}", "Tenant", null, null, null, null, null);

			if (Guid.TryParse(args.Value.ToString(), out Guid tenantId))
			{
				if (tenantId != ApplicationState.SelectedTenantID)
				{
					ApplicationState.SelectedTenantID = tenantId;
					actionItems.EntityId = tenantId;
					actionItems.EntityName = ApplicationState.ApplicationStateContainer.UserTenants.Find(t => t.TenantId == tenantId)?.Name;

					ActionLogScoped.OutcomeSuccess(actionItems);
				} else
                {
					ActionLogScoped.OutcomeNotSuccess(actionItems);
				}
			} else
            {
				ActionLogScoped.OutcomeNotSuccess(actionItems);
			}
		}

		/// <summary>
		/// Declared async void because it handles the LocationChanged event, so errors are caught
		/// and logged here rather than escaping. On each navigation the loading modal is closed
		/// through the bus and the unauthorized check is redone.
		/// </summary>
		private async void OnLocationChanged(object sender, LocationChangedEventArgs e)
		{
			try
			{
				SessionBus.Publish(new ProjectLoadingStateChangedEvent() { IsLoading = false });
				IsUnauthorizedPage = CheckIsUnauthorizedPage();
				await InvokeAsync(StateHasChanged);
			}
			catch (Exception ex)
			{
				Log?.LogError(ex, "OnLocationChanged failed in {Component}", nameof(ValdetorLayout));
			}
		}

		/// <summary>
		/// Detaches the same events OnInitialized attached, stops the elapsed timer and drops the
		/// bus subscriptions; any exception is logged rather than thrown.
		/// </summary>
		public void Dispose()
		{
			try
			{
				ApplicationState.OnApplicationTimeoutTriggered -= TriggerTimeout;
				ApplicationState.OnAppItemLoading -= AppLoadRefresh;
				ApplicationState.OnAppItemLoaded -= AppLoadRefresh;
				ApplicationState.OnRefreshLayout -= AppLoadRefresh;
				Navigator.LocationChanged -= OnLocationChanged;

				// Clean up timer
				_elapsedTimeTimer?.Stop();
				_elapsedTimeTimer?.Dispose();

				ShowDataObjects?.Clear();

				InactiveTimeoutDialogVisible = false;

				// Unsubscribes by the ids gathered in OnInitialized.
				Subscriptions?.ForEach(x => SessionBus?.Unsubscribe(x));
				ServerSubscriptions?.ForEach(x => ServerBus?.Unsubscribe(x));
			}
			catch (Exception e)
			{
				Log?.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			}
		}

		/// <summary>
		/// Example: a LoadingEvent with IsLoading true and an empty Message shows the overlay with
		/// Loading...; a message of Saving is shown as is.
		/// </summary>
		private void SetLoadingState(LoadingEvent loadingEvent)
		{
			Loading = loadingEvent.IsLoading;
			if (!String.IsNullOrEmpty(loadingEvent.Message))
			{
				LoadingMessage = loadingEvent.Message;
			}
			else
			{
				LoadingMessage = "Loading...";
			}
			Task.Delay(1);
			InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Takes title, body and the close-on-confirm choice from the requester and shows the
		/// Yes/No dialog.
		/// </summary>
		private void HandleOnOpenSaveChangesConfirmationDialog(ConfirmationDialogOnShowEvent args)
		{
			ConfirmationDialogTitle = args.Title;
			ConfirmationDialogBody = args.Body;
			CloseDialogOnApplyChanges = args.CloseDialogOnConfirmation;
			ConfirmationDialogVisible = true;
			Task.Delay(1);
			InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// No path: hides the dialog without publishing anything, so the requester gets no
		/// confirmation event.
		/// </summary>
		private void HandleOnCloseConfirmationDialog()
		{
			ConfirmationDialogVisible = false;
			CloseDialogOnApplyChanges = false;
			StateHasChanged();
		}

		/// <summary>
		/// Dropping the parameters is what removes the read-only notebook dialog on the next
		/// render.
		/// </summary>
		private void HandleOnCloseNotebookDialog()
		{
			ReadOnlyNotebookDialogParameters = null;

			// Make sure IsAlertListVisible gets set to false if it's still set in the app state
			if (IsAlertListVisible)
			{
				IsAlertListVisible = false;
			}

			if (ApplicationState?.IsAlertListVisible ?? false)
			{
				ApplicationState.IsAlertListVisible = false;
			}
			StateHasChanged();
		}

		/// <summary>
		/// Yes path: publishes ConfirmationDialogOnConfirmedEvent for the requester; the dialog
		/// closes now only if the requester asked for that, otherwise it stays until a succeed or
		/// failed event arrives.
		/// </summary>
		private void HandleOnApplyChangesConfirmationDialog()
		{
			if (CloseDialogOnApplyChanges)
			{
				ConfirmationDialogVisible = false;
			}
			CloseDialogOnApplyChanges = false;
			SessionBus.Publish(new ConfirmationDialogOnConfirmedEvent());
		}

		/// <summary>
		/// Replaces the confirmation dialog with a success notice that hides itself after 2 s; its
		/// popup gets DisableOverlayClick and no close callback.
		/// </summary>
		private void HandleOnSaveChangesSucceed(ConfirmationDialogOnSucceedEvent args)
		{
			ConfirmationDialogSuccessMessage = args.Message;
			ConfirmationDialogVisible = false;
			ConfirmationDialogSuccessfulNotificationVisible = true;
			InvokeAsync(StateHasChanged);

			Task.Run(() =>
			{
				// The continuation runs on a pool thread, so the render after hiding goes through
				// InvokeAsync.
				Task.Delay(2000).ContinueWith(t =>
				{
					ConfirmationDialogSuccessfulNotificationVisible = false;
					InvokeAsync(() =>
					{
						StateHasChanged();
					});
				});
			});
		}

		/// <summary>
		/// The failure notice stays for 5 s unless closed sooner through its OnClosePopup callback.
		/// </summary>
		private void HandleOnSaveChangesFailed(ConfirmationDialogOnFailedEvent args)
		{
			ConfirmationDialogFailedMessage = args.Message;
			ConfirmationDialogVisible = false;
			ConfirmationDialogFailedNotificationVisible = true;
			InvokeAsync(StateHasChanged);

			Task.Run(() =>
			{
				Task.Delay(5000).ContinueWith(t =>
				{
					// Skips the extra render when the notice was already closed by the user.
					if (ConfirmationDialogFailedNotificationVisible == true)
					{
						ConfirmationDialogFailedNotificationVisible = false;
						InvokeAsync(() =>
						{
							StateHasChanged();
						});
					}
				});
			});
		}

		/// <summary>
		/// Builds a short share link with the link generator for the current user and database,
		/// logging the share action. Example: LinkParameters without a tenantid key get one set to
		/// the current tenant's id; a null LinkParameters is passed on as null. The entity type
		/// name is lower-cased and the source type passed is dashboard.
		/// </summary>
		private async Task GenerateShareLink(OpenShareLinkEvent x)
		{
			valdetor.SuperLogging.ActionLogItems actionItems = ActionLogScoped.StartLogAction("Share", $"{MethodBase.GetCurrentMethod()}", x.ValdetorEntityTypeName ?? "", null, null, null, null, null);
			try
			{
				var generator = new TinyUrlGenerator(ApplicationState.GetCurrentUserId(), DbService.Database);
				if (x.LinkParameters != null && !x.LinkParameters.ContainsKey("tenantid"))
				{
					x.LinkParameters.Add("tenantid", $"{ApplicationState.ApplicationStateContainer.CurrentTenant.TenantId}");
				}
				var linkId = await generator.GenerateTinyLinkAsync(Navigator.BaseUri, (x.ValdetorEntityTypeName ?? "").ToLower(), ETinyUrlSourceType.dashboard, x.LinkParameters);

				ShareLink = linkId;
				// The event's IsVisible decides whether the link dialog opens; ShareLink is stored
				// either way.
				ShareLinkDialogVisible = x.IsVisible;
				actionItems.OutcomeSuccess();
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
			}
			catch (Exception ex)
			{
				Log?.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				ActionLogScoped.OutcomeError(actionItems, ex);
				MessageService.ShowError("Error generating share link.");
			}
		}

		/// <summary>
		/// Validates the request in order: variant string, dataset id, then log; the first missing
		/// one shows the support message with an ArgumentNullException naming it, and the editor
		/// stays closed.
		/// </summary>
		private void HandleOpenVariantEditor(OpenVariantEditorDialogEvent x)
		{
			if (x != null)
			{
				String messageToUser = "Unable to edit variant." + Environment.NewLine + "Please try again or contact a valdetor Support Member";

				if (string.IsNullOrEmpty(x.VariantFullString))
				{
					MessageService.ShowError(messageToUser, new ArgumentNullException(nameof(x.VariantFullString)));
					return;
				}

				if (x.DatasetId == Guid.Empty)
				{
					MessageService.ShowError(messageToUser, new ArgumentNullException(nameof(x.DatasetId)));
					return;
				}

				if (x.Log == null)
				{
					MessageService.ShowError(messageToUser, new ArgumentNullException(nameof(x.Log)));
					return;
				}

				VariantFullString = x.VariantFullString;
				CurrentDatasetId = x.DatasetId;
				CurrentLog = x.Log;

				VariantEditorVisible = true;
				InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// A null or empty tenant name keeps the previous UnloadTargetTenantName; the warning is
		/// shown in both cases.
		/// </summary>
		private async Task HandleOpenWarningUnloadTenantDialog(OpenWarningDialogOnUnloadTenantEvent args)
		{
			if (!string.IsNullOrEmpty(args?.TenantName))
			{
				UnloadTargetTenantName = args.TenantName;
			}

			ShowWarningUnloadTenantDialog = true;

			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Closing keeps CurrentLog; only the dataset id and variant string are cleared.
		/// </summary>
		private async Task HandleCloseVariantEditor()
		{
			CurrentDatasetId = null;
			VariantFullString = null;
			VariantEditorVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// A null result only closes the editor. Otherwise the stored log's variant list is
		/// refilled from the database for the current dataset before the cache and bus are told.
		/// </summary>
		private async Task HandleVariantEditorSaved(TblDatasetVariantInfo tblDatasetVariantInfo)
		{
			if (tblDatasetVariantInfo != null)
			{
				(new DatasetVariantInfoIO(new ValdetorDatabase(null))).FillVariantInfoList(CurrentLog.VariantInfoList, CurrentDatasetId.GetValueOrDefault());

				// The variant info list filled into CurrentLog goes back to ValdetorCache for the
				// dataset before the update event is published.
				ValdetorCache.ReplaceLog(CurrentLog, CurrentDatasetId.GetValueOrDefault());
				SessionBus?.Publish(new UpdateVariantInfoEvent() { VariantFullString = tblDatasetVariantInfo.VariantFullString });
			}
			await HandleCloseVariantEditor();
		}

		private void HandleCloseTimeoutDialog()
		{
			InactiveTimeoutDialogVisible = false;
			InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Handler for ApplicationState's loading, loaded and refresh events; it only re-renders,
		/// which is how RenderAppItemContent picks up a change in LoadingAppItem.
		/// </summary>
		public async Task AppLoadRefresh()
		{
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Shows the inactivity dialog only when the static IsDesktop flag is false; otherwise the
		/// timeout is ignored here.
		/// </summary>
		public async Task TriggerTimeout()
		{
			if (!CyraNexStaticInfo.IsDesktop)
			{
				InactiveTimeoutDialogVisible = true;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
			}
		}

		public async Task HandleCloseSuperFilterNotebook(Guid id)
		{
			SuperFilterNotebookEvents?.Remove(id);
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Sends the edited filters back on the bus under the originating PublishId, so the
		/// requester can match the reply, then closes that dialog.
		/// </summary>
		public async Task HandleFiltersUpdated(ShowSuperFilterNotebookDialogEvent superFilterEvent, SuperFilterList filterList)
		{
			SessionBus?.Publish(new ShowSuperFilterNotebookDialogUpdateEvent() { FilterList = filterList, PublishId = superFilterEvent.PublishId });
			SuperFilterNotebookEvents.Remove(superFilterEvent.PublishId);
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Hands the new block to the requester's OnAddBlock callback, then closes only this
		/// editor; a null event does nothing.
		/// </summary>
		public async Task AddBlockToNotebook(OpenBlockEditorEvent openBlockEditorEvent, BaseBlock block)
		{
			if (openBlockEditorEvent != null)
			{
				await openBlockEditorEvent.OnAddBlock.InvokeAsync(block);
				await CloseBlockEditor(openBlockEditorEvent);
			}
		}

		public async Task UpdateBlockToNotebook(OpenBlockEditorEvent openBlockEditorEvent, BaseBlock block)
		{
			if (openBlockEditorEvent != null)
			{
				await openBlockEditorEvent.OnUpdateBlock.InvokeAsync(block);
				await CloseBlockEditor(openBlockEditorEvent);
			}
		}
		/// <summary>
		/// Removes the editor by reference, so only the dialog that raised the call closes.
		/// </summary>
		public async Task CloseBlockEditor(OpenBlockEditorEvent openBlockEditorEvent)
		{
			EditorParameters?.Remove(openBlockEditorEvent);
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Built with a three-second span; mouse moves reach ApplicationState.ResetTimeoutTimer
		/// through it rather than as one call per event.
		/// </summary>
		readonly DebounceHelper DebounceHelper = new(TimeSpan.FromSeconds(3));

		private void ResetTimeoutTimer(MouseEventArgs mouseEventArgs)
		{
			DebounceHelper.Debounce(() => ApplicationState.ResetTimeoutTimer());
		}

		/// <summary>
		/// Spinner path markup appended to the overlay's SVG.
		/// </summary>
		private const string SpinnerPath = "<path class=\"tw-opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path>";

		/// <summary>
		/// Left 0 and Top 0: the confirmation popups fill the screen and centre their content with
		/// flex classes.
		/// </summary>
		private static PopupPosition CenteredPopupPosition()
		{
			return new PopupPosition { Left = 0, Top = 0 };
		}

		/// <summary>
		/// The sequence numbers passed to the builder identify frame positions for the framework's
		/// diffing; each call site has its own literal, and new frames should get new numbers
		/// instead of reusing or renumbering existing ones.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The hidden export dashboard is emitted first, outside the error component, and only
			// while an export is running.
			if (ShowExportDashboard)
			{
				RenderExportDashboard(builder);
			}

			builder.OpenComponent<StudioComponents.MessageComponent>(15);
			builder.CloseComponent();
			builder.OpenComponent<StudioComponents.Connection.DisconnectComponent>(17);
			builder.CloseComponent();
			builder.OpenComponent<StudioComponents.Error.ApplicationErrorComponent>(19);
			// All remaining layout content is the child content of the application error
			// component, so everything below is rendered inside it.
			builder.AddAttribute(20, "ChildContent", (RenderFragment)RenderLayoutContent);
			builder.CloseComponent();
		}

		/// <summary>
		/// Places the dashboard copy absolutely at left 100vw, one full viewport width to the
		/// right, so it is laid out at screen width but outside the visible area while the export
		/// dialog works with it.
		/// </summary>
		private void RenderExportDashboard(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "id", DashboardRenderContainerId);
			builder.AddAttribute(2, "class", "tw-absolute tw-h-auto tw-w-screen");
			builder.AddAttribute(3, "style", "left:100vw; top:0px;");
			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "tw-h-auto tw-relative tw-overflow-y-auto tw-flex-1");
			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "tw-w-full tw-h-full");
			builder.OpenComponent<valdetor.Studio.Dashboard.SuperDashboard>(8);
			builder.AddComponentParameter(9, "Gap", "5");
			builder.AddComponentParameter(10, "AdditionalPanelClass", "tw-border");
			// A null export dashboard passes null panels.
			builder.AddComponentParameter(11, "DashboardPanels", CurrentExportDashboard?.DashboardPanels.ToList());
			builder.AddComponentParameter(12, "AllowFloatingPanels", true);
			builder.AddComponentParameter(13, "EnableOneColumnMode", false);
			builder.AddComponentParameter(14, "HandleClassName", "panel-drag-handle");
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Draws the main frame, then appends the dialog groups in a fixed order; later groups come
		/// later in the markup.
		/// </summary>
		private void RenderLayoutContent(RenderTreeBuilder builder)
		{
			builder.OpenComponent<StudioComponents.ToastComponent>(21);
			builder.CloseComponent();
			builder.OpenComponent<StudioComponents.ThumbnailGeneratorComponent>(23);
			builder.CloseComponent();

			builder.OpenElement(25, "div");
			builder.AddAttribute(26, "class", "tw-relative tw-overflow-hidden tw-isolate tw-flex tw-flex-col tw-h-screen tw-w-screen tw-bg-sitebackground tw-font-Roboto tw-text-bodytext");
			// Every mouse move over the frame feeds the debounced inactivity reset.
			builder.AddAttribute(27, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, ResetTimeoutTimer));
			builder.OpenComponent<StudioComponents.KeepAliveComponent>(28);
			builder.CloseComponent();
			// The app-mode flag swaps the studio header, page and footer for the app sidebar and
			// app content.
			if (!ApplicationState.ValdetorAppMode)
			{
				RenderStudioMain(builder);
			}
			else
			{
				RenderAppMain(builder);
			}
			builder.CloseElement();

			RenderToggledDialogs(builder);
			RenderLoadingOverlay(builder);
			RenderConfirmationPopups(builder);
			RenderComponentPopups(builder);
			RenderInformationDialogs(builder);
			RenderInfoEditors(builder);
			RenderNotebookDialogs(builder);
			RenderLoadingModal(builder);
		}

		/// <summary>
		/// On mobile devices the header and footer are left out. The routed Body is wrapped in
		/// ValdetorPageErrorHandler.
		/// </summary>
		private void RenderStudioMain(RenderTreeBuilder builder)
		{
			if (!IsMobileDevice)
			{
				builder.OpenComponent<StudioComponents.ValdetorHeader>(29);
				// Tells the header whether the unauthorized page is showing.
				builder.AddComponentParameter(30, "UnAuthorized", IsUnauthorizedPage);
				builder.CloseComponent();
			}
			builder.OpenElement(31, "main");
			builder.AddAttribute(32, "class", "tw-flex-1 tw-flex tw-flex-row tw-overflow-hidden");
			builder.OpenElement(33, "div");
			builder.AddAttribute(34, "class", "tw-flex-1 tw-overflow-y-auto tw-relative tw-z-0");
			builder.OpenComponent<ValdetorPageErrorHandler>(35);
			// Body is the routed page content given to the layout.
			builder.AddAttribute(36, "ChildContent", (RenderFragment)(content => content.AddContent(37, Body)));
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
			if (!IsMobileDevice)
			{
				builder.OpenComponent<StudioComponents.ValdetorFooter>(38);
				builder.CloseComponent();
			}
			builder.OpenComponent<StudioComponents.Theme.ThemeEditorFlyout>(39);
			builder.CloseComponent();
		}

		/// <summary>
		/// Selecting a sidebar item hands it to ApplicationState.NavigateToAppItem; the app header
		/// and page sit inside a page error handler.
		/// </summary>
		private void RenderAppMain(RenderTreeBuilder builder)
		{
			builder.OpenElement(40, "main");
			builder.AddAttribute(41, "class", "tw-flex-1 tw-flex tw-overflow-hidden");
			builder.OpenComponent<StudioPages.ValdetorApps.ValdetorAppSidebar>(42);
			builder.AddComponentParameter(43, "ValdetorApp", ApplicationState.CurrentApp);
			builder.AddComponentParameter(44, "OnItemSelected", EventCallback.Factory.Create<TblAppItem>(this, async x =>
			{
				await ApplicationState.NavigateToAppItem(x);
			}));
			builder.CloseComponent();
			builder.OpenComponent<ValdetorPageErrorHandler>(46);
			builder.AddAttribute(47, "ChildContent", (RenderFragment)RenderAppItemContent);
			builder.CloseComponent();
			builder.CloseElement();
			builder.OpenComponent<StudioPages.ValdetorApps.AppThemeEditorFlyout>(57);
			builder.CloseComponent();
		}

		private void RenderAppItemContent(RenderTreeBuilder builder)
		{
			builder.OpenElement(48, "div");
			builder.AddAttribute(49, "class", "tw-flex tw-flex-col tw-flex-1 tw-divide-y tw-divide-[rgb(var(--app-header-border))] tw-overflow-hidden");
			builder.OpenComponent<StudioPages.ValdetorApps.ValdetorAppHeader>(50);
			builder.CloseComponent();
			// While an app item loads, a localized loading indicator replaces Body; AppLoadRefresh
			// re-renders when that state changes.
			if (ApplicationState.LoadingAppItem)
			{
				builder.OpenElement(51, "div");
				builder.AddAttribute(52, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-center");
				builder.OpenComponent<SuperUi.Status.SuperLoadingComponent>(53);
				builder.AddComponentParameter(54, "Text", L["Status.Loading"].Value);
				builder.CloseComponent();
				builder.CloseElement();
			}
			else
			{
				builder.AddContent(55, Body);
			}
			builder.CloseElement();
		}

		/// <summary>
		/// Each dialog is emitted only while its flag is true; the inline close callbacks just
		/// reset the flag, and the EventCallback re-renders afterwards.
		/// </summary>
		private void RenderToggledDialogs(RenderTreeBuilder builder)
		{
			if (IsBlockErrorListVisible)
			{
				builder.OpenComponent<StudioComponents.BlockErrorListComponent>(58);
				builder.AddComponentParameter(59, "IsDialogShown", IsBlockErrorListVisible);
				builder.AddComponentParameter(60, "OnCloseDialog", EventCallback.Factory.Create(this, () => { IsBlockErrorListVisible = false; }));
				builder.CloseComponent();
			}
			// Either source of the alert flag opens the list, with the GroupList filter, if any,
			// from HandleOpenAlertDialog.
			if (ApplicationState.IsAlertListVisible || IsAlertListVisible)
			{
				builder.OpenComponent<StudioComponents.AlertListComponent>(61);
				builder.AddComponentParameter(62, "IsDialogShown", true);
				builder.AddComponentParameter(63, "EntityGroups", GroupList);
				builder.AddComponentParameter(64, "OnCloseDialog", EventCallback.Factory.Create(this, CloseAlertDialog));
				builder.CloseComponent();
			}
			if (TermsOfServiceDialogVisible)
			{
				builder.OpenComponent<StudioPages.Terms.TermsDialogComponent>(65);
				builder.CloseComponent();
			}
			if (IsRecommendationsVisible)
			{
				builder.OpenComponent<StudioComponents.Recommendation.Recommendation>(66);
				builder.AddComponentParameter(67, "Shown", true);
				builder.AddComponentParameter(68, "OnClose", EventCallback.Factory.Create<bool>(this, HandleOnCloseRecommendations));
				builder.AddComponentParameter(69, "ShowAddRecommendation", IsAddRecommendationVisible);
				builder.AddComponentParameter(70, "RecommendationContext", RecommendationToAdd);
				builder.AddComponentParameter(71, "NotebookId", RecommendationNotebookId);
				builder.CloseComponent();
			}
			if (IsImpersonateRoleVisible)
			{
				builder.OpenComponent<StudioComponents.Impersonate.ImpersonateRole>(72);
				builder.AddComponentParameter(73, "Shown", true);
				builder.AddComponentParameter(74, "OnClose", EventCallback.Factory.Create<bool>(this, () => { IsImpersonateRoleVisible = false; }));
				builder.CloseComponent();
			}
			if (IsBlockSearchDialogVisible)
			{
				builder.OpenComponent<StudioComponents.BlockSearchComponent>(75);
				builder.AddComponentParameter(76, "OnClose", EventCallback.Factory.Create(this, () => { IsBlockSearchDialogVisible = false; }));
				builder.CloseComponent();
			}
		}

		/// <summary>
		/// Covers the whole frame with a dark translucent layer, a spinner and the current
		/// LoadingMessage while Loading is true.
		/// </summary>
		private void RenderLoadingOverlay(RenderTreeBuilder builder)
		{
			if (!Loading)
			{
				return;
			}

			builder.OpenElement(77, "div");
			builder.AddAttribute(78, "class", "tw-absolute tw-top-0 tw-left-0 tw-h-full tw-w-full tw-bg-black tw-bg-opacity-70");
			builder.AddAttribute(79, "style", "z-index: 2147482647;");
			builder.OpenElement(80, "div");
			builder.AddAttribute(81, "class", "tw-flex tw-flex-col tw-justify-center tw-items-center tw-text-center tw-min-h-full");
			builder.AddMarkupContent(82, "<svg class=\"tw-animate-spin tw--ml-1 tw-mr-3 tw-h-5 tw-w-5 tw-text-white\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>" + SpinnerPath + "</svg>");
			builder.OpenElement(83, "span");
			builder.AddAttribute(84, "class", "tw-text-white tw-font-Poppins tw-font-medium");
			builder.AddContent(85, LoadingMessage);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Confirmation dialog, success notice and failure notice each have their own flag; only
		/// the failure notice receives an OnClosePopup callback.
		/// </summary>
		private void RenderConfirmationPopups(RenderTreeBuilder builder)
		{
			if (ConfirmationDialogVisible)
			{
				builder.OpenComponent<SuperUi.Popup.Popup>(86);
				builder.AddComponentParameter(87, "Position", CenteredPopupPosition());
				builder.AddComponentParameter(88, "DisableOverlayClick", true);
				builder.AddComponentParameter(89, "OverlayaBackgroundColor", "rgba(0,0,0,0.5)");
				builder.AddAttribute(90, "ChildContent", (RenderFragment)RenderConfirmationDialogContent);
				builder.CloseComponent();
			}
			if (ConfirmationDialogSuccessfulNotificationVisible)
			{
				builder.OpenComponent<SuperUi.Popup.Popup>(123);
				builder.AddComponentParameter(124, "Position", CenteredPopupPosition());
				builder.AddComponentParameter(125, "DisableOverlayClick", true);
				builder.AddComponentParameter(126, "OverlayaBackgroundColor", "rgba(0,0,0,0.5)");
				builder.AddAttribute(127, "ChildContent", (RenderFragment)RenderSuccessNotificationContent);
				builder.CloseComponent();
			}
			if (ConfirmationDialogFailedNotificationVisible)
			{
				builder.OpenComponent<SuperUi.Popup.Popup>(142);
				builder.AddComponentParameter(143, "Position", CenteredPopupPosition());
				builder.AddComponentParameter(144, "OnClosePopup", EventCallback.Factory.Create(this, () => { ConfirmationDialogFailedNotificationVisible = false; }));
				builder.AddComponentParameter(145, "OverlayaBackgroundColor", "rgba(0,0,0,0.5)");
				builder.AddAttribute(146, "ChildContent", (RenderFragment)RenderFailedNotificationContent);
				builder.CloseComponent();
			}
		}

		/// <summary>
		/// While ApplicationState.ProjectLoading is true the title shows a spinner and both buttons
		/// are disabled.
		/// </summary>
		private void RenderConfirmationDialogContent(RenderTreeBuilder builder)
		{
			builder.OpenElement(91, "div");
			builder.AddAttribute(92, "class", "tw-w-screen tw-h-screen tw-flex tw-items-center tw-justify-center");
			builder.OpenElement(93, "div");
			builder.AddAttribute(94, "class", "tw-w-2/5 tw-flex tw-flex-col tw-justify-center tw-bg-background tw-rounded-lg tw-p-8 tw-space-y-8 tw-shadow-lg tw-font-Roboto");

			builder.OpenElement(95, "div");
			builder.AddAttribute(96, "class", "tw-flex tw-items-center tw-justify-between");
			builder.OpenElement(97, "h2");
			builder.AddAttribute(98, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
			builder.AddContent(99, ConfirmationDialogTitle);
			builder.CloseElement();
			if (ApplicationState.ProjectLoading)
			{
				builder.AddMarkupContent(100, "<svg class=\"tw-animate-spin tw--ml-1 tw-mr-3 tw-h-5 tw-w-5 tw-text-white\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"#513FDC\" stroke-width=\"4\"></circle><path class=\"tw-opacity-75\" fill=\"#513FDC\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path></svg>");
			}
			builder.CloseElement();

			builder.OpenElement(102, "div");
			builder.AddAttribute(103, "class", "tw-flex tw-items-center tw-justify-center");
			builder.OpenElement(104, "span");
			builder.AddAttribute(105, "class", "tw-font-Poppins tw-font-semibold tw-text-lg tw-text-secondary");
			builder.AddContent(106, ConfirmationDialogBody);
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(108, "div");
			builder.AddAttribute(109, "class", "tw-flex tw-justify-center tw-space-x-4");
			builder.OpenElement(110, "button");
			builder.AddAttribute(111, "type", "button");
			builder.AddAttribute(112, "disabled", ApplicationState.ProjectLoading);
			// No closes without publishing; Yes goes to HandleOnApplyChangesConfirmationDialog.
			builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseConfirmationDialog));
			builder.AddAttribute(114, "class", "tw-border-2 tw-border-danger tw-bg-background tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-8 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger hover:tw-text-white focus:tw-outline-none");
			builder.AddContent(115, L["Action.No"].Value);
			builder.CloseElement();
			builder.OpenElement(117, "button");
			builder.AddAttribute(118, "type", "button");
			builder.AddAttribute(119, "disabled", ApplicationState.ProjectLoading);
			builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnApplyChangesConfirmationDialog));
			builder.AddAttribute(121, "class", "tw-border-2 tw-border-primary tw-bg-primary tw-text-white tw-capitalize tw-tracking-wide tw-py-2 tw-px-8 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-primary/75 hover:tw-border-primary/75 focus:tw-outline-none");
			builder.AddContent(122, L["Action.Yes"].Value);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Success notice: icon, localized heading and the message from the succeed event.
		/// </summary>
		private void RenderSuccessNotificationContent(RenderTreeBuilder builder)
		{
			builder.OpenElement(128, "div");
			builder.AddAttribute(129, "class", "tw-w-screen tw-h-screen tw-flex tw-items-center tw-justify-center");
			builder.OpenElement(130, "div");
			builder.AddAttribute(131, "class", "tw-w-1/4 tw-flex tw-flex-col tw-justify-center tw-bg-background tw-rounded-lg tw-p-8 tw-space-y-3 tw-shadow-lg tw-font-Roboto");
			builder.AddMarkupContent(132, "<div class=\"tw-flex tw-justify-center tw-text-success\"><svg width=\"80\" height=\"80\" viewBox=\"0 0 80 80\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M40 0C17.9449 0 0 17.9449 0 40C0 62.0551 17.9449 80 40 80C62.0551 80 80 62.0551 80 40C80 17.9449 62.0551 0 40 0ZM62.3559 29.4737L36.792 54.8371C35.2882 56.3409 32.8822 56.4411 31.2782 54.9373L17.7444 42.6065C16.1404 41.1028 16.0401 38.5965 17.4436 36.9925C18.9474 35.3885 21.4536 35.2882 23.0576 36.792L33.7845 46.6165L56.6416 23.7594C58.2456 22.1554 60.7519 22.1554 62.3559 23.7594C63.9599 25.3634 63.9599 27.8697 62.3559 29.4737Z\" fill=\"ApplicationTheme.GetHexColorFromName(SettingKeys.ThemeColors.SuccessName)\"></path></svg></div>");
			builder.OpenElement(133, "div");
			builder.AddAttribute(134, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-5");
			builder.OpenElement(135, "span");
			builder.AddAttribute(136, "class", "tw-font-Poppins tw-font-semibold tw-text-lg tw-text-success");
			builder.AddContent(137, L["Dialog.Success"].Value);
			builder.CloseElement();
			builder.OpenElement(139, "span");
			builder.AddAttribute(140, "class", "tw-font-Poppins tw-font-semibold tw-text-md tw-text-secondary tw-text-center");
			builder.AddContent(141, ConfirmationDialogSuccessMessage);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Failure notice: icon, localized heading and the message from the failed event.
		/// </summary>
		private void RenderFailedNotificationContent(RenderTreeBuilder builder)
		{
			builder.OpenElement(147, "div");
			builder.AddAttribute(148, "class", "tw-w-screen tw-h-screen tw-flex tw-items-center tw-justify-center");
			builder.OpenElement(149, "div");
			builder.AddAttribute(150, "class", "tw-w-1/4 tw-flex tw-flex-col tw-justify-center tw-bg-background tw-rounded-lg tw-p-8 tw-space-y-3 tw-shadow-lg tw-font-Roboto");
			builder.AddMarkupContent(151, "<div class=\"tw-flex tw-justify-center\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-h-20 tw-w-20 tw-text-danger\" viewBox=\"0 0 20 20\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M18 10a8 8 0 11-16 0 8 8 0 0116 0zm-7 4a1 1 0 11-2 0 1 1 0 012 0zm-1-9a1 1 0 00-1 1v4a1 1 0 102 0V6a1 1 0 00-1-1z\" clip-rule=\"evenodd\"></path></svg></div>");
			builder.OpenElement(152, "div");
			builder.AddAttribute(153, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-5");
			builder.OpenElement(154, "span");
			builder.AddAttribute(155, "class", "tw-font-Poppins tw-font-semibold tw-text-lg tw-text-danger");
			builder.AddContent(156, L["Dialog.Failed"].Value);
			builder.CloseElement();
			builder.OpenElement(158, "span");
			builder.AddAttribute(159, "class", "tw-font-Poppins tw-font-semibold tw-text-md tw-text-secondary tw-text-center");
			builder.AddContent(160, ConfirmationDialogFailedMessage);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Both popups need a component and a position; they differ in flag and close handler.
		/// </summary>
		private void RenderComponentPopups(RenderTreeBuilder builder)
		{
			if (ShowProcessPopup && CurrentComponent != null && ComponentPosition != null)
			{
				builder.OpenComponent<SuperUi.Popup.Popup>(161);
				builder.AddComponentParameter(162, "OnClosePopup", EventCallback.Factory.Create(this, () => { ShowProcessPopup = false; }));
				builder.AddComponentParameter(163, "ChildContent", CurrentComponent);
				builder.AddComponentParameter(164, "Position", ComponentPosition);
				builder.CloseComponent();
			}
			if (ShowPopup && CurrentComponent != null && ComponentPosition != null)
			{
				builder.OpenComponent<SuperUi.Popup.Popup>(165);
				builder.AddComponentParameter(166, "OnClosePopup", EventCallback.Factory.Create(this, ClosePopUp));
				builder.AddComponentParameter(167, "ChildContent", CurrentComponent);
				builder.AddComponentParameter(168, "Position", ComponentPosition);
				builder.CloseComponent();
			}
		}

		/// <summary>
		/// Information dialogs, each gated by its own flag or stored event.
		/// </summary>
		private void RenderInformationDialogs(RenderTreeBuilder builder)
		{
			if (ShowExceptionDialog)
			{
				builder.OpenComponent<SuperUi.Dialog.SuperDialog>(169);
				builder.AddComponentParameter(170, "Width", "80%");
				builder.AddComponentParameter(171, "Height", "85%");
				builder.AddComponentParameter(172, "IsDialogShown", true);
				builder.AddComponentParameter(173, "OnCloseDialog", EventCallback.Factory.Create(this, () => { HandleShowExceptionDialog(null, true); }));
				builder.AddAttribute(174, "Header", (RenderFragment)(header =>
				{
					header.OpenElement(175, "p");
					header.AddAttribute(176, "class", "tw-text-xl tw-font-semibold tw-text-primary");
					header.AddContent(177, L["Dialog.Exception"].Value);
					header.CloseElement();
				}));
				builder.AddAttribute(178, "Body", (RenderFragment)(body =>
				{
					body.OpenElement(179, "div");
					body.AddAttribute(180, "class", "tw-h-full tw-w-full tw-overflow-y-auto");
					body.OpenElement(181, "div");
					body.AddAttribute(182, "class", "tw-flex tw-flex-col");
					// The exception object itself is added as content, so the dialog shows its
					// string form.
					body.AddContent(183, CurrentException);
					body.CloseElement();
					body.CloseElement();
				}));
				builder.CloseComponent();
			}
			if (DashboardSelectorVisiblity)
			{
				builder.OpenComponent<StudioComponents.Dashboard.DashboardSelectorDialog>(184);
				builder.AddComponentParameter(185, "Panel", CurrentPanel);
				builder.AddComponentParameter(186, "OnDialogClose", EventCallback.Factory.Create(this, () => { DashboardSelectorVisiblity = false; }));
				builder.CloseComponent();
			}
			if (ReadOnlyNotebookDialogParameters != null && ReadOnlyNotebookDialogParameters.Visible)
			{
				builder.OpenComponent<StudioPages.Notebook.NotebookDialog>(187);
				builder.AddComponentParameter(188, "OnCancel", EventCallback.Factory.Create(this, HandleOnCloseNotebookDialog));
				builder.AddComponentParameter(189, "NotebookDialogParameters", ReadOnlyNotebookDialogParameters);
				builder.CloseComponent();
			}
			if (CaseViewDialogVisible)
			{
				builder.OpenComponent<valdetor.BlockViews.CommonViews.CaseViewDialog>(190);
				builder.AddComponentParameter(191, "OnCaseViewDialogClose", EventCallback.Factory.Create(this, HandleCloseCaseViewDialog));
				builder.AddComponentParameter(192, "Investigation", CurrentInvestigation);
				builder.AddComponentParameter(193, "CaseId", CurrentCaseId);
				builder.AddComponentParameter(194, "IsFromShareLink", FromSharedLink);
				builder.CloseComponent();
			}
			if (ShowDataObjects != null)
			{
				// One data dialog per stored object; null entries and objects with Visible false
				// are skipped.
				foreach (ShowDataObject dialogObject in ShowDataObjects)
				{
					if (dialogObject == null || !dialogObject.Visible)
					{
						continue;
					}
					builder.OpenComponent<ShowDataDialogComponent>(195);
					builder.AddComponentParameter(196, "HeaderContent", dialogObject.HeaderContent);
					builder.AddComponentParameter(197, "Visible", dialogObject.Visible);
					builder.AddComponentParameter(198, "ShowActivities", dialogObject.ShowActivities);
					builder.AddComponentParameter(199, "ActiveCaseView", dialogObject.CaseView);
					builder.AddComponentParameter(200, "InvestigationId", dialogObject.InvestigationId);
					builder.AddComponentParameter(201, "DatasetId", dialogObject.DatasetId);
					builder.AddComponentParameter(202, "UserId", dialogObject.UserId);
					// The lambda captures this iteration's object, so each dialog removes only
					// itself on close.
					builder.AddComponentParameter(203, "OnCloseDialog", EventCallback.Factory.Create(this, () => { HandleCloseShowDataDialog(dialogObject); }));
					builder.CloseComponent();
				}
			}
			if (ShareLinkDialogVisible)
			{
				builder.OpenComponent<ShareLinkDialog>(204);
				builder.AddComponentParameter(205, "ShareLink", ShareLink);
				builder.AddComponentParameter(206, "ShareLinkVisible", ShareLinkDialogVisible);
				builder.AddComponentParameter(207, "Title", L["Action.Share"].Value);
				builder.AddComponentParameter(208, "CancelText", L["Action.Cancel"].Value);
				builder.AddComponentParameter(209, "CopyText", L["Action.Copy"].Value);
				builder.CloseComponent();
			}
			// OnClose uses the bool form, whose value HandleCloseVariantEditor does not take;
			// OnSaved carries the saved variant info.
			if (VariantEditorVisible)
			{
				builder.OpenComponent<StudioComponents.Variants.VariantEditor>(210);
				builder.AddComponentParameter(211, "VariantFullString", VariantFullString);
				builder.AddComponentParameter(212, "DatasetId", CurrentDatasetId.GetValueOrDefault());
				builder.AddComponentParameter(213, "OnClose", EventCallback.Factory.Create<bool>(this, HandleCloseVariantEditor));
				builder.AddComponentParameter(214, "OnSaved", EventCallback.Factory.Create<TblDatasetVariantInfo>(this, HandleVariantEditorSaved));
				builder.CloseComponent();
			}
			if (InactiveTimeoutDialogVisible)
			{
				builder.OpenComponent<StudioComponents.Timeout.InactiveTimeoutDialog>(215);
				builder.AddComponentParameter(216, "OnClose", EventCallback.Factory.Create(this, HandleCloseTimeoutDialog));
				builder.CloseComponent();
			}
		}

		/// <summary>
		/// Editors and warnings that read from stored events; each event is stored before its flag
		/// is raised, so the reads here have data.
		/// </summary>
		private void RenderInfoEditors(RenderTreeBuilder builder)
		{
			if (ActivityInfoEditorVisible)
			{
				builder.OpenComponent<StudioComponents.ActivityInfo.ActivityInfoEditor>(217);
				builder.AddComponentParameter(218, "Log", CurrentEditActivityInfoEvent.Log);
				builder.AddComponentParameter(219, "ActivityName", CurrentEditActivityInfoEvent.ActivityName);
				builder.AddComponentParameter(220, "DatasetId", CurrentEditActivityInfoEvent.DatasetId);
				// Close passes (null, false) with update false; save passes the editor's tuple
				// with update true.
				builder.AddComponentParameter(221, "OnClose", EventCallback.Factory.Create<bool>(this, () => CloseActivityInfoEditor((null, false))));
				builder.AddComponentParameter(222, "OnSave", EventCallback.Factory.Create<(SuperActivityInfo, bool)>(this, activityInfo => CloseActivityInfoEditor(activityInfo, true)));
				builder.CloseComponent();
			}
			if (ActivityInfoWizardVisible)
			{
				builder.OpenComponent<StudioComponents.ActivityInfo.ActivityInfoWizard>(223);
				builder.AddComponentParameter(224, "CaseView", CurrentCaseView);
				builder.AddComponentParameter(225, "OnSave", EventCallback.Factory.Create<bool>(this, changes => HandleOnActivityInfoWizardSaved(changes)));
				builder.AddComponentParameter(226, "OnClose", EventCallback.Factory.Create(this, HandleOnActivityInfoWizardClosed));
				builder.CloseComponent();
			}
			if (EdgeInfoEditorVisible)
			{
				builder.OpenComponent<StudioComponents.EdgeInfo.EdgeInfoEditor>(227);
				builder.AddComponentParameter(228, "Log", CurrentEditEdgeInfoEvent.Log);
				builder.AddComponentParameter(229, "FirstActivityName", CurrentEditEdgeInfoEvent.FirstActivityName);
				builder.AddComponentParameter(230, "LastActivityName", CurrentEditEdgeInfoEvent.LastActivityName);
				builder.AddComponentParameter(231, "DatasetId", CurrentEditEdgeInfoEvent.DatasetId);
				builder.AddComponentParameter(232, "OnClose", EventCallback.Factory.Create<bool>(this, CloseEdgeInfoEditor));
				builder.AddComponentParameter(233, "OnSave", EventCallback.Factory.Create<SuperEdgeInfo>(this, () => CloseEdgeInfoEditor(true)));
				builder.CloseComponent();
			}
			// The issues are copied to a list, or passed as null when none are stored.
			if (ConformanceIssuesDialog)
			{
				builder.OpenComponent<StudioComponents.Variants.VariantConformanceIssuesDialog>(234);
				builder.AddComponentParameter(235, "OnClose", EventCallback.Factory.Create<bool>(this, CloseConformanceIssueDialog));
				builder.AddComponentParameter(236, "ConformanceIssues", CurrentConformanceIssues?.ToList());
				builder.CloseComponent();
			}
			if (ShowWarningUnloadTenantDialog)
			{
				RenderUnloadTenantWarning(builder);
			}
		}

		/// <summary>
		/// Warning shown when a tenant cannot be unloaded; the connected-users link, the Close
		/// button and the dialog's own close all just reset the flag.
		/// </summary>
		private void RenderUnloadTenantWarning(RenderTreeBuilder builder)
		{
			builder.OpenComponent<SuperUi.Dialog.SuperDialog>(237);
			builder.AddComponentParameter(238, "IsDialogShown", ShowWarningUnloadTenantDialog);
			builder.AddComponentParameter(239, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowWarningUnloadTenantDialog = false; }));
			builder.AddAttribute(240, "Header", (RenderFragment)(header =>
			{
				header.OpenElement(241, "div");
				header.AddAttribute(242, "class", "tw-flex tw-space-x-2 tw-items-center tw-justify-center tw-p-3");
				header.AddMarkupContent(243, "<i class=\"fas fa-exclamation-triangle tw-text-yellow-300 tw-text-xl\"></i>");
				header.OpenElement(244, "p");
				header.AddAttribute(245, "class", "tw-text-2xl tw-font-semibold tw-text-secondary");
				header.AddContent(246, L["Dialog.Warning"].Value);
				header.CloseElement();
				header.CloseElement();
			}));
			builder.AddAttribute(247, "Body", (RenderFragment)(body =>
			{
				body.OpenElement(248, "div");
				body.AddAttribute(249, "class", "tw-w-full tw-h-full tw-p-3 tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-3");
				body.OpenElement(250, "div");
				body.AddContent(251, L["Dialog.UnableToUnloadTenant"].Value);
				body.CloseElement();
				body.OpenElement(253, "div");
				body.AddContent(254, L["Dialog.OtherUsersUsingTenant"].Value);
				body.CloseElement();
				body.OpenElement(256, "a");
				body.AddAttribute(257, "class", "tw-font-medium tw-font-Poppins tw-underline");
				body.AddAttribute(258, "href", "admin/connected-users");
				body.AddAttribute(259, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowWarningUnloadTenantDialog = false; }));
				body.AddContent(260, L["Nav.ViewConnectedUsers"].Value);
				body.CloseElement();
				body.CloseElement();
			}));
			builder.AddAttribute(261, "Footer", (RenderFragment)(footer =>
			{
				footer.OpenElement(262, "div");
				footer.AddAttribute(263, "class", "tw-flex tw-justify-center tw-items-center tw-space-x-3 tw-p-3");
				footer.OpenComponent<SuperUi.Button.SuperButton>(264);
				footer.AddComponentParameter(265, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowWarningUnloadTenantDialog = false; }));
				footer.AddComponentParameter(266, "CssClass", "tw-bg-danger tw-text-white tw-min-w-24 tw-py-2 tw-px-3 tw-rounded-lg tw-text-sm tw-flex tw-justify-center tw-items-center tw-border tw-border-danger");
				footer.AddAttribute(267, "ChildContent", (RenderFragment)(text => text.AddContent(268, L["Action.Close"].Value)));
				footer.CloseComponent();
				footer.CloseElement();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// One filter dialog per registered PublishId, followed by the other notebook-related
		/// dialogs and menus.
		/// </summary>
		private void RenderNotebookDialogs(RenderTreeBuilder builder)
		{
			if (SuperFilterNotebookEvents != null)
			{
				foreach (KeyValuePair<Guid, ShowSuperFilterNotebookDialogEvent> superFilterEvent in SuperFilterNotebookEvents)
				{
					builder.OpenComponent<StudioComponents.Filter.SuperFilterNotebookDialog>(269);
					builder.AddComponentParameter(270, "CaseView", superFilterEvent.Value?.CaseView);
					builder.AddComponentParameter(271, "FilterList", superFilterEvent.Value?.FilterList);
					// Closing discards the dialog without publishing filters; a filter change
					// publishes them and then closes it.
					builder.AddComponentParameter(272, "OnClose", EventCallback.Factory.Create(this, async () =>
					{
						await HandleCloseSuperFilterNotebook(superFilterEvent.Key);
					}));
					builder.AddComponentParameter(273, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, async x =>
					{
						await HandleFiltersUpdated(superFilterEvent.Value, x);
					}));
					builder.CloseComponent();
				}
			}
			if (ShowReportErrorDialog)
			{
				builder.OpenComponent<StudioComponents.Error.ReportErrorDialog>(274);
				builder.AddComponentParameter(275, "OnClose", EventCallback.Factory.Create(this, () => { ShowReportErrorDialog = false; }));
				builder.AddComponentParameter(276, "OnSubmit", EventCallback.Factory.Create(this, () => { ShowReportErrorDialog = false; }));
				builder.CloseComponent();
			}
			// Drawn only while both the flag and the stored event exist; closing clears only the
			// flag.
			if (AdhocNotebookVisible && AdhocNotebookEvent != null)
			{
				builder.OpenComponent<StudioPages.Notebook.AdHocNotebookDialog>(277);
				builder.AddComponentParameter(278, "Blocks", AdhocNotebookEvent.Blocks);
				builder.AddComponentParameter(279, "TargetNotebook", AdhocNotebookEvent.TargetNotebook);
				builder.AddComponentParameter(280, "OnClose", EventCallback.Factory.Create(this, () => { AdhocNotebookVisible = false; }));
				builder.AddComponentParameter(281, "DisplayOnly", AdhocNotebookEvent.DisplayOnly);
				builder.AddComponentParameter(282, "Title", AdhocNotebookEvent.NotebookTitle);
				builder.CloseComponent();
			}
			// One editor dialog per open request, each bound to its own event.
			if (EditorParameters != null)
			{
				foreach (OpenBlockEditorEvent openBlockEditorParameters in EditorParameters)
				{
					RenderBlockEditorDialog(builder, openBlockEditorParameters);
				}
			}
			if (DashboardPanelDescriptionDialogVisible)
			{
				RenderDashboardPanelDescription(builder);
			}
			if (ContextMenuVisible && OpenContextMenuArgs != null)
			{
				builder.OpenComponent<StudioComponents.ContextPopupMenu>(334);
				builder.AddComponentParameter(335, "EstimatedWidth", OpenContextMenuArgs.ElementWidth);
				builder.AddComponentParameter(336, "MouseArgs", OpenContextMenuArgs.MouseEvent);
				builder.AddAttribute(337, "ChildContent", (RenderFragment)(content => content.AddContent(338, OpenContextMenuArgs.Component)));
				builder.CloseComponent();
			}
			// Block type and target investigation come from the stored selector event.
			if (BlockSelectorVisible && BlockSelectorDialogEvent != null)
			{
				builder.OpenComponent<StudioPages.Notebook.NotebookBlockSelector>(339);
				builder.AddComponentParameter(340, "OnCloseDialog", EventCallback.Factory.Create(this, CloseBlockSelectorDialog));
				builder.AddComponentParameter(341, "OnBlockItemSelected", EventCallback.Factory.Create<(string, bool)>(this, HandleBlockSelection));
				builder.AddComponentParameter(342, "BlockType", BlockSelectorDialogEvent.BlockType);
				builder.AddComponentParameter(343, "CurrentInvestigation", BlockSelectorDialogEvent?.TargetInvestigation);
				builder.CloseComponent();
			}
			if (ActivityNoteDialogVisible)
			{
				builder.OpenComponent<StudioComponents.EventLog.AddLogNoteDialog>(344);
				builder.AddComponentParameter(345, "LogData", ActivityNoteEventData);
				builder.AddComponentParameter(346, "OnClose", EventCallback.Factory.Create(this, CloseMSTeamsDirectMessageDialog));
				builder.CloseComponent();
			}
			if (ValdetorAppSelectorVisible && CurrentAppSelectorArgs != null)
			{
				builder.OpenComponent<StudioPages.ValdetorApps.Components.AddEntityToValdetorAppDialog>(347);
				builder.AddComponentParameter(348, "EntityId", CurrentAppSelectorArgs.EntityId);
				builder.AddComponentParameter(349, "EntityTitle", CurrentAppSelectorArgs.EntityTitle);
				builder.AddComponentParameter(350, "EntityType", CurrentAppSelectorArgs.EntityType);
				builder.AddComponentParameter(351, "OnClose", EventCallback.Factory.Create(this, CloseValdetorAppSelector));
				builder.AddComponentParameter(352, "OnSubmit", EventCallback.Factory.Create(this, CloseValdetorAppSelector));
				builder.CloseComponent();
			}
			// Image export dialog; closing it also ends any hidden dashboard export.
			if (ExportImageDialogVisible)
			{
				builder.OpenComponent<StudioComponents.ExportComponentImageDialog>(353);
				builder.AddComponentParameter(354, "ElementId", ExportImageId);
				builder.AddComponentParameter(355, "ParentElementId", ExportImageParentId);
				builder.AddComponentParameter(356, "OnClose", EventCallback.Factory.Create(this, CloseExportImageDialog));
				builder.CloseComponent();
			}
		}

		/// <summary>
		/// Emits a block editor dialog for one request; add, update and cancel each close only this
		/// request's dialog. Example: SelectedBlockType 3 gets a 95% height, any other value an
		/// empty Height string.
		/// </summary>
		private void RenderBlockEditorDialog(RenderTreeBuilder builder, OpenBlockEditorEvent openBlockEditorParameters)
		{
			builder.OpenComponent<SuperUi.Dialog.SuperDialog>(283);
			builder.AddComponentParameter(284, "Width", "70%");
			builder.AddComponentParameter(285, "MaxHeight", "98vh");
			builder.AddComponentParameter(286, "Height", openBlockEditorParameters.SelectedBlockType == 3 ? "95%" : "");
			builder.AddComponentParameter(287, "IsDialogShown", true);
			builder.AddComponentParameter(288, "HideCloseButton", true);
			builder.AddComponentParameter(289, "OnCloseDialog", EventCallback.Factory.Create(this, async () =>
			{
				await CloseBlockEditor(openBlockEditorParameters);
			}));
			builder.AddAttribute(290, "Body", (RenderFragment)(body =>
			{
				body.OpenComponent<StudioComponents.ValdetorBlockEditorView>(291);
				body.AddComponentParameter(292, "OnAdd", EventCallback.Factory.Create<BaseBlock>(this, async block =>
				{
					await AddBlockToNotebook(openBlockEditorParameters, block);
				}));
				body.AddComponentParameter(293, "OnUpdate", EventCallback.Factory.Create<BaseBlock>(this, async block =>
				{
					await UpdateBlockToNotebook(openBlockEditorParameters, block);
				}));
				body.AddComponentParameter(294, "OnCancel", EventCallback.Factory.Create(this, async () =>
				{
					await CloseBlockEditor(openBlockEditorParameters);
				}));
				body.AddComponentParameter(295, "Notebook", openBlockEditorParameters.Notebook);
				body.AddComponentParameter(296, "ProjectId", ApplicationState.GetCurrentProjectId());
				body.AddComponentParameter(297, "CaseView", openBlockEditorParameters.CaseView);
				body.AddComponentParameter(298, "OperatorName", openBlockEditorParameters.SelectedMapperOperatorName);
				body.AddComponentParameter(299, "BlockToEdit", openBlockEditorParameters.Block);
				body.AddComponentParameter(300, "ParentBlock", openBlockEditorParameters.ParentBlock);
				body.AddComponentParameter(301, "ExternalView", openBlockEditorParameters.ExternalView);
				body.AddComponentParameter(302, "TenantId", ApplicationState.GetCurrentTenantId());
				// The current role's name is passed as the view access level.
				body.AddComponentParameter(303, "BlockViewAccess", ApplicationState.GetCurrentRole().GetRoleName());
				body.AddComponentParameter(304, "BlockEnvironment", ApplicationState.EnvironmentName);
				body.CloseComponent();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// The heading is the panel title, a space and a localized label; the body scrolls when the
		/// description is long.
		/// </summary>
		private void RenderDashboardPanelDescription(RenderTreeBuilder builder)
		{
			builder.OpenComponent<SuperUi.Dialog.SuperDialog>(305);
			builder.AddComponentParameter(306, "Width", "45%");
			builder.AddComponentParameter(307, "Height", "35%");
			builder.AddComponentParameter(308, "IsDialogShown", true);
			builder.AddComponentParameter(309, "HideCloseButton", true);
			builder.AddComponentParameter(310, "OnCloseDialog", EventCallback.Factory.Create(this, CloseDashboardPanelDescriptionDialog));
			builder.AddAttribute(311, "Header", (RenderFragment)(header =>
			{
				header.OpenElement(312, "div");
				header.AddAttribute(313, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
				header.AddContent(314, DashboardPanelDescriptionEvent?.Title);
				header.AddContent(315, " ");
				header.AddContent(316, L["Dialog.PanelDescription"].Value);
				header.CloseElement();
			}));
			builder.AddAttribute(317, "Body", (RenderFragment)(body =>
			{
				body.OpenElement(318, "div");
				body.AddAttribute(319, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-overflow-hidden");
				body.OpenElement(320, "div");
				body.AddAttribute(321, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-overflow-hidden tw-bg-background tw-rounded-lg tw-border");
				body.OpenElement(322, "div");
				body.AddAttribute(323, "class", "tw-w-full tw-h-full tw-overflow-y-auto tw-p-3");
				body.AddContent(324, DashboardPanelDescriptionEvent?.Description);
				body.CloseElement();
				body.CloseElement();
				body.CloseElement();
			}));
			builder.AddAttribute(325, "Footer", (RenderFragment)(footer =>
			{
				footer.OpenElement(326, "div");
				footer.AddAttribute(327, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
				footer.OpenComponent<SuperUi.Button.SuperButton>(328);
				footer.AddComponentParameter(329, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDashboardPanelDescriptionDialog));
				footer.AddComponentParameter(330, "ButtonStyle", SuperUi.Button.ButtonStyle.Outline);
				footer.AddComponentParameter(331, "ButtonClassColor", "danger");
				footer.AddAttribute(332, "ChildContent", (RenderFragment)(text => text.AddContent(333, L["Action.Close"].Value)));
				footer.CloseComponent();
				footer.CloseElement();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// The modal is always emitted and shown through IsVisible. Each value prefers the project
		/// status and then falls back: DetailItemCount uses GetDetailItemCount when the status is
		/// null or has no count, so with no status and base progress of 3 of 10 it shows 3 of 10.
		/// DetailPercent falls back to the base progress, then to -1; the other numbers fall back
		/// to 0.
		/// </summary>
		private void RenderLoadingModal(RenderTreeBuilder builder)
		{
			builder.OpenComponent<StudioComponents.LoadingModal>(357);
			builder.AddComponentParameter(358, "IsVisible", _isLoadingModalVisible);
			builder.AddComponentParameter(359, "StepNumber", _projectLoadStatus?.StepNumber ?? 0);
			builder.AddComponentParameter(360, "TotalSteps", _projectLoadStatus?.TotalSteps ?? 0);
			builder.AddComponentParameter(361, "CurrentOperation", _projectLoadStatus?.CurrentStep ?? "");
			builder.AddComponentParameter(362, "PercentComplete", _projectLoadStatus?.PercentComplete ?? 0);
			builder.AddComponentParameter(363, "DetailDescription", _projectLoadStatus?.DetailDescription ?? _baseKnowledgeProgress?.CurrentAction ?? "");
			builder.AddComponentParameter(364, "DetailItemCount", _projectLoadStatus?.DetailItemCount ?? GetDetailItemCount());
			builder.AddComponentParameter(365, "DetailPercent", _projectLoadStatus?.DetailPercent ?? _baseKnowledgeProgress?.PercentComplete ?? -1);
			builder.AddComponentParameter(366, "ElapsedSeconds", _elapsedSeconds);
			builder.CloseComponent();
		}
	}
}
