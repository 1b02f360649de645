/*
 * Renders one notebook entry in a navigation list, either as a card with a thumbnail image or,
 * when DisableThumbnail is set, as a compact row with only the name and an options dropdown. On
 * initialization it shows a placeholder image and subscribes to two session-bus events, keeping
 * the subscription ids so Dispose can remove them. After the first render it looks up the
 * thumbnail URL on a background task and re-renders. A thumbnail-generation event for this
 * notebook switches the entry into a loading state. A later thumbnail-update event for the same
 * notebook fetches the URL again and clears that state. Bus callbacks re-render through
 * InvokeAsync, so state changes raised off the renderer's context still reach the UI.
 */
using valdetor.Engine.Blocks;
using valdetor.Services.Thumbnails;
using AspNetCore = Microsoft.AspNetCore.Components;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using System;
using valdetor.Studio.Shared.Components.Dropdown;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Studio.Shared.Resources;
using Microsoft.Extensions.Localization;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Components
{
    /// <summary>
    /// Shared state between the event handlers and rendering is the IsLoading flag, LoadingMessage
    /// and ThumbnailUrl; handlers change them and then request a re-render.
    /// </summary>
    public class NotebookNavigationListItem : AspNetCore.ComponentBase, IDisposable
    {
        [AspNetCore.Parameter]
        public bool Selected { get; set; } = false;

        /// <summary>
        /// Set by a matching generation event and cleared at the end of every Update call, whether
        /// or not a thumbnail URL was found.
        /// </summary>
        private bool IsLoading { get; set; }

        [AspNetCore.Parameter]
        public bool IsInGroup { get; set; } = false;

        [AspNetCore.Parameter]
        public bool DisableThumbnail { get; set; } = false;

        [AspNetCore.Parameter]
        public ValdetorNotebook Notebook { get; set; } = null;

        [AspNetCore.Parameter]
        public AspNetCore.RenderFragment NavigationOptions { get; set; } = null;

        [AspNetCore.Inject]
        public ThumbnailService ThumbnailService { get; set; }

        [AspNetCore.Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [AspNetCore.CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Starts as the placeholder path and is replaced only when GetThumbnail returns a
        /// non-empty string, so a failed lookup keeps the last shown image.
        /// </summary>
        public string ThumbnailUrl { get; private set; }

        /// <summary>
        /// Stays null when no session bus was injected; Dispose relies on the null-conditional call
        /// to skip unsubscribing in that case.
        /// </summary>
        public  List<Guid> SubscriptionIds { get; private set; } = null;

        [AspNetCore.Inject]
        public ISessionBus SessionBus { get; set; } = null;

        /// <summary>
        /// Localized text passed to the loading component in the full layout; the compact layout
        /// shows a spinner without text.
        /// </summary>
        public string LoadingMessage { get; private set; }

        protected override void OnInitialized()
        {
            // Set before the first render so the img element has a source while the real thumbnail
            // is looked up after rendering.
            ThumbnailUrl = "_content/valdetor.Studio.Shared/img/placeholderdashboard.png";

            if (SessionBus != null)
            {
                // Each handler filters events by this component's notebook, so every list item can
                // subscribe to the same events and only the matching one reacts.
                SubscriptionIds = new List<Guid>()
                {
                    SessionBus.Subscribe<GenerateAndSaveThumbnailEvent>(async x => await GeneratingThumbnail(x)),
                    SessionBus.Subscribe<NotebookThumbnailUpdateEvent>(async x => await UpdateThumbnail(x))
                };
            }
        }

        /// <summary>
        /// The generation event only marks the item as loading; the loading state ends when Update
        /// runs, either after the first render or after a matching update event.
        /// </summary>
        private async Task GeneratingThumbnail(GenerateAndSaveThumbnailEvent x)
        {
            // The event is matched on EntityId here, but on NotebookId for the update event.
            if (Notebook != null && x != null && x.EntityId == Notebook.NotebookId)
            {
                LoadingMessage = L["Common.Saving"];
                IsLoading = true;
                // The one-millisecond delay yields before the re-render request, so the handler
                // returns to the bus before rendering is scheduled.
                await Task.Delay(1);
                // InvokeAsync marshals the re-render onto the component's renderer context,
                // because bus callbacks may run elsewhere.
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task UpdateThumbnail(NotebookThumbnailUpdateEvent thumbnailUpdateEvent)
        {
            if (thumbnailUpdateEvent != null)
            {
                // The null-conditional access means a component with no Notebook parameter never
                // dereferences it and ignores the event.
                if (Notebook?.NotebookId == thumbnailUpdateEvent.NotebookId)
                {
                    await Update();
                }
            }
        }

        /// <summary>
        /// Shared by the first render and by matching update events, so both paths clear the
        /// loading state the same way.
        /// </summary>
        private async Task Update()
        {
            // GetThumbnail runs on the thread pool so the service lookup does not block the render
            // context; its own re-render happens only when a usable URL came back.
            await Task.Run(async () =>
            {
                var thumbnail = GetThumbnail();
                // A null or empty result, for example when Notebook is null, leaves the current
                // ThumbnailUrl unchanged instead of blanking the image.
                if (!string.IsNullOrEmpty(thumbnail))
                {
                    ThumbnailUrl = thumbnail;
                    await InvokeAsync(StateHasChanged);
                }
            });

            // Runs after the background task has finished, so the loading indicator is removed
            // even when no new URL was applied inside it.
            IsLoading = false;

            //This is used to update the UI if something went wrong while getting the screenshot
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Loading on first render only means the thumbnail is fetched once per component instance;
        /// later refreshes come only from update events.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if(firstRender)
            {
                await Update();
            }
        }
        /// <summary>
        /// Three outcomes: the service URL when it returns one, otherwise the notebook's own
        /// ThumbnailUrl, and the placeholder path if anything inside the lookup throws.
        /// </summary>
        private string GetThumbnail()
        {
            if (Notebook == null)
            {
                // Null tells Update to keep the current image.
                return null;
            }

            try {
                // The null-conditional call yields null when no ThumbnailService is injected,
                // which falls through to the notebook's stored URL; a null ApplicationState or
                // Investigation throws and lands in the catch.
                var url = ThumbnailService?.GetAnalysisThumbnailUrl(ApplicationState.GetCurrentTenantName(), Notebook.Investigation.InvestigationId, Notebook.NotebookId, "-400");
                if (url == null)
                {
                    // Example: with no service injected, url is null and a notebook whose
                    // ThumbnailUrl is null also returns null, so Update keeps the placeholder.
                    return Notebook?.ThumbnailUrl;
                }

                return url;
            } catch (Exception)
            {
                // Returning the placeholder path rather than null makes Update write it into
                // ThumbnailUrl, replacing any previously shown image.
                return "_content/valdetor.Studio.Shared/img/placeholderdashboard.png";
            }
        }

        /// <summary>
        /// Removes every bus subscription taken in OnInitialized so the bus no longer calls into a
        /// disposed component.
        /// </summary>
        public void Dispose()
        {
            SubscriptionIds?.ForEach(x =>
            {
                SessionBus?.Unsubscribe(x);
            });
        }

        /// <summary>
        /// Sequence numbers are fixed per call site, as Blazor's diffing expects; each branch uses
        /// its own range (0 to 51 for the thumbnail card, 52 to 83 for the compact row), so new
        /// elements need fresh numbers, not reused ones.
        /// </summary>
        protected override void BuildRenderTree(AspNetCore.Rendering.RenderTreeBuilder builder)
        {
            // Thumbnail layout: a bordered card holding the drag handle and options dropdown, the
            // image or loading area, and the name line below the card.
            if (!DisableThumbnail)
            {
                builder.OpenElement(0, "div");
                // Selected adds a visible border colour; otherwise a single space is appended,
                // leaving only the base border classes.
                builder.AddAttribute(1, "class", "tw-cursor-pointer tw-bg-containerwrapper-alternate tw-flex tw-flex-col tw-w-full tw-rounded-lg tw-border-2 " + (Selected ? "tw-border-headertext" : " "));
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-px-4");
                builder.AddMarkupContent(4, "<div class=\"tw-cursor-move block-drag-handle\" draggable=\"true\"><svg class=\"fill-current tw-text-headertext tw-text-opacity-50 hover:tw-text-opacity-100 tw-w-6 tw-h-6 tw-rotate-90\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M0 0h24v24H0V0z\" fill=\"none\"></path>\r\n                    <path d=\"M11 18c0 1.1-.9 2-2 2s-2-.9-2-2 .9-2 2-2 2 .9 2 2zm-2-8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 4c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"></path></svg></div>\r\n            ");
                // The dropdown wraps whatever the parent passes as NavigationOptions, so the menu
                // items come entirely from the parent.
                builder.OpenComponent<ValdetorDropdown>(5);
                builder.AddComponentParameter(6, "AutoElevate", (bool?)true);
                builder.AddComponentParameter(7, "HorizontalAnchor", DropdownHorizontalAnchor.Right);
                // The accessible label combines the localized prefix with the notebook name, which
                // is empty when Notebook is null.
                builder.AddComponentParameter(8, "AriaLabel", $"{L["Navigation.OptionsFor"]} {Notebook?.Name}");
                builder.AddAttribute(9, "DropdownToggleTemplate", (AspNetCore.RenderFragment)(toggleBuilder =>
                {
                    toggleBuilder.AddMarkupContent(10, "<svg class=\"tw-cursor-pointer tw-h-6 tw-w-6 tw-text-headertext hover:tw-text-headertext-hover\" clip-rule=\"evenodd\" fill=\"currentColor\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\" aria-hidden=\"true\"><path d=\"m16.5 11.995c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25z\"></path></svg>");
                }));
                builder.AddAttribute(11, "ChildContent", (AspNetCore.RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddContent(12, NavigationOptions);
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(13, "\r\n        ");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tw-aspect-video tw-h-24");
                // While loading, the image is replaced by the loading component showing
                // LoadingMessage, inside the same fixed-height box so the card keeps its size.
                if (IsLoading)
                {
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center tw-text-sm");
                    builder.OpenComponent<SuperLoadingComponent>(18);
                    builder.AddComponentParameter(19, "Text", LoadingMessage);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(20, "img");
                    builder.AddAttribute(21, "class", "tw-object-contain tw-w-full tw-h-full");
                    // ThumbnailUrl is the placeholder until Update or a failed lookup replaces it.
                    builder.AddAttribute(22, "src", ThumbnailUrl);
                    builder.CloseElement();
                }
                builder.CloseElement();
                // An empty padded div closes the card below the image.
                builder.AddMarkupContent(23, "\r\n        <div class=\"tw-p-3\"></div>");
                builder.CloseElement();
                builder.AddMarkupContent(24, "\r\n    ");
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "tw-cursor-pointer tw-flex tw-text-xs tw-text-center tw-text-headertext tw-pt-3 " + (Selected ? "tw-font-bold" : ""));
                // With IsInGroup, a group icon is placed before the name and an invisible copy
                // after it; the hidden copy takes the same width, so the name stays centered in
                // the row.
                if (IsInGroup)
                {
                    builder.OpenElement(27, "svg");
                    builder.AddAttribute(28, "title", L["Navigation.InGroup"].Value);
                    builder.AddAttribute(29, "class", "tw-w-4 tw-h-4");
                    builder.AddAttribute(30, "fill", "currentColor");
                    builder.AddAttribute(31, "clip-rule", "evenodd");
                    builder.AddAttribute(32, "fill-rule", "evenodd");
                    builder.AddAttribute(33, "stroke-linejoin", "round");
                    builder.AddAttribute(34, "stroke-miterlimit", "2");
                    builder.AddAttribute(35, "viewBox", "0 0 24 24");
                    builder.AddAttribute(36, "xmlns", "http://www.w3.org/2000/svg");
                    builder.AddMarkupContent(37, "<path d=\"m2.394 15.759s7.554 4.246 9.09 5.109c.165.093.333.132.492.132.178 0 .344-.049.484-.127 1.546-.863 9.155-5.113 9.155-5.113.246-.138.385-.393.385-.656 0-.566-.614-.934-1.116-.654 0 0-7.052 3.958-8.539 4.77-.211.115-.444.161-.722.006-1.649-.928-8.494-4.775-8.494-4.775-.502-.282-1.117.085-1.117.653 0 .262.137.517.382.655zm0-3.113s7.554 4.246 9.09 5.109c.165.093.333.132.492.132.178 0 .344-.049.484-.127 1.546-.863 9.155-5.113 9.155-5.113.246-.138.385-.393.385-.656 0-.566-.614-.934-1.116-.654 0 0-7.052 3.958-8.539 4.77-.211.115-.444.161-.722.006-1.649-.928-8.494-4.775-8.494-4.775-.502-.282-1.117.085-1.117.653 0 .262.137.517.382.655zm10.271-9.455c-.246-.128-.471-.191-.692-.191-.223 0-.443.065-.675.191l-8.884 5.005c-.276.183-.414.444-.414.698 0 .256.139.505.414.664l8.884 5.006c.221.133.447.203.678.203.223 0 .452-.065.689-.203l8.884-5.006c.295-.166.451-.421.451-.68 0-.25-.145-.503-.451-.682z\" fill-rule=\"nonzero\"></path>");
                    builder.CloseElement();
                }
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "class", "tw-text-center tw-flex-1 tw-min-w-0 tw-truncate");
                // The title attribute shows the full name on hover, because the span truncates
                // long names.
                builder.AddAttribute(40, "title", Notebook?.Name);
                builder.AddContent(41, Notebook?.Name);
                builder.CloseElement();
                if (IsInGroup)
                {
                    builder.OpenElement(42, "svg");
                    builder.AddAttribute(43, "title", L["Navigation.InGroup"].Value);
                    // The hidden twin has no path content, since it is never seen and only
                    // reserves space.
                    builder.AddAttribute(44, "class", "tw-w-4 tw-h-4 tw-invisible");
                    builder.AddAttribute(45, "fill", "currentColor");
                    builder.AddAttribute(46, "clip-rule", "evenodd");
                    builder.AddAttribute(47, "fill-rule", "evenodd");
                    builder.AddAttribute(48, "stroke-linejoin", "round");
                    builder.AddAttribute(49, "stroke-miterlimit", "2");
                    builder.AddAttribute(50, "viewBox", "0 0 24 24");
                    builder.AddAttribute(51, "xmlns", "http://www.w3.org/2000/svg");
                    builder.CloseElement();
                }
                builder.CloseElement();
                // The early return keeps the thumbnail layout from also emitting the compact
                // layout below.
                return;
            }

            // Compact layout: one bordered box with drag handle, optional group icon and dropdown
            // in the top row, an optional spinner, then the name.
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "tw-cursor-pointer tw-bg-containerwrapper-alternate tw-flex tw-flex-col tw-w-full tw-rounded-lg tw-border-2 " + (Selected ? "tw-border-headertext" : " "));
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "tw-flex tw-items-center tw-justify-between tw-px-2");
            builder.AddMarkupContent(56, "<div class=\"tw-cursor-move block-drag-handle\" draggable=\"true\"><svg class=\"fill-current tw-text-headertext tw-text-opacity-50 hover:tw-text-opacity-100 tw-w-5 tw-h-5 tw-rotate-90\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M0 0h24v24H0V0z\" fill=\"none\"></path>\r\n                <path d=\"M11 18c0 1.1-.9 2-2 2s-2-.9-2-2 .9-2 2-2 2 .9 2 2zm-2-8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 4c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"></path></svg></div>");
            // In the compact row the group icon sits between the drag handle and the dropdown and
            // has no invisible counterpart, since the name is left-aligned here.
            if (IsInGroup)
            {
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "title", L["Navigation.InGroup"].Value);
                builder.OpenElement(59, "svg");
                builder.AddAttribute(60, "title", L["Navigation.InGroup"].Value);
                builder.AddAttribute(61, "class", "tw-w-3 tw-h-3");
                builder.AddAttribute(62, "fill", "currentColor");
                builder.AddAttribute(63, "clip-rule", "evenodd");
                builder.AddAttribute(64, "fill-rule", "evenodd");
                builder.AddAttribute(65, "stroke-linejoin", "round");
                builder.AddAttribute(66, "stroke-miterlimit", "2");
                builder.AddAttribute(67, "viewBox", "0 0 24 24");
                builder.AddAttribute(68, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddMarkupContent(69, "<path d=\"m2.394 15.759s7.554 4.246 9.09 5.109c.165.093.333.132.492.132.178 0 .344-.049.484-.127 1.546-.863 9.155-5.113 9.155-5.113.246-.138.385-.393.385-.656 0-.566-.614-.934-1.116-.654 0 0-7.052 3.958-8.539 4.77-.211.115-.444.161-.722.006-1.649-.928-8.494-4.775-8.494-4.775-.502-.282-1.117.085-1.117.653 0 .262.137.517.382.655zm0-3.113s7.554 4.246 9.09 5.109c.165.093.333.132.492.132.178 0 .344-.049.484-.127 1.546-.863 9.155-5.113 9.155-5.113.246-.138.385-.393.385-.656 0-.566-.614-.934-1.116-.654 0 0-7.052 3.958-8.539 4.77-.211.115-.444.161-.722.006-1.649-.928-8.494-4.775-8.494-4.775-.502-.282-1.117.085-1.117.653 0 .262.137.517.382.655zm10.271-9.455c-.246-.128-.471-.191-.692-.191-.223 0-.443.065-.675.191l-8.884 5.005c-.276.183-.414.444-.414.698 0 .256.139.505.414.664l8.884 5.006c.221.133.447.203.678.203.223 0 .452-.065.689-.203l8.884-5.006c.295-.166.451-.421.451-.68 0-.25-.145-.503-.451-.682z\" fill-rule=\"nonzero\"></path>");
                builder.CloseElement();
                builder.CloseElement();
            }
            // Unlike the thumbnail layout, no HorizontalAnchor is passed, so the dropdown's own
            // default anchor applies.
            builder.OpenComponent<ValdetorDropdown>(70);
            builder.AddComponentParameter(71, "AutoElevate", (bool?)true);
            builder.AddComponentParameter(72, "AriaLabel", $"{L["Navigation.OptionsFor"]} {Notebook?.Name}");
            builder.AddAttribute(73, "DropdownToggleTemplate", (AspNetCore.RenderFragment)(toggleBuilder =>
            {
                toggleBuilder.AddMarkupContent(74, "<svg class=\"tw-cursor-pointer tw-h-5 tw-w-5 tw-text-headertext hover:tw-text-headertext-hover\" clip-rule=\"evenodd\" fill=\"currentColor\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\" aria-hidden=\"true\"><path d=\"m16.5 11.995c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25z\"></path></svg>");
            }));
            builder.AddAttribute(75, "ChildContent", (AspNetCore.RenderFragment)(contentBuilder =>
            {
                contentBuilder.AddContent(76, NavigationOptions);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            // Loading in compact mode shows only a small spinner line; LoadingMessage is not
            // displayed.
            if (IsLoading)
            {
                builder.AddMarkupContent(77, "<div class=\"tw-w-full tw-p-1 tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-animate-spin tw-h-3 tw-w-3 tw-text-primary\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\"><circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>\r\n                <path class=\"tw-opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path></svg></div>");
            }
            builder.OpenElement(78, "div");
            // The name row uses bold text for the selected item, matching the bold name in the
            // thumbnail layout.
            builder.AddAttribute(79, "class", "tw-cursor-pointer tw-flex tw-text-xs tw-text-center tw-text-headertext tw-pb-1 tw-px-2 " + (Selected ? "tw-font-bold" : ""));
            builder.OpenElement(80, "span");
            builder.AddAttribute(81, "class", "tw-flex-1 tw-min-w-0 tw-truncate");
            builder.AddAttribute(82, "title", Notebook?.Name);
            builder.AddContent(83, Notebook?.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
