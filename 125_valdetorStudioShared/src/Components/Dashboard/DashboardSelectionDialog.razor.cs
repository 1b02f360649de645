/*
 * Shows a dialog in which the user picks dashboards of the current project, starting from any
 * dashboards passed in as already chosen. After the first render, `SortDashboards` splits the
 * project's dashboards into two sets: notebook dashboards grouped under their investigation, and
 * general dashboards. `BuildRenderTree` then draws both sections from those collections. Clicking
 * an item adds it to `SelectedDashboards`, and its trash icon removes it; both actions re-render
 * the dialog. `Submit` hands the selection to `OnSelected` and then raises `OnClose`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components.Dialog;
using Newtonsoft.Json;

namespace valdetor.Studio.Shared.Components.Dashboard;

public class DashboardSelectionDialog: ComponentBase {
    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }
    
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }
    
    [Parameter]
    public EventCallback<List<ValdetorDashboard>> OnSelected { get; set; }
    [Parameter]
    public List<ValdetorDashboard> InitialDashboards { get; set; }
    
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Copies `InitialDashboards` into a new list so that adding or removing items never changes
    /// the caller's list; if no initial list is given, the selection stays the empty list created
    /// by the property initializer.
    /// </summary>
    protected override void OnInitialized() {
        if (InitialDashboards != null) {
            SelectedDashboards = new List<ValdetorDashboard>(InitialDashboards);
        }
    }

    /// <summary>
    /// Dashboards are loaded only after the first render, so that render shows the analysis title
    /// with no groups and no general section (`GeneralDashboards` is still null). The
    /// `StateHasChanged` call then triggers the second render with the sorted data. It runs even
    /// when there is no current project, in which case both sections stay in their initial state.
    /// </summary>
    protected override void OnAfterRender(bool firstRender) {
        if (firstRender) {
            var project = ApplicationState?.GetCurrentProject();
            if (project != null) {
                Dashboards = project.Dashboards.ToList();
                if (Dashboards != null) {
                    SortDashboards(Dashboards, project);
                }
            }
            StateHasChanged();
        }
    }

    /// <summary>
    /// Unsorted snapshot of the project's dashboards, taken once on first render; rendering reads
    /// the derived collections below instead.
    /// </summary>
    public List<ValdetorDashboard> Dashboards { get; private set; }

    public List<ValdetorDashboard> SelectedDashboards { get; private set; } = new List<ValdetorDashboard>();

    /// <summary>
    /// One group per investigation, in investigation-name order, each holding its notebook
    /// dashboards in notebook-name order.
    /// </summary>
    public List<IGrouping<ValdetorInvestigation, DashboardSelectionItem>> NotebookDashboardGroup { get; private set; } = new List<IGrouping<ValdetorInvestigation, DashboardSelectionItem>>();

    /// <summary>
    /// Null until the first sort, which keeps the general section out of the markup until data is
    /// ready.
    /// </summary>
    public List<DashboardSelectionItem> GeneralDashboards { get; private set;}

    /// <summary>
    /// Fills `NotebookDashboardGroup` and `GeneralDashboards` from the project's dashboard list.
    /// </summary>
    private void SortDashboards(List<ValdetorDashboard> dashboards, ValdetorProject project) {
        var notebookDashboards = new List<DashboardSelectionItem>();
        var generalDashboards = new List<DashboardSelectionItem>();

        foreach (var d in dashboards) {
            if (d.IsNotebookDashboard) {
                // A notebook dashboard is matched to its notebook by its `DashboardId`; if no
                // notebook is found, the dashboard is dropped and appears in neither section.
                var notebook = project.FindNotebookById(d.DashboardId);
                if (notebook != null) {
                    notebookDashboards.Add(new DashboardSelectionItem() {
                        Dashboard = d,
                        Notebook = notebook,
                        Investigation = notebook.Investigation
                    });
                }
            } else {
                generalDashboards.Add(new DashboardSelectionItem(){Dashboard =d});
            }
        }

        // Sorts before grouping because `GroupBy` keeps the order in which keys first appear. For
        // example, items (B,y), (B,x), (A,z) sort to (A,z), (B,x), (B,y), which yields group A
        // then group B, with x before y inside B.
        notebookDashboards = notebookDashboards
            .OrderBy(x => x.Investigation.Name)
            .ThenBy(x => x.Notebook.Name).ToList();

        // Groups by the investigation object itself, not its name, so two distinct investigations
        // with the same name form two separate groups.
        NotebookDashboardGroup = notebookDashboards.GroupBy(x => x.Investigation).ToList();

        // Drops general dashboards whose name parses as a GUID string. A null dashboard or null
        // name becomes an empty string, which does not parse, so such items are kept.
        generalDashboards.RemoveAll(x => Guid.TryParse(x?.Dashboard?.Name ?? "", out _));

        // Null names sort as empty strings and therefore come first.
        GeneralDashboards = generalDashboards?.OrderBy(x => x?.Dashboard?.Name ?? "")?.ToList();
    }

    /// <summary>
    /// Ignores a dashboard that is already selected, so clicking an item twice never creates a
    /// duplicate entry or triggers a re-render.
    /// </summary>
    private async Task AddSelected(ValdetorDashboard dashboard) {
        if (!SelectedDashboards.Contains(dashboard)) {
            SelectedDashboards.Add(dashboard);
            // Yields once before asking for a re-render, which is queued on the renderer's
            // dispatcher after the list has been updated.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Removing a dashboard that is not in the list does nothing, but the dialog is still
    /// re-rendered.
    /// </summary>
    private async Task RemoveSelected(ValdetorDashboard dashboard) {
        SelectedDashboards.Remove(dashboard);
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Passes the component's own selection list, not a copy, so a handler that keeps it will see
    /// later changes. The selection is delivered before the close callback runs.
    /// </summary>
    private async Task Submit() {
        await OnSelected.InvokeAsync(SelectedDashboards);
        await OnClose.InvokeAsync();
    }

    private bool IsSelected(ValdetorDashboard dashboard) {
        return SelectedDashboards?.Contains(dashboard) ?? false;
    }
    
    /// <summary>
    /// `??` binds tighter than `?:`, so a null selection list counts as "not selected" and yields
    /// the empty class.
    /// </summary>
    private string GetSelectedClass(ValdetorDashboard dashboard) {
        return SelectedDashboards?.Contains(dashboard) ?? false ? "tw-font-bold tw-bg-containerwrapper-alternate" : "";
    }

    /// <summary>
    /// Ends with a space so that the class returned by `GetSelectedClass` can be appended directly.
    /// </summary>
    private const string ItemClass = "tw-py-2 tw-cursor-pointer tw-px-8 tw-flex tw-space-x-3 tw-items-center hover:tw-bg-containerwrapper-alternate ";

    private const string SectionTitleClass = "tw-font-Poppins tw-text-primary tw-font-bold tw-text-xl tw-py-2";

    private const string TrashIconClass = "tw-w-4 tw-h-4 tw-text-secondary hover:tw-text-danger";

    private const string InvestigationIcon =
        "<svg class=\"tw-object-contain tw-h-4\" width=\"25\" height=\"25\" viewBox=\"0 0 25 25\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">" +
        "<path d=\"M12.6919 3.29889C7.61207 3.29889 3.49414 7.41682 3.49414 12.4967C3.49414 17.5762 7.61207 21.6944 12.6919 21.6944C17.7717 21.6944 21.8894 17.5762 21.8894 12.4967C21.8894 12.3865 21.885 12.277 21.8813 12.1678H12.6919V3.29889Z\" fill=\"currentColor\"></path>" +
        "<path d=\"M1.91012 12.4966C1.91012 9.61655 3.03165 6.9089 5.06811 4.87244C8.84515 1.09564 14.7489 0.714912 18.9581 3.72435H18.1851C17.7775 3.72435 17.4472 4.05466 17.4472 4.46219C17.4472 4.86973 17.7775 5.20004 18.1851 5.20004H20.9252C21.1207 5.20004 21.3086 5.12232 21.4468 4.98385C21.5853 4.84538 21.663 4.65797 21.663 4.46219V1.63378C21.663 1.22624 21.3325 0.895931 20.9252 0.895931C20.5174 0.895931 20.1873 1.22649 20.1873 1.63378V2.49017C15.293 -1.18037 8.29988 -0.793986 3.85066 3.65523C1.48906 6.01635 0.188477 9.15663 0.188477 12.4966C0.188477 15.8366 1.48906 18.9766 3.85066 21.3378C5.7093 23.1966 8.05787 24.405 10.6425 24.8322L10.9234 23.1337C8.69561 22.7652 6.67096 21.7234 5.06811 20.1206C3.03165 18.0838 1.91012 15.3764 1.91012 12.4966Z\" fill=\"currentColor\"></path>" +
        "<path d=\"M15.7036 22.8516C14.5654 23.1816 13.3853 23.3201 12.1974 23.267L12.1191 24.9867C12.3115 24.9953 12.5033 25 12.6949 25C13.8767 25 15.0474 24.8339 16.1825 24.5049C16.5585 24.3961 16.9353 24.267 17.3015 24.1224L16.6685 22.521C16.3524 22.6465 16.028 22.7579 15.7036 22.8516Z\" fill=\"currentColor\"></path>" +
        "<path d=\"M18.8912 21.3205C18.4042 21.6638 17.8848 21.9681 17.3491 22.2246L18.0921 23.7775C18.7144 23.4797 19.3167 23.1265 19.8826 22.7276C20.4678 22.3156 21.0234 21.8481 21.5335 21.338L20.316 20.1208C19.8755 20.5613 19.3962 20.9651 18.8912 21.3205Z\" fill=\"currentColor\"></path>" +
        "<path d=\"M21.8469 18.1977C21.6669 18.486 21.4714 18.7683 21.2653 19.0374C21.1529 19.1845 21.036 19.3291 20.9155 19.4712L22.2274 20.5861C22.3671 20.4213 22.5036 20.2526 22.6323 20.0841C22.8716 19.7715 23.0986 19.4437 23.3074 19.1087C23.5437 18.7299 23.7621 18.3342 23.9562 17.9321L22.4057 17.1837C22.2382 17.53 22.0503 17.8711 21.8469 18.1977Z\" fill=\"currentColor\"></path>" +
        "<path d=\"M23.1429 15.1551C23.0197 15.6419 22.861 16.1234 22.6714 16.5865L24.2649 17.2383C24.4848 16.7002 24.6685 16.1419 24.8116 15.5777L23.1429 15.1551Z\" fill=\"currentColor\"></path></svg>";

    private const string DashboardIcon =
        "<div><svg class=\"tw-object-contain tw-text-secondary  tw-h-3\" width=\"25\" height=\"25\" viewBox=\"0 0 25 25\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\">" +
        "<path d=\"M23.0469 13.2812H14.4531C13.8059 13.2812 13.2812 13.8059 13.2812 14.4531V23.0469C13.2812 23.6941 13.8059 24.2188 14.4531 24.2188H23.0469C23.6941 24.2188 24.2188 23.6941 24.2188 23.0469V14.4531C24.2188 13.8059 23.6941 13.2812 23.0469 13.2812Z\" fill=\"currentColor\"></path>" +
        "<path d=\"M10.5469 13.2812H1.95312C1.30592 13.2812 0.78125 13.8059 0.78125 14.4531V23.0469C0.78125 23.6941 1.30592 24.2188 1.95312 24.2188H10.5469C11.1941 24.2188 11.7188 23.6941 11.7188 23.0469V14.4531C11.7188 13.8059 11.1941 13.2812 10.5469 13.2812Z\" fill=\"currentColor\"></path>" +
        "<path d=\"M23.0469 0.78125H14.4531C13.8059 0.78125 13.2812 1.30592 13.2812 1.95312V10.5469C13.2812 11.1941 13.8059 11.7188 14.4531 11.7188H23.0469C23.6941 11.7188 24.2188 11.1941 24.2188 10.5469V1.95312C24.2188 1.30592 23.6941 0.78125 23.0469 0.78125Z\" fill=\"currentColor\"></path>" +
        "<path d=\"M10.5469 0.78125H1.95312C1.30592 0.78125 0.78125 1.30592 0.78125 1.95312V10.5469C0.78125 11.1941 1.30592 11.7188 1.95312 11.7188H10.5469C11.1941 11.7188 11.7188 11.1941 11.7188 10.5469V1.95312C11.7188 1.30592 11.1941 0.78125 10.5469 0.78125Z\" fill=\"currentColor\"></path></svg></div>";

    private const string TrashIconPath =
        "<path fill-rule=\"evenodd\" d=\"M16.5 4.478v.227a48.816 48.816 0 013.878.512.75.75 0 11-.256 1.478l-.209-.035-1.005 13.07a3 3 0 01-2.991 2.77H8.084a3 3 0 01-2.991-2.77L4.087 6.66l-.209.035a.75.75 0 01-.256-1.478A48.567 48.567 0 017.5 4.705v-.227c0-1.564 1.213-2.9 2.816-2.951a52.662 52.662 0 013.369 0c1.603.051 2.815 1.387 2.815 2.951zm-6.136-1.452a51.196 51.196 0 013.273 0C14.39 3.05 15 3.684 15 4.478v.113a49.488 49.488 0 00-6 0v-.113c0-.794.609-1.428 1.364-1.452zm-.355 5.945a.75.75 0 10-1.5.058l.347 9a.75.75 0 101.499-.058l-.346-9zm5.48.058a.75.75 0 10-1.498-.058l-.347 9a.75.75 0 001.5.058l.345-9z\" clip-rule=\"evenodd\"></path>";

    /// <summary>
    /// Builds the markup by hand with fixed sequence numbers. Numbers inside loops repeat on every
    /// iteration, which the diff algorithm expects for loop content. The dialog is always shown, so
    /// its visibility is controlled by whether the parent renders this component at all.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "IsDialogShown", true);
        builder.AddComponentParameter(2, "Width", "70%");
        builder.AddComponentParameter(3, "Height", "70%");
        // Closing through the dialog's own control only raises `OnClose`; nothing is sent to
        // `OnSelected`.
        builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));

        builder.AddAttribute(5, "Header", (RenderFragment)(header => {
            header.OpenElement(6, "div");
            header.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            header.AddContent(8, L["Dashboard.SelectDashboards"].Value);
            header.CloseElement();
        }));

        builder.AddAttribute(9, "Body", (RenderFragment)(body => {
            body.OpenElement(10, "div");
            body.AddAttribute(11, "class", "tw-w-full tw-h-full tw-overflow-y-auto");

            body.OpenElement(12, "div");
            body.AddAttribute(13, "class", "tw-flex tw-flex-col tw-divide-y tw-font-Poppins");
            // This list starts empty rather than null, so the analysis title is always drawn, even
            // when the project has no notebook dashboards.
            if (NotebookDashboardGroup != null) {
                body.OpenElement(14, "div");
                body.AddAttribute(15, "class", SectionTitleClass);
                body.AddContent(16, L["Dashboard.AnalysisDashboards"].Value);
                body.CloseElement();

                foreach (var investigationGroup in NotebookDashboardGroup) {
                    body.OpenElement(17, "div");
                    body.AddAttribute(18, "class", "tw-py-2");

                    body.OpenElement(19, "div");
                    body.AddAttribute(20, "class", "tw-font-bold tw-text-lg tw-text-secondary tw-py-2 tw-flex tw-items-center tw-space-x-2");
                    body.AddMarkupContent(21, InvestigationIcon);
                    body.OpenElement(22, "div");
                    body.AddContent(23, investigationGroup?.Key?.Name);
                    body.CloseElement();
                    body.CloseElement();

                    if (investigationGroup != null) {
                        // Re-groups each investigation's items by notebook, but the loops emit one
                        // flat list of items, so the display order stays the notebook-name order
                        // set in `SortDashboards`.
                        foreach (var notebookGroup in investigationGroup.GroupBy(x => x.Notebook)) {
                            foreach (var dashboard in notebookGroup) {
                                body.OpenElement(24, "div");
                                // The class is computed on every render, so the bold, highlighted
                                // style follows `SelectedDashboards` after each `AddSelected` or
                                // `RemoveSelected` re-render.
                                body.AddAttribute(25, "class", ItemClass + GetSelectedClass(dashboard.Dashboard));
                                // Clicking anywhere on the row selects its dashboard; the handler
                                // captures this loop's item.
                                body.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await AddSelected(dashboard.Dashboard)));
                                body.AddMarkupContent(27, DashboardIcon);

                                body.OpenElement(28, "div");
                                // Notebook dashboards are labelled with the notebook name followed
                                // by the localized word for dashboard, not with the dashboard's
                                // own name.
                                body.AddContent(29, dashboard.Notebook.Name);
                                body.AddContent(30, " ");
                                body.AddContent(31, L["Common.Dashboard"].Value);
                                body.CloseElement();

                                // The remove icon is rendered only for selected dashboards.
                                if (IsSelected(dashboard.Dashboard)) {
                                    body.OpenElement(32, "div");
                                    body.AddAttribute(33, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-end");
                                    // Keys the icon container by dashboard id so the diff can
                                    // match it to the right row when selections come and go.
                                    body.SetKey(dashboard.Dashboard.DashboardId);
                                    body.OpenElement(34, "svg");
                                    body.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await RemoveSelected(dashboard.Dashboard)));
                                    // Stops the click from bubbling to the row, whose handler
                                    // would otherwise run `AddSelected` and put the dashboard
                                    // straight back into the selection.
                                    body.AddEventStopPropagationAttribute(36, "onclick", true);
                                    body.AddAttribute(37, "xmlns", "http://www.w3.org/2000/svg");
                                    body.AddAttribute(38, "viewBox", "0 0 24 24");
                                    body.AddAttribute(39, "fill", "currentColor");
                                    body.AddAttribute(40, "class", TrashIconClass);
                                    body.AddMarkupContent(41, TrashIconPath);
                                    body.CloseElement();
                                    body.CloseElement();
                                }

                                body.CloseElement();
                            }
                        }
                    }

                    body.CloseElement();
                }
            }
            body.CloseElement();

            body.OpenElement(43, "div");
            body.AddAttribute(44, "class", "tw-flex tw-flex-col tw-divide-y tw-font-Poppins");
            // Null until the first sort completes; after that the title is shown even if every
            // general dashboard was filtered out.
            if (GeneralDashboards != null) {
                body.OpenElement(45, "div");
                body.AddAttribute(46, "class", SectionTitleClass);
                body.AddContent(47, L["Dashboard.GeneralDashboards"].Value);
                body.CloseElement();

                body.OpenElement(49, "div");
                body.AddAttribute(50, "class", "tw-flex tw-flex-col tw-font-Poppins");
                // Same row layout as the notebook items, except that the label is the dashboard's
                // own name.
                foreach (var dashboard in GeneralDashboards) {
                    body.OpenElement(51, "div");
                    body.AddAttribute(52, "class", ItemClass + GetSelectedClass(dashboard.Dashboard));
                    // Selects this row's dashboard; `AddSelected` skips it if it is already
                    // chosen.
                    body.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await AddSelected(dashboard.Dashboard)));
                    body.AddMarkupContent(54, DashboardIcon);

                    body.OpenElement(55, "div");
                    body.AddContent(56, dashboard.Dashboard.Name);
                    body.CloseElement();

                    // As in the notebook section, the remove icon appears only for selected
                    // dashboards and is keyed by dashboard id.
                    if (IsSelected(dashboard.Dashboard)) {
                        body.OpenElement(57, "div");
                        body.AddAttribute(58, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-end");
                        body.SetKey(dashboard.Dashboard.DashboardId);
                        body.OpenElement(59, "svg");
                        body.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await RemoveSelected(dashboard.Dashboard)));
                        // Prevents the row's select handler from firing after removal.
                        body.AddEventStopPropagationAttribute(61, "onclick", true);
                        body.AddAttribute(62, "xmlns", "http://www.w3.org/2000/svg");
                        body.AddAttribute(63, "viewBox", "0 0 24 24");
                        body.AddAttribute(64, "fill", "currentColor");
                        body.AddAttribute(65, "class", TrashIconClass);
                        body.AddMarkupContent(66, TrashIconPath);
                        body.CloseElement();
                        body.CloseElement();
                    }

                    body.CloseElement();
                }
                body.CloseElement();
            }
            body.CloseElement();

            body.CloseElement();
        }));

        // The footer has a single submit button; cancelling is left to the dialog's own close
        // control through `OnCloseDialog`.
        builder.AddAttribute(67, "Footer", (RenderFragment)(footer => {
            footer.OpenElement(68, "div");
            footer.AddAttribute(69, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
            footer.OpenElement(70, "button");
            footer.AddAttribute(71, "class", "tw-bg-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center");
            // `Submit` raises `OnSelected` and then `OnClose`, so the parent receives the
            // selection before it is told to close the dialog.
            footer.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            footer.AddContent(73, L["Common.Submit"].Value);
            footer.CloseElement();
            footer.CloseElement();
        }));

        builder.CloseComponent();
    }
    
}
