/*
 * Shows recommendations on a dashboard panel in one of two layouts, chosen by panel size: a
 * compact tile with the latest recommendation date and a count, or a scrollable list of
 * recommendation cards. Update drives each load. It copies the panel's ExtraOptions into Data,
 * maps them onto RecommendationOptions through a JSON round trip, then fetches the latest
 * recommendation date and that date's recommendations for the project, narrowed to the current
 * notebook when one is set. The lists, count and navigation-link map are shared fields that
 * BuildRenderTree reads on every render, so they only hold meaningful values once Update has run.
 * Clicking the tile or the list header publishes an event to open the recommendations view, and
 * cards with linked entities get a Show Findings button.
 */
using System.Globalization;
using System.Text.Json;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Shared.Events;
using valdetor.Shared.Extensions;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository.Implementation;

namespace valdetor.Studio.Dashboard.Panels.Recommendation
{
	/// <summary>
	/// Builds its markup by hand in BuildRenderTree instead of through Razor markup. Each render
	/// method uses its own block of constant sequence numbers: 0–4 for the error, 10–25 for the
	/// summary, 30–44 for the list and 50–86 for a card.
	/// </summary>
	public class RecommendationDashboardComponent : DashboardPanelComponentBase
	{

		#region variables
		/// <summary>
		/// Holds the panel's raw settings, taken from DashboardPanel.ExtraOptions on each Update.
		/// When it is null, LoadComponentParameters yields null Options, LoadData skips loading,
		/// and BuildRenderTree shows the "Data N/A" warning.
		/// </summary>
		public Dictionary<string, object>? Data { get; set; }

		/// <summary>
		/// Options for this panel. Parsed from the data json object in the tbldashboardpanel table.
		/// </summary>
		public RecommendationOptions? Options { get; set; }

		/// <summary>
		/// Set to true if Error Occurs While loading the panel
		/// </summary>
		public bool ErrorState { get; set; } = false;

		/// <summary>
		/// Error message if any
		/// </summary>
		public string? ErrorMessage { get; private set; }

		/// <summary>
		/// if Page is loaded or not.
		/// </summary>
		public bool IsReady { get; private set; } = false;

		/// <summary>
		/// Property to handle refreshing
		/// </summary>
		public bool Refresh { get; private set; } = false;

        /// <summary>
        /// Dictionary of recommendation navigation links.
        /// </summary>
        public Dictionary<Guid, List<TblEntityLink>>? RecommendationNavigationLinks { get; private set; }

        /// <summary>
        /// List of recommendations.
        /// </summary>
        public List<TblRecommendation>? Recommendations { get; private set; }

        /// <summary>
        /// List of filtered recommendations.
        /// </summary>
        public List<TblRecommendation>? FilteredRecommendations { get; private set; }

        /// <summary>
        /// Latest date of the recommendations.
        /// </summary>
        public DateOnly? LatestDate { get; private set; }

        /// <summary>
        /// List of linked entities.
        /// </summary>
        public List<TblEntityLink>? LinkedEntities { get; private set; }

        /// <summary>
        /// Count of recommendations.
        /// </summary>
        private int RecommendationCount { get; set; }

		#endregion variables

		#region onInit

		protected override void OnInitialized()
		{
			base.OnInitialized(); // Call the base class's OnInitialized method to ensure proper initialization
		}

		protected override async Task OnInitializedAsync()
		{
			// Any exception thrown while loading is caught here and turned into ErrorState plus
			// the exception message. The panel then renders the error component, and the exception
			// does not escape from initialization.
			try
			{
                await Update();        
				base.OnInitialized();
			}
			catch (Exception e)
			{
				ErrorState = true;
				ErrorMessage = e.Message;
                MessageService.LogError("Unable to load panel.", e);
            }
		}

		/// <summary>
		/// The steps depend on each other in order: LoadComponentParameters reads Data, and
		/// LoadData needs both Data and Options. Reordering them would make LoadData run against
		/// stale or null options.
		/// </summary>
		private async Task Update()
		{
			Data = DashboardPanel?.ExtraOptions;
			LoadComponentParameters();
			await LoadData();
			SetColors();
		}

		#endregion onInit

		#region functions

		/// <summary>
		/// Handles the click event to navigate to the recommendations page.
		/// </summary>
		private void NavigateToRecommendations()
		{
            // Without a notebook the published event carries Guid.Empty. Otherwise it carries the
            // current notebook's id.
            Guid notebookId = Guid.Empty;
            if (Notebook != null) {
                notebookId = Notebook.NotebookId;
            }
            SessionBus.Publish(new OpenRecommendationEvent()
            {
                NotebookId = notebookId
            });
        }

