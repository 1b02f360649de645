/*
 * A Blazor menu item that toggles whether the current user has marked one entity as a favorite.
 * OnInitialized builds a UserFavoriteIO over the injected database, and after the first render the
 * component loads the user's stored favorite for EntityId and re-renders. A click either removes
 * that record or saves a new one, then reports the new state through FavoriteChanged. The icon and
 * label shown depend only on whether UserFavorite is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository;
using valdetor.SolutionIO;
using valdetor.Studio.UserFavorites;

namespace valdetor.Studio.Shared.Components.Favorite
{
    public class FavoriteMenuItem : ComponentBase
    {
        [Parameter]
        public FavoriteEntity EntityType { get; set; }

        [Parameter]
        public Guid EntityId { get; set; }

        [Parameter]
        public EventCallback<bool> FavoriteChanged { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Null means the entity is not a favorite of the current user; a non-null value is the
        /// stored record, and its UserFavoriteId is what removal uses.
        /// </summary>
        private UserFavorite UserFavorite { get; set; }

        private UserFavoriteIO FavoriteIO { get; set; }

        protected override void OnInitialized()
        {
            // Built here so it exists before OnAfterRenderAsync and the click handler use it; it
            // needs the injected DbService to be set.
            FavoriteIO = new UserFavoriteIO(DbService.Database);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The lookup goes by EntityId among the current user's favorites and runs after the
                // first render. OnAfterRender does not re-render by itself, so StateHasChanged is
                // needed to show the loaded state.
                UserFavorite = FavoriteIO.GetFavoriteByEntity(ApplicationState.GetCurrentUserId(), EntityId);
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Removes by id and clears the field, or builds a favorite stamped with the current tenant
        /// and user and saves it. It does not notify the parent; the click callback does that
        /// afterwards.
        /// </summary>
        private void HandleOnToggleFavorite()
        {
            if (UserFavorite != null)
            {
                FavoriteIO.RemoveFavorite(UserFavorite.UserFavoriteId);
                UserFavorite = null;
            }
            else
            {
                UserFavorite = new UserFavorite
                {
                    TenantId = ApplicationState.GetCurrentTenantId(),
                    EntityId = EntityId,
                    EntityType = EntityType,
                    UserId = ApplicationState.GetCurrentUserId()
                };
                FavoriteIO.SaveFavorite(UserFavorite);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
            // Because the callback is created with this as receiver, Blazor re-renders the
            // component once it completes, so the toggled icon appears without a separate
            // StateHasChanged call.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                HandleOnToggleFavorite();
                // Passes true when this click just added the favorite and false when it removed
                // it.
                await FavoriteChanged.InvokeAsync(UserFavorite != null);
            }));
            // The two branches use different sequence numbers (4/5 versus 6/7), so the diff treats
            // each state's markup as separate content.
            if (UserFavorite == null)
            {
                builder.AddMarkupContent(4, "<i class=\"far fa-star\"></i>\r\n        ");
                builder.AddMarkupContent(5, "<div class=\"tw-flex-1 tw-px-3\">Add to Favorites</div>");
            }
            else
            {
                builder.AddMarkupContent(6, "<i class=\"fas fa-star\"></i>\r\n        ");
                builder.AddMarkupContent(7, "<div class=\"tw-flex-1 tw-px-3\">Remove from Favorites</div>");
            }
            builder.CloseElement();
        }
    }
}
