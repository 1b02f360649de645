using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using valdetor.BlockViews;
using valdetor.Studio.TenantCache;

namespace valdetor.Studio.Website.Pages.Render;

/// <summary>
/// Internal Blazor page for rendering valdetor notebook blocks for headless/Playwright capture.
/// Renders all blocks from a notebook as static content without valdetor4 software frame.
/// </summary>
[AllowAnonymous]
[Layout(typeof(valdetor.Studio.Website.Components.Layout.EmptyLayout))]
[Route("/render/notebook/{TenantId:guid}/{ProjectId:guid}/{NotebookId:guid}")]
public partial class NotebookRender : ComponentBase
{
    /// <summary>
    /// The HTTP context for checking request origin.
    /// </summary>
    [Inject]
    private IHttpContextAccessor HttpContextAccessor { get; set; }

    private HttpContext HttpContext => HttpContextAccessor.HttpContext;

    /// <summary>
    /// The tenant ID.
    /// </summary>
    [Parameter]
    public Guid TenantId { get; set; }

    /// <summary>
    /// The project ID.
    /// </summary>
    [Parameter]
    public Guid ProjectId { get; set; }

    /// <summary>
    /// The notebook ID to render.
    /// </summary>
    [Parameter]
    public Guid NotebookId { get; set; }

    /// <summary>
    /// Rendering mode: "screenshot" (default) or "export".
    /// </summary>
    [SupplyParameterFromQuery(Name = "mode")]
    public string RenderMode { get; set; }

    /// <summary>
    /// Width of each block in pixels (default 800).
    /// </summary>
    [SupplyParameterFromQuery(Name = "blockWidth")]
    public int? BlockWidth { get; set; }

    /// <summary>
    /// Height of each block in pixels (default 600).
    /// </summary>
    [SupplyParameterFromQuery(Name = "blockHeight")]
    public int? BlockHeight { get; set; }

    /// <summary>
    /// Comma-separated list of block GUIDs to include. When null/empty, all blocks are rendered.
    /// Used for per-block screenshot capture of auto-graph blocks.
    /// </summary>
    [SupplyParameterFromQuery(Name = "blocks")]
    public string IncludeBlocksParam { get; set; }

    [Inject]
    private ILogger<NotebookRender> Logger { get; set; }

    [Inject]
    private valdetor.DatabaseRepository.ValdetorDbService DbService { get; set; }

    [Inject]
    private ValdetorViewFactory ValdetorViewFactory { get; set; }

    /// <summary>
    /// Stays null until loading succeeds. It is null on every error path.
    /// </summary>
    private List<BlockRenderData> _blocks;
    private bool _isLoading = true;
    private int _blockCount;
    private bool _hasError;
    private string _errorMessage;
    private bool _renderComplete;
    /// <summary>
    /// Null means no filter, and an empty set means nothing matches.
    /// </summary>
    private HashSet<Guid> _includeBlocks;

    /// <summary>
    /// Builds the render tree with all blocks.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "id", "notebookRenderContainer");
        // `bool.ToString()` gives "True"/"False", so it is lowercased to emit "true"/"false" in
        // the attribute the capture side waits on.
        __builder.AddAttribute(2, "data-render-complete", _renderComplete.ToString().ToLower());
        __builder.AddAttribute(3, "data-block-count", _blockCount);
        __builder.AddAttribute(4, "style", GetContainerStyle());

        // Error takes precedence over loading. `SetError` also clears `_isLoading`, so either
        // check alone would show the message.
        if (_hasError)
        {
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "style", "padding: 20px; color: red;");
            __builder.AddMarkupContent(7, "<p><strong>Render Error:</strong></p>\r\n            ");
            __builder.OpenElement(8, "p");
            __builder.AddContent(9, _errorMessage);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (_isLoading)
        {
            __builder.AddMarkupContent(10, "<div style=\"padding: 20px; color: #666;\">\r\n            Loading notebook...\r\n        </div>");
        }
        else if (_blocks != null && _blocks.Count > 0)
        {
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "notebook-render-wrapper");
            __builder.AddAttribute(13, "style", GetWrapperStyle());
            foreach (var block in _blocks)
            {
                // Blocks are only added with a non-null view type, and entries with no block or
                // view are passed over here as well.
                if (block.Block == null || block.ViewType == null)
                {
                    continue;
                }
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "block-wrapper");
                // The per-block id `block-{guid}` lets a capture target one block's element.
                __builder.AddAttribute(16, "id", "block-" + block.Block.BlockId.ToString());
                __builder.AddAttribute(17, "data-block-id", block.Block.BlockId);
                __builder.AddAttribute(18, "data-operator", block.Block.GetOperatorTypeName());
                __builder.AddAttribute(19, "style", GetBlockStyle());
                // Inside the loop every block reuses the same sequence numbers, because Blazor
                // diffing keys them by source position.
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.DynamicComponent>(20);
                __builder.AddComponentParameter(21, "Type", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Type>(block.ViewType));
                // The dictionary keys are applied as parameters of the view type, so each key must
                // match a parameter that view accepts.
                __builder.AddComponentParameter(22, "Parameters", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IDictionary<string, object>>((System.Collections.Generic.IDictionary<string, object>)block.DisplayParameters));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else
        {
            __builder.AddMarkupContent(23, "<div style=\"padding: 20px; color: #999;\">\r\n            No blocks available in notebook.\r\n        </div>");
        }