        /// <summary>
        /// Loads and processes data asynchronously for recommendations, including filtering, sorting, 
        /// and preparing the list of recommendations and associated navigation links. Handles validation 
        /// and error state during processing and returns a task representing the asynchronous operation.
        /// </summary>
        /// <returns>A task representing the asynchronous data-loading operation.</returns>
        private async Task LoadData()
        {
            // Returns before any list is touched, so the lists keep the values from an earlier
            // load, which are null on the first load. BuildRenderTree checks Data and Options
            // itself before ErrorState, so these cases render as "Data N/A" or "Options N/A"
            // rather than this message.
            if (Data == null || Options == null)
            {
                ErrorMessage = "N/A";
                ErrorState = true;
                return;
            }

            // Initialize the navigation links dictionary
            RecommendationNavigationLinks = new Dictionary<Guid, List<TblEntityLink>>();

            // Retrieve all linked entities
            if (DbService?.Database?.EntityLinks != null)
            {
                // Every entity link is loaded, not just those belonging to this panel's
                // recommendations. The loop further down picks out each recommendation's links.
                // When the repository is missing, an empty list keeps that loop working.
                LinkedEntities = await DbService.Database.EntityLinks.GetAllLinkedEntitiesAsync();
            }
            else
            {
                LinkedEntities = new List<TblEntityLink>();
            }

            // Initialize the recommendations lists
            Recommendations = new List<TblRecommendation>();
            FilteredRecommendations = new List<TblRecommendation>();
            // Lists and count are reset before the date lookup. When no latest date exists, the
            // panel therefore shows an empty list and a count of 0 instead of data left over from
            // an earlier load.
            RecommendationCount = 0;

            // Retrieve the latest recommendation date
            if (Notebook == null)
            {
                // The date lookup is scoped to the project, and also to the notebook when one is
                // set. A null result, whether from the method or from a missing repository along
                // the ?. chain, skips loading so the lists stay empty.
                LatestDate = DbService?.Database?.Recommendations?.GetLatestRecommendationDate(Options.ProjectId);
            }
            else
            {
                LatestDate = DbService?.Database?.Recommendations?.GetLatestRecommendationDate(Options.ProjectId, Notebook.NotebookId);
            }

            if (LatestDate != null)
            {
                // Load recommendations from the database
                if (Notebook != null)
                {
                    // Only recommendations from the latest date are requested. The DateOnly is
                    // passed as a DateTime at midnight via TimeOnly.MinValue.
                    var notebookRecommendations = DbService?.Database?.Recommendations?.LoadRecommendations(Options.ProjectId, Notebook.NotebookId, LatestDate.Value.ToDateTime(TimeOnly.MinValue));
                    // A null result here keeps the empty list created above. The project-only
                    // branch below can instead set Recommendations to null through ?.ToList(). A
                    // null list skips the processing block, and RenderSummary then leaves out the
                    // count line.
                    if (notebookRecommendations != null)
                    {
                        Recommendations = notebookRecommendations.ToList();
                    }
                }
                else
                {
                    Recommendations = DbService?.Database?.Recommendations?.LoadRecommendations(Options.ProjectId, LatestDate.Value.ToDateTime(TimeOnly.MinValue))?.ToList();
                }
            }

            // Process recommendations if they exist
            if (Recommendations != null)
            {
                // The count covers every loaded recommendation. FilteredRecommendations is a
                // sorted copy of the same items, not a subset.
                RecommendationCount = Recommendations.Count;

                // Order recommendations based on sorting preference
                if (Options.SortAscending)
                {
                    // OrderBy and OrderByDescending are stable, so recommendations with equal
                    // RecommendationDate keep the order the repository returned. Example: with
                    // SortAscending false, the newest items come first and ties stay in repository
                    // order.
                    FilteredRecommendations = Recommendations.OrderBy(x => x.RecommendationDate).ToList();
                }
                else
                {
                    FilteredRecommendations = Recommendations.OrderByDescending(x => x.RecommendationDate).ToList();
                }

                //Count
                RecommendationCount = Recommendations.Count();

                // Build the navigation links dictionary
                RecommendationNavigationLinks.Clear();
                if (FilteredRecommendations != null && LinkedEntities != null)
                {
                    foreach (var recommendation in FilteredRecommendations)
                    {
                        // Every recommendation gets an entry, possibly an empty list, found by
                        // scanning all links for a matching SourceObjectId. With n recommendations
                        // and m links this makes n times m comparisons. Dictionary.Add requires
                        // each RecommendationId to appear once; a repeated id throws
                        // ArgumentException.
                        RecommendationNavigationLinks.Add(recommendation.RecommendationId,
                            LinkedEntities.Where(x => x.SourceObjectId == recommendation.RecommendationId).ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Lifecycle method called after the component has finished rendering. 
        /// Updates the `IsReady` flag upon the first render and triggers a state change notification.
        /// </summary>
        /// <param name="firstRender">Indicates whether this is the first render of the component.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				// IsReady is set only once, after the first render. The StateHasChanged that
				// follows, run through InvokeAsync on the renderer's dispatcher, queues one more
				// render that sees IsReady as true.
				IsReady = true;
				await InvokeAsync(StateHasChanged);

			}
		}

		/// <summary>
		/// Method to update the panel.
		/// </summary>
		public override async Task UpdatePanel()
		{
			// Reruns the same load as initialization but without the try/catch in
			// OnInitializedAsync. Exceptions therefore reach the caller, except those that
			// LoadComponentParameters catches itself.
			await Update();
		}

		/// <summary>
		/// Loads the required components individually from the database fetched Json.
		/// </summary>
		public override void LoadComponentParameters()
		{
			try
			{
				// Serialising the dictionary and deserialising it maps loosely typed ExtraOptions
				// values onto typed RecommendationOptions properties. Example: a "SortAscending"
				// key holding true becomes Options.SortAscending = true. System.Text.Json matches
				// property names case-sensitively by default, so keys must match exactly. A null
				// Data serialises to "null", which deserialises to null Options.
				Options = JsonSerializer.Deserialize<RecommendationOptions>(JsonSerializer.Serialize(Data));
			}
			catch (Exception e)
			{
				// A failed parse leaves Options at its previous value, which is null on the first
				// load. It records the serializer's message and puts the panel into the error
				// state.
				ErrorMessage = e.Message;
				ErrorState = true;
			}
		}

		/// <summary>
		/// Refreshes the panel.
		/// </summary>
		public override async Task RefreshPanel()
		{
			// While Refresh is true, BuildRenderTree emits no markup. The method sets the flag,
			// yields for a millisecond, requests a render, clears the flag and requests a second
			// render so the panel content is drawn again.
			Refresh = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			Refresh = false;
			await InvokeAsync(StateHasChanged);
		}

        /// <summary>
        /// Gets the CSS style corresponding to a stat priority.
        /// </summary>
        /// <param name="priority">The priority level of the stat.</param>
        /// <returns>The CSS class string representing the style for the priority level.</returns>
        private string GetStatPriorityStyle(int priority)
		{
			// Priorities 1, 2 and 3 each get their own background class. Every other value,
			// including 0, negatives and scores above 3, gets the alternate container background.
			return priority switch
			{
				1 => "tw-bg-danger", // Critical: Red
				2 => "tw-bg-yellow-500", // Warning: Orange
				3 => "tw-bg-blue-500", // Informational: Blue
				_ => "tw-bg-containerwrapper-alternate", // Default: Gray or any default style
			};
		}

        /// <summary>
        /// Gets the RecommendationLevel based on priority value.
        /// </summary>
        /// <param name="priority">The priority value from the recommendation.</param>
        /// <returns>The RecommendationLevel enum value.</returns>
        private RecommendationLevel GetRecommendationLevel(int priority)
        {
            // Values above 3 are treated as a score out of 100: for example 75 gives High, 50
            // gives Medium and 20 gives Low. Values of 3 or less, including 0 and negatives, are
            // turned into a numeric string. Enum.TryParse accepts a numeric string as the enum's
            // underlying value.
            if (priority > 3)
            {
                return GetRecommendationLevelFromScore(priority);
            }

            if (Enum.TryParse<RecommendationLevel>(priority.ToString(), out var level))
            {
                return level;
            }

            return RecommendationLevel.High; // Default fallback
        }

        /// <summary>
        /// Converts recommendation score to RecommendationLevel enum value.
        /// </summary>
        /// <param name="score">The score from the recommendation (0-100).</param>
        /// <returns>The RecommendationLevel enum value.</returns>
        private RecommendationLevel GetRecommendationLevelFromScore(int score)
        {
            // Bands are tested from the top: above 60 is High, 41 to 60 is Medium, and everything
            // else is Low. Scores above 100 also give High. GetRecommendationLevel only calls this
            // for values above 3, so the Low band effectively starts at 4.
            return score switch
            {
                > 60 => RecommendationLevel.High,    // Score 61-100
                > 40 => RecommendationLevel.Medium,  // Score 41-60
                _ => RecommendationLevel.Low         // Score 0-40
            };
        }

        /// <summary>
        /// Collects the findings linked to a recommendation.
        /// </summary>
        /// <param name="recommendation"></param>
        private void HandleOnShowFindingsClicked(TblRecommendation recommendation)
        {
            List<(EntityTypeEnum, Guid)> navigateInfo = new();

            // Before LoadData has built the navigation map, a click returns without doing
            // anything.
            if (RecommendationNavigationLinks == null) return;

            // Get the related entity links for the clicked recommendation
            if (RecommendationNavigationLinks.TryGetValue(recommendation.RecommendationId, out var entityLinks))
            {
                if (entityLinks != null)
                {
                    foreach (TblEntityLink link in entityLinks)
                    {
                        // Only links whose TargetEntityType parses to EntityTypeEnum.Finding are
                        // gathered. A type string that fails to parse, or that names another
                        // entity type, is skipped. The generic Enum.TryParse overload used here is
                        // case-sensitive and also accepts numeric strings.
                        if (Enum.TryParse(link.TargetEntityType, out EntityTypeEnum entityType) &&
                            entityType == EntityTypeEnum.Finding)
                        {
                            navigateInfo.Add((entityType, link.TargetObjectId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if the recommendation has any navigation links.
        /// </summary>
        /// <param name="recommendation"></param>
        /// <returns></returns>
        public bool CheckIfAnyNavigationLinks(TblRecommendation recommendation)
        {
            // Returns true only when the map exists, holds an entry for this recommendation, and
            // that entry is non-empty. LoadData adds an entry for every loaded recommendation, so
            // in practice the emptiness test decides. A recommendation with zero matching links
            // gets no Show Findings button.
            return RecommendationNavigationLinks?.ContainsKey(recommendation.RecommendationId) == true && RecommendationNavigationLinks.TryGetValue(recommendation.RecommendationId, out var entityLinks) && entityLinks.Any();
        }

        /// <summary>
        /// Determines whether the list of recommendations is visible based on the panel's size.
        /// </summary>
        /// <returns>True if the panel size exceeds defined dimensions; otherwise, false.</returns>
        private bool IsListVisible()
        {
            // Both bounds are strict. A 5 by 4 panel shows the list. A 4 by 6 or 5 by 3 panel
            // shows the summary, and so does a missing DashboardPanel.
            if (DashboardPanel != null && 
                DashboardPanel.SizeX > 4 && 
                DashboardPanel.SizeY > 3)
            {
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Formats a given DateTime value into a string representation based on the current tenant's culture settings.
        /// </summary>
        /// <param name="dateTime">The DateTime value to format.</param>
        /// <returns>A string representation of the DateTime value formatted according to the tenant's culture.</returns>
        private string FormatDate(DateTime dateTime)
        {
            // Without a tenant id, formatting falls back to en-US. The "d" standard format
            // produces the culture's short date pattern, for example M/d/yyyy under en-US.
            // CultureInfo.GetCultureInfo throws CultureNotFoundException when the tenant's code is
            // not a known culture name.
            CultureInfo cultureInfo = CultureInfo.GetCultureInfo(TenantId.HasValue ? GetFormatHelper.GetTenantDateTimeFormatCode(TenantId.Value) : "en-US");
            return dateTime.ToString("d", cultureInfo);
        }

        #endregion functions

        #region rendering

        /// <summary>
        /// Renders the panel: an error, the compact summary or the full list, depending on state and size.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Checks run in a fixed order: missing Data, missing Options, recorded error, then
            // refresh. A panel with no Data therefore shows the "Data N/A" warning even when
            // ErrorState also holds a message.
            if (Data == null)
            {
                RenderError(builder, "Data N/A", true);
                return;
            }

            if (Options == null)
            {
                RenderError(builder, "Options N/A", true);
                return;
            }

            if (ErrorState)
            {
                RenderError(builder, "Panel:" + ErrorMessage, null);
                return;
            }

            // During RefreshPanel this render emits nothing, which clears the panel's content
            // until the next render.
            if (Refresh)
            {
                return;
            }

            // Layout is chosen by panel size alone. An empty or missing recommendation list still
            // renders the chosen layout, just with no cards or a zero count.
            if (!IsListVisible())
            {
                RenderSummary(builder);
            }
            else
            {
                RenderList(builder);
            }
        }

        /// <summary>
        /// Renders the general error component with the given message.
        /// </summary>
        private void RenderError(RenderTreeBuilder builder, string message, bool? isWarning)
        {
            // Each sequence number is a constant tied to its call site, as Blazor's diffing
            // expects. When isWarning is null the IsWarning parameter is left out, so the error
            // component keeps its own default instead of receiving false.
            builder.OpenComponent<GeneralErrorComponent>(0);
            builder.AddComponentParameter(1, "CssClass", DefaultCSS);
            builder.AddComponentParameter(2, "Style", StyleText);
            if (isWarning.HasValue)
            {
                builder.AddComponentParameter(3, "IsWarning", isWarning.Value);
            }
            builder.AddComponentParameter(4, "AdditionalMessage", message);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the compact tile with the latest date and the number of recommendations.
        /// </summary>
        private void RenderSummary(RenderTreeBuilder builder)
        {
            // The outer div carries the panel instance id, DefaultCSS and StyleText, which makes
            // the whole tile the sized and styled element.
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "id", PanelInstanceId);
            builder.AddAttribute(12, "class", "tw-group tw-p-4 tw-bg-background tw-flex tw-flex-col tw-justify-center tw-items-center tw-cursor-pointer tw-w-full tw-h-full tw-space-y-2 tw-mb-2 " + DefaultCSS);
            builder.AddAttribute(13, "style", StyleText);
            // The whole tile is the click target. Creating the callback with this as the receiver
            // makes Blazor re-render this component after NavigateToRecommendations runs.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToRecommendations));

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-items-center tw-space-x-3 tw-text-3xl  group-hover:tw-text-primary/75");
            builder.AddMarkupContent(17, "<div class=\"tw-flex tw-flex-col tw-items-center tw-justify-between \"><svg class=\"object-contain tw-h-6\" width=\"25\" height=\"25\" viewBox=\"0 0 25 25\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><g clip-path=\"url(#clip0)\"><path d=\"M3.95508 4.63867C3.95508 4.75259 3.95928 4.86646 3.96772 4.98003C1.72661 5.30605 0 7.24028 0 9.57031C0 10.6442 0.373584 11.6779 1.04355 12.5C0.373584 13.3221 0 14.3558 0 15.4297C0 17.7597 1.72661 19.6939 3.96772 20.02C3.95928 20.1335 3.95508 20.2474 3.95508 20.3613C3.95508 22.9191 6.03599 25 8.59375 25C9.82036 25 10.9372 24.5214 11.7676 23.7412V1.25884C10.9372 0.478613 9.82036 0 8.59375 0C6.03599 0 3.95508 2.08091 3.95508 4.63867Z\" fill=\"currentColor\"></path>\r\n                                    <path d=\"M16.8945 8.34961C17.299 8.34961 17.627 8.02169 17.627 7.61719C17.627 7.21268 17.299 6.88477 16.8945 6.88477C16.49 6.88477 16.1621 7.21268 16.1621 7.61719C16.1621 8.02169 16.49 8.34961 16.8945 8.34961Z\" fill=\"currentColor\"></path>\r\n                                    <path d=\"M25 9.57031C25 7.24028 23.2734 5.30605 21.0323 4.98003C21.0407 4.86646 21.0449 4.75259 21.0449 4.63867C21.0449 2.08091 18.964 0 16.4062 0C15.1796 0 14.0628 0.478613 13.2324 1.25884V6.88477H14.8232C15.1256 6.03228 15.9397 5.41992 16.8945 5.41992C18.1061 5.41992 19.0918 6.40562 19.0918 7.61719C19.0918 8.82876 18.1061 9.81445 16.8945 9.81445C15.9397 9.81445 15.1256 9.2021 14.8232 8.34961H13.2324V11.7676H16.7764C17.0787 10.9151 17.8928 10.3027 18.8477 10.3027C20.0592 10.3027 21.0449 11.2884 21.0449 12.5C21.0449 13.7116 20.0592 14.6973 18.8477 14.6973C17.8928 14.6973 17.0787 14.0849 16.7764 13.2324H13.2324V16.6504H14.8232C15.1256 15.7979 15.9397 15.1855 16.8945 15.1855C18.1061 15.1855 19.0918 16.1712 19.0918 17.3828C19.0918 18.5944 18.1061 19.5801 16.8945 19.5801C15.9397 19.5801 15.1256 18.9677 14.8232 18.1152H13.2324V23.7412C14.0628 24.5214 15.1796 25 16.4062 25C18.964 25 21.0449 22.9191 21.0449 20.3613C21.0449 20.2474 21.0407 20.1335 21.0323 20.02C23.2734 19.6939 25 17.7597 25 15.4297C25 14.3558 24.6264 13.3221 23.9564 12.5C24.6264 11.6779 25 10.6442 25 9.57031Z\" fill=\"currentColor\"></path>\r\n                                    <path d=\"M16.8945 18.1152C17.299 18.1152 17.627 17.7873 17.627 17.3828C17.627 16.9783 17.299 16.6504 16.8945 16.6504C16.49 16.6504 16.1621 16.9783 16.1621 17.3828C16.1621 17.7873 16.49 18.1152 16.8945 18.1152Z\" fill=\"currentColor\"></path>\r\n                                    <path d=\"M18.8477 13.2324C19.2522 13.2324 19.5801 12.9045 19.5801 12.5C19.5801 12.0955 19.2522 11.7676 18.8477 11.7676C18.4432 11.7676 18.1152 12.0955 18.1152 12.5C18.1152 12.9045 18.4432 13.2324 18.8477 13.2324Z\" fill=\"currentColor\"></path></g>\r\n                                <defs><clipPath id=\"clip0\"><rect width=\"25\" height=\"25\" fill=\"white\"></rect></clipPath></defs></svg></div>\r\n                        ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-font-semibold tw-text-2xl");
            // When there is no latest date, GetValueOrDefault returns the minimum DateOnly value.
            // The tile then shows that value formatted instead of blank text.
            builder.AddContent(20, FormatDate(LatestDate.GetValueOrDefault().ToDateTime(TimeOnly.MinValue)));
            builder.CloseElement();
            builder.AddMarkupContent(21, "<div class=\"tw-cursor-pointer tw-transform tw-flex tw-justify-center tw-items-center\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-h-6 tw-w-6\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 5l7 7-7 7\"></path></svg></div>");
            builder.CloseElement();

            // Recommendations is null before any successful load, or after a project-only load
            // that returned nothing; in both cases the count line is omitted. An empty list still
            // shows "0 Active Recommendations".
            if (Recommendations != null)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "tw-text-sm tw-font-Roboto tw-text-bodytext tw-font-base");
                builder.AddContent(24, RecommendationCount);
                builder.AddContent(25, " Active Recommendations");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Renders the full panel with a header and the list of recommendations.
        /// </summary>
        private void RenderList(RenderTreeBuilder builder)
        {
            // The header reuses the summary's icon, formatted latest date and click behaviour,
            // with a rotated chevron. Below it, a scrolling container holds one card per
            // FilteredRecommendations entry, in the order chosen in LoadData.
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "id", PanelInstanceId);
            builder.AddAttribute(32, "class", "tw-w-full tw-h-full tw-overflow-hidden tw-flex tw-flex-col tw-bg-background tw-border  tw-rounded-lg tw-border-primary");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "tw-group tw-p-4 tw-flex tw-justify-between tw-cursor-pointer tw-mb-2");
            // Only the header is clickable here. Clicks inside the card area below do not publish
            // the navigation event.
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToRecommendations));
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "tw-flex tw-items-center tw-space-x-3 tw-text-3xl  group-hover:tw-text-primary/75");
            builder.AddMarkupContent(38, "<div class=\"tw-flex tw-flex-col tw-items-center tw-justify-between \"><svg class=\"object-contain tw-h-6\" width=\"25\" height=\"25\" viewBox=\"0 0 25 25\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><g clip-path=\"url(#clip0)\"><path d=\"M3.95508 4.63867C3.95508 4.75259 3.95928 4.86646 3.96772 4.98003C1.72661 5.30605 0 7.24028 0 9.57031C0 10.6442 0.373584 11.6779 1.04355 12.5C0.373584 13.3221 0 14.3558 0 15.4297C0 17.7597 1.72661 19.6939 3.96772 20.02C3.95928 20.1335 3.95508 20.2474 3.95508 20.3613C3.95508 22.9191 6.03599 25 8.59375 25C9.82036 25 10.9372 24.5214 11.7676 23.7412V1.25884C10.9372 0.478613 9.82036 0 8.59375 0C6.03599 0 3.95508 2.08091 3.95508 4.63867Z\" fill=\"currentColor\"></path>\r\n                                        <path d=\"M16.8945 8.34961C17.299 8.34961 17.627 8.02169 17.627 7.61719C17.627 7.21268 17.299 6.88477 16.8945 6.88477C16.49 6.88477 16.1621 7.21268 16.1621 7.61719C16.1621 8.02169 16.49 8.34961 16.8945 8.34961Z\" fill=\"currentColor\"></path>\r\n                                        <path d=\"M25 9.57031C25 7.24028 23.2734 5.30605 21.0323 4.98003C21.0407 4.86646 21.0449 4.75259 21.0449 4.63867C21.0449 2.08091 18.964 0 16.4062 0C15.1796 0 14.0628 0.478613 13.2324 1.25884V6.88477H14.8232C15.1256 6.03228 15.9397 5.41992 16.8945 5.41992C18.1061 5.41992 19.0918 6.40562 19.0918 7.61719C19.0918 8.82876 18.1061 9.81445 16.8945 9.81445C15.9397 9.81445 15.1256 9.2021 14.8232 8.34961H13.2324V11.7676H16.7764C17.0787 10.9151 17.8928 10.3027 18.8477 10.3027C20.0592 10.3027 21.0449 11.2884 21.0449 12.5C21.0449 13.7116 20.0592 14.6973 18.8477 14.6973C17.8928 14.6973 17.0787 14.0849 16.7764 13.2324H13.2324V16.6504H14.8232C15.1256 15.7979 15.9397 15.1855 16.8945 15.1855C18.1061 15.1855 19.0918 16.1712 19.0918 17.3828C19.0918 18.5944 18.1061 19.5801 16.8945 19.5801C15.9397 19.5801 15.1256 18.9677 14.8232 18.1152H13.2324V23.7412C14.0628 24.5214 15.1796 25 16.4062 25C18.964 25 21.0449 22.9191 21.0449 20.3613C21.0449 20.2474 21.0407 20.1335 21.0323 20.02C23.2734 19.6939 25 17.7597 25 15.4297C25 14.3558 24.6264 13.3221 23.9564 12.5C24.6264 11.6779 25 10.6442 25 9.57031Z\" fill=\"currentColor\"></path>\r\n                                        <path d=\"M16.8945 18.1152C17.299 18.1152 17.627 17.7873 17.627 17.3828C17.627 16.9783 17.299 16.6504 16.8945 16.6504C16.49 16.6504 16.1621 16.9783 16.1621 17.3828C16.1621 17.7873 16.49 18.1152 16.8945 18.1152Z\" fill=\"currentColor\"></path>\r\n                                        <path d=\"M18.8477 13.2324C19.2522 13.2324 19.5801 12.9045 19.5801 12.5C19.5801 12.0955 19.2522 11.7676 18.8477 11.7676C18.4432 11.7676 18.1152 12.0955 18.1152 12.5C18.1152 12.9045 18.4432 13.2324 18.8477 13.2324Z\" fill=\"currentColor\"></path></g>\r\n                                    <defs><clipPath id=\"clip0\"><rect width=\"25\" height=\"25\" fill=\"white\"></rect></clipPath></defs></svg></div>\r\n                            ");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "tw-font-semibold tw-text-2xl");
            builder.AddContent(41, FormatDate(LatestDate.GetValueOrDefault().ToDateTime(TimeOnly.MinValue)));
            builder.CloseElement();
            builder.AddMarkupContent(42, "<div class=\"tw-cursor-pointer  tw-transform tw-rotate-180\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 20 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M4.85305 7.50347L11.3714 0.985136C11.5967 0.759757 11.5967 0.394362 11.3714 0.168983C11.146 -0.0563278 10.7806 -0.0563278 10.5552 0.168983L3.62882 7.09539C3.40351 7.32077 3.40351 7.68616 3.62882 7.91154L10.5552 14.8379C10.7845 15.0594 11.1499 15.053 11.3714 14.8237C11.5874 14.6001 11.5874 14.2455 11.3714 14.0218L4.85305 7.50347Z\" fill=\"currentcolor\"></path></svg></div>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "tw-flex-1 tw-overflow-y-auto tw-scrollbar-hide tw-space-y-3 tw-p-3");
            // FilteredRecommendations is null only before a load has reached the list reset in
            // LoadData. In that case the scroll area renders empty.
            if (FilteredRecommendations != null)
            {
                foreach (var recommendation in FilteredRecommendations)
                {
                    RenderRecommendation(builder, recommendation);
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders a single recommendation card.
        /// </summary>
        private void RenderRecommendation(RenderTreeBuilder builder, TblRecommendation recommendation)
        {
            // Called once per card inside the RenderList loop, so sequences 50 to 86 repeat for
            // each recommendation. Without keys, Blazor matches cards by position when the list
            // changes.
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-flex tw-bg-background tw-border tw-rounded-lg tw-px-6 tw-py-4");

            // Source and priority column
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "tw-flex tw-w-1/6");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "tw-flex tw-flex-col tw-space-y-4 tw-flex-grow-0");
            builder.AddMarkupContent(56, "<span class=\"tw-font-Roboto tw-font-medium tw-text-sm tw-rounded-lg tw-bg-opacity-10 tw-py-1 tw-px-2 tw-text-center tw-self-center tw-bg-primary tw-text-primary tw-w-24\">valdetor</span>\r\n\r\n                                            ");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "tw-flex tw-flex-col");
            builder.AddMarkupContent(59, "<span class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-primary\">Priority:</span>\r\n                                                ");
            builder.OpenElement(60, "span");
            builder.AddAttribute(61, "class", "tw-font-Roboto tw-text-xs tw-text-primary");
            // The priority label is the enum member's name, from GetEnumName on the level worked
            // out by GetRecommendationLevel. An empty string is used when GetEnumName returns
            // null.
            builder.AddContent(62, EnumExtensions.GetEnumName(GetRecommendationLevel(recommendation.Priority)) ?? "");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Content column
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "tw-flex tw-border-l tw-pl-2 tw-w-full");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "tw-flex tw-flex-col tw-flex-1 tw-justify-between");

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "tw-flex tw-flex-col tw-space-y-2");
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "tw-font-Poppins tw-font-medium tw-text-md ");
            builder.AddContent(71, recommendation.Title);
            builder.CloseElement();
            builder.OpenElement(72, "p");
            builder.AddAttribute(73, "class", "tw-font-Roboto tw-text-sm  tw-text-opacity-60");
            builder.AddContent(74, recommendation.Description);
            builder.CloseElement();
            // The DescriptionDetails paragraph is skipped for null or empty text. Title and
            // Description are always emitted, even when they are empty.
            if (!string.IsNullOrEmpty(recommendation.DescriptionDetails))
            {
                builder.OpenElement(75, "p");
                builder.AddAttribute(76, "class", "tw-font-Roboto tw-text-sm  tw-text-opacity-60");
                builder.AddContent(77, recommendation.DescriptionDetails);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "tw-flex tw-space-x-2");
            // The button appears for any recommendation with at least one linked entity of any
            // type. Its handler, however, only gathers links whose target type is Finding.
            if (CheckIfAnyNavigationLinks(recommendation))
            {
                builder.OpenElement(82, "button");
                builder.AddAttribute(83, "class", "tw-flex tw-items-center tw-justify-center tw-rounded-lg tw-bg-background tw-px-2 tw-py-1 tw-space-x-2 tw-border tw-border-primary focus:tw-outline-none");
                // The lambda captures this card's recommendation, so each button passes its own
                // item to HandleOnShowFindingsClicked rather than the last one in the loop.
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => HandleOnShowFindingsClicked(recommendation)));
                builder.AddMarkupContent(85, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 20 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><g clip-path=\"url(#clip0)\"><path d=\"M9.65362 9.73381V10.2338H10.1536H17.0076C16.8828 13.9117 13.862 16.8551 10.1536 16.8551C6.3659 16.8551 3.29541 13.7844 3.29541 9.99688C3.29541 6.37731 6.09933 3.4127 9.65362 3.15662V9.73381Z\" stroke ApplicationTheme.GetHexColorFromName(SettingKeys.ThemeColors.PrimaryName)></path>\r\n                                                                    <path d=\"M1.52795 9.99729C1.52795 7.69324 2.42517 5.52712 4.05434 3.89795C7.07597 0.876513 11.799 0.571929 15.1663 2.97948H14.5479C14.2219 2.97948 13.9576 3.24372 13.9576 3.56975C13.9576 3.89579 14.2219 4.16003 14.5479 4.16003H16.74C16.8964 4.16003 17.0468 4.09786 17.1573 3.98708C17.2681 3.87631 17.3303 3.72638 17.3303 3.56975V1.30702C17.3303 0.980992 17.0658 0.716744 16.74 0.716744C16.4138 0.716744 16.1497 0.981189 16.1497 1.30702V1.99214C12.2342 -0.944298 6.63976 -0.635189 3.08038 2.92419C1.1911 4.81308 0.150635 7.3253 0.150635 9.99729C0.150635 12.6693 1.1911 15.1813 3.08038 17.0702C4.56729 18.5573 6.44615 19.524 8.51389 19.8658L8.73859 18.5069C6.95634 18.2122 5.33662 17.3787 4.05434 16.0964C2.42517 14.4671 1.52795 12.3011 1.52795 9.99729Z\" fill ApplicationTheme.GetHexColorFromName(SettingKeys.ThemeColors.PrimaryName)></path>\r\n                                                                    <path d=\"M12.5626 18.281C11.652 18.5451 10.708 18.6559 9.75764 18.6134L9.69507 19.9891C9.84893 19.996 10.0024 19.9997 10.1557 19.9997C11.1011 19.9997 12.0377 19.8669 12.9457 19.6037C13.2466 19.5167 13.548 19.4134 13.841 19.2977L13.3345 18.0166C13.0817 18.1169 12.8222 18.2061 12.5626 18.281Z\" fill ApplicationTheme.GetHexColorFromName(SettingKeys.ThemeColors.PrimaryName)></path>\r\n                                                                    <path d=\"M15.1128 17.0565C14.7232 17.3311 14.3077 17.5745 13.8792 17.7798L14.4736 19.0221C14.9714 18.7838 15.4532 18.5013 15.906 18.1821C16.3741 17.8526 16.8185 17.4785 17.2266 17.0704L16.2527 16.0967C15.9003 16.4491 15.5168 16.7722 15.1128 17.0565Z\" fill ApplicationTheme.GetHexColorFromName(SettingKeys.ThemeColors.PrimaryName)></path>\r\n                                                                    <path d=\"M17.4776 14.5583C17.3335 14.7889 17.1771 15.0148 17.0122 15.23C16.9223 15.3477 16.8288 15.4634 16.7324 15.5771L17.7819 16.469C17.8937 16.3372 18.0029 16.2022 18.1058 16.0675C18.2972 15.8174 18.4789 15.5551 18.6459 15.2871C18.835 14.9841 19.0097 14.6675 19.165 14.3458L17.9246 13.7471C17.7906 14.0241 17.6403 14.297 17.4776 14.5583Z\" fill ApplicationTheme.GetHexColorFromName(SettingKeys.ThemeColors.PrimaryName)></path>\r\n                                                                    <path d=\"M18.5142 12.124C18.4156 12.5134 18.2887 12.8987 18.137 13.2692L19.4118 13.7906C19.5877 13.3601 19.7346 12.9134 19.8492 12.4621L18.5142 12.124Z\" fill ApplicationTheme.GetHexColorFromName(SettingKeys.ThemeColors.PrimaryName)></path></g>\r\n                                                                <defs><clipPath id=\"clip0\"><rect width=\"20\" height=\"20\" fill=\"white\"></rect></clipPath></defs></svg>\r\n                                                            ");
                builder.AddMarkupContent(86, "<span class=\"tw-font-Roboto tw-text-sm tw-text-primary\">Show Findings</span>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion rendering
    }
}
