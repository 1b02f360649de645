/*
 * Renders one dashboard entry in a navigation list as a Blazor component built in code, with a
 * draggable handle, a dropdown holding the caller's navigation options, a thumbnail area and the
 * dashboard name. On initialization it subscribes to two session bus events. A generate-and-save
 * event for this dashboard's id switches the entry into a loading state with a localized saving
 * message. A thumbnail update event for the same id re-resolves the thumbnail URL through Update,
 * which also clears the loading state; Update runs once after the first render as well. Dispose
 * removes the subscriptions recorded at initialization.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Services.Thumbnails;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Components
{
    /// <summary>
    /// Disposable so that the session bus handlers, which capture this instance, are removed when
    /// the component leaves the render tree.
    /// </summary>
    public class DashboardNavigationListItem : ComponentBase, IDisposable
    {
        /// <summary>
        /// Matched by DashboardId against incoming bus events and used for the name, type check and
        /// fallback thumbnail URL.
        /// </summary>
        [Parameter]
        public ValdetorDashboard Dashboard { get; set; }


        /// <summary>
        /// May be absent; GetThumbnail then falls back to the dashboard's own ThumbnailUrl.
        /// </summary>
        [Inject]
        public ThumbnailService ThumbnailService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Supplies the tenant name passed to the thumbnail service.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// When true, the outer border takes the header text colour and the name is rendered bold,
        /// in both layouts.
        /// </summary>
        [Parameter]
        public bool Selected { get; set; } = false;

        /// <summary>
        /// Selects the compact layout, which has no thumbnail box and shows a small spinner row
        /// while loading.
        /// </summary>
        [Parameter]
        public bool DisableThumbnail { get; set; } = false;

        /// <summary>
        /// Starts as the bundled placeholder and is replaced only when GetThumbnail returns a
        /// non-empty path.
        /// </summary>
        public string ThumbnailUrl { get; private set; }

        /// <summary>
        /// Stays null when no session bus was injected, which Dispose tolerates.
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; }

        /// <summary>
        /// Set by GeneratingThumbnail and cleared only at the end of Update.
        /// </summary>
        private bool IsLoading { get; set; } = false;

        public string LoadingMessage { get; private set; }

        /// <summary>
        /// False when Dashboard is null, because the lifted comparison of null with the enum value
        /// is false.
        /// </summary>
        public bool IsAiDashboard => Dashboard?.DashboardType == (int)valdetor.Engine.Blocks.DashboardType.AIBuilder;

        /// <summary>
        /// Rendered as the dropdown's child content in both layouts.
        /// </summary>
        [Parameter] public RenderFragment NavigationOptions{ get; set; }

        protected override void OnInitialized()
        {
            // Gives the img element a source before the first asynchronous lookup finishes.
            this.ThumbnailUrl = "_content/valdetor.Studio.Shared/img/placeholderdashboard.png";
            if (SessionBus != null)
            {
                // The returned ids are kept so Dispose can unsubscribe exactly these two handlers.
                this.SubscriptionIds = new List<Guid>()
                {
                    this.SessionBus.Subscribe<GenerateAndSaveThumbnailEvent>(async x => await this.GeneratingThumbnail(x)),
                    this.SessionBus.Subscribe<DashboardThumbnailUpdateEvent>(async x => await this.UpdateThumbnail(x))
                };
            }
        }


        /// <summary>
        /// Bus events are published for any dashboard, so each list item filters on its own id.
        /// </summary>
        private async Task GeneratingThumbnail(GenerateAndSaveThumbnailEvent x)
        {
            if (this.Dashboard != null && x != null)
            {
                if (x.EntityId == this.Dashboard.DashboardId)
                {
                    LoadingMessage = L["Common.Saving"];
                    IsLoading = true;
                    // Yields once before asking for a render, so the handler returns to the bus
                    // before the re-render is queued.
                    await Task.Delay(1);
                    // InvokeAsync runs StateHasChanged on the component's dispatcher, which Blazor
                    // requires when the call may arrive from another thread.
                    await InvokeAsync(() => StateHasChanged());
                }
            }
        }

        private async Task UpdateThumbnail(DashboardThumbnailUpdateEvent thumbnailUpdateEvent)
        {
            if (thumbnailUpdateEvent != null)
            {
                // A null Dashboard gives a null id, which never equals an event id, so the update
                // is skipped.
                if (this.Dashboard?.DashboardId == thumbnailUpdateEvent.DashboardId)
                {
                    await Update();
                }
            }
        }

        /// <summary>
        /// Looks up the thumbnail on a thread-pool task and re-renders only if a usable path came
        /// back, so an empty result keeps the previous image. It then always clears the loading
        /// flag and renders again, which ends a saving state even when no new URL was found.
        /// </summary>
        private async Task Update()
        {
            await Task.Run(async () =>
            {
                var path = await GetThumbnail();
                if (!String.IsNullOrEmpty(path))
                {
                    ThumbnailUrl = path;
                    await InvokeAsync(() => StateHasChanged());
                }
            });

            // Placed after the awaited lookup so the loading indicator stays visible until the new
            // URL has been applied.
            IsLoading = false;
            await Task.Delay(1);
            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Called after the first render rather than in OnInitialized, so the placeholder shows
        /// immediately while the lookup runs.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await this.Update();
            }
        }

        /// <summary>
        /// Returns the service URL for the current tenant at size suffix "-400". If the service is
        /// missing it returns the dashboard's stored URL. If anything throws, including a null
        /// ApplicationState or Dashboard, it returns the placeholder path. The result can still be
        /// null or empty, which Update treats as no change.
        /// </summary>
        private async Task<string> GetThumbnail()
        {
            try
            {
                return ThumbnailService?.GetDashboardThumbnailUrl(this.ApplicationState.GetCurrentTenantName(), Dashboard.DashboardId, "-400") ?? Dashboard?.ThumbnailUrl;
            }
            catch (Exception e)
            {
                return "_content/valdetor.Studio.Shared/img/placeholderdashboard.png";
            }
        }

        /// <summary>
        /// Null-conditional calls cover both a missing bus and subscriptions that were never
        /// created.
        /// </summary>
        public void Dispose()
        {
            SubscriptionIds?.ForEach(x =>
            {
                SessionBus?.Unsubscribe(x);
            });
        }

        /// <summary>
        /// Each branch uses its own range of sequence numbers (0–30 and 31–48). Blazor's diffing
        /// uses these numbers to identify code positions, so they must stay constant for each call
        /// site when markup is edited.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Built once and passed to the dropdown in both layouts, so screen readers hear the
            // localized prefix followed by the dashboard name.
            string ariaLabel = $"{L["Navigation.OptionsFor"]} {this.Dashboard?.Name}";

            // Full layout: a bordered card with a header row, a thumbnail box and padding,
            // followed by the name below the card.
            if (!DisableThumbnail)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-cursor-pointer tw-bg-containerwrapper-alternate tw-flex tw-flex-col tw-w-full tw-rounded-lg tw-border-2 " + (Selected ? "tw-border-headertext" : " "));

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-px-4");
                // The draggable element carries the block-drag-handle class, which the surrounding
                // list can use to start reordering.
                builder.AddMarkupContent(4, "<div class=\"tw-cursor-move block-drag-handle\" draggable=\"true\"><svg class=\"fill-current tw-text-headertext tw-text-opacity-50 hover:tw-text-opacity-100 tw-w-6 tw-h-6 tw-rotate-90\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M0 0h24v24H0V0z\" fill=\"none\"></path>\r\n                    <path d=\"M11 18c0 1.1-.9 2-2 2s-2-.9-2-2 .9-2 2-2 2 .9 2 2zm-2-8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 4c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"></path></svg></div>\r\n            ");

                // Anchored to the right only in the full layout; the compact dropdown keeps its
                // default anchor.
                builder.OpenComponent<ValdetorDropdown>(5);
                builder.AddComponentParameter(6, "AutoElevate", (bool?)true);
                builder.AddComponentParameter(7, "HorizontalAnchor", DropdownHorizontalAnchor.Right);
                builder.AddComponentParameter(8, "AriaLabel", ariaLabel);
                builder.AddAttribute(9, "DropdownToggleTemplate", (RenderFragment)(toggleBuilder =>
                {
                    toggleBuilder.AddMarkupContent(10, "<svg class=\"tw-cursor-pointer tw-h-6 tw-w-6 tw-text-headertext hover:tw-text-headertext-hover\" clip-rule=\"evenodd\" fill=\"currentColor\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\" aria-hidden=\"true\"><path d=\"m16.5 11.995c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25z\"></path></svg>");
                }));
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddContent(12, NavigationOptions);
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(13, "\r\n        ");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tw-aspect-video tw-h-24");
                // AI dashboards always show the fixed icon, even while a save is in progress,
                // because this check comes before IsLoading.
                if (IsAiDashboard)
                {
                    builder.AddMarkupContent(16, "<div class=\"tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center tw-text-primary\" title=\"AI Dashboard (*)\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-12 tw-h-12\"><path d=\"M12 2l1.6 4.6L18 8l-4.4 1.4L12 14l-1.6-4.6L6 8l4.4-1.4L12 2zm6 10l1 2.4L21 15l-2 .6-1 2.4-1-2.4L15 15l2-.6L18 12zM5 14l.8 2L8 16.6l-2.2.6L5 19l-.8-1.8L2 16.6l2.2-.6L5 14z\"></path></svg></div>");
                }
                else if (IsLoading)
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center tw-text-sm");
                    builder.OpenComponent<SuperLoadingComponent>(19);
                    // Shows the localized saving text set in GeneratingThumbnail.
                    builder.AddComponentParameter(20, "Text", LoadingMessage);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    // ThumbnailUrl is either the placeholder or the last non-empty URL that
                    // GetThumbnail resolved.
                    builder.OpenElement(21, "img");
                    builder.AddAttribute(22, "class", "tw-object-contain tw-w-full tw-h-full");
                    builder.AddAttribute(23, "src", ThumbnailUrl);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.AddMarkupContent(24, "\r\n        <div class=\"tw-p-3\"></div>");
                builder.CloseElement();

                builder.AddMarkupContent(25, "\r\n    ");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "tw-cursor-pointer tw-flex tw-text-xs tw-text-center tw-text-headertext tw-pt-3 " + (Selected ? "tw-font-bold" : ""));
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "tw-text-center tw-flex-1");
                // In the full layout the name sits outside the card element, which is closed just
                // above.
                builder.AddContent(30, this.Dashboard.Name);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Compact layout: the header row, an optional spinner and the name all sit inside
                // one bordered card.
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "tw-cursor-pointer tw-bg-containerwrapper-alternate tw-flex tw-flex-col tw-w-full tw-rounded-lg tw-border-2 " + (Selected ? "tw-border-headertext" : " "));

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "tw-flex tw-items-center tw-justify-between tw-px-2");
                builder.AddMarkupContent(35, "<div class=\"tw-cursor-move block-drag-handle\" draggable=\"true\"><svg class=\"fill-current tw-text-headertext tw-text-opacity-50 hover:tw-text-opacity-100 tw-w-5 tw-h-5 tw-rotate-90\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M0 0h24v24H0V0z\" fill=\"none\"></path>\r\n                <path d=\"M11 18c0 1.1-.9 2-2 2s-2-.9-2-2 .9-2 2-2 2 .9 2 2zm-2-8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 4c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"></path></svg></div>\r\n        ");

                builder.OpenComponent<ValdetorDropdown>(36);
                builder.AddComponentParameter(37, "AutoElevate", (bool?)true);
                builder.AddComponentParameter(38, "AriaLabel", ariaLabel);
                builder.AddAttribute(39, "DropdownToggleTemplate", (RenderFragment)(toggleBuilder =>
                {
                    toggleBuilder.AddMarkupContent(40, "<svg class=\"tw-cursor-pointer tw-h-5 tw-w-5 tw-text-headertext hover:tw-text-headertext-hover\" clip-rule=\"evenodd\" fill=\"currentColor\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\" aria-hidden=\"true\"><path d=\"m16.5 11.995c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25z\"></path></svg>");
                }));
                builder.AddAttribute(41, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddContent(42, NavigationOptions);
                }));
                builder.CloseComponent();
                builder.CloseElement();

                // The compact layout shows a small spinner instead of the loading component with
                // text, so LoadingMessage is not displayed here.
                if (IsLoading)
                {
                    builder.AddMarkupContent(43, "<div class=\"tw-w-full tw-p-1 tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-animate-spin tw-h-3 tw-w-3 tw-text-primary\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\"><circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>\r\n                <path class=\"tw-opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path></svg></div>");
                }

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "tw-cursor-pointer tw-flex tw-text-xs tw-text-center tw-text-headertext tw-pb-1 tw-px-2 " + (Selected ? "tw-font-bold" : ""));
                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "class", "tw-flex-1");
                builder.AddContent(48, this.Dashboard.Name);
                builder.CloseElement();
                builder.CloseElement();
                // Closes the outer card, which in this layout also contains the name row.
                builder.CloseElement();
            }
        }
    }
}
