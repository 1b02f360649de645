/*
 * Lists the current project's recommendations, opens add, edit and delete dialogs for them, and
 * takes the user from a recommendation to its findings. On first render it loads every entity
 * link; SetRecommendationData then reloads the project's recommendations and groups those links by
 * recommendation id into RecommendationNavigationLinks. The findings handler and
 * CheckIfAnyNavigationLinks both read that map. A session-bus subscription taken at initialization
 * navigates to an analysis page when the explorer selection changes, and Dispose removes it.
 * Closing is reported to the parent through OnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.Super.Components.Dialog;
using valdetor.Actions;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using Microsoft.Extensions.Logging;
using valdetor.Studio.ApplicationState;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using valdetor.Studio.ApplicationThemeManager;
using Microsoft.AspNetCore.Components.Authorization;
using valdetor.Studio.Shared.Components.Dropdown;

namespace valdetor.Studio.Shared.Components.Recommendation
{
    [Layout(typeof(ValdetorLayout))]
    public partial class Recommendation : ComponentBase, IDisposable
    {
        /// <summary>
        /// Cascaded state that supplies the project id, the current project used for notebook
        /// lookups, and the tenant put into share links.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
        [Inject] public required NavigationManager Navigator { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required ILogger<Recommendation> Log { get; set; }
        [Inject] public required ActionLogScopedService ActionLogScoped { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter] public bool Shown { get; set; } = false;
        [Parameter] public EventCallback<bool> OnClose { get; set; }
        /// <summary>
        /// When true at first render, the add dialog opens as soon as loading finishes.
        /// </summary>
        [Parameter] public bool ShowAddRecommendation { get; set; } = false;
        /// <summary>
        /// Although it is a parameter, the dialog methods overwrite it: null for add, and the
        /// chosen row for edit or delete. DeleteRecommendation acts on whatever it holds.
        /// </summary>
        [Parameter] public TblRecommendation RecommendationContext { get; set; }
        [Parameter] public Guid NotebookId { get; set; }

        public bool ShowConfirmDeleteDialog { get; private set; } = false;
        public bool IsEditDialog { get; set; } = false;
        public bool ShowTaskDialog { get; set; } = false;
        public bool IsLoading { get; private set; } = false;
        List<TblRecommendation> RecommendationsList { get; set; }
        /// <summary>
        /// Holds the ids returned by Subscribe so Dispose can unsubscribe them. It is null until
        /// OnInitialized runs, which is why Dispose uses a null-conditional call.
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; }

        private Guid ProjectId { get; set; }

        // recommendation
        private bool ShowRecommendationDialog { get; set; } = false;
        private bool ShowDeleteRecommendationsDialog { get; set; } = false;
        public string ViewType { get; private set; }
        public SuperCaseView CurrentCaseView { get; private set; }
        public bool ShowDataDialog { get; set; } = false;
        public bool ShowNewAnalysisDialog { get; private set; } = false;
        public ValdetorInvestigation CurrentInvestigation { get; set; }
        public TblRecommendation CurrentRecommendation { get; set; }
        public List<TblUser> Users { get; private set; }
        public bool DataLoading { get; private set; } = false;
        public bool PrevHidden { get; private set; } = false;
        public TblUser SupportUser { get; private set; }
        public List<TblEntityLink> LinkedEntities { get; private set; }
        /// <summary>
        /// Keyed by RecommendationId. Each value lists the links whose SourceObjectId equals that
        /// id, and may be empty.
        /// </summary>
        public Dictionary<Guid, List<TblEntityLink>> RecommendationNavigationLinks { get; set; }

        protected override void OnInitialized()
        {
            IsLoading = true;
            // The project id is read once here, and every later reload uses this value.
            ProjectId = ApplicationState.GetCurrentProjectId();
            // Starts empty so the link checks have a map to read before the first render fills it.
            RecommendationNavigationLinks = new Dictionary<Guid, List<TblEntityLink>>();

            SubscriptionIds = new List<Guid>
            {
                SessionBus.Subscribe<UpdateExplorerSelectedEvent>(args => UpdateSelectedItem(args))
            };
        }

        private void UpdateSelectedItem(UpdateExplorerSelectedEvent args)
        {
            // An empty selection is ignored, so no navigation happens for Guid.Empty.
            if (args.Selected != Guid.Empty)
            {
                Navigator.NavigateTo($"analysis/{args.Selected}");
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Links are loaded only on first render. Later SetRecommendationData calls reuse
                // this list rather than querying links again.
                LinkedEntities = await DbService.Database.EntityLinks.GetAllLinkedEntitiesAsync();
                SetRecommendationData();

                if (ShowAddRecommendation)
                {
                    ViewType = "Add";
                    ShowRecommendationDialog = true;
                }

                IsLoading = false;
                // Yields once before asking for a render through InvokeAsync, so the cleared
                // loading flag and any opened dialog are shown.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private void SetRecommendationData()
        {
            RecommendationsList = DbService.Database.Recommendations.LoadRecommendations(ProjectId).ToList();
            // The map is rebuilt from scratch on every reload. Dictionary.Add throws
            // ArgumentException if the loaded list repeats a RecommendationId.
            RecommendationNavigationLinks = new Dictionary<Guid, List<TblEntityLink>>();
            if (LinkedEntities == null)
            {
                LinkedEntities = new List<TblEntityLink>();
            }
            foreach (var recommendation in RecommendationsList)
            {
                // Example: links with SourceObjectId A (two of them) and B (one), with
                // recommendations A and C loaded, give A → two links and C → an empty list. B is
                // dropped because no loaded recommendation has that id.
                RecommendationNavigationLinks.Add(recommendation.RecommendationId, LinkedEntities.Where(x => x.SourceObjectId == recommendation.RecommendationId).ToList());
            }
        }
        /// <summary>
        /// Runs after the recommendation dialog submits: it reloads the list and hides the dialog.
        /// It is async void, so callers cannot await it, and any failure inside the try is only
        /// reported through MessageService.
        /// </summary>
        private async void HandleOnSubmit()
        {
            try
            {
                SetRecommendationData();

                ShowRecommendationDialog = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        private void AddRecommendationDialog()
        {
            // Clearing the context makes the dialog start without an existing recommendation.
            RecommendationContext = null;
            ViewType = "Add";
            ShowRecommendationDialog = true;
            StateHasChanged();
        }

        private void EditRecommendationDialog(TblRecommendation recommendation)
        {
            RecommendationContext = recommendation;
            ViewType = "Edit";
            ShowRecommendationDialog = true;
            StateHasChanged();
        }

        /// <summary>
        /// Only opens the confirmation dialog; DeleteRecommendation does the removal once the user
        /// confirms.
        /// </summary>
        private void DeleteRecommendationDialog(TblRecommendation recommendation)
        {
            RecommendationContext = recommendation;
            ShowDeleteRecommendationsDialog = true;
            StateHasChanged();
        }

        private async Task DeleteRecommendation()
        {
            ActionLogItems actionItems = ActionLogScoped.StartLogAction("Delete", "DeleteRecommendation", "Recommendation");
            try
            {
                // Removes the record first, then its outgoing links by source id. If the link
                // deletion throws, the recommendation is already gone.
                DbService.Database.Recommendations.DeleteRecommendation(RecommendationContext);

                await DbService.Database.EntityLinks.DeleteAllLinkedEntitiesBySourceIdAsync(RecommendationContext.RecommendationId);

                ShowDeleteRecommendationsDialog = false;
                DataLoading = true;
                // LinkedEntities is not reloaded, but the deleted recommendation no longer comes
                // back from the reload, so its old links are no longer mapped.
                SetRecommendationData();
                DataLoading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception e)
            {
                // On failure the confirmation dialog stays open, because its flag is cleared only
                // after both deletes succeed.
                ActionLogScoped.OutcomeError(actionItems, e);
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Priorities above 3 are treated as scores. Values of 3 or less go through Enum.TryParse
        /// on the number's text, which accepts numeric strings, and High is returned only when that
        /// parse fails.
        /// </summary>
        private RecommendationLevel GetRecommendationLevel(int priority)
        {
            if (priority > 3)
                return GetRecommendationLevelFromScore(priority);
            if (Enum.TryParse(typeof(RecommendationLevel), priority.ToString(), out var value))
                return (RecommendationLevel)value;
            return RecommendationLevel.High;
        }

        /// <summary>
        /// Example: 75 → High, 60 → Medium, 41 → Medium, 40 → Low. Because the only caller passes
        /// values above 3, Low covers 4–40.
        /// </summary>
        private RecommendationLevel GetRecommendationLevelFromScore(int score)
        {
            return score switch
            {
                _ when score > 60 => RecommendationLevel.High,
                _ when score > 40 => RecommendationLevel.Medium,
                _ => RecommendationLevel.Low
            };
        }

        /// <summary>
        /// Tries three routes in order: a linked notebook, then a notebook id taken from
        /// FindingsUrl, then plain navigation to FindingsUrl. If there is no notebook link and
        /// FindingsUrl is empty, nothing happens and the dialog stays open.
        /// </summary>
        private async Task HandleOnShowFindingsClicked(TblRecommendation recommendation)
        {
            List<(EntityTypeEnum, Guid)> navigationPairs = new();
            if(RecommendationNavigationLinks == null)
            {
                RecommendationNavigationLinks = new Dictionary<Guid, List<TblEntityLink>>();
            }
            if (RecommendationNavigationLinks.TryGetValue(recommendation.RecommendationId, out var linkedEntities))
            {
                if (linkedEntities != null)
                {
                    foreach (var link in linkedEntities)
                    {
                        // Only links whose TargetEntityType text parses to Notebook are kept;
                        // every other link is skipped.
                        if (Enum.TryParse<EntityTypeEnum>(link.TargetEntityType, out var entityType) && entityType == EntityTypeEnum.Notebook)
                        {
                            navigationPairs.Add((entityType, link.TargetObjectId));
                        }
                    }

                    if (navigationPairs.Any())
                    {
                        // Only the first pair's notebook is opened, though every collected pair
                        // travels with the event as EntityLinks.
                        var notebook = ApplicationState.GetCurrentProject().FindNotebookById(navigationPairs.FirstOrDefault().Item2);
                        if (notebook != null)
                        {
                            SessionBus.Publish(new OpenReadOnlyNotebookDialogEvent() { Notebook = notebook, EntityLinks = navigationPairs, NavigateFromTitle = recommendation.Title });
                            // The dialog closes after publishing, and the return skips the URL
                            // fallbacks.
                            await HandleOnCloseDialog();
                            return;
                        }
                    }
                }
            }

            //if there is no link, just attempt to navigate to the finding url that is on the recommendation itself.
            if (!String.IsNullOrEmpty(recommendation.FindingsUrl))
            {
                // Relative or malformed URLs skip id extraction and fall through to plain
                // navigation.
                if (Uri.TryCreate(recommendation.FindingsUrl, UriKind.Absolute, out var uriResult))
                {
                    int indexOfNotebookPathSegment = uriResult.Segments.ToList().FindIndex(x => x.Contains("analysis"));
                    if (indexOfNotebookPathSegment > 0 && indexOfNotebookPathSegment < uriResult.Segments.Length - 1)
                    {
                        //next index is the notebook id, segments include '/' as a seperate segment after 'analysis', need to remove that
                        indexOfNotebookPathSegment++;
                        // Uri segments keep their trailing slash, so it is stripped before the
                        // Guid parse.
                        var notebookIdStringFinding = uriResult.Segments[indexOfNotebookPathSegment]?.Replace("/", "").Trim();

                        if (!String.IsNullOrEmpty(notebookIdStringFinding))
                        {
                            //check if the URL has the notebook in it, so we can jump straight to the notebooktable
                            if (Guid.TryParse(notebookIdStringFinding, out var notebookIdFromFinding))
                            {
                                var notebook = ApplicationState.GetCurrentProject().FindNotebookById(notebookIdFromFinding);
                                if (notebook != null)
                                {
                                    // EntityLinks here carries any pairs gathered above. The list
                                    // is empty when there were no notebook links, or non-empty
                                    // when their notebook lookup failed.
                                    SessionBus.Publish(new OpenReadOnlyNotebookDialogEvent() { Notebook = notebook, EntityLinks = navigationPairs, NavigateFromTitle = recommendation.Title });
                                    await HandleOnCloseDialog();
                                    return;
                                }
                            }
                        }
                    }
                }

                //if everything is null, then we just navigate to hte findings url without anythign else.
                Navigator.NavigateTo(recommendation.FindingsUrl);
                // Closes after navigating away, including when the URL yielded no usable notebook.
                await HandleOnCloseDialog();
            }
        }

        private async Task HandleOnCloseDialog()
        {
            // Shown is cleared locally before the parent is notified with false.
            Shown = false;
            await OnClose.InvokeAsync(false);
        }

        private void HandleOnShareClick()
        {
            // The action log entry names this method through reflection.
            ActionLogItems actionItems = ActionLogScoped.StartLogAction("Share", $"{MethodBase.GetCurrentMethod()}", "Recommendation");

            try
            {
                // The share link carries only the current tenant id; the page is chosen by
                // ValdetorEntityTypeName.
                var linkParameters = new Dictionary<string, string>
                {
                    { "tenantid", $"{ApplicationState.ApplicationStateContainer.CurrentTenant.TenantId}" }
                };

                SessionBus.Publish(new OpenShareLinkEvent()
                {
                    IsVisible = true,
                    LinkParameters = linkParameters,
                    ValdetorEntityTypeName = EPageRoutes.Recommendations.GetEnumName()
                });
            }
            catch (Exception e)
            {
                // Failures are logged, recorded against the action entry, and shown to the user as
                // a localized message rather than the raw exception.
                Log.LogError(e, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}", Array.Empty<object>());
                ActionLogScoped.OutcomeError(actionItems, e);
                MessageService.ShowError(L["Analysis.ShareLinkError"]);
            }
        }

        /// <summary>
        /// True when FindingsUrl is non-empty, or when the map holds a non-empty link list for this
        /// recommendation. Links of any target type count here.
        /// </summary>
        public bool CheckIfAnyNavigationLinks(TblRecommendation recommendation)
        {
            if (!String.IsNullOrEmpty(recommendation.FindingsUrl))
            {
                return true;
            }
            return RecommendationNavigationLinks != null && RecommendationNavigationLinks.ContainsKey(recommendation.RecommendationId) && RecommendationNavigationLinks.TryGetValue(
                recommendation.RecommendationId, out var links) && links.Any();
        }

        public void Dispose()
        {
            // Unsubscribes every id taken in OnInitialized.
            SubscriptionIds?.ForEach(x => SessionBus.Unsubscribe(x));
        }
    }
}
