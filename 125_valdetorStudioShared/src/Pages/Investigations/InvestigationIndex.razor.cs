/*
 * Blazor page component that lists the current project's investigations and investigation folders
 * as a grid, built with RenderTreeBuilder calls in BuildRenderTree. After the first render it can
 * switch to the project named by the ProjectId query value. RefreshInvestigationGrid then rebuilds
 * InvestigationGrid from the database and picks CurrentGrid, which is either the top-level rows or
 * one folder's investigations. Row menus and folder header actions set a target
 * (TargetInvestigation or SelectedFolder) and a dialog flag, and RenderDialogs shows the matching
 * dialog, whose callbacks clear the flag or refresh. Drag-and-drop reorders arrive as
 * SortableJSEvent messages on the session bus, subscribed in OnInitializedAsync and released in
 * Dispose, and each new order value is written both to the grid rows and to the database.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Actions;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Helpers;
using valdetor.Engine.Project;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Sortable;
using valdetor.SolutionIO;
using valdetor.Studio.ExportData;
using valdetor.Studio.Helpers;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Investigations
{
    /// <summary>
    /// Both routes render this same component, and nothing in the shown code tells them apart. The
    /// optional ProjectId comes from the query string, and the same policy constant also gates each
    /// row's options menu through AuthorizeView.
    /// </summary>
    [Authorize(Policy = ManagePolicy)]
    [Layout(typeof(ValdetorLayout))]
    [Route("/investigations")]
    [Route("/investigations/new")]
    public class InvestigationIndex : ComponentBase, IDisposable
    {
        /// <summary>
        /// Policy name shared by the class-level Authorize attribute and the AuthorizeView around
        /// every row menu, so changing it changes both checks.
        /// </summary>
        private const string ManagePolicy = "InvestigationManagePolicy";

        /// <summary>
        /// Nine column widths shared by the header row and every investigation and folder row,
        /// which keeps headers and cells aligned. Each row type emits exactly nine cells to fill
        /// them; for example, a folder row has an icon cell, a name cell, six empty divs and the
        /// menu cell.
        /// </summary>
        private const string GridColumns = "grid-template-columns:0.5fr 5fr 5fr 1.5fr 2fr 2fr 2fr 2fr 0.5fr;";

        /// <summary>
        /// CSS utility classes for the dropdown panel that holds the row menu items.
        /// </summary>
        private const string MenuContainerClass = "tw-absolute tw-bg-background tw-right-0 tw-top-8 tw-py-1 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-20 tw-font-Poppins tw-text-sm tw-text-headertext";

        private const string MenuItemClass = "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group";

        /// <summary>
        /// Same as MenuItemClass except that it adds a top border and drops tw-group; it is used
        /// only for the delete entry.
        /// </summary>
        private const string MenuDeleteItemClass = "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-border-t";

        /// <summary>
        /// SVG path data kept apart from its surrounding markup so EditIcon, DeleteIcon and
        /// DragHandle can wrap the same path with different size and colour classes.
        /// </summary>
        private const string EditPath = "M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z";

        private const string DeletePath = "m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z";

        private const string DragHandlePath = "M11 18c0 1.1-.9 2-2 2s-2-.9-2-2 .9-2 2-2 2 .9 2 2zm-2-8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 4c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z";

        /// <summary>
        /// Fixed SVG markup strings passed to AddMarkupContent, so they are emitted as raw HTML and
        /// are not escaped.
        /// </summary>
        private const string FolderHeaderIcon = """<div><svg class="tw-h-3.5 tw-w-3.5" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M11 5c-1.629 0-2.305-1.058-4-3h-7v20h24v-17h-13z"></path></svg></div>""";

        private const string BackIcon = """<svg xmlns="http://www.w3.org/2000/svg" fill="none" viewBox="0 0 24 24" stroke-width="3" stroke="currentColor" class="tw-w-3 tw-h-3"><path stroke-linecap="round" stroke-linejoin="round" d="M15.75 19.5L8.25 12l7.5-7.5"></path></svg>""";

        private const string FolderRowIcon = """<svg class="tw-w-3 tw-h-3" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M2 9l-1-7h5.694c1.265 1.583 1.327 2 3.306 2h13l-1 5h-4.193l-3.9-3-1.464 1.903 1.428 1.097h-1.971l-3.9-3-2.307 3h-3.693zm-2 2l2 11h20l2-11h-24z"></path></svg>""";

        private const string MenuToggleMarkup = """<div class="tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover"><svg xmlns="http://www.w3.org/2000/svg" fill="none" viewBox="0 0 24 24" stroke-width="2" stroke="currentColor" class="tw-w-6 tw-h-6" aria-hidden="true"><path stroke-linecap="round" stroke-linejoin="round" d="M12 6.75a.75.75 0 110-1.5.75.75 0 010 1.5zM12 12.75a.75.75 0 110-1.5.75.75 0 010 1.5zM12 18.75a.75.75 0 110-1.5.75.75 0 010 1.5z"></path></svg></div>""";

        private const string CopyIcon = """<svg class="tw-w-4 tw-h-4" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M10 19h10v1h-10v-1zm14-13v18h-18v-6h-6v-18h18v6h6zm-18 0h10v-4h-14v14h4v-10zm16 2h-1.93c-.669 0-1.293.334-1.664.891l-1.406 2.109h-3.930l-1.406-2.109c-.371-.557-.995-.891-1.664-.891h-2v14h14v-14zm-12 6h10v-1h-10v1zm0 3h10v-1h-10v1z"></path></svg>""";

        private const string ExportIcon = """<svg class="tw-w-4 tw-h-4" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M15 10h4l-7 8-7-8h4v-10h6v10zm6 9v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z"></path></svg>""";

        private const string MoveIcon = """<svg xmlns="http://www.w3.org/2000/svg" class="tw-w-4 tw-h-4" fill="currentColor" viewBox="0 0 24 24"><path d="M19.5 13c-2.483 0-4.5 2.015-4.5 4.5s2.017 4.5 4.5 4.5 4.5-2.015 4.5-4.5-2.017-4.5-4.5-4.5zm2.5 5h-2v2h-1v-2h-2v-1h2v-2h1v2h2v1zm-7.18 4h-14.82v-20h7c1.695 1.942 2.371 3 4 3h13v7.82c-1.169-1.124-2.754-1.82-4.5-1.820-3.584 0-6.5 2.916-6.5 6.5 0 1.747.695 3.331 1.82 4.5z"></path></svg>""";

        private const string PlusIcon = """<svg xmlns="http://www.w3.org/2000/svg" fill="none" viewBox="0 0 24 24" stroke-width="1.5" stroke="currentColor" class="tw-w-6 tw-h-6"><path stroke-linecap="round" stroke-linejoin="round" d="M12 6v12m6-6H6"></path></svg>""";

        /// <summary>
        /// Concatenated at compile time into one constant string, which RenderEmptyState shows
        /// above the no-investigations message.
        /// </summary>
        private const string EmptyStateIcon =
            """<svg class="tw-object-contain tw-h-8 tw-fill-current tw-text-headertext" viewBox="0 0 25 25" fill="none" xmlns="http://www.w3.org/2000/svg">"""
            + """<path d="M12.6919 3.29889C7.61207 3.29889 3.49414 7.41682 3.49414 12.4967C3.49414 17.5762 7.61207 21.6944 12.6919 21.6944C17.7717 21.6944 21.8894 17.5762 21.8894 12.4967C21.8894 12.3865 21.885 12.277 21.8813 12.1678H12.6919V3.29889Z" fill="currentColor"></path>"""
            + """<path d="M1.91012 12.4966C1.91012 9.61655 3.03165 6.9089 5.06811 4.87244C8.84515 1.09564 14.7489 0.714912 18.9581 3.72435H18.1851C17.7775 3.72435 17.4472 4.05466 17.4472 4.46219C17.4472 4.86973 17.7775 5.20004 18.1851 5.20004H20.9252C21.1207 5.20004 21.3086 5.12232 21.4468 4.98385C21.5853 4.84538 21.663 4.65797 21.663 4.46219V1.63378C21.663 1.22624 21.3325 0.895931 20.9252 0.895931C20.5174 0.895931 20.1873 1.22649 20.1873 1.63378V2.49017C15.293 -1.18037 8.29988 -0.793986 3.85066 3.65523C1.48906 6.01635 0.188477 9.15663 0.188477 12.4966C0.188477 15.8366 1.48906 18.9766 3.85066 21.3378C5.7093 23.1966 8.05787 24.405 10.6425 24.8322L10.9234 23.1337C8.69561 22.7652 6.67096 21.7234 5.06811 20.1206C3.03165 18.0838 1.91012 15.3764 1.91012 12.4966Z" fill="currentColor"></path>"""
            + """<path d="M15.7036 22.8516C14.5654 23.1816 13.3853 23.3201 12.1974 23.267L12.1191 24.9867C12.3115 24.9953 12.5033 25 12.6949 25C13.8767 25 15.0474 24.8339 16.1825 24.5049C16.5585 24.3961 16.9353 24.267 17.3015 24.1224L16.6685 22.521C16.3524 22.6465 16.028 22.7579 15.7036 22.8516Z" fill="currentColor"></path>"""
            + """<path d="M18.8912 21.3205C18.4042 21.6638 17.8848 21.9681 17.3491 22.2246L18.0921 23.7775C18.7144 23.4797 19.3167 23.1265 19.8826 22.7276C20.4678 22.3156 21.0234 21.8481 21.5335 21.338L20.316 20.1208C19.8755 20.5613 19.3962 20.9651 18.8912 21.3205Z" fill="currentColor"></path>"""
            + """<path d="M21.8469 18.1977C21.6669 18.486 21.4714 18.7683 21.2653 19.0374C21.1529 19.1845 21.036 19.3291 20.9155 19.4712L22.2274 20.5861C22.3671 20.4213 22.5036 20.2526 22.6323 20.0841C22.8716 19.7715 23.0986 19.4437 23.3074 19.1087C23.5437 18.7299 23.7621 18.3342 23.9562 17.9321L22.4057 17.1837C22.2382 17.53 22.0503 17.8711 21.8469 18.1977Z" fill="currentColor"></path>"""
            + """<path d="M23.1429 15.1551C23.0197 15.6419 22.861 16.1234 22.6714 16.5865L24.2649 17.2383C24.4848 16.7002 24.6685 16.1419 24.8116 15.5777L23.1429 15.1551Z" fill="currentColor"></path></svg>""";

        /// <summary>
        /// Localization keys for the five header cells after Name and Dataset. They are in the same
        /// order as the five right-aligned cells that RenderInvestigationRow writes: count, created
        /// date, creator, modified date and modifier.
        /// </summary>
        private static readonly string[] RightAlignedColumnKeys =
        [
            "Investigation.TotalAnalyses",
            "Investigation.Created",
            "Label.CreatedBy",
            "Investigation.LastEdited",
            "Investigation.EditedBy"
        ];

        /// <summary>
        /// Supplied by an ancestor component. It is used to switch project or tenant, get the
        /// current project, delete investigations and build refresh links.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }
        [Inject] public required NavigationManager Navigator { get; set; }
        [Inject] public required ActionLogScopedService ActionLogScoped { get; set; }
        [Inject] public required ClipboardService Clipboard { get; set; }
        [Inject] public required ExportDataService ExportDataService { get; set; }
        [Inject] public required DragReorderService ReorderService { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }
        [Inject] public required ILogger<InvestigationIndex> Logger { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
        /// <summary>
        /// Source of BrowserLocal, which GetFormattedValue passes on when it formats dates.
        /// </summary>
        [Inject] public required SharedComponentData ComponentData { get; set; }

        /// <summary>
        /// Bound from the query string. When it is set, non-empty and different from the current
        /// project, OnAfterRenderAsync loads that project before it builds the grid.
        /// </summary>
        [SupplyParameterFromQuery]
        public Guid? ProjectId { get; set; }

        /// <summary>
        /// The current project.
        /// </summary>
        public ValdetorProject Project { get; private set; }
        public TblInvestigation[] TblInvestigations { get; private set; }
        /// <summary>
        /// Set as a side effect each time GenerateInvestigationGrid runs; the same list is also
        /// passed to the InvestigationGrid constructor.
        /// </summary>
        public List<TblInvestigationFolder> Folders { get; private set; }
        public ValdetorInvestigation[] AllInvestigations { get; private set; }

        public IEnumerable<TblDataset> Datasets { get; private set; }

        /// <summary>
        /// Project-level grid, rebuilt from the database on every refresh. Reorders, order resets
        /// and folder deletes look rows up here and not in CurrentGrid.
        /// </summary>
        public InvestigationGrid InvestigationGrid { get; private set; }

        /// <summary>
        /// Folder that the edit-folder and delete-folder dialogs act on. HandleOnEditFolder or
        /// HandleOnDeleteFolder sets it just before raising the flag that shows the dialog.
        /// </summary>
        public TblInvestigationFolder SelectedFolder { get; private set; }

        public bool ShowDeleteFolderDialog { get; private set; } = false;

        public bool ShowFolderEditorDialog { get; private set; } = false;

        /// <summary>
        /// Hides the investigation list while true.
        /// </summary>
        public bool Loading { get; private set; }

        /// <summary>
        /// Full investigation loaded for the edit, move or delete dialog. It is null when
        /// LoadFullInvestigation finds nothing.
        /// </summary>
        public ValdetorInvestigation TargetInvestigation { get; private set; } = null;

        public bool MoveInvestigationDialogVisible { get; private set; } = false;

        public bool ShowEditInvestigationDialog { get; private set; } = false;

        public bool ShowDeleteInvestigationDialog { get; private set; } = false;

        /// <summary>
        /// DOM id of the scrollable row container, passed to ReorderService.Create. It is built
        /// from GridRowContainerGuid, so each component instance gets its own id.
        /// </summary>
        public string GridRowContainerId { get; set; }

        public Guid GridRowContainerGuid { get; set; }

        /// <summary>
        /// Ids returned by SessionBus.Subscribe, kept so that Dispose can unsubscribe each handler.
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; }

        public IEnumerable<Guid> RowIds { get; private set; }

        /// <summary>
        /// The grid actually rendered: either InvestigationGrid itself or a grid built from one
        /// folder's investigations. It stays null until a project exists and a refresh has run, and
        /// while it is null the list area renders empty.
        /// </summary>
        public InvestigationGrid? CurrentGrid { get; private set; }
        /// <summary>
        /// FolderGridRow, CurrentFolder and IsInFolder together describe folder navigation.
        /// OpenFolder and CloseFolder set all three, and GenerateInvestigationGrid resets them when
        /// it finds the folder again. A non-null CurrentFolder switches the list header to the
        /// folder title and actions.
        /// </summary>
        public InvestigationGridRow? FolderGridRow { get; private set; }
        public TblInvestigationFolder? CurrentFolder { get; private set; } = null;
        public bool IsInFolder { get; private set; } = false;

        /// <summary>
        /// Captured from the title bar during rendering; the empty-state button calls
        /// OpenNewInvestigationDialog on it.
        /// </summary>
        public InvestigationIndexTitleBar InvestigationIndexTitleBarRef { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // A new Guid for each component instance. It is rendered as data-list-id on the row
            // container and is embedded in GridRowContainerId.
            GridRowContainerGuid = Guid.NewGuid();
            GridRowContainerId = $"grid_row_container_{GridRowContainerGuid}";

            if (SessionBus != null)
            {
                // Every SortableJSEvent published on the session bus goes to HandleReorder. Events
                // whose DataId matches no row of InvestigationGrid end with no change.
                SubscriptionIds = [
                    SessionBus.Subscribe<SortableJSEvent>(async x => await HandleReorder(x))
                ];
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Loading is deferred to the first render, so the grid build and the drag-and-drop setup
        /// in RefreshInvestigationGrid start only after the component has rendered once. Later
        /// renders do nothing here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // This is null when no project is loaded, and null then counts as different
                    // from any requested ProjectId.
                    var currentProjectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;

                    // If a different project was requested, switch to it
                    if (ProjectId.HasValue && ProjectId.Value != Guid.Empty && currentProjectId != ProjectId.Value)
                    {
                        // The cached project is tried first, and the database is read only when
                        // that fails. If the database has no such project, nothing is switched and
                        // the grid is built for the current project, or left empty when there is
                        // none.
                        if (!await ApplicationState.TryLoadProjectFromCache(ProjectId.Value))
                        {
                            var project = DbService?.Database.Projects.GetById(ProjectId.Value);
                            if (project != null)
                            {
                                // Example: the current project is A and the query asks for B,
                                // which belongs to another tenant. B's tenant is loaded first,
                                // then B, then the grid is built.
                                if (ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId != project.TenantId)
                                {
                                    await ApplicationState.LoadTenant(project.TenantId);
                                }
                                await ApplicationState.LoadProjectWithProgress(project.ProjectId);
                            }
                        }
                    }

                    // Runs whether or not a switch happened. Any exception from the switch or the
                    // refresh is shown through MessageService.
                    await RefreshInvestigationGrid();
                }
                catch (Exception ex)
                {
                    MessageService?.ShowError(ex);
                }
            }
        }

        private async Task HandleReorder(SortableJSEvent args)
        {
            try
            {
                // Guid.Parse runs inside the lambda for each row tested, so a DataId that is not a
                // Guid throws on the first comparison and lands in the catch below. Only rows of
                // the project-level InvestigationGrid are searched, and no match means the event
                // is ignored.
                var gridRow = InvestigationGrid?.GridRows.FirstOrDefault(x => x?.Id == Guid.Parse(args.DataId));

                if (gridRow != null)
                {
                    // A deferred Select, not a snapshot. If a reorder method resets the list
                    // first, later enumerations of this sequence see the renumbered Order values.
                    IEnumerable<decimal> currentRowOrders = InvestigationGrid?.GridRows.Select(x => x.Order);

                    // A row without a Folder is treated as an investigation row. The two paths
                    // compute the order the same way and differ only in what they persist.
                    if (gridRow.Folder == null)
                    {
                        await ReorderInvestigation(args, currentRowOrders, gridRow);
                    }
                    else
                    {
                        await ReorderFolderRow(args, currentRowOrders, gridRow);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// The placement rule of both reorders. index is where DataId sits in args.ListData. Any
        /// index above zero makes the row whose Id sits at index - 1 in ListData the one to insert
        /// after, and its order is returned. An index of 0, or -1 when DataId is missing from
        /// ListData, gives null: the row goes before the smallest order. Guid.Parse throws when
        /// that entry is not a Guid, and HandleReorder reports that as an error.
        /// </summary>
        private decimal? GetPredecessorOrder(SortableJSEvent args)
        {
            // Example: ListData holds a, b, c and DataId is c. That gives index 2, so the row
            // whose Id parses from b supplies the order to insert after.
            var listData = args.ListData.ToList();
            int index = listData.IndexOf(args.DataId);

            if (index > 0)
            {
                return InvestigationGrid?.GridRows?.FirstOrDefault(x => x?.Id == Guid.Parse(listData[index - 1]))?.Order;
            }
            return null;
        }

        /// <summary>
        /// Folder branch of a drag reorder. The new order goes onto both the folder entity and the
        /// grid row, and the entity is stored.
        /// </summary>
        private async Task ReorderFolderRow(SortableJSEvent args, IEnumerable<decimal> currentRowOrders, InvestigationGridRow gridRow)
        {
            // When the helper judges that the current orders need renumbering, every row first
            // gets a fresh order. Because currentRowOrders is lazy, the insert below then works on
            // the new values.
            if (SuperListOrdering.ShouldListBeReset(currentRowOrders))
            {
                ResetGridRowOrder();
            }

            // The predecessor is looked up after any reset, so its Order is the renumbered one as
            // well.
            decimal? afterOrder = GetPredecessorOrder(args);

            if (gridRow?.Folder != null)
            {
                decimal? order = null;

                if (afterOrder != null)
                {
                    order = SuperListOrdering.InsertAfter(currentRowOrders, afterOrder.Value);
                }
                else
                {
                    // No predecessor means the row was dropped at the top, so it is placed before
                    // the smallest order in the grid. The dragged row came from GridRows, so the
                    // list is not empty and MinBy finds a row.
                    decimal? firstOrder = InvestigationGrid?.GridRows?.MinBy(x => x.Order)?.Order;
                    if (firstOrder != null)
                    {
                        order = SuperListOrdering.InsertBefore(currentRowOrders, firstOrder.Value);
                    }
                }

                // GetValueOrDefault gives 0 only when neither branch produced an order. The folder
                // entity held by the row is the object passed to Update.
                gridRow.Folder.FolderOrder = order.GetValueOrDefault();
                gridRow.Order = order.GetValueOrDefault();

                DbService?.Database.InvestigationFolders.Update(gridRow.Folder);

                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Investigation branch of a drag reorder. It follows the same placement steps as
        /// ReorderFolderRow but persists through the investigations table.
        /// </summary>
        private async Task ReorderInvestigation(SortableJSEvent args, IEnumerable<decimal> currentRowOrders, InvestigationGridRow gridRow)
        {
            if (SuperListOrdering.ShouldListBeReset(currentRowOrders))
            {
                ResetGridRowOrder();
            }

            decimal? afterOrder = GetPredecessorOrder(args);

            if (gridRow?.Investigation != null)
            {
                decimal? order = null;

                if (afterOrder != null)
                {
                    order = SuperListOrdering.InsertAfter(currentRowOrders, afterOrder.Value);
                }
                else
                {
                    decimal? firstOrder = InvestigationGrid?.GridRows?.MinBy(x => x.Order)?.Order;
                    if (firstOrder != null)
                    {
                        order = SuperListOrdering.InsertBefore(currentRowOrders, firstOrder.Value);
                    }
                }

                // Investigation rows hold a list item and not the table entity. The order is
                // therefore set on the item for display and on the entity fetched with Find for
                // storage. If Find returns null, only the in-memory order changes.
                gridRow.Investigation.InvestigationOrder = order.GetValueOrDefault();
                gridRow.Order = order.GetValueOrDefault();

                var investigation = DbService?.Database.Investigations.Find(gridRow.Investigation.InvestigationId);
                if (investigation != null)
                {
                    investigation.InvestigationOrder = order.GetValueOrDefault();
                    DbService?.Database.Investigations.Update(investigation);
                }

                // InvokeAsync runs the re-render on the component's dispatcher, which matters
                // because this path is entered from a session bus handler.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Resets all of the order values, based on each row's position on the grid.
        /// </summary>
        private List<decimal> ResetGridRowOrder()
        {
            try
            {
                if (InvestigationGrid?.GridRows != null)
                {
                    // One fresh order value per row, assigned by position: the first grid row gets
                    // items[0], the second gets items[1], and so on.
                    decimal[] items = SuperListOrdering.CreateListItems(InvestigationGrid.GridRows.Count);
                    // this is used to update the order of the gridItem object.
                    int index = 0;
                    // Entities are collected here so that each table gets a single UpdateRange
                    // call.
                    List<TblInvestigation> dbInvestigations = [];
                    List<TblInvestigationFolder> dbFolders = [];

                    foreach (InvestigationGridRow item in InvestigationGrid.GridRows)
                    {
                        if (item.Folder == null)
                        {
                            if (item.Investigation?.InvestigationId != null)
                            {
                                TblInvestigation dbInvestigation = DbService?.Database.Investigations.Find(item.Investigation.InvestigationId);
                                // index advances for every row, including investigation rows that
                                // have no stored record, so items stays aligned with grid
                                // positions. Such rows still get item.Order, but their
                                // InvestigationOrder is not set and nothing is written for them.
                                if (dbInvestigation != null && item.Investigation != null)
                                {
                                    dbInvestigation.InvestigationOrder = items[index];
                                    item.Investigation.InvestigationOrder = items[index];
                                    dbInvestigations.Add(dbInvestigation);
                                }
                            }
                        }
                        else
                        {
                            // The folder entity on the row is written directly, with no lookup,
                            // unlike investigation rows.
                            item.Folder.FolderOrder = items[index];
                            dbFolders.Add(item.Folder);
                        }
                        item.Order = items[index];
                        index++;
                    }

                    DbService?.Database.Investigations.UpdateRange(dbInvestigations);
                    DbService?.Database.InvestigationFolders.UpdateRange(dbFolders);
                    // The returned list is the orders written, in grid order. It is empty when
                    // there is no grid or when an exception was reported.
                    return items.ToList();
                }
                return [];
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(ex.Message);
                return [];
            }
        }

        /// <summary>
        /// Generates the investigation grid
        /// </summary>
        private void GenerateInvestigationGrid()
        {
            // Without a current project nothing is built, and CurrentGrid keeps its previous
            // value, which is null on first load.
            if (ApplicationState?.HasProject() is not true)
            {
                return;
            }

            Project = ApplicationState.GetCurrentProject();

            if (Project != null)
            {
                // Base-knowledge investigations are filtered out here, so they are never passed to
                // the grid.
                var dbInvestigations = DbService?.Database.Investigations.GetInvestigationListItems(Project.ProjectId).Where(i => !i.IsBaseKnowledge).ToArray();
                // Chained assignment: the folder list is stored in Folders and also handed to the
                // new grid.
                var dbFolders = Folders = DbService?.Database.InvestigationFolders.GetAllByProjectId(Project.ProjectId);
                InvestigationGrid = new InvestigationGrid(dbInvestigations, dbFolders);

                // Outside a folder, the rendered grid is simply the new project grid. Inside a
                // folder, the folder's row is found again in the fresh grid by id, so changes made
                // since opening it are shown, and CurrentFolder is replaced by the fresh folder
                // object. If no row matches, CurrentGrid and the folder fields keep their old
                // values.
                if (!IsInFolder)
                {
                    CurrentGrid = InvestigationGrid;
                }
                else
                {
                    if (CurrentFolder != null)
                    {
                        var gridRow = InvestigationGrid.GridRows.FirstOrDefault(x => x?.Folder?.InvestigationFolderId == CurrentFolder.InvestigationFolderId);
                        if (gridRow != null)
                        {
                            CurrentGrid = new InvestigationGrid(gridRow.FolderInvestigations);
                            FolderGridRow = gridRow;
                            CurrentFolder = gridRow.Folder;
                            IsInFolder = true;
                        }
                    }
                }
            }
        }

        private async Task RefreshInvestigationGrid()
        {
            // The sequence is: hide, rebuild, show. Loading hides the list, and each short delay
            // yields before the render request, so the hidden state and then the new grid each get
            // their own render pass.
            Loading = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            GenerateInvestigationGrid();
            Loading = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Drag-and-drop is set up only when the rendered grid has rows, because only then does
            // RenderInvestigationList emit the container with GridRowContainerId. A failure here
            // is logged and not shown to the user, and the list stays rendered.
            if (CurrentGrid?.GridRows != null && CurrentGrid.GridRows.Any() && ReorderService != null)
            {
                try
                {
                    await ReorderService.Create(GridRowContainerId);
                }
                catch(Exception ex)
                {
                    Logger?.LogError(ex, "Investigation grid. Error creating drag & drop.");
                }
            }
        }

        private async Task HandleOnInvestigationEdited(bool datasetChanged)
        {
            try
            {
                // A null TargetInvestigation throws here and is reported through MessageService
                // like any other failure.
                System.ArgumentNullException.ThrowIfNull(TargetInvestigation, nameof(TargetInvestigation));

                // A dataset change triggers a full page load through an internal refresh link that
                // carries the current tenant and project ids, instead of a grid refresh. The true
                // argument forces the browser to load the page again.
                if (datasetChanged)
                {
                    string browserLink = TinyUrlGenerator.GenerateInternalRefreshLink($"{Navigator.BaseUri}investigations", ApplicationState.GetCurrentTenantId(), ApplicationState.GetCurrentProjectId());
                    Navigator.NavigateTo(browserLink, true);
                }
                else
                {
                    await RefreshInvestigationGrid();
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }
        
        /// <summary>
        /// The grid set here is replaced at once. RefreshInvestigationGrid calls
        /// GenerateInvestigationGrid, and because IsInFolder is now true it rebuilds this folder's
        /// grid from fresh data.
        /// </summary>
        private async Task OpenFolder(InvestigationGridRow gridRow)
        {
            CurrentGrid = new InvestigationGrid(gridRow.FolderInvestigations);
            FolderGridRow = gridRow;
            CurrentFolder = gridRow.Folder;
            IsInFolder = true;
            await RefreshInvestigationGrid();
        }

        /// <summary>
        /// Clearing the folder state before the refresh makes GenerateInvestigationGrid render the
        /// project-level grid again.
        /// </summary>
        private async Task CloseFolder()
        {
            CurrentGrid = InvestigationGrid;
            FolderGridRow = null;
            CurrentFolder = null;
            IsInFolder = false;
            await RefreshInvestigationGrid();
        }

        /// <summary>
        /// Relative path, which NavigationManager resolves against the app's base URI.
        /// </summary>
        private void NavigateToInvestigation(Guid investigationId)
        {
            Navigator?.NavigateTo($"investigations/{investigationId}");
        }

        private void HandleOnEditFolder(TblInvestigationFolder folder)
        {
            // A null folder is ignored. The editor dialog reads SelectedFolder on the next render,
            // once the flag is set.
            if (folder != null)
            {
                SelectedFolder = folder;
                ShowFolderEditorDialog = true;
            }
        }

        private void HandleOnDeleteFolder(TblInvestigationFolder folder)
        {
            // Same pattern as HandleOnEditFolder. The deletion itself waits for the confirmation
            // dialog to call DeleteFolder.
            if (folder != null)
            {
                SelectedFolder = folder;
                ShowDeleteFolderDialog = true;
            }
        }

        /// <summary>
        /// Each investigation listed under the folder in InvestigationGrid is loaded in full and
        /// deleted one at a time, and then the folder record is removed. An investigation that
        /// cannot be loaded is skipped, and the folder is still deleted. The dialog flag is cleared
        /// after the try block, so the dialog closes on success and on failure.
        /// </summary>
        public async Task DeleteFolder()
        {
            if (SelectedFolder == null)
            {
                return;
            }

            try
            {
                // The list is taken before the first delete. Each DeleteInvestigation call
                // refreshes and replaces InvestigationGrid, but the loop keeps walking this
                // earlier collection.
                var investigations = this.InvestigationGrid?.GridRows.FirstOrDefault(x => x?.Folder?.InvestigationFolderId == SelectedFolder.InvestigationFolderId)?.FolderInvestigations;
                if (investigations != null)
                {
                    foreach (var investigationItem in investigations)
                    {
                        var investigation = this.LoadFullInvestigation(investigationItem.InvestigationId);

                        if (investigation != null)
                        {
                            await DeleteInvestigation(investigation, true);
                        }
                    }
                }

                // Always delete the folder itself, even if investigations list is null (empty folder)
                DbService?.Database.InvestigationFolders.Delete(SelectedFolder.InvestigationFolderId);
                await RefreshInvestigationGrid();
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(ex);
            }

            ShowDeleteFolderDialog = false;
            StateHasChanged();
        }

        public async Task DeleteInvestigation(ValdetorInvestigation investigation, bool isBatchDelete = false)
        {
            // The action-log entry starts first. The id and name are read with ?. so a null
            // investigation still gets an entry; it then fails at the delete call below, and the
            // catch records that error.
            var actionItems = ActionLogScoped.StartLogAction("Delete", "DeleteInvestigation", "Investigation", investigation?.InvestigationId, investigation?.Name);

            try
            {
                // On success the delete dialog flag is cleared and the grid rebuilt. On failure
                // the flag stays as it was, and the error goes only to the action log.
                await this.ApplicationState.DeleteInvestigation(investigation.InvestigationId);

                ShowDeleteInvestigationDialog = false;
                await RefreshInvestigationGrid();
            }
            catch(Exception ex)
            {
                ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        private async Task EditInvestigation(InvestigationListItem investigationItem)
        {
            if (investigationItem != null)
            {
                // The dialogs take the full ValdetorInvestigation, not the list item.
                // LoadFullInvestigation takes it from the project or the database, and it may be
                // null if neither has it.
                TargetInvestigation = LoadFullInvestigation(investigationItem.InvestigationId);
                ShowEditInvestigationDialog = true;

                // The short delay yields before the render request, the same pattern the move and
                // delete openers use.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Copies the investigation's MCL definition to the clipboard.
        /// </summary>
        private async Task CopyInvestigation(InvestigationListItem investigationItem)
        {
            try
            {
                // Nothing happens, and no message appears, when the item or the clipboard service
                // is null.
                if (investigationItem != null && Clipboard != null)
                {
                    // The MCL text is generated from the database by investigation id, not from
                    // the fields of the list item.
                    var investigationMcl = new valdetor.SolutionIO.MCL.MclInvestigationWriter(DbService.Database);
                    string mcl = investigationMcl.CreateInvestigationMclJson(investigationItem.InvestigationId);
                    // Empty or whitespace output counts as a failure and shows an error without
                    // touching the clipboard.
                    if (string.IsNullOrWhiteSpace(mcl))
                    {
                        MessageService?.ShowError("Unable to copy investigation. Please try again.");
                        return;
                    }

                    await Clipboard.WriteTextAsync(mcl);

                    // The confirmation toast appears only after the clipboard write completes
                    // without throwing.
                    MessageService?.ShowToast(new valdetor.Super.Components.Toast.ToastMessage()
                    {
                        Content = "Investigation Copied!",
                        Type = valdetor.Super.Components.Toast.EToastType.Info,
                        Timeout = 3000
                    });
                }
            }
            catch (Exception ex)
            {
                MessageService?.ShowError("Unable to copy investigation at this time. Please try again.", ex);
            }
        }

        private async Task MoveInvestigationToFolder(InvestigationListItem investigationItem)
        {
            if (investigationItem != null)
            {
                // The move dialog needs the full investigation. TargetInvestigation is null when
                // it cannot be loaded, and the dialog opens anyway.
                TargetInvestigation = LoadFullInvestigation(investigationItem.InvestigationId);
                MoveInvestigationDialogVisible = true;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task ConfirmDeleteInvestigation(InvestigationListItem investigationItem)
        {
            if (investigationItem != null)
            {
                TargetInvestigation = LoadFullInvestigation(investigationItem.InvestigationId);
                // This only opens the confirmation. Deletion waits for OnConfirmClick in
                // RenderDialogs.
                ShowDeleteInvestigationDialog = true;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task ExportInvestigation(InvestigationListItem investigationItem)
        {
            if (investigationItem != null)
            {
                // Export the mcl json file from the investigationId using the download function functionality and the data.
                try
                {
                    // Same MCL generation as CopyInvestigation. The text is encoded as UTF-8 and
                    // downloaded under the investigation name plus .mcl, so an investigation named
                    // Churn becomes Churn.mcl.
                    var investigationMcl = new valdetor.SolutionIO.MCL.MclInvestigationWriter(DbService.Database);
                    string mcl = investigationMcl.CreateInvestigationMclJson(investigationItem.InvestigationId);
                    if (string.IsNullOrWhiteSpace(mcl))
                    {
                        MessageService?.ShowError("Unable to export investigation. Please try again.");
                        return;
                    }
                    // When ExportDataService is null, generation still runs but nothing is
                    // downloaded and no message appears.
                    if (ExportDataService != null)
                    {
                        var bytes = System.Text.Encoding.UTF8.GetBytes(mcl);
                        await ExportDataService.Download(bytes, investigationItem.InvestigationName + ".mcl");
                    }
                }
                catch (Exception ex)
                {
                    MessageService?.ShowError("Unable to export investigation at this time. Please try again.", ex);
                }
            }
        }

        /// <summary>
        /// Retrieves the formatted value, displayed according to the current applications data formatting setting.
        /// </summary>
        /// <param name="value">The value to be formated</param>
        /// <returns>The input value represented as a string according to the set date formatting options.</returns>
        private string GetFormattedValue(object value)
        {
            // Passes the browser locale from ComponentData and the current tenant id. The tenant
            // id is null when ApplicationState is null.
            return UIDisplayFormatHelper.ConvertDisplayText(value, ComponentData.BrowserLocal, ApplicationState?.GetCurrentTenantId());
        }

        /// <summary>
        /// Loads the current investigation from cache or loaded from the database if not yet cached.
        /// </summary>
        /// <param name="investigationId">The investigation to search for in the current project. If not found will attempt to load from the database.</param>
        /// <returns>The investigation found in the project cache or loaded from the database.</returns>
        private ValdetorInvestigation LoadFullInvestigation(Guid investigationId)
        {
            // On a miss in the loaded project, the investigation is read from the database and
            // added to the project, so the next lookup for the same id finds it in memory. Null is
            // returned when there is no current project or when the database has no match.
            var investigation = ApplicationState?.GetCurrentProject()?.Investigations?.FirstOrDefault(i => i.InvestigationId == investigationId);
            if (investigation == null)
            {
                var projectId = this.ApplicationState?.GetCurrentProjectId();
                var project = this.ApplicationState?.GetCurrentProject();
                if (projectId.HasValue && project != null)
                {
                    InvestigationIO io = new InvestigationIO(projectId.Value, DbService.Database);
                    investigation = io.LoadInvestigation(projectId.Value, investigationId);
                    if (investigation != null)
                    {
                        project.AddInvestigation(investigation);
                    }
                }
            }
            return investigation;
        }

        public void Dispose()
        {
            // Each stored subscription is removed, so the bus no longer calls HandleReorder on
            // this component once it is disposed.
            if (SessionBus != null)
            {
                SubscriptionIds?.ForEach(SessionBus.Unsubscribe);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals per source position, as the renderer's diffing
            // expects. Each OpenRegion gives the called method its own numbering from 0, which is
            // why the helpers can reuse small numbers.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-3 tw-space-y-3 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");

            builder.OpenComponent<InvestigationIndexTitleBar>(2);
            builder.AddComponentParameter(3, "CurrentFolder", CurrentFolder);
            // Adding a folder or copying an investigation from the title bar rebuilds the grid.
            builder.AddComponentParameter(4, "OnFolderAdded", EventCallback.Factory.Create(this, RefreshInvestigationGrid));
            builder.AddComponentParameter(5, "OnInvestigationCopied", EventCallback.Factory.Create(this, RefreshInvestigationGrid));
            builder.AddComponentParameter(6, "InvestigationGrid", InvestigationGrid);
            // The reference is kept so the empty-state button can open the title bar's
            // new-investigation dialog.
            builder.AddComponentReferenceCapture(7, value => InvestigationIndexTitleBarRef = (InvestigationIndexTitleBar)value);
            builder.CloseComponent();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-grow tw-w-full tw-flex tw-flex-col tw-space-y-3 tw-font-Poppins tw-overflow-hidden");
            // While Loading is true, or before any grid exists, the list area renders empty.
            if (!Loading && CurrentGrid != null)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg  tw-bg-containerwrapper-alternate  tw-overflow-hidden tw-shadow-inner tw-h-full");
                // A grid with no rows shows the empty state instead, which repeats the folder
                // header when the view is inside a folder.
                if (CurrentGrid.GridRows.Any())
                {
                    builder.OpenRegion(12);
                    RenderInvestigationList(builder);
                    builder.CloseRegion();
                }
                else
                {
                    builder.OpenRegion(13);
                    RenderEmptyState(builder);
                    builder.CloseRegion();
                }
                builder.CloseElement();
            }
            // Closes the list area and then the outer page div. The dialogs are rendered after and
            // outside it.
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenRegion(14);
            RenderDialogs(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// LocalizedString converts implicitly to its Value string.
        /// </summary>
        private string Localize(string key) => L[key];

        /// <summary>
        /// These helpers wrap the shared path constants with a caller-chosen class string. The same
        /// shape can then appear with tw-w-3 in the folder header and with tw-w-4 in the menus.
        /// </summary>
        private static string EditIcon(string cssClass) =>
            $"""<svg class="{cssClass}" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="{EditPath}"></path></svg>""";

        private static string DeleteIcon(string cssClass) =>
            $"""<svg class="{cssClass}" fill="currentColor" clip-rule="evenodd" fill-rule="evenodd" stroke-linejoin="round" stroke-miterlimit="2" viewBox="0 0 24 24" xmlns="http://www.w3.org/2000/svg"><path d="{DeletePath}" fill-rule="nonzero"></path></svg>""";

        /// <summary>
        /// Drag handle markup with the block-drag-handle class, placed first in every row.
        /// Investigation and folder rows pass different colour classes.
        /// </summary>
        private static string DragHandle(string colorClasses) =>
            $"""<div class="tw-cursor-move block-drag-handle" draggable="true"><svg class="fill-current {colorClasses} tw-w-6 tw-h-6" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24" fill="currentColor"><path d="M0 0h24v24H0V0z" fill="none"></path><path d="{DragHandlePath}"></path></svg></div>""";

        private void RenderInvestigationList(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-font-Poppins tw-rounded-lg tw-divide-y  tw-overflow-hidden");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-bg-background tw-w-full tw-flex tw-items-center tw-justify-between tw-pl-4 tw-pr-6 tw-py-3 tw-font-Poppins tw-font-bold tw-text-md tw-text-headertext");
            // Inside a folder, the header bar shows the folder title and actions; elsewhere it
            // holds only a non-breaking space.
            if (CurrentFolder != null)
            {
                builder.OpenRegion(4);
                RenderFolderHeader(builder);
                builder.CloseRegion();
            }
            else
            {
                builder.AddMarkupContent(5, "<div>&nbsp;</div>");
            }
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-bg-background tw-grid tw-gap-3 tw-pl-16 tw-pr-6 tw-py-3 tw-font-bold tw-text-sm tw-text-headertext");
            builder.AddAttribute(8, "style", GridColumns);
            // The header cells mirror the row cells: a blank first column, Name, Dataset, five
            // right-aligned keys and a blank menu column. That is nine cells, matching
            // GridColumns.
            builder.AddMarkupContent(9, "<div></div>");
            builder.OpenElement(10, "div");
            builder.AddContent(11, Localize("Label.Name"));
            builder.CloseElement();
            builder.OpenElement(12, "div");
            builder.AddContent(13, Localize("Label.Dataset"));
            builder.CloseElement();
            foreach (var key in RightAlignedColumnKeys)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tw-text-right");
                builder.AddContent(16, Localize(key));
                builder.CloseElement();
            }
            builder.AddMarkupContent(17, "<div class=\"tw-text-right\"></div>");
            builder.CloseElement();

            builder.OpenElement(18, "div");
            // RefreshInvestigationGrid passes this id to ReorderService.Create. Each child row
            // carries its Id in both id and data-id, and HandleReorder matches incoming DataId
            // values against these same Ids.
            builder.AddAttribute(19, "id", GridRowContainerId);
            builder.AddAttribute(20, "data-list-id", GridRowContainerGuid);
            builder.AddAttribute(21, "class", "tw-grow tw-w-full tw-flex tw-flex-col tw-font-Poppins tw-rounded-b-lg tw-overflow-y-auto tw-divide-y ");
            foreach (var gridRow in CurrentGrid.GridRows)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "id", gridRow.Id);
                builder.AddAttribute(24, "data-id", gridRow.Id);
                builder.AddAttribute(25, "class", "tw-flex tw-flex-col tw-w-full");
                builder.AddAttribute(26, "style");
                // A row with neither a folder nor an investigation still gets its wrapper div, but
                // no content.
                if (gridRow?.Folder == null)
                {
                    if (gridRow?.Investigation != null)
                    {
                        builder.OpenRegion(27);
                        RenderInvestigationRow(builder, gridRow);
                        builder.CloseRegion();
                    }
                }
                else
                {
                    builder.OpenRegion(28);
                    RenderFolderRow(builder, gridRow);
                    builder.CloseRegion();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderFolderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-grow tw-space-x-2 tw-flex-1");
            builder.AddMarkupContent(2, FolderHeaderIcon);
            builder.OpenElement(3, "div");
            // Callers render this only when CurrentFolder is non-null, so the name is read without
            // a null check.
            builder.AddContent(4, CurrentFolder.FolderName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-justify-end tw-pl-6 tw-space-x-4 tw-text-xs tw-font-bold");

            builder.OpenElement(7, "div");
            // Exit, edit and delete all act on CurrentFolder. Edit and delete only open dialogs,
            // while exit returns to the project grid and refreshes it.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseFolder()));
            builder.AddAttribute(9, "class", "tw-flex tw-items-center tw-space-x-1 hover:tw-text-primary tw-cursor-pointer tw-group tw-flex-shrink-0");
            builder.AddMarkupContent(10, BackIcon);
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-text-xs");
            builder.AddContent(13, Localize("Investigation.ExitFolder"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnEditFolder(CurrentFolder)));
            builder.AddAttribute(16, "class", "tw-flex tw-items-center tw-space-x-2 hover:tw-text-primary tw-cursor-pointer tw-group tw-flex-shrink-0");
            builder.AddMarkupContent(17, EditIcon("tw-w-3 tw-h-3"));
            builder.OpenElement(18, "div");
            builder.AddContent(19, Localize("Investigation.EditFolder"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnDeleteFolder(CurrentFolder)));
            builder.AddAttribute(22, "class", "tw-flex tw-items-center tw-space-x-2 hover:tw-text-danger tw-cursor-pointer tw-group tw-flex-shrink-0");
            builder.AddMarkupContent(23, DeleteIcon("tw-w-3 tw-h-3"));
            builder.OpenElement(24, "div");
            builder.AddContent(25, Localize("Investigation.DeleteFolder"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderInvestigationRow(RenderTreeBuilder builder, InvestigationGridRow gridRow)
        {
            // item is the list item shown in this row; every cell below reads from it.
            var item = gridRow.Investigation;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-background tw-w-full tw-flex tw-flex tw-px-3 tw-space-x-3 tw-items-center");
            builder.AddMarkupContent(2, DragHandle("tw-text-headertext tw-text-opacity-50 hover:tw-text-headertext-hover"));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-grow tw-grid tw-gap-3 tw-items-center tw-p-3 tw-font-medium tw-text-xs");
            builder.AddAttribute(5, "style", GridColumns);
            builder.AddMarkupContent(6, "<div class=\"tw-flex tw-space-x-3 tw-items-center\"></div>");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "role", "link");
            builder.AddAttribute(9, "tabindex", "0");
            builder.AddAttribute(10, "aria-label", "Open investigation " + item.InvestigationName);
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToInvestigation(item.InvestigationId)));
            // Keyboard activation for the role=link cell: Enter or Space opens the investigation,
            // the same as a click.
            builder.AddAttribute(12, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) =>
            {
                if (e.Key == "Enter" || e.Key == " ")
                {
                    NavigateToInvestigation(item.InvestigationId);
                }
            }));
            builder.AddAttribute(13, "class", "tw-font-bold hover:tw-underline tw-cursor-pointer tw-flex tw-items-center tw-gap-2");
            builder.AddContent(14, item.InvestigationName);
            // When InvestigationService.IsAiTeammateInvestigation returns true for the name, a
            // localized badge follows it inside the same cell.
            if (InvestigationService.IsAiTeammateInvestigation(item.InvestigationName))
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-purple-100 tw-text-purple-700 tw-font-medium");
                builder.AddContent(17, Localize("Investigation.AiTeammate"));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddContent(19, item.DatasetName);
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-text-right");
            builder.AddContent(22, item.NotebookCount);
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tw-text-right");
            // Dates are converted to local time before GetFormattedValue formats them.
            builder.AddContent(25, GetFormattedValue(item.DateCreated.ToLocalTime()));
            builder.CloseElement();

            // Empty divs stand in for a missing creator, modified date or modifier, so the cells
            // after them stay in their columns.
            if (!string.IsNullOrWhiteSpace(item.CreatedByUserDisplayName))
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "tw-text-right");
                builder.AddContent(28, item.CreatedByUserDisplayName);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(29, "<div></div>");
            }

            if (item.DateModified.HasValue)
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "tw-text-right");
                builder.AddContent(32, GetFormattedValue(item.DateModified.Value.ToLocalTime()));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(33, "<div></div>");
            }

            if (!string.IsNullOrWhiteSpace(item.ModifiedByUserDisplayName))
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "tw-text-right");
                builder.AddContent(36, item.ModifiedByUserDisplayName);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(37, "<div></div>");
            }

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-flex tw-items-center tw-justify-center");
            // The options menu renders only for users who meet ManagePolicy. Other users see an
            // empty final cell.
            builder.OpenComponent<AuthorizeView>(40);
            builder.AddComponentParameter(41, "Policy", ManagePolicy);
            // The Authorized fragment ignores the authentication state and renders the menu for
            // this row.
            builder.AddAttribute(42, "Authorized", (RenderFragment<AuthenticationState>)(context => menuBuilder => RenderInvestigationMenu(menuBuilder, gridRow)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderInvestigationMenu(RenderTreeBuilder builder, InvestigationGridRow gridRow)
        {
            // Menu items appear in this order: edit, copy, export, move to folder, delete. The
            // last one uses the bordered delete class.
            builder.OpenComponent<ValdetorDropdown>(0);
            builder.AddComponentParameter(1, "AutoElevate", (bool?)true);
            builder.AddComponentParameter(2, "ScrollIntoView", (bool?)true);
            builder.AddComponentParameter(3, "AriaLabel", "Investigation options for " + gridRow.Investigation.InvestigationName);
            builder.AddAttribute(4, "DropdownToggleTemplate", (RenderFragment)(toggle => toggle.AddMarkupContent(0, MenuToggleMarkup)));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ValdetorDropdownItemsContainer>(0);
                content.AddComponentParameter(1, "class", MenuContainerClass);
                content.AddAttribute(2, "ChildContent", (RenderFragment)(items =>
                {
                    items.AddContent(0, MenuItem(MenuItemClass,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => EditInvestigation(gridRow.Investigation)),
                        EditIcon("tw-w-4 tw-h-4"), Localize("Action.Edit")));
                    items.AddContent(1, MenuItem(MenuItemClass,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyInvestigation(gridRow.Investigation)),
                        CopyIcon, Localize("Action.Copy")));
                    items.AddContent(2, MenuItem(MenuItemClass,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportInvestigation(gridRow.Investigation)),
                        ExportIcon, Localize("Action.Export")));
                    items.AddContent(3, MenuItem(MenuItemClass,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveInvestigationToFolder(gridRow.Investigation)),
                        MoveIcon, Localize("Investigation.MoveToFolder")));
                    items.AddContent(4, MenuItem(MenuDeleteItemClass,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeleteInvestigation(gridRow.Investigation)),
                        DeleteIcon("tw-w-4 tw-h-4 hover:tw-text-danger tw-cursor-pointer"), Localize("Action.Delete")));
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderFolderRow(RenderTreeBuilder builder, InvestigationGridRow gridRow)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-background  tw-w-full tw-flex tw-flex tw-px-3 tw-space-x-3 tw-items-center");
            builder.AddMarkupContent(2, DragHandle("tw-text-bodytext tw-text-opacity-50 hover:tw-text-opacity-100"));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-grow tw-grid tw-gap-3 tw-items-center tw-p-3 tw-font-medium tw-text-xs tw-text-headertext");
            builder.AddAttribute(5, "style", GridColumns);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-space-x-3 tw-items-center");
            builder.AddMarkupContent(8, FolderRowIcon);
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "role", "link");
            builder.AddAttribute(11, "tabindex", "0");
            builder.AddAttribute(12, "aria-label", "Open folder " + gridRow?.Folder?.FolderName);
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFolder(gridRow)));
            // Same keyboard handling as the investigation rows, except that it awaits OpenFolder.
            builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, async (KeyboardEventArgs e) =>
            {
                if (e.Key == "Enter" || e.Key == " ")
                {
                    await OpenFolder(gridRow);
                }
            }));
            builder.AddAttribute(15, "class", "tw-font-bold hover:tw-underline tw-cursor-pointer");
            builder.AddContent(16, gridRow?.Folder?.FolderName);
            builder.CloseElement();

            // Six empty cells fill columns three to eight, so the menu lands in the ninth.
            builder.AddMarkupContent(17, "<div></div><div></div><div></div><div></div><div></div><div></div>");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-justify-center");
            builder.OpenComponent<AuthorizeView>(20);
            builder.AddComponentParameter(21, "Policy", ManagePolicy);
            builder.AddAttribute(22, "Authorized", (RenderFragment<AuthenticationState>)(context => menuBuilder => RenderFolderMenu(menuBuilder, gridRow)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderFolderMenu(RenderTreeBuilder builder, InvestigationGridRow gridRow)
        {
            // Folder menu with edit and remove entries. Both only set SelectedFolder and a dialog
            // flag, and a null gridRow?.Folder is ignored by the handlers.
            builder.OpenComponent<ValdetorDropdown>(0);
            builder.AddComponentParameter(1, "AutoElevate", (bool?)true);
            builder.AddComponentParameter(2, "ScrollIntoView", (bool?)true);
            builder.AddComponentParameter(3, "AriaLabel", "Folder options for " + gridRow?.Folder?.FolderName);
            builder.AddAttribute(4, "DropdownToggleTemplate", (RenderFragment)(toggle => toggle.AddMarkupContent(0, MenuToggleMarkup)));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ValdetorDropdownItemsContainer>(0);
                content.AddComponentParameter(1, "class", MenuContainerClass);
                content.AddAttribute(2, "ChildContent", (RenderFragment)(items =>
                {
                    items.AddContent(0, MenuItem(MenuItemClass,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnEditFolder(gridRow?.Folder)),
                        EditIcon("tw-w-4 tw-h-4"), Localize("Investigation.EditFolder")));
                    items.AddContent(1, MenuItem(MenuItemClass,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnDeleteFolder(gridRow?.Folder)),
                        DeleteIcon("tw-w-4 tw-h-4"), Localize("Investigation.RemoveFolder")));
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns a fragment instead of rendering directly, so each menu can add its items with
        /// AddContent. The click handler is attached to the inner div, so only clicks inside that
        /// div fire it.
        /// </summary>
        private static RenderFragment MenuItem(string rowClass, EventCallback<MouseEventArgs> onClick, string icon, string label) => builder =>
        {
            builder.OpenComponent<ValdetorDropdownItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "class", rowClass);
                content.AddAttribute(2, "onclick", onClick);
                content.AddMarkupContent(3, icon);
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                content.AddContent(6, label);
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        };

        private void RenderEmptyState(RenderTreeBuilder builder)
        {
            // The list header is not rendered in the empty state, so the folder header is added
            // here. Without it, an empty folder would have no exit, edit or delete actions.
            if (CurrentFolder != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-bg-background tw-rounded-t-lg tw-w-full tw-flex tw-items-center tw-pl-4 tw-pr-6 tw-py-3 tw-font-Poppins tw-font-bold tw-text-md tw-text-headertext");
                builder.OpenRegion(2);
                RenderFolderHeader(builder);
                builder.CloseRegion();
                builder.CloseElement();
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2 tw-items-center tw-justify-center");
            builder.AddMarkupContent(5, EmptyStateIcon);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-text-headertext tw-font-Poppins tw-font-semibold");
            builder.AddContent(8, Localize("Investigation.NoInvestigations"));
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-text-headertext tw-pb-3");
            builder.AddContent(11, Localize("Investigation.GetStartedMessage"));
            builder.CloseElement();

            builder.OpenComponent<SuperButton>(12);
            builder.AddComponentParameter(13, "ButtonSize", ButtonSize.Large);
            // Uses the captured title bar reference to open the new-investigation dialog.
            builder.AddComponentParameter(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await InvestigationIndexTitleBarRef.OpenNewInvestigationDialog()));
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2");
                content.AddMarkupContent(2, PlusIcon);
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "tw-whitespace-nowrap");
                content.AddContent(5, Localize("Investigation.NewInvestigation"));
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderDialogs(RenderTreeBuilder builder)
        {
            // Each dialog is in the tree only while its flag is set. Close and cancel callbacks
            // clear the flag, and submit callbacks refresh the grid.
            if (ShowDeleteInvestigationDialog)
            {
                builder.OpenComponent<SuperConfirmationDialog>(0);
                builder.AddComponentParameter(1, "Title", Localize("Investigation.DeleteInvestigation"));
                builder.AddComponentParameter(2, "Text", Localize("Investigation.ConfirmDeleteInvestigation"));
                builder.AddComponentParameter(3, "IsDialogShown", ShowDeleteInvestigationDialog);
                // Confirm deletes TargetInvestigation as a single delete, and DeleteInvestigation
                // clears the flag itself on success.
                builder.AddComponentParameter(4, "OnConfirmClick", EventCallback.Factory.Create(this, () => DeleteInvestigation(TargetInvestigation, false)));
                builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowDeleteInvestigationDialog = false; }));
                builder.AddComponentParameter(6, "OnCancelClick", EventCallback.Factory.Create(this, () => { ShowDeleteInvestigationDialog = false; }));
                builder.CloseComponent();
            }

            if (ShowEditInvestigationDialog)
            {
                builder.OpenComponent<EditInvestigationDialog>(7);
                builder.AddComponentParameter(8, "Investigation", TargetInvestigation);
                builder.AddComponentParameter(9, "OnEditDialogClose", EventCallback.Factory.Create<bool>(this, () => { ShowEditInvestigationDialog = false; }));
                // The bool from the dialog tells HandleOnInvestigationEdited whether the dataset
                // changed, which chooses between a full page load and a grid refresh.
                builder.AddComponentParameter(10, "OnSubmitClick", EventCallback.Factory.Create<bool>(this, (bool datasetChanged) => HandleOnInvestigationEdited(datasetChanged)));
                builder.CloseComponent();
            }

            if (ShowFolderEditorDialog)
            {
                builder.OpenComponent<InvestigationFolderDialog>(11);
                builder.AddComponentParameter(12, "OnDialogClose", EventCallback.Factory.Create(this, () => { ShowFolderEditorDialog = false; }));
                builder.AddComponentParameter(13, "CurrentFolder", SelectedFolder);
                // The Guid? the dialog passes is discarded, and submit only refreshes. The dialog
                // closes only through OnDialogClose.
                builder.AddComponentParameter(14, "OnSubmitClick", EventCallback.Factory.Create<Guid?>(this, () => RefreshInvestigationGrid()));
                builder.CloseComponent();
            }

            if (ShowDeleteFolderDialog)
            {
                builder.OpenComponent<SuperConfirmationDialog>(15);
                builder.AddComponentParameter(16, "Title", Localize("Investigation.DeleteFolder"));
                builder.AddComponentParameter(17, "Text", Localize("Investigation.ConfirmDeleteFolder"));
                builder.AddComponentParameter(18, "IsDialogShown", ShowDeleteFolderDialog);
                builder.AddComponentParameter(19, "Width", "30%");
                // Confirm runs DeleteFolder, which clears ShowDeleteFolderDialog itself whether or
                // not the deletion succeeds.
                builder.AddComponentParameter(20, "OnConfirmClick", EventCallback.Factory.Create(this, DeleteFolder));
                builder.AddComponentParameter(21, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowDeleteFolderDialog = false; }));
                builder.AddComponentParameter(22, "OnCancelClick", EventCallback.Factory.Create(this, () => { ShowDeleteFolderDialog = false; }));
                builder.CloseComponent();
            }

            if (MoveInvestigationDialogVisible)
            {
                builder.OpenComponent<MoveInvestigationToFolderDialog>(23);
                builder.AddComponentParameter(24, "OnDialogClose", EventCallback.Factory.Create(this, () => { MoveInvestigationDialogVisible = false; }));
                builder.AddComponentParameter(25, "Width", "30%");
                // The move dialog gets the full TargetInvestigation, and after submit the grid is
                // rebuilt from the database.
                builder.AddComponentParameter(26, "CurrentInvestigation", TargetInvestigation);
                builder.AddComponentParameter(27, "OnSubmitClick", EventCallback.Factory.Create(this, () => RefreshInvestigationGrid()));
                builder.CloseComponent();
            }
        }
    }
}