        __builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Any exception ends in `SetError`, so the completion flag is still raised and the capture
        // does not wait forever.
        try
        {
            // Security check: Only allow requests from localhost (internal render service)
            if (!IsLocalhostRequest())
            {
                // The origin check runs before any database or cache access.
                Logger.LogWarning("NotebookRender: Rejected non-localhost request for notebook {NotebookId}", NotebookId);
                SetError("This endpoint is only accessible from localhost");
                return;
            }

            Logger.LogInformation(
                "NotebookRender: Loading notebook {NotebookId} for tenant {TenantId}, project {ProjectId}",
                NotebookId, TenantId, ProjectId);

            // Parse include filter
            if (!string.IsNullOrEmpty(IncludeBlocksParam))
            {
                // A non-empty parameter always creates the set, even when no entry parses.
                // Unparseable entries are dropped and duplicates collapse. For example, "a-guid,
                // bad, a-guid" keeps one id, and "bad" alone gives an empty set, so no blocks are
                // rendered rather than all of them.
                _includeBlocks = new HashSet<Guid>();
                foreach (var idStr in IncludeBlocksParam.Split(','))
                {
                    if (Guid.TryParse(idStr.Trim(), out var parsedId))
                    {
                        _includeBlocks.Add(parsedId);
                    }
                }
            }

            // Get the notebook from database
            DbService.InitFullPermissions(null);
            var tblNotebook = DbService.Database.Notebooks.Find(NotebookId);

            if (tblNotebook == null)
            {
                SetError($"Notebook {NotebookId} not found");
                return;
            }

            // Load the project using cache (needed to find ValdetorNotebook with blocks)
            var project = await ValdetorCache.LoadProjectForApi(ProjectId, null, true);
            if (project == null)
            {
                SetError($"Could not load project {ProjectId}");
                return;
            }

            // Find the ValdetorNotebook in the project that matches our notebook ID
            var (notebook, investigation) = FindNotebookAndInvestigationInProject(project, NotebookId);

            if (notebook == null || investigation == null)
            {
                SetError($"Notebook {NotebookId} not found in project");
                return;
            }

            // Execute the notebook if blocks haven't been run yet
            var hasUnexecutedBlocks = notebook.Blocks.Any(b => !b.HasExecuted && !b.HasError);
            if (hasUnexecutedBlocks)
            {
                Logger.LogInformation("NotebookRender: Loading dataset {DatasetId} and executing notebook {NotebookId}",
                    investigation.DatasetId, NotebookId);

                try
                {
                    // Load the dataset (log) for this investigation using cache
                    var log = await ValdetorCache.GetOrLoadLogAsync(investigation.DatasetId);
                    if (log == null)
                    {
                        SetError($"Could not load dataset {investigation.DatasetId}");
                        return;
                    }
                    // The dataset is attached to the investigation before any notebook executes.
                    investigation.SetNewLog(log);

                    // Execute MainNotebook first if this is not the main notebook
                    if (notebook != investigation.MainNotebook && investigation.MainNotebook != null)
                    {
                        Logger.LogInformation("NotebookRender: Executing MainNotebook first...");
                        investigation.MainNotebook.ExecuteAll();
                    }

                    // Now execute the target notebook
                    Logger.LogInformation("NotebookRender: Executing target notebook...");
                    notebook.ExecuteAll();
                }
                catch (Exception execEx)
                {
                    Logger.LogError(execEx, "NotebookRender: Error executing notebook {NotebookId}", NotebookId);
                    // On this path `_blocks` stays null and the error view is shown.
                    SetError($"Notebook execution error: {execEx.Message}");
                    return;
                }
            }

            // Build the list of blocks to render
            _blocks = new List<BlockRenderData>();

            foreach (var valdetorBlock in notebook.Blocks)
            {
                // Filter by include list if specified
                if (_includeBlocks != null && !_includeBlocks.Contains(valdetorBlock.BlockId))
                {
                    continue;
                }

                // Skip blocks with errors
                if (valdetorBlock.HasError)
                {
                    Logger.LogWarning("NotebookRender: Skipping block {BlockId} due to error: {Error}",
                        valdetorBlock.BlockId, valdetorBlock.ErrorMessage);
                    continue;
                }

                // Get the display view type for this block
                var viewType = ValdetorViewHelper.GetViewSafely(ValdetorViewFactory, valdetorBlock, false);
                // `BlankView` is treated the same as having no view, so the block is logged and
                // left out.
                if (viewType == null || viewType == typeof(BlankView))
                {
                    Logger.LogWarning("NotebookRender: No view available for block {BlockId} ({Operator})",
                        valdetorBlock.BlockId, valdetorBlock.GetOperatorTypeName());
                    continue;
                }

                // Use EBlockViewMode.Export when in export mode to get properly formatted display
                var viewMode = string.Equals(RenderMode, "export", StringComparison.OrdinalIgnoreCase)
                    ? EBlockViewMode.Export
                    : EBlockViewMode.Display;

                // Create display parameters
                var parameters = new Dictionary<string, object>
                {
                    { "ExistingBlock", valdetorBlock },
                    { "ViewMode", viewMode },
                    { "TenantId", TenantId },
                    { "ProjectId", ProjectId },
                    { "NotebookId", NotebookId },
                    { "InvestigationId", investigation.InvestigationId }
                };

                _blocks.Add(new BlockRenderData(valdetorBlock, viewType, parameters));
            }

            // `_isLoading` is cleared only after `_blocks` is fully built, so the render never
            // sees a partial list.
            _blockCount = _blocks.Count;
            _isLoading = false;

            Logger.LogInformation(
                "NotebookRender: Successfully loaded notebook {NotebookId} with {BlockCount} blocks",
                NotebookId, _blockCount);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "NotebookRender: Error loading notebook {NotebookId}", NotebookId);
            SetError($"Error: {ex.Message}");
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once, on the first render after loading has ended: the first render itself when the
        // project and log came from the cache without waiting. `StateHasChanged` then causes one
        // more after-render pass, and the `_renderComplete` guard stops the cycle there. Error
        // paths never reach the delay, because `SetError` already sets `_renderComplete`.
        if (!_isLoading && !_hasError && !_renderComplete)
        {
            // Give charts and async content time to render
            await Task.Delay(1500);

            _renderComplete = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Finds a notebook by ID within a project's investigations.
    /// Checks MainNotebook first, then NotebookList.
    /// </summary>
    private (ValdetorNotebook Notebook, ValdetorInvestigation Investigation) FindNotebookAndInvestigationInProject(ValdetorProject project, Guid notebookId)
    {
        // Investigations are searched in order and the first match wins. Within each investigation
        // the main notebook is checked before the list.
        foreach (var investigation in project.Investigations)
        {
            // First check MainNotebook
            if (investigation.MainNotebook?.NotebookId == notebookId)
            {
                return (investigation.MainNotebook, investigation);
            }

            // Check NotebookList
            foreach (var notebook in investigation.NotebookList)
            {
                if (notebook.NotebookId == notebookId)
                {
                    return (notebook, investigation);
                }
            }
        }

        // Both values are null together when nothing matches.
        return (null, null);
    }

    /// <summary>
    /// Sets the error state with a message.
    /// </summary>
    private void SetError(string message)
    {
        _hasError = true;
        _errorMessage = message;
        _isLoading = false;
        _renderComplete = true; // Signal that we're done (even with error) so Playwright doesn't hang
        Logger.LogWarning("NotebookRender: {Message}", message);
    }

    /// <summary>
    /// Gets the CSS style for the container based on render mode.
    /// </summary>
    private string GetContainerStyle()
    {
        var isExportMode = string.Equals(RenderMode, "export", StringComparison.OrdinalIgnoreCase);
        // Export mode drops the container padding from 15px to 0.
        var padding = isExportMode ? 0 : 15;

        return $"background: white; padding: {padding}px; box-sizing: border-box;";
    }

    /// <summary>
    /// Gets the CSS style for the wrapper div containing all blocks.
    /// </summary>
    private string GetWrapperStyle()
    {
        return "display: flex; flex-direction: column; gap: 20px; width: 100%;";
    }

    /// <summary>
    /// Gets the CSS style for block wrapper.
    /// Both export and report formats use fixed block height for consistent layout.
    /// </summary>
    private string GetBlockStyle()
    {
        // The width and height are inserted as given, for example blockWidth=1024 gives "width:
        // 1024px". With overflow hidden, content beyond the box is clipped.
        return $"width: {BlockWidth ?? 800}px; height: {BlockHeight ?? 600}px; overflow: hidden; display: flex; flex-direction: column;";
    }

    /// <summary>
    /// Checks if the request is from localhost.
    /// This prevents external access to the internal render endpoint.
    /// </summary>
    private bool IsLocalhostRequest()
    {
        // A missing context or remote address counts as non-local.
        if (HttpContext == null)
        {
            return false;
        }

        var remoteIp = HttpContext.Connection.RemoteIpAddress;
        if (remoteIp == null)
        {
            return false;
        }

        // Check for loopback (127.0.0.1, ::1)
        if (System.Net.IPAddress.IsLoopback(remoteIp))
        {
            return true;
        }

        // Also check if it's the local machine IP
        var localIp = HttpContext.Connection.LocalIpAddress;
        // A remote address equal to the server's own local address is accepted, which covers calls
        // made to a non-loopback address of the same machine.
        if (localIp != null && remoteIp.Equals(localIp))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Data structure for rendering a block.
    /// </summary>
    private record BlockRenderData(
        BaseBlock Block,
        Type ViewType,
        Dictionary<string, object> DisplayParameters);
}
