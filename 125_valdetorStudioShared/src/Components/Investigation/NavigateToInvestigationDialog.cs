/*
 * Shows a modal list of investigations in a sortable grid and sends the user to the first notebook
 * of the one they pick. BuildRenderTree nests header, body and footer fragments inside a
 * SuperDialog. Each row's link cell calls NavigationToInvestigation, which navigates and then
 * invokes OnClose. The dialog's own close callback, the footer button and the link cell all end in
 * OnClose. IsDialogShown is always true, so the parent must stop rendering the component to hide
 * it.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid;
using valdetor.Studio.Shared.Resources;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Shared.Components.Investigation
{
    /// <summary>
    /// Modal for selecting an Investigation to navigate to.
    /// </summary>
    public class NavigateToInvestigationDialog : ComponentBase
    {
        /// <summary>
        /// Supplies the localized title, the empty-state label and the close button text.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// When null, the body shows a not-applicable label instead of the grid. An empty list
        /// still renders the grid.
        /// </summary>
        [Parameter] public List<ValdetorInvestigation>? Investigations { get; set; }
        /// <summary>
        /// Raised by every close path this component wires up. The parent decides what closing
        /// means.
        /// </summary>
        [Parameter] public EventCallback OnClose { get; set; }
        [Inject] public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// Sorts the notebooks by NotebookOrder and takes the first. For example, with orders 3, 1
        /// and 2 it navigates to the notebook with order 1. A null investigation or one with no
        /// notebooks skips navigation and only closes the dialog.
        /// </summary>
        private async Task NavigationToInvestigation(ValdetorInvestigation investigation)
        {
            if (investigation != null)
            {
                var firstNotebook = investigation.NotebookList
                    .OrderBy(x => x.NotebookOrder)
                    .FirstOrDefault();

                if (firstNotebook != null)
                {
                    // The relative path is resolved against the app's base URI. forceLoad false
                    // keeps routing in the client with no full page reload. The dialog is closed
                    // after navigation starts.
                    Navigator.NavigateTo($"analysis/{firstNotebook.NotebookId}", forceLoad: false);
                    await OnClose.InvokeAsync();
                    return;
                }
            }

            // Closing still happens when there is no notebook to open, so the user is never left
            // with a dialog that does nothing.
            await OnClose.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the renderer can match frames across
            // re-renders when diffing.
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "70%");
            builder.AddComponentParameter(2, "Height", "85%");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "HideCloseButton", true);
            // Routes the dialog's own close request to the same OnClose callback.
            builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));
            builder.AddAttribute(6, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(7, "div");
                header.AddAttribute(8, "class", "tw-text-secondary tw-font-bold tw-text-2xl");
                header.AddContent(9, L["Investigation.Navigate.Title"]);
                header.CloseElement();
            }));
            builder.AddAttribute(10, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(11, "div");
                body.AddAttribute(12, "class", "tw-w-full tw-flex tw-h-full tw-items-center tw-justify-center tw-overflow-hidden");
                if (Investigations != null)
                {
                    body.OpenComponent<SuperDataGrid<ValdetorInvestigation>>(13);
                    // The grid parameter is typed as ICollection, which List already implements,
                    // so the cast only satisfies the parameter type.
                    body.AddComponentParameter(14, "Items", (ICollection<ValdetorInvestigation>)Investigations);
                    // No row selection, so the link column is the only way to navigate.
                    body.AddComponentParameter(15, "GridSelectionMode", ESuperDataGridSelectionMode.None);
                    body.AddComponentParameter(16, "GridDataType", ESuperDataGridType.Object);
                    body.AddComponentParameter(17, "AllowSorting", true);
                    body.AddAttribute(18, "ChildContent", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<SuperDataGridColumn<ValdetorInvestigation>>(19);
                        // Each column is bound by a lambda. The value is boxed to object so one
                        // expression type fits both string and date columns.
                        columns.AddComponentParameter(20, "Expression", (Expression<Func<ValdetorInvestigation, object>>)(x => x.Name));
                        columns.CloseComponent();

                        columns.OpenComponent<SuperDataGridColumn<ValdetorInvestigation>>(22);
                        columns.AddComponentParameter(23, "Expression", (Expression<Func<ValdetorInvestigation, object>>)(x => x.DateCreated));
                        columns.CloseComponent();

                        columns.OpenComponent<SuperDataGridColumn<ValdetorInvestigation>>(25);
                        columns.AddComponentParameter(26, "Title", "");
                        // The templated fragment receives the row item as context, so each
                        // rendered cell captures its own investigation.
                        columns.AddAttribute(27, "ChildContent", (RenderFragment<ValdetorInvestigation>)(context => cell =>
                        {
                            cell.OpenElement(28, "div");
                            cell.AddAttribute(29, "class", "tw-flex tw-items-center tw-justify-center tw-cursor-pointer");
                            // Passing this as the receiver makes the component re-render after the
                            // handler completes.
                            cell.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationToInvestigation(context)));
                            cell.AddMarkupContent(31, "<i class=\"fas fa-link\"></i>");
                            cell.CloseElement();
                        }));
                        columns.CloseComponent();
                    }));
                    body.CloseComponent();
                }
                else
                {
                    // Fallback shown only when Investigations is null.
                    body.OpenElement(32, "div");
                    body.AddAttribute(33, "class", "tw-w-full tw-flex tw-h-full tw-items-center tw-justify-center tw-overflow-hidden");
                    body.AddContent(34, L["Label.NotApplicable"]);
                    body.CloseElement();
                }
                body.CloseElement();
            }));
            builder.AddAttribute(35, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(36, "div");
                footer.AddAttribute(37, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");
                footer.OpenComponent<SuperButton>(38);
                // The footer close button goes through OnClose like the other close paths.
                footer.AddComponentParameter(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync(true)));
                footer.AddComponentParameter(40, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(41, "ButtonClassColor", "danger");
                footer.AddAttribute(42, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(43, L["Action.Close"]);
                }));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
