/*
 * Shows a modal dialog that lists the current project's datasets and lets the user build a
 * selection, then hands that selection back through callbacks. The selection is seeded from
 * InitialDatasets during initialization. The dataset list is fetched only after the first render,
 * so the body shows no rows until that load triggers a second render. Clicking a row adds it to
 * SelectedDatasets, and clicking its trash icon removes it. Submit reports the selection first and
 * then requests closing, while the dialog's own close action only calls OnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Super.Components.Dialog;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.Dataset
{
    public class DatasetSelectionDialog : ComponentBase
    {
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public ValdetorDbService? DbService { get; set; }

        [Inject]
        public required Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

        [Parameter]
        public EventCallback<List<TblDataset>> OnDatasetsSelected { get; set; }

        [Parameter]
        public List<TblDataset>? InitialDatasets { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Stays null until the first-render load finds a current project, and BuildRenderTree
        /// skips the rows while it is null.
        /// </summary>
        public List<TblDataset> Datasets { get; private set; }
        /// <summary>
        /// Holds the working selection that the row handlers change and that Submit passes out, in
        /// the order the datasets were added.
        /// </summary>
        public List<TblDataset> SelectedDatasets { get; private set; } = new List<TblDataset>();

        protected override void OnInitialized()
        {
            if (InitialDatasets != null)
            {
                // Copies the caller's items into this component's list, so later adds and removes
                // do not change the InitialDatasets list itself.
                SelectedDatasets.AddRange(InitialDatasets);
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender == true)
            {
                var project = ApplicationState?.GetCurrentProject();

                if (project != null)
                {
                    // Runs only when a current project exists, and the null-conditional chain
                    // leaves Datasets null if the service or database is missing.
                    Datasets = DbService?.Database?.Datasets.GetAllDatasets(project.ProjectId).ToList();
                }

                // Re-renders once so the rows loaded after the first render become visible, and
                // without this call the list would stay empty until some other event. It also runs
                // when no project was found, which just renders the same empty body again.
                StateHasChanged();
            }
        }

        private async Task AddSelected(TblDataset dataset)
        {
            // List.Contains uses the dataset type's equality, whereas IsSelected and
            // GetSelectedClass match on DatasetId.
            if (!SelectedDatasets.Contains(dataset))
            {
                SelectedDatasets.Add(dataset);

                // Yields briefly before asking for a re-render through the component's dispatcher.
                await Task.Delay(1);

                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task RemoveSelected(TblDataset dataset)
        {
            // Removing an item that is not in the list leaves it unchanged, and the re-render
            // still happens.
            SelectedDatasets.Remove(dataset);

            await Task.Delay(1);

            await InvokeAsync(StateHasChanged);
        }

        private async Task Submit()
        {
            // The parent is notified before OnClose, so it has the selection before being asked to
            // close the dialog.
            await OnDatasetsSelected.InvokeAsync(SelectedDatasets);
            await OnClose.InvokeAsync();
        }

        private bool IsSelected(TblDataset dataset)
        {
            // Matches by DatasetId rather than by object reference, and it yields false if the
            // list were ever null.
            return SelectedDatasets?.Any(x => x.DatasetId == dataset.DatasetId) ?? false;
        }

        private string GetSelectedClass(TblDataset dataset)
        {
            // Uses the same DatasetId test as IsSelected, so highlighting and the trash icon
            // always appear together.
            if (SelectedDatasets?.Any(x => x.DatasetId == dataset.DatasetId) ?? false)
            {
                return "tw-font-bold tw-bg-containerwrapper-alternate";
            }

            return "";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "Width", "70%");
            builder.AddComponentParameter(3, "Height", "70%");
            // Closing through the dialog frame only raises OnClose, so the selection is discarded
            // rather than submitted.
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));

            builder.AddAttribute(5, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(6, "div");
                header.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(8, L["Dataset.SelectDatasets"].Value);
                header.CloseElement();
            }));

            builder.AddAttribute(9, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(10, "div");
                body.AddAttribute(11, "class", "tw-w-full tw-h-full tw-overflow-y-auto");
                body.OpenElement(12, "div");
                body.AddAttribute(13, "class", "tw-flex tw-flex-col tw-divide-y tw-font-Poppins");

                if (Datasets != null)
                {
                    foreach (var dataset in Datasets)
                    {
                        body.OpenElement(14, "div");
                        // The selected-state classes are appended to the base row classes, and
                        // unselected rows get an empty suffix.
                        body.AddAttribute(15, "class", "tw-py-2 tw-cursor-pointer tw-px-8 tw-flex tw-space-x-3 tw-items-center hover:tw-bg-containerwrapper-alternate " + GetSelectedClass(dataset));
                        body.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await AddSelected(dataset)));
                        // Keying each row by DatasetId lets the renderer keep row elements matched
                        // to their datasets across re-renders, even though sequence numbers 14 to
                        // 29 repeat on every loop iteration.
                        body.SetKey(dataset.DatasetId);
                        body.AddMarkupContent(17, "<div><i class=\"tw-text-xs fa fa-book tw-text-secondary\"></i></div>\r\n                            ");
                        body.OpenElement(18, "div");
                        body.AddContent(19, dataset.DatasetName);
                        body.CloseElement();

                        // The remove icon is rendered only for rows already in the selection.
                        if (IsSelected(dataset))
                        {
                            body.OpenElement(20, "div");
                            body.AddAttribute(21, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-end");
                            body.OpenElement(22, "svg");
                            body.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await RemoveSelected(dataset)));
                            // Stops the click from bubbling to the row's onclick, which would
                            // otherwise call AddSelected right after the removal and put the
                            // dataset back.
                            body.AddEventStopPropagationAttribute(24, "onclick", true);
                            body.AddAttribute(25, "xmlns", "http://www.w3.org/2000/svg");
                            body.AddAttribute(26, "viewBox", "0 0 24 24");
                            body.AddAttribute(27, "fill", "currentColor");
                            body.AddAttribute(28, "class", "tw-w-4 tw-h-4 tw-text-secondary hover:tw-text-danger");
                            body.AddMarkupContent(29, "<path fill-rule=\"evenodd\" d=\"M16.5 4.478v.227a48.816 48.816 0 013.878.512.75.75 0 11-.256 1.478l-.209-.035-1.005 13.07a3 3 0 01-2.991 2.77H8.084a3 3 0 01-2.991-2.77L4.087 6.66l-.209.035a.75.75 0 01-.256-1.478A48.567 48.567 0 017.5 4.705v-.227c0-1.564 1.213-2.9 2.816-2.951a52.662 52.662 0 013.369 0c1.603.051 2.815 1.387 2.815 2.951zm-6.136-1.452a51.196 51.196 0 013.273 0C14.39 3.05 15 3.684 15 4.478v.113a49.488 49.488 0 00-6 0v-.113c0-.794.609-1.428 1.364-1.452zm-.355 5.945a.75.75 0 10-1.5.058l.347 9a.75.75 0 101.499-.058l-.346-9zm5.48.058a.75.75 0 10-1.498-.058l-.347 9a.75.75 0 001.5.058l.345-9z\" clip-rule=\"evenodd\"></path>");
                            body.CloseElement();
                            body.CloseElement();
                        }

                        body.CloseElement();
                    }
                }

                body.CloseElement();
                body.CloseElement();
            }));

            builder.AddAttribute(30, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(31, "div");
                footer.AddAttribute(32, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                footer.OpenElement(33, "button");
                footer.AddAttribute(34, "class", "tw-bg-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center");
                // Binds directly to Submit, so one click both reports the selection and triggers
                // closing.
                footer.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                footer.AddContent(36, L["Action.Submit"].Value);
                footer.CloseElement();
                footer.CloseElement();
            }));

            builder.CloseComponent();
        }
    }
}
