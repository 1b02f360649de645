/*
 * Renders a "Views" label followed by three clickable icon toggles, for the Explorer, Dashboard
 * and Notebook views, building the render tree by hand. At initialization the selection is copied
 * once from the parent's InitialViewType. After that, each click stores the chosen view in
 * CurrentView and raises OnViewChanged so the parent can react. During each render, GetActiveClass
 * decides from CurrentView which toggle gets the highlighted classes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Notebook.Views
{
    /// <summary>
    /// Simple view switcher component that allows switching between Explorer, Dashboard and Notebook views
    /// using icon images for better visual representation.
    /// </summary>
    public class NotebookViewSwitcher : ComponentBase
    {
        /// <summary>
        /// The trailing space matters because GetActiveClass's result is appended directly to this
        /// string; without it, the last class here and the first class returned would merge into
        /// one.
        /// </summary>
        private const string ToggleItemClass = "tw-p-0.5 tw-rounded-md tw-border-2 ";

        /// <summary>
        /// Callback when view type changes
        /// </summary>
        [Parameter]
        public EventCallback<ENotebookViewType> OnViewChanged { get; set; }

        /// <summary>
        /// Current view type, passed from parent component
        /// </summary>
        [Parameter]
        public ENotebookViewType InitialViewType { get; set; }

        /// <summary>
        /// Current selected view
        /// </summary>
        public ENotebookViewType CurrentView { get; set; }

        /// <summary>
        /// OnInitialized runs only once per component instance, so a later change to
        /// InitialViewType from the parent does not move the highlight; only clicks update
        /// CurrentView.
        /// </summary>
        protected override void OnInitialized()
        {
            CurrentView = InitialViewType;
        }

        /// <summary>
        /// Handle view change
        /// </summary>
        private async Task ChangeView(ENotebookViewType viewType)
        {
            // CurrentView is set before the parent is notified. This component re-renders once the
            // click handler bound to it completes, and that render then shows the new highlight.
            // If the parent bound no handler, InvokeAsync simply completes.
            CurrentView = viewType;
            await OnViewChanged.InvokeAsync(viewType);
        }

        /// <summary>
        /// Get CSS classes for toggle items.
        /// All explorer view types are treated as one group, so the explorer item
        /// stays highlighted while any explorer view is active.
        /// </summary>
        private string GetActiveClass(ENotebookViewType viewType)
        {
            // Both enum values are turned into their names. Any current view whose name contains
            // "Explorer", in any case, lights up the Explorer toggle. For example, with
            // CurrentView Explorer and viewType Dashboard, "Dashboard" fails the name test and the
            // values differ, so the inactive classes are returned. Dashboard and Notebook are
            // matched by plain equality only.
            return $"{CurrentView}".Contains("Explorer", StringComparison.OrdinalIgnoreCase) && $"{viewType}".Contains("Explorer", StringComparison.OrdinalIgnoreCase) ? "tw-text-primary tw-border-primary" :
                   CurrentView == viewType ? "tw-text-primary tw-border-primary" :
                   "tw-text-bodytext tw-border-transparent hover:tw-text-secondary"
                   ;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals in source order so the diffing can match frames
            // between renders; a new element needs its own unused numbers rather than a reuse of
            // existing ones.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-3");
            // Markup content is inserted as raw HTML and is not diffed element by element; the
            // trailing whitespace only spaces the inline output.
            builder.AddMarkupContent(2, "<div class=\"tw-font-Poppins tw-text-xs tw-font-semibold tw-tracking-wider\">Views</div>\r\n    ");

            // Explorer view
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", ToggleItemClass + GetActiveClass(ENotebookViewType.Explorer));
            builder.AddAttribute(5, "title", "Explorer View");
            // Each render creates a new callback whose lambda captures a fixed enum value; it is
            // bound to this component, which is what triggers its re-render after a click.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ChangeView(ENotebookViewType.Explorer)));
            // This icon is the only one rotated by 180 degrees via its tw-rotate-180 class.
            builder.AddMarkupContent(7, "<svg fill=\"currentColor\" class=\"tw-h-5 tw-w-5 tw-rotate-180\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m15.4 19.25c0-.414.336-.75.75-.75h5.1c.414 0 .75.336.75.75s-.336.75-.75.75h-5.1c-.414 0-.75-.336-.75-.75zm-1.4-14.25c0-.53-.47-1-1-1h-10c-.53 0-1 .47-1 1v14c0 .53.47 1 1 1h10c.53 0 1-.47 1-1zm1.4 10.625c0-.414.336-.75.75-.75h5.1c.414 0 .75.336.75.75s-.336.75-.75.75h-5.1c-.414 0-.75-.336-.75-.75zm0-3.625c0-.414.336-.75.75-.75h5.1c.414 0 .75.336.75.75s-.336.75-.75.75h-5.1c-.414 0-.75-.336-.75-.75zm0-3.625c0-.414.336-.75.75-.75h5.1c.414 0 .75.336.75.75s-.336.75-.75.75h-5.1c-.414 0-.75-.336-.75-.75zm0-3.625c0-.414.336-.75.75-.75h5.1c.414 0 .75.336.75.75s-.336.75-.75.75h-5.1c-.414 0-.75-.336-.75-.75z\" fill-rule=\"nonzero\"></path></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n    ");

            // Dashboard view
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", ToggleItemClass + GetActiveClass(ENotebookViewType.Dashboard));
            builder.AddAttribute(11, "title", "Dashboard View");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ChangeView(ENotebookViewType.Dashboard)));
            builder.AddMarkupContent(13, "<svg clip-rule=\"evenodd\" fill=\"currentColor\" class=\"tw-h-5 tw-w-5\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m21 12.7h-18v7.3c0 .62.519 1 1 1h16c.621 0 1-.52 1-1zm-18-1.4h18v-7.3c0-.478-.379-1-1-1h-16c-.478 0-1 .379-1 1z\" fill-rule=\"nonzero\"></path></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n    ");

            // Notebook view
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", ToggleItemClass + GetActiveClass(ENotebookViewType.Notebook));
            builder.AddAttribute(17, "title", "Notebook View");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ChangeView(ENotebookViewType.Notebook)));
            builder.AddMarkupContent(19, "<svg fill=\"currentColor\" class=\"tw-h-5 tw-w-5\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m21 4c0-.478-.379-1-1-1h-16c-.62 0-1 .519-1 1v16c0 .621.52 1 1 1h16c.478 0 1-.379 1-1z\" fill-rule=\"nonzero\"></path></svg>");
            builder.CloseElement();

            // Closes the outer flex container; every OpenElement above needs exactly one matching
            // CloseElement or the render tree is malformed.
            builder.CloseElement();
        }
    }
}
