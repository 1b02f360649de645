/*
 * Shows the current user's favorites: notebooks, dashboards and enrichment notebooks from the
 * current project. Those three lists are captured at initialization. After the first render, the
 * user's favorite records are loaded on a background task. Each record gets a display name by
 * looking up its entity id in the list for its type, and the items are then sorted by that name.
 * Clicking an item navigates to a route chosen by the entity type.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Blocks;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Services;
using valdetor.SolutionIO;
using valdetor.Studio.UserFavorites;
using valdetor.Studio.ApplicationThemeManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Favorites
{
    public partial class FavoritesList : ComponentBase
    {
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        protected MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<FavoritesList> Log { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        private List<FavoriteItem> Favorites { get; set; }

        private UserFavoriteIO FavoriteIO { get; set; }

        private bool IsLoading { get; set; }

        private List<ValdetorNotebook> NotebookList { get; set; }

        private List<ValdetorDashboard> DashboardList { get; set; }

        private List<ValdetorEnrichmentNotebook> EnrichmentNotebookList { get; set; }

        protected override void OnInitialized()
        {
            // All project lists are snapshots taken here; favorites are named only against these,
            // so entities missing from them get an empty name.
            FavoriteIO = new UserFavoriteIO(ApplicationState.DbService.Database);
            Favorites = new List<FavoriteItem>();
            NotebookList = ApplicationState.ApplicationStateContainer.CurrentProject.GetAllNotebooks();
            DashboardList = ApplicationState.GetCurrentProjectDashboardsOrdered();
            EnrichmentNotebookList = ApplicationState.ApplicationStateContainer.CurrentProject.GetEnrichmentNotebooks();
            // IsLoading stays true until the first-render load finishes or fails.
            IsLoading = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading happens only on the first render, so favorites are fetched once per
            // component instance.
            if (firstRender)
            {
                try
                {
                    // The database query and the name lookups run on a thread-pool task. Favorites
                    // is filled inside that task and then replaced by a sorted copy.
                    await Task.Run(() =>
                    {
                        var favorites = FavoriteIO.GetFavoriteByUserId(ApplicationState.GetCurrentUserId()).ToList();

                        foreach (var favorite in favorites)
                            Favorites.Add(new FavoriteItem(favorite) { Name = GetFavoriteName(favorite) });

                        // Unresolved favorites have an empty name and so sort ahead of named ones,
                        // for example "", "Budget", "Sales".
                        Favorites = Favorites.OrderBy(f => f.Name).ToList();
                    });
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                    MessageService.ShowError(ex);
                }
                // Loading is cleared whether or not the load threw, so a failure still leaves the
                // page out of the loading state.
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        private string GetFavoriteName(UserFavorite userFavorite)
        {
            // Each type searches only its own list by its own id property. A missing entity, or an
            // entity type not handled here, yields string.Empty.
            switch (userFavorite.EntityType)
            {
                case FavoriteEntity.Analysis:
                    var notebook = NotebookList.FirstOrDefault(d => d.NotebookId == userFavorite.EntityId);
                    if (notebook != null)
                        return notebook.Name;
                    break;

                case FavoriteEntity.Dashboard:
                    var dashboard = DashboardList.FirstOrDefault(d => d.DashboardId == userFavorite.EntityId);
                    if (dashboard != null)
                        return dashboard.Name;
                    break;

                case FavoriteEntity.EnrichmentNotebook:
                    var enrichment = EnrichmentNotebookList.FirstOrDefault(d => d.EnrichmentNotebookId == userFavorite.EntityId);
                    if (enrichment != null)
                        return enrichment.Name;
                    break;
            }
            return string.Empty;
        }

        private string GetEntityTypeCss(FavoriteEntity blockType)
        {
            // Returns Font Awesome and utility classes for the icon; any type not listed gets a
            // question-circle icon.
            switch (blockType)
            {
                case FavoriteEntity.Analysis:
                    return "fa fa-book tw-text-yellow-400";

                case FavoriteEntity.Dashboard:
                    return "fas fa-columns tw-text-green-500";

                case FavoriteEntity.EnrichmentNotebook:
                    return "fas fa-table  tw-text-secondary";
            }

            return "fa fa-question-circle";
        }

        private void HandleOnFavoriteClicked(FavoriteItem favoriteItem)
        {
            // Routes are relative and always carry shared=true; an entity type not listed causes
            // no navigation.
            switch (favoriteItem.UserFavorite.EntityType)
            {
                case FavoriteEntity.Analysis:
                    Navigator.NavigateTo($"analysis/{favoriteItem.UserFavorite.EntityId}?shared=true");
                    break;

                case FavoriteEntity.Dashboard:
                    Navigator.NavigateTo($"dashboards/{favoriteItem.UserFavorite.EntityId}?shared=true");
                    break;

                case FavoriteEntity.EnrichmentNotebook:
                    Navigator.NavigateTo($"enrichment/{favoriteItem.UserFavorite.EntityId}?shared=true");
                    break;
            }
        }

        public void HandleOnCloseClicked()
        {
        }

        /// <summary>
        /// Pairs a stored favorite record with the display name that the caller assigns after
        /// construction.
        /// </summary>
        public class FavoriteItem
        {
            public string Name { get; set; }

            public UserFavorite UserFavorite { get; set; }

            public FavoriteItem(UserFavorite userFavorite)
            {
                UserFavorite = userFavorite;
            }
        }
    }
}
