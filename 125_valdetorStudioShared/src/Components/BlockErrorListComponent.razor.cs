/*
 * Builds a dialog listing blocks in the current project's investigations that carry an error or
 * warning, plus dashboard blocks with missing or rejected output and dashboard panels whose input
 * block cannot be found. After a render, GetAllBlockErrors runs off the render thread and fills
 * BlockList. FilterWarnings copies the rows that match the Error/Warning toggles into
 * FilteredList, and SetDataTable and SetData turn that list into the DataTable shown by the grid.
 * The toggles refilter and set RefreshGrid, so the next after-render pass rebuilds the list and
 * refills the rows. Grid link clicks either navigate to the block's source or open a second dialog
 * with that row's details.
 */
using valdetor.Studio.Shared.Services;
using valdetor.Shared.Services;
using valdetor.Engine.Blocks;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Data;
using valdetor.Studio.Blazor.Grid.DataTable;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components
{
    /// <summary>
    /// Provides a list of all block errors/warnings and allows navigation to them.
    /// </summary>
    public class BlockErrorListComponent : ComponentBase
    {
        /// <summary>
        /// Localizer for every user-visible label in the header, toggle buttons, empty-state text
        /// and details dialog.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Receives each exception caught in this component, tagged with the class name and the
        /// current method.
        /// </summary>
        [Inject]
        private ILogger<BlockErrorListComponent> Log { get; set; }

        /// <summary>
        /// Shows caught exceptions to the user, alongside the log entry.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }


        /// <summary>
        /// Supplies BaseUri for building block and dashboard links, and performs navigation when a
        /// link is clicked.
        /// </summary>
        [Inject]
        public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// Resolves an investigation's DatasetId to a dataset, which supplies the ProcessName shown
        /// for each row.
        /// </summary>
        [Inject] private DatasetService DatasetService { get; set; }

        /// <summary>
        /// Holds the current project whose investigations, notebooks and dashboards are scanned; it
        /// must be cascaded in before the first after-render pass.
        /// </summary>
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Passed straight through to the main SuperDialog to control whether it is visible.
        /// </summary>
        [Parameter] public bool IsDialogShown { get; set; }

        /// <summary>
        /// Parent callback invoked when the main dialog closes or when a Go To Block link navigates
        /// away.
        /// </summary>
        [Parameter] public EventCallback OnCloseDialog { get; set; }

        /// <summary>
        /// Every collected row, sorted newest first, before the Error/Warning toggles are applied;
        /// link clicks resolve rows against this list.
        /// </summary>
        public List<ErrorBlockView> BlockList { get; set; }

        /// <summary>
        /// The subset of BlockList kept by the current toggles; SetData reads it to fill the grid
        /// rows.
        /// </summary>
        private List<ErrorBlockView> FilteredList { get; set; }

        /// <summary>
        /// Set by FilterWarnings and cleared at the start of OnAfterRenderAsync, so a toggle causes
        /// exactly one extra rebuild on the next render.
        /// </summary>
        public bool RefreshGrid { get; private set; }

        /// <summary>
        /// While true, RenderBody shows only the spinner. It starts true and is cleared after each
        /// background load, and the toggles set it again.
        /// </summary>
        public bool IsLoading
        {
            get; private set;
        }

        /// <summary>
        /// Controls whether BuildRenderTree adds the second, smaller details dialog.
        /// </summary>
        public bool ShowMoreDetails { get; private set; }

        /// <summary>
        /// Row shown in the details dialog. It starts as an empty view so RenderMoreDetails has an
        /// object to read before any row is chosen.
        /// </summary>
        public ErrorBlockView MoreDetailsBlock { get; private set; }

        /// <summary>
        /// Reference slot for the grid component.
        /// </summary>
        public ValdetorDataTableGrid DataTableGridRef { get; set; }

        /// <summary>
        /// Table bound to the grid. Its columns are created once by SetDataTable, and SetData
        /// replaces its rows.
        /// </summary>
        public System.Data.DataTable GridData { get; set; }

        /// <summary>
        /// Names of the grid columns whose cells act as links, which routes clicks to
        /// HandleOnLinkClick.
        /// </summary>
        public List<string> LinkColumn { get; private set; }

        /// <summary>
        /// Toggle state for Error rows. True at start, so errors are listed by default.
        /// </summary>
        public bool ShowError { get; private set; }

        /// <summary>
        /// Toggle state for Warning rows. False at start, so warnings are hidden until toggled on.
        /// </summary>
        public bool ShowWarning { get; private set; }

        /// <summary>
        /// Colour token spliced into the error toggle's class names by RenderToggleButton; it
        /// changes when the toggle flips.
        /// </summary>
        public string ErrorCss { get; private set; }

        /// <summary>
        /// Colour token for the warning toggle, built the same way as ErrorCss.
        /// </summary>
        private string WarningCss { get; set; }

        /// <summary>
        /// Recomputed on each GetAllBlockErrors call; counts rows before filtering, so it does not
        /// change when the toggles flip.
        /// </summary>
        public int ErrorCount { get; private set; }

        /// <summary>
        /// Warning counterpart of ErrorCount, also counted over the unfiltered data.
        /// </summary>
        public int WarningCount { get; private set; }

        /// <summary>
        /// Sets the defaults the first render relies on: the spinner is on, the details dialog is
        /// off, errors are shown and warnings are hidden, and each toggle has its "on" or "off"
        /// colour.
        /// </summary>
        protected override void OnInitialized()
        {
            IsLoading = true;
            ShowMoreDetails = false;
            MoreDetailsBlock = new ErrorBlockView();
            ShowError = true;
            ShowWarning = false;
            ErrorCss = "snow tw-bg-danger";
            WarningCss = "yellow-300";
        }

        /// <summary>
        /// Loads data after the first render and again after each toggle. Collection runs inside
        /// Task.Run so the project scan does not block rendering, and the spinner is then cleared
        /// and a re-render requested through InvokeAsync. The flag is cleared before the await, so
        /// a render triggered during the load does not start a second rebuild.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender || RefreshGrid)
            {
                RefreshGrid = false;
                await Task.Run(() =>
                {
                    try
                    {
                        // BlockList is always rebuilt here, whereas FilteredList is only rebuilt
                        // on the first render or by a toggle.
                        BlockList = GetAllBlockErrors();
                        if (firstRender)
                        {
                            // The filter must run before SetData, because SetData reads
                            // FilteredList. On the first render the defaults keep only Error rows:
                            // with 3 errors and 2 warnings collected, the grid starts with 3 rows.
                            FilterWarnings();
                            // Columns are created once; later passes reuse them and only replace
                            // the rows.
                            SetDataTable();
                        }
                        SetData();
                    }
                    catch (Exception eLog)
                    {
                        // Exceptions are logged and shown inside the task, so the code after
                        // Task.Run still clears the spinner and re-renders.
                        Log.LogError(eLog, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                        MessageService.ShowError(eLog);
                    }
                });
                // Cleared whether or not the load succeeded, so the dialog never stays on the
                // spinner.
                IsLoading = false;
                // Yields briefly before re-rendering, after the background work has finished.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Creates the grid schema of nine string columns: six display columns, the two link
        /// columns, and BlockId. The column names must match the keys SetData writes, the
        /// LinkColumn entries and the names checked in HandleOnLinkClick and RenderColumnTemplate.
        /// </summary>
        private void SetDataTable()
        {
            GridData = new System.Data.DataTable();
            GridData.Columns.Add(new System.Data.DataColumn() { DataType = typeof(string), ColumnName = "BlockTitle", Caption = "Block Title" });
            GridData.Columns.Add(new System.Data.DataColumn() { DataType = typeof(string), ColumnName = "BlockType", Caption = "Block Type" });
            GridData.Columns.Add(new System.Data.DataColumn() { DataType = typeof(string), ColumnName = "OperatorName", Caption = "Operator Name" });
            GridData.Columns.Add(new System.Data.DataColumn() { DataType = typeof(string), ColumnName = "ProcessName", Caption = "Process Name" });
            System.Data.DataColumn typeColumn = new System.Data.DataColumn() { DataType = typeof(string), ColumnName = "Type", Caption = "Type" };
            // Only the Type column carries the ColumnTemplate flag; RenderColumnTemplate draws it
            // with a coloured icon.
            typeColumn.ExtendedProperties.Add("ColumnTemplate", true);
            GridData.Columns.Add(typeColumn);
            GridData.Columns.Add(new System.Data.DataColumn() { DataType = typeof(string), ColumnName = "Message", Caption = "Message" });
            GridData.Columns.Add(new System.Data.DataColumn() { DataType = typeof(string), ColumnName = "GoToBlock", Caption = "GoToBlock" });
            GridData.Columns.Add(new System.Data.DataColumn() { DataType = typeof(string), ColumnName = "MoreDetails", Caption = "More Details" });
            System.Data.DataColumn blockIdColumn = new System.Data.DataColumn() { DataType = typeof(string), ColumnName = "BlockId" };
            // BlockId stays in each row, flagged Hidden, so a clicked row can be mapped back to
            // its ErrorBlockView in BlockList.
            blockIdColumn.ExtendedProperties.Add("Hidden", true);
            GridData.Columns.Add(blockIdColumn);
        }

        /// <summary>
        /// Replaces the grid rows with one row per FilteredList entry, keeping its newest-first
        /// order, and sets the link column names. Any exception is logged and shown, not thrown.
        /// </summary>
        private void SetData()
        {
            try
            {
                // Clear removes the rows but keeps the columns from SetDataTable, so repeated
                // refreshes do not pile up rows.
                GridData.Clear();
                foreach (var block in FilteredList)
                {
                    System.Data.DataRow row = GridData.NewRow();
                    row["BlockTitle"] = block.Title;
                    row["BlockType"] = block.BlockType;
                    row["OperatorName"] = block.OperatorName;
                    row["ProcessName"] = block.ProcessName;
                    row["Type"] = block.ErrorType;
                    row["Message"] = block.ErrorMessage;
                    // The two link cells hold fixed label text. The click handler looks up the
                    // target by the row's BlockId, not by this text.
                    row["GoToBlock"] = "Go To Block";
                    row["MoreDetails"] = "More Details";
                    row["BlockId"] = block.BlockId;
                    GridData.Rows.Add(row);
                }

                // Names the two columns the grid treats as links; each must match a column created
                // in SetDataTable.
                LinkColumn = new List<string>
                {
                    "GoToBlock",
                    "MoreDetails"
                };
            }
            catch (Exception eLog)
            {
                Log.LogError(eLog, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(eLog);
            }
        }

        /// <summary>
        /// Gets all error blocks.
        /// </summary>
        /// <returns>List of all block errors.</returns>
        private List<ErrorBlockView> GetAllBlockErrors()
        {
            // Collects rows from three sources in order: notebook blocks flagged with an error or
            // warning, dashboard blocks inside notebooks, and dashboard panels whose input block
            // cannot be found. It then sorts all rows newest first. If anything throws, the error
            // is logged and shown, and an empty list is returned, so the dialog falls back to the
            // "no errors" message.
            try
            {
                // Reset counts
                ErrorCount = 0;
                // The counts are reset here because this method runs again on every refresh and
                // adds to them as it goes.
                WarningCount = 0;

                List<ErrorBlockView> blockList = new List<ErrorBlockView>();
                List<valdetor.Engine.Blocks.ValdetorDashboard> dashboards = ApplicationState.GetCurrentProjectDashboardsOrdered();
                List<DashboardPanelBase> dashboardPanels = ApplicationState.ApplicationStateContainer.CurrentProject.Dashboards.SelectMany(d => d.DashboardPanels).ToList();

                foreach (ValdetorInvestigation investigation in ApplicationState.ApplicationStateContainer.CurrentProject.Investigations)
                {
                    foreach (ValdetorNotebook notebook in investigation.NotebookList)
                    {
                        // Only blocks with HasError or HasWarning become rows here. A block with
                        // both flags adds one to each count but produces a single row typed
                        // Warning, because HasWarning is tested first in both the type and the
                        // message.
                        if (notebook.Blocks.Any())
                        {
                            // Each flagged block becomes one row, and every such row links to its
                            // block through GenerateSourceLink.
                            List<BaseBlock> invalidBlocks = notebook.Blocks.Where(b => b.HasError || b.HasWarning).ToList();
                            ErrorCount += invalidBlocks.Count(b => b.HasError);
                            WarningCount += invalidBlocks.Count(b => b.HasWarning);
                            foreach (BaseBlock blockRef in invalidBlocks)
                            {
                                ErrorBlockView view = new ErrorBlockView()
                                {
                                    InvestigationName = investigation.Name,
                                    NotebookName = blockRef.Notebook.Name,
                                    Title = blockRef.Title,
                                    BlockType = GetBlockType(blockRef),
                                    OperatorName = blockRef.GetOperatorTypeName(),
                                    ProcessName = DatasetService.GetDataset(investigation.DatasetId).ProcessName,
                                    BlockId = blockRef.BlockId.ToString(),
                                    ErrorType = blockRef.HasWarning ? "Warning" : "Error",
                                    ErrorMessage = blockRef.HasWarning ? blockRef.WarningMessage : blockRef.ErrorMessage,
                                    BlockLink = GenerateSourceLink(blockRef),
                                    DateCreated = blockRef.DateCreated
                                };
                                blockList.Add(view);
                            }
                        }

                        // A dashboard block can be listed even without flags. Checks run in order
                        // of precedence: HasWarning gives a Warning row with its warning text,
                        // then HasError gives an Error row, then a null Output gives a Warning row
                        // marked "N/A". Last, if a panel is bound to the block and rejects its
                        // output value, a Warning row marked "N/A" is also added. A block that
                        // passes all four checks leaves ErrorType empty and is skipped.
                        if (notebook.DashboardBlocks.Any())
                        {
                            foreach (DashboardBlock block in notebook.DashboardBlocks)
                            {
                                // Takes the first panel, from any dashboard in the project, whose
                                // InputBlockId equals this block's id; when none is bound, the
                                // final output check is skipped.
                                DashboardPanelBase panel = dashboardPanels.FirstOrDefault(p => p.InputBlockId.Equals(block.BlockId));
                                ErrorBlockView view = new ErrorBlockView();
                                if (block.HasWarning)
                                {
                                    view.ErrorType = "Warning";
                                    view.ErrorMessage = block.WarningMessage;
                                }
                                else if (block.HasError)
                                {
                                    view.ErrorType = "Error";
                                    view.ErrorMessage = block.ErrorMessage;
                                }
                                else if (block.Output == null)
                                {
                                    view.ErrorType = "Warning";
                                    view.ErrorMessage = "N/A";
                                }
                                else if (panel != null && !panel.IsDataValid(block.Output.OutputValue))
                                {
                                    view.ErrorType = "Warning";
                                    view.ErrorMessage = "N/A";
                                }

                                // The counts are only updated here, after a type has been chosen,
                                // so each dashboard block adds to exactly one count.
                                if (!string.IsNullOrEmpty(view.ErrorType))
                                {
                                    view.InvestigationName = investigation.Name;
                                    view.NotebookName = block.Notebook.Name;
                                    view.Title = block.Title;
                                    view.BlockType = GetBlockType(block);
                                    view.OperatorName = block.GetOperatorTypeName();
                                    view.ProcessName = DatasetService.GetDataset(investigation.DatasetId).ProcessName;
                                    view.BlockId = block.BlockId.ToString();
                                    view.BlockLink = GenerateSourceLink(block, true);
                                    view.DateCreated = block.DateCreated;
                                    if (view.ErrorType == "Warning")
                                    {
                                        WarningCount++;
                                    }
                                    else if (view.ErrorType == "Error")
                                    {
                                        ErrorCount++;
                                    }
                                    blockList.Add(view);
                                }
                            }
                        }
                    }
                }

                // Finds panels that point at a block id the project no longer resolves. A panel
                // with an empty InputBlockId is unbound and is skipped, not reported.
                foreach (ValdetorDashboard dashboard in dashboards)
                {
                    foreach (DashboardPanelBase panel in dashboard.DashboardPanels)
                    {
                        if (panel.InputBlockId != Guid.Empty)
                        {
                            // The lookup goes through the whole project rather than one notebook,
                            // so a panel only counts as broken when no block anywhere has its
                            // input id.
                            BaseBlock block = ApplicationState.ApplicationStateContainer.CurrentProject.FindBlockById(panel.InputBlockId);
                            if (block == null)
                            {
                                // The panel has no block, notebook or investigation, so those
                                // fields are empty strings. BlockId holds the panel's dangling
                                // input id, and the link goes to the owning dashboard instead of
                                // an analysis page.
                                ErrorBlockView view = new ErrorBlockView()
                                {
                                    InvestigationName = "",
                                    NotebookName = "",
                                    Title = panel.Title ?? "",
                                    BlockType = "DashboardBlock",
                                    OperatorName = panel.GetPanelTypeDisplayName(),
                                    ProcessName = "",
                                    BlockId = panel.InputBlockId.ToString(),
                                    ErrorType = "Error",
                                    ErrorMessage = "Panel block not found",
                                    BlockLink = GenerateDashboardLink(panel.DashboardId),
                                    DateCreated = panel.DateCreated
                                };
                                // The row's type is set to "Error" just above, so this adds to
                                // ErrorCount.
                                if (view.ErrorType == "Warning")
                                {
                                    WarningCount++;
                                }
                                else if (view.ErrorType == "Error")
                                {
                                    ErrorCount++;
                                }
                                blockList.Add(view);
                            }
                        }
                    }
                }

                // Sort by creation date by default
                blockList = blockList.OrderByDescending(b => b.DateCreated).ToList();
                // The list is already sorted by DateCreated, newest first; FilterWarnings sorts
                // its copy the same way again.
                return blockList;
            }
            catch (Exception eLog)
            {
                Log.LogError(eLog, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(eLog);
                return new List<ErrorBlockView>();
            }
        }

        /// <summary>
        /// Creates display name for a block type.
        /// </summary>
        /// <param name="block">Block we are creating display name for.</param>
        /// <returns>Formated display name.</returns>
        private string GetBlockType(BaseBlock block)
        {
            // Uses the runtime class name of the block, so a DashboardBlock shows as
            // "DashboardBlock" and each derived block type shows as its own class name.
            return block.GetType().Name;
        }

        /// <summary>
        /// Generates source link to original analysis of block.
        /// </summary>
        /// <param name="block">Block to which link is generated.</param>
        /// <param name="isDashboardBlock">Flag to show that block is a dashboard block. Default value is false.</param>
        /// <returns>Source link.</returns>
        private string GenerateSourceLink(BaseBlock block, bool isDashboardBlock = false)
        {
            return Navigator.BaseUri + $"analysis/{block.Notebook.NotebookId}/block/{block.BlockId}";
        }

        private string GenerateDashboardLink(Guid dashboardId)
        {
            // Absolute URL of a dashboard page, used for panels whose input block is missing.
            return Navigator.BaseUri + $"dashboards/{dashboardId}";
        }

        /// <summary>
        /// Notifies the parent to close the dialog, hides the details dialog, then navigates to the
        /// given URL. The parent callback is started without being awaited.
        /// </summary>
        private void HandleOnLinkClick(string link)
        {
            OnCloseDialog.InvokeAsync();
            ShowMoreDetails = false;
            Navigator.NavigateTo(link);
        }

        /// <summary>
        /// Selects a row for the details dialog and shows that dialog.
        /// </summary>
        private void HandleOnMoreDetail(ErrorBlockView block)
        {
            ShowMoreDetails = true;
            MoreDetailsBlock = block;
        }

        /// <summary>
        /// Handles clicks on the grid's link columns. It resolves the row's hidden BlockId to the
        /// first BlockList entry with that id, and then either navigates to that entry's link (Go
        /// To Block) or opens the details dialog (More Details). Both the column and the row must
        /// be present, or the click is ignored.
        /// </summary>
        private void HandleOnLinkClick((System.Data.DataColumn, System.Data.DataRow) args)
        {
            if (args.Item2 != null && args.Item1 != null)
            {
                MoreDetailsBlock = BlockList.Find(b => b.BlockId.Equals(args.Item2.Field<string>("BlockId")));
                if (args.Item1.ColumnName.Equals("GoToBlock"))
                {
                    // Navigation starts before the parent is told to close, and the details dialog
                    // is hidden afterwards.
                    Navigator.NavigateTo(MoreDetailsBlock.BlockLink);
                    OnCloseDialog.InvokeAsync();
                    ShowMoreDetails = false;
                }
                if (args.Item1.ColumnName.Equals("MoreDetails"))
                {
                    ShowMoreDetails = true;
                }
            }
        }

        /// <summary>
        /// Flips error visibility and its colour: "snow tw-bg-danger" when shown, "danger" when
        /// hidden. It then refilters, and the spinner plus RefreshGrid make OnAfterRenderAsync
        /// rebuild the list and refill the grid rows after this render.
        /// </summary>
        private void HandleErrorToggle()
        {
            ShowError = !ShowError;
            ErrorCss = ShowError ? "snow tw-bg-danger" : "danger";
            FilterWarnings();
            IsLoading = true;
            StateHasChanged();
        }

        /// <summary>
        /// Same flow as HandleErrorToggle for warnings, switching between "snow tw-bg-yellow-300"
        /// and "yellow-300".
        /// </summary>
        private void HandleWarningToggle()
        {
            ShowWarning = !ShowWarning;
            WarningCss = ShowWarning ? "snow tw-bg-yellow-300" : "yellow-300";
            FilterWarnings();
            IsLoading = true;
            StateHasChanged();
        }

        /// <summary>
        /// Copies BlockList so that removing rows never changes the unfiltered list, then drops
        /// each hidden type. For example, with errors shown and warnings hidden, 3 Error and 2
        /// Warning rows leave 3. Rows of any other type would always survive. Setting RefreshGrid
        /// asks the next after-render pass to refill the grid.
        /// </summary>
        private void FilterWarnings()
        {
            FilteredList = new List<ErrorBlockView>(BlockList);
            if (!ShowError)
            {
                FilteredList.RemoveAll(a => a.ErrorType == "Error");
            }

            if (!ShowWarning)
            {
                FilteredList.RemoveAll(a => a.ErrorType == "Warning");
            }
            FilteredList = FilteredList.OrderByDescending(a => a.DateCreated).ToList();
            RefreshGrid = true;
        }

        /// <summary>
        /// Always renders the main dialog, and adds the details dialog only while ShowMoreDetails
        /// is true. The header and body are passed as RenderFragments, so they are built inside the
        /// dialog with the current state.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "80%");
            builder.AddComponentParameter(2, "Height", "85%");
            builder.AddComponentParameter(3, "IsDialogShown", IsDialogShown);
            // Wraps the parent's callback with this component as receiver, so closing the dialog
            // also re-renders this component.
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, OnCloseDialog));
            builder.AddComponentParameter(5, "Header", (RenderFragment)RenderHeader);
            builder.AddComponentParameter(6, "Body", (RenderFragment)RenderBody);
            builder.CloseComponent();

            if (ShowMoreDetails)
            {
                builder.OpenComponent<SuperDialog>(7);
                // Closing the details dialog only clears ShowMoreDetails; the selected row stays
                // in MoreDetailsBlock.
                builder.AddComponentParameter(8, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowMoreDetails = false; }));
                builder.AddComponentParameter(9, "IsDialogShown", ShowMoreDetails);
                builder.AddComponentParameter(10, "Height", "50%");
                builder.AddComponentParameter(11, "Width", "50%");
                builder.AddComponentParameter(12, "Body", (RenderFragment)RenderMoreDetails);
                builder.CloseComponent();
            }
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(2, L["Nav.BlockErrors"].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// Shows one of three states: a spinner while loading, the toggle bar and grid when any row
        /// was collected, or a "no block errors" message. The choice depends on BlockList, not
        /// FilteredList, so when both toggles are off the grid is still shown, just with no rows.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            if (IsLoading)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-h-full tw-w-full tw-overflow-y-auto");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-justify-center tw-items-center tw-h-full");
                builder.OpenComponent<SuperLoadingComponent>(4);
                builder.AddComponentParameter(5, "Text", L["Status.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            if (BlockList.Any())
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "tw-flex tw-justify-between tw-my-2");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "tw-flex tw-justify-start tw-space-x-2");
                // The buttons show the unfiltered counts, so they tell the user how many rows
                // turning a toggle on would add.
                RenderToggleButton(builder, 10, ErrorCss, HandleErrorToggle, "fas fa-exclamation-triangle", ErrorCount, L["BlockError.Errors"].Value);
                RenderToggleButton(builder, 11, WarningCss, HandleWarningToggle, "fas fa-check-circle", WarningCount, L["BlockError.Warnings"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "tw-h-full tw-w-full tw-overflow-y-auto");
                builder.AddAttribute(14, "style", "height: calc(100% - 30px)");
                // The grid receives the shared DataTable, the link column names, the click handler
                // and the Type-column template. The initial sort is passed as BlockTitle
                // ascending.
                builder.OpenComponent<ValdetorDataTableGrid>(15);
                builder.AddComponentParameter(16, "GridData", GridData);
                builder.AddComponentParameter(17, "SortedColumn", "BlockTitle");
                builder.AddComponentParameter(18, "IsAsc", true);
                builder.AddComponentParameter(19, "LinkColumn", LinkColumn);
                builder.AddComponentParameter(20, "OnLinkClicked", EventCallback.Factory.Create(this, new Action<(System.Data.DataColumn, System.Data.DataRow)>(HandleOnLinkClick)));
                builder.AddComponentParameter(21, "ColumnTemplate", (RenderFragment<(System.Data.DataRow, System.Data.DataColumn)>)RenderColumnTemplate);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-h-full tw-w-full tw-flex tw-justify-center tw-items-center");
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "tw-text-xl tw-text-primary tw-font-semibold");
            builder.AddContent(26, L["BlockError.NoBlockErrors"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws one toggle button inside its own region, so the inner sequence numbers 0–12 can be
        /// reused by both calls without clashing. The css token is appended to both the tw-text-
        /// and tw-border- prefixes. For example, "danger" gives "tw-text-danger tw-border-danger",
        /// while "snow tw-bg-danger" gives "tw-text-snow tw-bg-danger tw-border-snow tw-bg-danger".
        /// </summary>
        private void RenderToggleButton(RenderTreeBuilder builder, int sequence, string css, Action onClick, string iconClass, int count, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "tw-rounded-lg tw-border tw-px-4 tw-py-2 tw-text-" + css + " tw-border-" + css + " focus:tw-outline-none");
            builder.AddAttribute(2, "type", "button");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-text-sm tw-flex tw-justify-center tw-space-x-2 tw-items-center");
            builder.AddAttribute(6, "type", "button");
            // The icon is inserted as raw markup built from the iconClass argument.
            builder.AddMarkupContent(7, $"<i class=\"{iconClass}\"></i>");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-font-Roboto tw-text-xs");
            builder.AddContent(10, count);
            builder.AddContent(11, " ");
            builder.AddContent(12, label);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one grid cell. A Type cell shows a triangle icon coloured yellow for "Warning"
        /// or danger-red for "Error", followed by the text; a Type value matching neither renders
        /// nothing. Every other column renders its value as plain secondary text.
        /// </summary>
        private RenderFragment RenderColumnTemplate((System.Data.DataRow, System.Data.DataColumn) context)
        {
            return builder =>
            {
                System.Data.DataRow row = context.Item1;
                System.Data.DataColumn column = context.Item2;
                if (column.ColumnName.Equals("Type"))
                {
                    string iconColor = null;
                    // The cell value is an object, so the comparison uses object.Equals against
                    // the string literal.
                    if (row[column].Equals("Warning"))
                    {
                        iconColor = "tw-text-yellow-300";
                    }
                    else if (row[column].Equals("Error"))
                    {
                        iconColor = "tw-text-danger";
                    }

                    if (iconColor != null)
                    {
                        builder.OpenElement(0, "span");
                        builder.AddAttribute(1, "class", "tw-font-Roboto tw-text-xs tw-text-secondary");
                        builder.AddMarkupContent(2, $"<i class=\"fas fa-exclamation-triangle tw-text-lg tw-mr-2 {iconColor}\"></i>");
                        builder.AddContent(3, row[column]);
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(4, "span");
                    builder.AddAttribute(5, "class", "tw-font-Roboto tw-text-xs tw-text-secondary");
                    builder.AddContent(6, row[column]);
                    builder.CloseElement();
                }
            };
        }

        /// <summary>
        /// Lays out the selected row's fields as label/value pairs: investigation and analysis
        /// (notebook) side by side, block type and operator side by side, then title, id and
        /// message each on a full-width line. For rows from missing panels, investigation and
        /// notebook are empty strings.
        /// </summary>
        private void RenderMoreDetails(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-w-full tw-overflow-y-auto");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-space-y-2");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-justify-start");
            RenderDetail(builder, 6, "tw-w-1/2", L["BlockError.Investigation"].Value, MoreDetailsBlock.InvestigationName);
            RenderDetail(builder, 7, "tw-w-1/2", L["BlockError.Analysis"].Value, MoreDetailsBlock.NotebookName);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-justify-start");
            RenderDetail(builder, 10, "tw-w-1/2", L["BlockError.BlockType"].Value, MoreDetailsBlock.BlockType);
            RenderDetail(builder, 11, "tw-w-1/2", L["BlockError.OperatorName"].Value, MoreDetailsBlock.OperatorName);
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex tw-justify-start");
            RenderDetail(builder, 14, "tw-w-full", L["BlockError.BlockTitle"].Value, MoreDetailsBlock.Title);
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-justify-start");
            RenderDetail(builder, 17, "tw-w-full", L["BlockError.BlockId"].Value, MoreDetailsBlock.BlockId);
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-justify-start");
            RenderDetail(builder, 20, "tw-w-full", L["BlockError.ErrorMessage"].Value, MoreDetailsBlock.ErrorMessage);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one definition-list entry inside its own region, so each call can reuse the
        /// inner sequence numbers 0–5.
        /// </summary>
        private void RenderDetail(RenderTreeBuilder builder, int sequence, string widthCss, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "dl");
            builder.AddAttribute(1, "class", widthCss);
            builder.OpenElement(2, "dt");
            builder.AddContent(3, label);
            builder.CloseElement();
            builder.OpenElement(4, "dd");
            builder.AddContent(5, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
