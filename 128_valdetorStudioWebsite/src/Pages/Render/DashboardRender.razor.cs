using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using valdetor.Studio.TenantCache;

namespace valdetor.Studio.Website.Pages.Render
{
#pragma warning disable BL0005 // Component parameter should not be set outside of its component.
    /// <summary>
    /// Headless server-side rendered dashboard page for Playwright screenshots.
    ///
    /// This page is designed to be rendered headlessly by the Render Service to capture
    /// dashboard screenshots in the cloud. It loads a dashboard and all its panels.
    ///
    /// Usage:
    /// http://localhost:5000/render/dashboard/{tenantId}/{projectId}/{dashboardId}?width=1920&height=1080
    /// </summary>
    [AllowAnonymous]
    [Layout(typeof(valdetor.Studio.Website.Components.Layout.EmptyLayout))]
    [Route("/render/dashboard/{TenantId:guid}/{ProjectId:guid}/{DashboardId:guid}")]
    public class DashboardRender : ComponentBase
    {
        #region Injected Dependencies

        [Inject]
        private ILogger<DashboardRender> Logger { get; set; }

        [Inject]
        private ValdetorDbService DbService { get; set; }

        [Inject]
        private ValdetorViewFactory ValdetorViewFactory { get; set; }

        [Inject]
        private IHttpContextAccessor HttpContextAccessor { get; set; }

        private HttpContext HttpContext => HttpContextAccessor.HttpContext;

        #endregion

        #region Component Parameters (Route)

        [Parameter]
        public Guid TenantId { get; set; }

        [Parameter]
        public Guid ProjectId { get; set; }

        [Parameter]
        public Guid DashboardId { get; set; }

        #endregion

        #region Query Parameters

        /// <summary>
        /// When the query string does not supply them, Width and Height keep their defaults of 1920
        /// and 1080.
        /// </summary>
        [SupplyParameterFromQuery(Name = "width")]
        public int? Width { get; set; }

        [SupplyParameterFromQuery(Name = "height")]
        public int? Height { get; set; }

        /// <summary>
        /// Only "export" (any case) changes behaviour: it selects EBlockViewMode.ExportImage and
        /// removes the container padding. Any other value, or none, gives DashboardView.
        /// </summary>
        [SupplyParameterFromQuery(Name = "mode")]
        public string RenderMode { get; set; }

        #endregion

        #region Data Record Types

        /// <summary>
        /// Holds render data for a single dashboard panel.
        /// </summary>
        private record PanelRenderData(
            Guid PanelId,
            BaseBlock Block,
            Type ViewType,
            Dictionary<string, object> DisplayParameters,
            int Column,
            int Row,
            int SizeX,
            int SizeY
        );

        #endregion

        #region State Variables

        private List<PanelRenderData> _panels;
        private int _panelCount;
        private bool _hasError;
        private string _errorMessage;
        private bool _isLoading = true;
        private bool _renderComplete;

        #endregion

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position, not counters. The panel loop reuses
            // 14 to 22 on every pass, which is what the Blazor diff expects.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "dashboardRenderContainer");
            // Written as lowercase "true"/"false" so the selector [data-render-complete='true']
            // can match it exactly.
            builder.AddAttribute(2, "data-render-complete", _renderComplete.ToString().ToLower());
            builder.AddAttribute(3, "data-panel-count", _panelCount);
            builder.AddAttribute(4, "style", GetContainerStyle());

