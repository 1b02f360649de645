using System;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Website.Services
{
    /// <summary>
    /// Service interface for rendering block visualizations to PNG images.
    /// Falls back to headless browser rendering when fast rendering is not available.
    /// </summary>
    public interface IBlockImageRendererService : IAsyncDisposable
    {
        /// <summary>
        /// Whether the renderer is initialized and ready.
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// Renders a block's visualization to a PNG image using browser rendering.
        /// </summary>
        /// <param name="tenantId">The tenant ID containing the dataset.</param>
        /// <param name="projectId">The project ID containing the block.</param>
        /// <param name="blockId">The block ID to render.</param>
        /// <param name="width">Output image width in pixels (default: 800).</param>
        /// <param name="height">Output image height in pixels (default: 600).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Result containing PNG bytes or error information.</returns>
        Task<BlockRenderResult> RenderBlockAsync(
            Guid tenantId,
            Guid projectId,
            Guid blockId,
            int width = 800,
            int height = 600,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Renders an entire dashboard to a single PNG image using browser rendering.
        /// </summary>
        /// <param name="tenantId">The tenant ID containing the dataset.</param>
        /// <param name="projectId">The project ID containing the dashboard.</param>
        /// <param name="dashboardId">The dashboard ID to render.</param>
        /// <param name="width">Output image width in pixels (default: 1920).</param>
        /// <param name="height">Output image height in pixels (default: 1080).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Result containing PNG bytes or error information.</returns>
        Task<DashboardRenderResult> RenderDashboardAsync(
            Guid tenantId,
            Guid projectId,
            Guid dashboardId,
            int width = 1920,
            int height = 1080,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Renders an entire notebook as a multi-page PDF using browser rendering.
        /// Each block is rendered as its own A4 landscape page for optimal readability.
        /// </summary>
        /// <param name="tenantId">The tenant ID containing the dataset.</param>
        /// <param name="projectId">The project ID containing the notebook.</param>
        /// <param name="notebookId">The notebook ID to render.</param>
        /// <param name="includeBlocks">Optional array of block IDs to include. If null, includes all enabled blocks.</param>
        /// <param name="blockWidth">Width for each block screenshot (default: 800).</param>
        /// <param name="blockHeight">Height for each block screenshot (default: 600).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Result containing PDF bytes or error information.</returns>
        Task<NotebookRenderResult> RenderNotebookAsync(
            Guid tenantId,
            Guid projectId,
            Guid notebookId,
            Guid[] includeBlocks = null,
            int blockWidth = 800,
            int blockHeight = 600,
            CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Block display type determinig rendering method.
    /// </summary>
    public enum BlockDisplayType
    {
        /// <summary>
        /// Widget doesn't implement IDashboardElement - uses browser rendering.
        /// </summary>
        Graphical,

        /// <summary>
        /// Widget is table-based - fast HTML table generation.
        /// </summary>
        Grid,

        /// <summary>
        /// Widget displays a scalar single value - fastest rendering.
        /// </summary>
        SingleValue
    }
}
