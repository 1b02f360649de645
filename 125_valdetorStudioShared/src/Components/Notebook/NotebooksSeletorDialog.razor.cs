/*
 * Shows a dialog where the user picks notebooks from the current project, grouped under their
 * investigations, and returns the picked list to the parent. The starting selection is copied from
 * InitialNotebooks at initialization. The notebook list is loaded only after the first render, so
 * the body stays empty until the follow-up render. Clicking a row adds its notebook and clicking
 * its trash icon removes it. Submit passes SelectedNotebooks to OnNotebooksSelected and then
 * raises OnClose.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Components.Notebook
{
    public class NotebooksSeletorDialog : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }
     
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }


        [Parameter]
        public EventCallback<List<ValdetorNotebook>> OnNotebooksSelected { get; set; }

        [Parameter]
        public List<ValdetorNotebook> InitialNotebooks { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Never null: it starts empty and is only replaced by a copy of InitialNotebooks. The
        /// rows, the helpers and the submit callback all read this one list.
        /// </summary>
        public List<ValdetorNotebook> SelectedNotebooks { get; private set; } = new List<ValdetorNotebook>();

        /// <summary>
        /// Stays null unless the first render finds a current project; after loading, it holds only
        /// non-base-knowledge notebooks in sorted order.
        /// </summary>
        public List<ValdetorNotebook> Notebooks { get; private set; }

        /// <summary>
        /// Holds a deferred LINQ query over Notebooks, so every render that enumerates it regroups
        /// and re-sorts the list.
        /// </summary>
        public IEnumerable<IGrouping<ValdetorInvestigation, ValdetorNotebook>> InvestigationGroups { get; private set; }

        protected override void OnInitialized()
        {
            // Copying into a new list means adds and removes change only this dialog's selection,
            // not the list object the parent passed in. With no initial notebooks, the empty
            // default list is kept.
            if (InitialNotebooks != null)
            {
                SelectedNotebooks = new(InitialNotebooks);
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // The cascaded state may be absent. In that case the null-conditional leaves
                // Notebooks and InvestigationGroups null, and the body renders no groups.
                var project = ApplicationState?.GetCurrentProject();
                if (project != null)
                {
                    Notebooks = project.GetAllNotebooks();
                    if (Notebooks != null)
                    {
                        // Example, written as (investigation, name) with none marked base
                        // knowledge: (B, x), (A, z), (A, y) sort to A/y, A/z, B/x.
                        Notebooks = Notebooks.Where(x => x.Investigation.IsBaseKnowledge == false)
                            .OrderBy(x => x.Investigation.Name)
                            .ThenBy(x => x.Name)
                            .ToList();

                        // GroupBy keeps the order in which keys and elements first appear, so the
                        // example yields group A holding y, z, then group B holding x. The stable
                        // OrderBy on key name keeps that order. Keys are matched by
                        // ValdetorInvestigation equality, not by name.
                        InvestigationGroups = Notebooks.GroupBy(x => x.Investigation).OrderBy(x => x.Key.Name);
                    }
                }

                // This render is needed because loading happens after the first render; without it
                // the groups would not appear until another event caused a render. It runs even
                // when no project was found.
                StateHasChanged();
            }
        }


        /// <summary>
        /// The Contains check keeps each notebook in the selection at most once, judged by
        /// ValdetorNotebook equality.
        /// </summary>
        private async Task AddSelectedNotebook(ValdetorNotebook notebook)
        {
            if(!SelectedNotebooks.Contains(notebook))
            {
                SelectedNotebooks.Add(notebook);
                // The short pause makes the method yield. The re-render is then marshalled through
                // InvokeAsync onto the component's dispatcher, so the row's bold class and trash
                // icon reflect the new list.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task RemoveSelectedNotebook(ValdetorNotebook notebook)
        {
            // List.Remove changes nothing when the notebook is absent, and removes only the first
            // matching entry when it is present.
            SelectedNotebooks.Remove(notebook);
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task SubmitNotebooks()
        {
            // Passes the dialog's own SelectedNotebooks instance, not a copy. The selection
            // callback is awaited before OnClose runs.
            await OnNotebooksSelected.InvokeAsync(SelectedNotebooks);
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Both helpers use Contains, so selection is judged by ValdetorNotebook equality, the same
        /// test AddSelectedNotebook applies.
        /// </summary>
        private bool IsSelected(ValdetorNotebook notebook) => this.SelectedNotebooks?.Contains(notebook) == true;

        private string GetSelectedClass(ValdetorNotebook notebook) => this.SelectedNotebooks?.Contains(notebook) == true ? "tw-font-bold tw-bg-containerwrapper-alternate" : "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position, including inside the loops, so the
            // diff can match frames between renders. Header, Body and Footer go to SuperDialog as
            // RenderFragment lambdas.
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "Width", "70%");
            builder.AddComponentParameter(3, "Height", "70%");
            // This close path raises only OnClose; OnNotebooksSelected is not invoked here.
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));
            builder.AddAttribute(5, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(6, "div");
                header.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(8, L["Notebook.Selector.Title"].Value);
                header.CloseElement();
            }));
            builder.AddAttribute(9, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(10, "div");
                body.AddAttribute(11, "class", "tw-w-full tw-h-full tw-overflow-y-auto");
                body.OpenElement(12, "div");
                body.AddAttribute(13, "class", "tw-flex tw-flex-col tw-divide-y tw-font-Poppins");

                // Null until the first-render load finds a project, so the first render, or any
                // render without a project, shows an empty list.
                if (InvestigationGroups != null)
                {
                    foreach (var group in InvestigationGroups)
                    {
                        body.OpenElement(14, "div");
                        body.AddAttribute(15, "class", "tw-py-2");

                        body.OpenElement(16, "div");
                        body.AddAttribute(17, "class", "tw-font-bold tw-text-lg tw-text-headertext tw-py-2 tw-flex tw-items-center tw-space-x-2");
                        body.AddMarkupContent(18, "<svg class=\"tw-object-contain tw-h-4\" width=\"25\" height=\"25\" viewBox=\"0 0 25 25\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M12.6919 3.29889C7.61207 3.29889 3.49414 7.41682 3.49414 12.4967C3.49414 17.5762 7.61207 21.6944 12.6919 21.6944C17.7717 21.6944 21.8894 17.5762 21.8894 12.4967C21.8894 12.3865 21.885 12.277 21.8813 12.1678H12.6919V3.29889Z\" fill=\"currentColor\"></path>\r\n                                    <path d=\"M1.91012 12.4966C1.91012 9.61655 3.03165 6.9089 5.06811 4.87244C8.84515 1.09564 14.7489 0.714912 18.9581 3.72435H18.1851C17.7775 3.72435 17.4472 4.05466 17.4472 4.46219C17.4472 4.86973 17.7775 5.20004 18.1851 5.20004H20.9252C21.1207 5.20004 21.3086 5.12232 21.4468 4.98385C21.5853 4.84538 21.663 4.65797 21.663 4.46219V1.63378C21.663 1.22624 21.3325 0.895931 20.9252 0.895931C20.5174 0.895931 20.1873 1.22649 20.1873 1.63378V2.49017C15.293 -1.18037 8.29988 -0.793986 3.85066 3.65523C1.48906 6.01635 0.188477 9.15663 0.188477 12.4966C0.188477 15.8366 1.48906 18.9766 3.85066 21.3378C5.7093 23.1966 8.05787 24.405 10.6425 24.8322L10.9234 23.1337C8.69561 22.7652 6.67096 21.7234 5.06811 20.1206C3.03165 18.0838 1.91012 15.3764 1.91012 12.4966Z\" fill=\"currentColor\"></path>\r\n                                    <path d=\"M15.7036 22.8516C14.5654 23.1816 13.3853 23.3201 12.1974 23.267L12.1191 24.9867C12.3115 24.9953 12.5033 25 12.6949 25C13.8767 25 15.0474 24.8339 16.1825 24.5049C16.5585 24.3961 16.9353 24.267 17.3015 24.1224L16.6685 22.521C16.3524 22.6465 16.028 22.7579 15.7036 22.8516Z\" fill=\"currentColor\"></path>\r\n                                    <path d=\"M18.8912 21.3205C18.4042 21.6638 17.8848 21.9681 17.3491 22.2246L18.0921 23.7775C18.7144 23.4797 19.3167 23.1265 19.8826 22.7276C20.4678 22.3156 21.0234 21.8481 21.5335 21.338L20.316 20.1208C19.8755 20.5613 19.3962 20.9651 18.8912 21.3205Z\" fill=\"currentColor\"></path>\r\n                                    <path d=\"M21.8469 18.1977C21.6669 18.486 21.4714 18.7683 21.2653 19.0374C21.1529 19.1845 21.036 19.3291 20.9155 19.4712L22.2274 20.5861C22.3671 20.4213 22.5036 20.2526 22.6323 20.0841C22.8716 19.7715 23.0986 19.4437 23.3074 19.1087C23.5437 18.7299 23.7621 18.3342 23.9562 17.9321L22.4057 17.1837C22.2382 17.53 22.0503 17.8711 21.8469 18.1977Z\" fill=\"currentColor\"></path>\r\n                                    <path d=\"M23.1429 15.1551C23.0197 15.6419 22.861 16.1234 22.6714 16.5865L24.2649 17.2383C24.4848 16.7002 24.6685 16.1419 24.8116 15.5777L23.1429 15.1551Z\" fill=\"currentColor\"></path></svg>\r\n                                ");
                        body.OpenElement(19, "div");
                        body.AddContent(20, group.Key.Name);
                        body.CloseElement();
                        body.CloseElement();

                        foreach (var notebook in group)
                        {
                            body.OpenElement(21, "div");
                            body.AddAttribute(22, "class", "tw-py-2 tw-cursor-pointer tw-px-8 tw-flex tw-space-x-3 tw-items-center hover:tw-bg-containerwrapper-alternate " + GetSelectedClass(notebook));
                            // Clicking an already selected row calls AddSelectedNotebook again,
                            // which then does nothing.
                            body.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await AddSelectedNotebook(notebook)));
                            body.AddMarkupContent(24, "<div><i class=\"tw-text-xs fa fa-book tw-text-headertext\"></i></div>\r\n                                    ");

                            body.OpenElement(25, "div");
                            body.AddContent(26, notebook.Name);
                            body.CloseElement();

                            if (IsSelected(notebook))
                            {
                                body.OpenElement(27, "div");
                                body.AddAttribute(28, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-end");
                                // The key ties this icon container to the notebook id, so the diff
                                // keeps its element identity per notebook as selections change.
                                body.SetKey(notebook.NotebookId);

                                body.OpenElement(29, "svg");
                                body.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await RemoveSelectedNotebook(notebook)));
                                // Stops the click from bubbling up to the row's onclick. Without
                                // it, removing a notebook would at once add it back through
                                // AddSelectedNotebook.
                                body.AddEventStopPropagationAttribute(31, "onclick", true);
                                body.AddAttribute(32, "xmlns", "http://www.w3.org/2000/svg");
                                body.AddAttribute(33, "viewBox", "0 0 24 24");
                                body.AddAttribute(34, "fill", "currentColor");
                                body.AddAttribute(35, "class", "tw-w-4 tw-h-4 tw-text-headertext hover:tw-text-danger");
                                body.AddMarkupContent(36, "<path fill-rule=\"evenodd\" d=\"M16.5 4.478v.227a48.816 48.816 0 013.878.512.75.75 0 11-.256 1.478l-.209-.035-1.005 13.07a3 3 0 01-2.991 2.77H8.084a3 3 0 01-2.991-2.77L4.087 6.66l-.209.035a.75.75 0 01-.256-1.478A48.567 48.567 0 017.5 4.705v-.227c0-1.564 1.213-2.9 2.816-2.951a52.662 52.662 0 013.369 0c1.603.051 2.815 1.387 2.815 2.951zm-6.136-1.452a51.196 51.196 0 013.273 0C14.39 3.05 15 3.684 15 4.478v.113a49.488 49.488 0 00-6 0v-.113c0-.794.609-1.428 1.364-1.452zm-.355 5.945a.75.75 0 10-1.5.058l.347 9a.75.75 0 101.499-.058l-.346-9zm5.48.058a.75.75 0 10-1.498-.058l-.347 9a.75.75 0 001.5.058l.345-9z\" clip-rule=\"evenodd\"></path>");
                                body.CloseElement();

                                body.CloseElement();
                            }

                            body.CloseElement();
                        }

                        body.CloseElement();
                    }
                }

                body.CloseElement();
                body.CloseElement();
            }));
            builder.AddAttribute(37, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(38, "div");
                footer.AddAttribute(39, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                footer.OpenElement(40, "button");
                footer.AddAttribute(41, "class", "tw-bg-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center");
                // This button is the only path that reports the selection. SubmitNotebooks also
                // closes the dialog.
                footer.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitNotebooks));
                footer.AddContent(43, L["Common.Submit"].Value);
                footer.CloseElement();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