            if (_hasError)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "style", "padding: 20px; color: red;");
                builder.AddMarkupContent(7, "<p><strong>Render Error:</strong></p>\r\n            ");
                builder.OpenElement(8, "p");
                builder.AddContent(9, _errorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_isLoading)
            {
                builder.AddMarkupContent(10, "<div style=\"padding: 20px; color: #666;\">\r\n            Loading dashboard...\r\n        </div>");
            }
            else if (_panels != null && _panels.Count > 0)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "dashboard-render-wrapper");
                builder.AddAttribute(13, "style", GetWrapperStyle());

                foreach (var panel in _panels)
                {
                    // Every panel added during initialization has a non-null Block and ViewType.
                    // This check only guards the DynamicComponent below.
                    if (panel.Block == null || panel.ViewType == null)
                    {
                        continue;
                    }

                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "panel-wrapper");
                    builder.AddAttribute(16, "id", "panel-" + panel.PanelId);
                    builder.AddAttribute(17, "data-panel-id", panel.PanelId);
                    builder.AddAttribute(18, "data-block-id", panel.Block.BlockId);
                    builder.AddAttribute(19, "style", GetPanelStyle(panel));

                    builder.OpenComponent<DynamicComponent>(20);
                    builder.AddComponentParameter(21, "Type", panel.ViewType);
                    // DynamicComponent's Parameters parameter is typed as IDictionary<string,
                    // object>, so the Dictionary is passed under that type.
                    builder.AddComponentParameter(22, "Parameters", (IDictionary<string, object>)panel.DisplayParameters);
                    builder.CloseComponent();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(23, "<div style=\"padding: 20px; color: #999;\">\r\n            No dashboard panels available.\r\n        </div>");
            }

            builder.CloseElement();
        }

        #endregion

        #region Lifecycle Methods

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Security check: Only allow localhost requests
                if (!IsLocalhostRequest())
                {
                    Logger.LogWarning("DashboardRender: Rejected non-localhost request for dashboard {DashboardId}",
                        DashboardId);
                    SetError("This endpoint is only accessible from localhost");
                    return;
                }

                Logger.LogInformation("DashboardRender: Loading dashboard {DashboardId} for tenant {TenantId}, project {ProjectId}",
                    DashboardId, TenantId, ProjectId);

                // Initialize full permissions for rendering
                DbService.InitFullPermissions(null);

                // Load the dashboard record
                var dashboard = DbService.Database.Dashboards.Find(DashboardId);
                if (dashboard == null)
                {
                    SetError($"Dashboard {DashboardId} not found");
                    return;
                }

                // Load the project
                var project = await ValdetorCache.LoadProjectForApi(ProjectId, null, true);
                if (project == null)
                {
                    SetError($"Could not load project {ProjectId}");
                    return;
                }

                // Load dashboard panels from database
                var dbPanels = DbService.Database.DashboardPanels.GetDashBoardsPanels(DashboardId);
                // A null or empty panel list still counts as a successful render of an empty
                // dashboard, not an error.
                if (dbPanels == null || dbPanels.Length == 0)
                {
                    Logger.LogWarning("DashboardRender: No panels found for dashboard {DashboardId}", DashboardId);
                    _panelCount = 0;
                    _panels = new List<PanelRenderData>();
                    _isLoading = false;
                    // Set directly here, so OnAfterRenderAsync skips its delay when there are no
                    // panels.
                    _renderComplete = true; // Allow render even with no panels
                    return;
                }

                // Build render data for each panel
                _panels = new List<PanelRenderData>();

                foreach (var dbPanel in dbPanels)
                {
                    // Panels with no block assigned are skipped without a log entry, unlike blocks
                    // that cannot be found.
                    if (dbPanel.BlockId == Guid.Empty)
                    {
                        continue;
                    }

                    // Find the block in the project
                    var (block, notebook, investigation) = FindBlockNotebookAndInvestigationInProject(project, dbPanel.BlockId);

                    if (block == null || notebook == null || investigation == null)
                    {
                        Logger.LogWarning("DashboardRender: Block {BlockId} not found for panel {PanelId}",
                            dbPanel.BlockId, dbPanel.DashboardPanelId);
                        continue;
                    }

                    // Execute notebook to generate views
                    if (!block.HasExecuted && !block.HasError)
                    {
                        try
                        {
                            var log = await ValdetorCache.GetOrLoadLogAsync(investigation.DatasetId);
                            if (log != null)
                            {
                                investigation.SetNewLog(log);

                                // Execute main notebook first if this isn't the main notebook
                                if (notebook != investigation.MainNotebook && investigation.MainNotebook != null)
                                {
                                    investigation.MainNotebook.ExecuteAll();
                                }

                                notebook.ExecuteAll();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Execution failures are only logged. The panel is not dropped here;
                            // it is skipped later only if no usable view type is found.
                            Logger.LogError(ex, "DashboardRender: Error executing notebook for block {BlockId}", dbPanel.BlockId);
                        }
                    }

                    // Get the view type for this block
                    var viewType = ValdetorViewHelper.GetViewSafely(ValdetorViewFactory, block, false);

                    // A panel whose view resolves to BlankView is treated the same as one with no
                    // view and is left out of the grid.
                    if (viewType == null || viewType == typeof(BlankView))
                    {
                        Logger.LogWarning("DashboardRender: No view available for block {BlockId}", dbPanel.BlockId);
                        continue;
                    }

                    // Determine view mode - use Export mode for cleaner rendering
                    var viewMode = string.Equals(RenderMode, "export", StringComparison.OrdinalIgnoreCase)
                        ? EBlockViewMode.ExportImage
                        : EBlockViewMode.DashboardView;

                    // Build display parameters
                    var displayParameters = new Dictionary<string, object>
                    {
                        { "ExistingBlock", block },
                        { "ViewMode", viewMode },
                        { "TenantId", TenantId },
                        { "ProjectId", ProjectId }
                    };

                    // NotebookId and InvestigationId are added only when the block's notebook
                    // links exist. Views must cope with these keys being absent.
                    if (block.Notebook != null)
                    {
                        displayParameters["NotebookId"] = block.Notebook.NotebookId;

                        if (block.Notebook.Investigation != null)
                        {
                            displayParameters["InvestigationId"] = block.Notebook.Investigation.InvestigationId;
                        }
                    }

                    // Add to panel render data
                    _panels.Add(new PanelRenderData(
                        dbPanel.DashboardPanelId,
                        block,
                        viewType,
                        displayParameters,
                        dbPanel.Column,
                        dbPanel.Row,
                        dbPanel.SizeX,
                        dbPanel.SizeY
                    ));
                }

                // This counts only panels that were kept. It can be lower than the number of
                // stored panels, because panels with an empty BlockId, a missing block or no view
                // are dropped.
                _panelCount = _panels.Count;
                _isLoading = false;

                Logger.LogInformation("DashboardRender: Successfully loaded dashboard {DashboardId} with {PanelCount} panels",
                    DashboardId, _panelCount);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "DashboardRender: Error loading dashboard {DashboardId}", DashboardId);
                SetError($"Error: {ex.Message}");
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs on the first render that has the panels, once loading has finished without error:
            // the first render itself when the project came from the cache without waiting, else
            // the one after "Loading dashboard...". Only then does the fixed 2000 ms wait start.
            // Setting _renderComplete before StateHasChanged stops this branch from running again
            // on the re-render it triggers.
            if (!_isLoading && !_hasError && !_renderComplete)
            {
                // Wait for panels to fully render (charts, etc.)
                // Playwright waits for [data-render-complete='true']
                await Task.Delay(2000);
                _renderComplete = true;
                StateHasChanged();
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Finds a block, its notebook, and investigation in a project by block ID. A panel names the
        /// dashboard block that feeds it; for that id the dashboard block's calculator is returned,
        /// whose view is drawn in dashboard mode (as the calculator panel draws it).
        /// </summary>
        private (BaseBlock block, ValdetorNotebook notebook, ValdetorInvestigation investigation) FindBlockNotebookAndInvestigationInProject(
            ValdetorProject project, Guid blockId)
        {
            // Investigations are searched in order. Within each one, the main notebook is checked
            // before NotebookList. The first match wins, so a duplicate BlockId resolves to the
            // earliest hit.
            foreach (var investigation in project.Investigations)
            {
                // Check main notebook
                if (investigation.MainNotebook != null)
                {
                    var block = investigation.MainNotebook.Blocks.FirstOrDefault(b => b.BlockId == blockId)
                        ?? investigation.MainNotebook.DashboardBlocks.FirstOrDefault(b => b.BlockId == blockId)?.ParentBlock;
                    if (block != null)
                    {
                        return (block, investigation.MainNotebook, investigation);
                    }
                }

                // Check all notebooks
                foreach (var notebook in investigation.NotebookList)
                {
                    var block = notebook.Blocks.FirstOrDefault(b => b.BlockId == blockId)
                        ?? notebook.DashboardBlocks.FirstOrDefault(b => b.BlockId == blockId)?.ParentBlock;
                    if (block != null)
                    {
                        return (block, notebook, investigation);
                    }
                }
            }

            // The caller treats this all-null triple as "block not found".
            return (null, null, null);
        }

        /// <summary>
        /// Sets an error state with the specified message.
        /// </summary>
        private void SetError(string message)
        {
            _hasError = true;
            _errorMessage = message;
            _isLoading = false;
            // Marks rendering complete even on failure, so a caller waiting on
            // data-render-complete sees the error page instead of waiting forever.
            _renderComplete = true;
            Logger.LogWarning("DashboardRender: {Message}", message);
        }

        /// <summary>
        /// Gets the container CSS style with dynamic width/height.
        /// </summary>
        private string GetContainerStyle()
        {
            var isExport = string.Equals(RenderMode, "export", StringComparison.OrdinalIgnoreCase);
            var padding = isExport ? 0 : 15;

            // Because box-sizing is border-box, the padding sits inside the requested size. With
            // the defaults 1920x1080 and padding 15, the grid gets 1890x1050. Export mode uses
            // padding 0, so the grid fills the full size.
            return $"width: {Width ?? 1920}px; height: {Height ?? 1080}px; background: white; padding: {padding}px; box-sizing: border-box; overflow: hidden;";
        }

        /// <summary>
        /// Gets the wrapper CSS style for the dashboard grid.
        /// Uses CSS Grid to position panels according to their stored positions.
        /// </summary>
        private string GetWrapperStyle()
        {
            // This is a fixed 12-column grid. A panel stored as Column 0 with SizeX 4 gets
            // "grid-column: 1 / span 4", which is the left third. Rows have no template and are
            // sized implicitly.
            return "display: grid; grid-template-columns: repeat(12, 1fr); gap: 10px; width: 100%; height: 100%;";
        }

        /// <summary>
        /// Gets the CSS style for a panel based on its position in the grid.
        /// </summary>
        private string GetPanelStyle(PanelRenderData panel)
        {
            // CSS Grid positions are 1-indexed, our Column/Row are 0-indexed
            return $"grid-column: {panel.Column + 1} / span {panel.SizeX}; " +
                   $"grid-row: {panel.Row + 1} / span {panel.SizeY}; " +
                   "overflow: hidden; display: flex; flex-direction: column;";
        }

        /// <summary>
        /// Checks if the current request is from localhost.
        /// </summary>
        private bool IsLocalhostRequest()
        {
            // The request is refused when there is no HttpContext or no remote address.
            if (HttpContext == null)
            {
                return false;
            }

            var remoteIp = HttpContext.Connection.RemoteIpAddress;
            if (remoteIp == null)
            {
                return false;
            }

            // Check for IPv4 and IPv6 localhost
            if (System.Net.IPAddress.IsLoopback(remoteIp))
            {
                return true;
            }

            // Also check if it's the same as local IP (for Docker scenarios)
            var localIp = HttpContext.Connection.LocalIpAddress;
            // A request is also accepted when the remote address equals the connection's local
            // address, even if it is not a loopback address.
            if (localIp != null && remoteIp.Equals(localIp))
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
#pragma warning restore BL0005
