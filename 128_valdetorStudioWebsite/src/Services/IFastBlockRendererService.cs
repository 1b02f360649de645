using System;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Website.Services
{
    /// <summary>
    /// Service interface for fast server-side rendering of block visualizations.
    /// Provides HTML table rendering via reflection without browser overhead.
    /// </summary>
    public interface IFastBlockRendererService
    {
        /// <summary>
        /// Checks if a calculator type supports fast rendering.
        /// </summary>
        /// <param name="calculatorTypeName">The calculator type name (e.g., "DurationCalculator").</param>
        /// <returns>True if the calculator supports fast HTML rendering.</returns>
        bool SupportsFastRendering(string calculatorTypeName);

        /// <summary>
        /// Renders a block to PNG using fast server-side HTML rendering.
        /// Does NOT launch a browser.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="blockId">The block ID to render.</param>
        /// <param name="width">Output image width in pixels (default: 800).</param>
        /// <param name="height">Output image height in pixels (default: 600).</param>
        /// <param name="scale">Device scale factor for high DPI (default: 2).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Result containing PNG bytes or error information.</returns>
        Task<BlockRenderResult> RenderBlockFastAsync(
            Guid tenantId,
            Guid projectId,
            Guid blockId,
            int width = 800,
            int height = 600,
            float scale = 2f,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Renders block output data to PNG using fast server-side HTML rendering.
        /// Uses the output parameter data instead of executing the block again.
        /// </summary>
        /// <param name="calculatorTypeName">The calculator type name.</param>
        /// <param name="outputData">The output parameter data from the block execution.</param>
        /// <param name="width">Output image width in pixels (default: 800).</param>
        /// <param name="height">Output image height in pixels (default: 600).</param>
        /// <param name="scale">Device scale factor for high DPI (default: 2).</param>
        /// <returns>Result containing PNG bytes or error information.</returns>
        BlockRenderResult RenderFromOutputData(
            string calculatorTypeName,
            object outputData,
            int width = 800,
            int height = 600,
            float scale = 2f);
    }
}
