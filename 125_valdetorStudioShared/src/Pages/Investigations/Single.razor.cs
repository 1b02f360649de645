/*
 * Routed page that resolves an investigation by id, shows an error panel if that fails, and
 * otherwise redirects to the investigation's first notebook. OnInitialized looks the investigation
 * up in the current project's in-memory list first. On a miss it loads the investigation from the
 * database and adds it to the project. Load failures and exceptions are recorded in LoadError,
 * which takes precedence in the rendered output. After the first render, a found investigation is
 * published to the sidebar through the session bus, and the user is navigated on to the notebook
 * with the lowest NotebookOrder.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using System.Collections.Generic;
using System.Linq;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Engine.Project;
using valdetor.SolutionIO;

namespace valdetor.Studio.Shared.Pages.Investigations
{
    [Authorize(Policy = "InvestigationManagePolicy")]
    [Layout(typeof(LeftSidebarLayout))]
    [Route("/investigations/{InvestigationId:guid}")]
    public class Single : ComponentBase
    {
        /// <summary>
        /// Raw SVG markup inserted with AddMarkupContent, so it is rendered as HTML rather than
        /// escaped text.
        /// </summary>
        private const string ErrorIconMarkup = "<div class=\"tw-flex-shrink-0\"><svg class=\"tw-h-5 tw-w-5 tw-text-red-400\" viewBox=\"0 0 20 20\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zM8.707 7.293a1 1 0 00-1.414 1.414L8.586 10l-1.293 1.293a1 1 0 101.414 1.414L10 11.414l1.293 1.293a1 1 0 001.414-1.414L11.414 10l1.293-1.293a1 1 0 00-1.414-1.414L10 8.586 8.707 7.293z\" clip-rule=\"evenodd\"></path></svg></div>";

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Parameter]
        public Guid InvestigationId { get; set; }

        [Inject] public required ISessionBus SessionBus { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }
        [Inject] public required NavigationManager Navigator { get; set; }
        [Inject] public required ILogger<Single> Logger { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        public ValdetorInvestigation CurrentInvestigation { get; set; }
        
        private bool IsInvestigationLoading { get; set; }
        private string LoadError { get; set; }

        /// <summary>
        /// Runs once per component instance, so only the InvestigationId present at first
        /// initialization is resolved.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                CurrentInvestigation = ApplicationState.ApplicationStateContainer.CurrentProject.FindInvestigationById(InvestigationId);
                
                // If not found in the in-memory cache, try loading from the database
                if (CurrentInvestigation == null)
                {
                    var projectId = ApplicationState.GetCurrentProjectId();
                    var project = ApplicationState.GetCurrentProject();
                    // The database fallback uses InvestigationIO scoped to the current project id
                    // and passes no log.
                    var investigationIO = new InvestigationIO(projectId, DbService.Database);
                    CurrentInvestigation = investigationIO.LoadInvestigation(projectId, InvestigationId, (SuperLog)null);
                    
                    if (CurrentInvestigation != null)
                    {
                        // Adds the loaded investigation to the project returned by
                        // GetCurrentProject, so later lookups on that project can find it without
                        // another database load.
                        project.AddInvestigation(CurrentInvestigation);
                    }
                }
                
                if (CurrentInvestigation == null)
                {
                    // Not-found sets LoadError instead of throwing, so the error panel is shown;
                    // the log call uses a structured template with the id as a named property.
                    LoadError = $"Investigation not found: {InvestigationId}";
                    Logger.LogWarning("Investigation not found: {InvestigationId}", InvestigationId);
                }
            }
            catch (Exception ex)
            {
                // Any exception during lookup or loading is caught here and its message is shown
                // in the error panel.
                LoadError = $"Failed to load investigation: {ex.Message}";
                Logger.LogError(ex, "Error loading investigation {InvestigationId}", InvestigationId);
            }
            
            // The flag is true only when an investigation was found; on any failure it stays false
            // and LoadError drives the output.
            IsInvestigationLoading = CurrentInvestigation != null;
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // A failed load skips the sidebar update and the redirect entirely.
            if (firstRender && CurrentInvestigation != null )
            {
                SetSidebarContent();
                // The null-conditional call with == true treats a null notebook list the same as
                // an empty one.
                if (CurrentInvestigation.NotebookList?.Any() == true)
                {
                    // Notebook orders of 3, 1 and 2 pick the notebook with order 1.
                    var displayNotebook = CurrentInvestigation.NotebookList
                        .OrderBy(n => n.NotebookOrder)
                        .FirstOrDefault();
                    
                    if (displayNotebook != null)
                    {
                        // The relative URI is resolved against the app's base URI, and passing
                        // false keeps this a client-side navigation without a full page reload.
                        Navigator.NavigateTo($"analysis/{displayNotebook.NotebookId}", false);
                    }
                }
                // If there are no notebooks, no navigation happens, and after this rerender the
                // page shows nothing because there is neither an error nor a loading state.
                IsInvestigationLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Publishes an event on the session bus naming InvestigationExplorer as the sidebar
        /// component and passing CurrentInvestigation as its parameter, keyed by the parameter's
        /// property name.
        /// </summary>
        private void SetSidebarContent()
        {
            var updateSidebarEvent = new UpdateSidebarEvent
            {
                ComponentType = typeof(valdetor.Studio.Shared.Components.InvestigationExplorer)
            };
            updateSidebarEvent.ComponentParameters = new Dictionary<string, object>
            {
                { nameof(valdetor.Studio.Shared.Components.InvestigationExplorer.CurrentInvestigation), CurrentInvestigation }
            };

            SessionBus.Publish(updateSidebarEvent);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The error panel is checked first, so it wins over the loading message whenever
            // LoadError is set.
            if (!string.IsNullOrEmpty(LoadError))
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-p-6");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-bg-red-50 tw-border tw-border-red-200 tw-rounded-lg tw-p-4");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "tw-flex tw-items-start");
                builder.AddMarkupContent(6, ErrorIconMarkup);
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-ml-3");

                builder.OpenElement(9, "h3");
                builder.AddAttribute(10, "class", "tw-text-sm tw-font-medium tw-text-red-800");
                builder.AddContent(11, L["Investigation.UnableToLoad"].Value);
                builder.CloseElement();

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "tw-mt-2 tw-text-sm tw-text-red-700");
                builder.OpenElement(15, "p");
                builder.AddContent(16, LoadError);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "tw-mt-4");
                builder.OpenElement(20, "a");
                // Links back to the investigations list route.
                builder.AddAttribute(21, "href", "/investigations");
                builder.AddAttribute(22, "class", "tw-text-sm tw-font-medium tw-text-red-800 hover:tw-text-red-600");
                builder.AddContent(23, L["Investigation.ReturnToList"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // Shown between initialization and the first OnAfterRender; once the flag is cleared,
            // nothing is rendered.
            if (IsInvestigationLoading)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-p-6 tw-text-center");
                builder.OpenElement(26, "p");
                builder.AddAttribute(27, "class", "tw-text-gray-500");
                builder.AddContent(28, L["Investigation.LoadingInvestigation"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
