using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Playwright;
using valdetor.BlockViews.Visualization.Export;
using valdetor.Engine.FilterAndCalculator.Calculator.Discovery;
using Serilog;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// Renders block visualizations to PNG images using Playwright.
    /// Uses the BlockView HTTP endpoint and captures screenshots of the rendered content.
    /// </summary>
    public class BlockImageRenderer : IAsyncDisposable
    {
        private IPlaywright _playwright;
        private IBrowser _browser;
        private IBrowserContext _context;
        private bool _isInitialized = false;
        private readonly string _baseUrl;
        /// <summary>
        /// The lock only guards a re-check; the Playwright setup itself runs outside it, so
        /// concurrent callers can both initialize.
        /// </summary>
        private readonly object _initLock = new object();
        private readonly float _deviceScaleFactor;
        private readonly SvgImageRendererService _svgRenderer;

        /// <summary>
        /// Creates a new BlockImageRenderer with the specified base URL.
        /// </summary>
        /// <param name="baseUrl">Base URL of the valdetor Studio server (e.g., "http://localhost:5000")</param>
        /// <param name="deviceScaleFactor">Scale factor for retina rendering (default 2.0 for retina quality)</param>
        public BlockImageRenderer(string baseUrl, float deviceScaleFactor = 2.0f)
        {
            // Trimming the trailing slash avoids a double slash when the render path is appended.
            _baseUrl = baseUrl.TrimEnd('/');
            _deviceScaleFactor = deviceScaleFactor;
            _svgRenderer = new SvgImageRendererService();
        }

        /// <summary>
        /// Initializes the Playwright browser instance.
        /// Call this before rendering any blocks.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (_isInitialized)
                return;

            lock (_initLock)
            {
                if (_isInitialized)
                    return;
            }

            try
            {
                Log.Information("[BlockImageRenderer] Initializing Playwright with DeviceScaleFactor={ScaleFactor}...", _deviceScaleFactor);
                _playwright = await Playwright.CreateAsync();
                _browser = await _playwright.Chromium.LaunchAsync(PlaywrightLaunch.HeadlessOptions());
                // Scale factor is set once on the shared context, so every page screenshot is
                // produced at that pixel density.
                _context = await _browser.NewContextAsync(new BrowserNewContextOptions
                {
                    DeviceScaleFactor = _deviceScaleFactor
                });
                _isInitialized = true;
                Log.Information("[BlockImageRenderer] Playwright initialized successfully");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[BlockImageRenderer] Failed to initialize Playwright");
                throw;
            }
        }

        /// <summary>
        /// Renders a block to a base64-encoded PNG image using Playwright.
        /// </summary>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="projectId">Project ID</param>
        /// <param name="blockId">Block ID to render</param>
        /// <param name="title">Title for the image</param>
        /// <param name="width">Width of the viewport in pixels</param>
        /// <param name="height">Height of the viewport in pixels</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>An InsightsChartImage containing the rendered block, or null if rendering failed</returns>
        public async Task<InsightsChartImage> RenderBlockAsync(
            Guid tenantId,
            Guid projectId,
            Guid blockId,
            string title,
            int width = 800,
            int height = 600,
            CancellationToken cancellationToken = default)
        {
            // Returns null instead of throwing when InitializeAsync was not called or
            // initialization failed.
            if (!_isInitialized || _context == null)
            {
                Log.Warning("[BlockImageRenderer] Not initialized. Call InitializeAsync first.");
                return null;
            }

            try
            {
                Log.Debug("[BlockImageRenderer] Rendering block {BlockId} at {Width}x{Height} (scale={Scale})",
                    blockId, width, height, _deviceScaleFactor);

                // A fresh page per block; the finally below always closes it, including on early
                // null returns.
                var page = await _context.NewPageAsync();
                try
                {
                    // Set viewport size for this page
                    await page.SetViewportSizeAsync(width, height);

                    // Build the export URL - navigate directly to the image page
                    var exportUrl = $"{_baseUrl}/render/block/{tenantId}/{projectId}/{blockId}?mode=export&width={width}&height={height}";

                    Log.Debug("[BlockImageRenderer] Navigating to {Url}", exportUrl);

                    // Navigate to the page
                    var response = await page.GotoAsync(exportUrl, new PageGotoOptions
                    {
                        WaitUntil = WaitUntilState.NetworkIdle,
                        Timeout = 30000 // 30 seconds
                    });

                    // Non-2xx responses and a missing response both count as failure, returning
                    // null.
                    if (response == null || !response.Ok)
                    {
                        Log.Warning("[BlockImageRenderer] Failed to load page for block {BlockId}: {Status}",
                            blockId, response?.Status);
                        return null;
                    }

                    // Wait for the render complete marker
                    try
                    {
                        await page.WaitForSelectorAsync("[data-render-complete='true']", new PageWaitForSelectorOptions
                        {
                            Timeout = 30000
                        });
                    }
                    catch (System.TimeoutException)
                    {
                        // A missing render-complete marker still lets the capture go ahead, so the
                        // image may be partial.
                        Log.Warning("[BlockImageRenderer] Timeout waiting for block {BlockId} to render", blockId);
                        // Continue anyway - the page might have rendered
                    }

                    // Additional wait for any async rendering to complete
                    await page.WaitForTimeoutAsync(500);

                    // Check if there's an error in the rendering
                    var errorElement = await page.QuerySelectorAsync("[style*='color: red']");
                    if (errorElement != null)
                    {
                        var errorText = await errorElement.InnerTextAsync();
                        Log.Warning("[BlockImageRenderer] Block {BlockId} rendered with error: {Error}", blockId, errorText);
                        return null;
                    }

                    // Get the render container element
                    var renderContainer = await page.QuerySelectorAsync("#blockRenderContainer");
                    if (renderContainer == null)
                    {
                        Log.Warning("[BlockImageRenderer] Could not find render container for block {BlockId}", blockId);
                        return null;
                    }

                    // Take screenshot with device scale for retina quality
                    var screenshotBytes = await renderContainer.ScreenshotAsync(new ElementHandleScreenshotOptions
                    {
                        Type = ScreenshotType.Png
                    });

                    var base64 = Convert.ToBase64String(screenshotBytes);

                    Log.Debug("[BlockImageRenderer] Generated image for block {BlockId}: {Size} bytes",
                        blockId, screenshotBytes.Length);

                    return new InsightsChartImage
                    {
                        ChartId = $"block_{blockId}",
                        Title = title,
                        ImageBase64 = base64,
                        Width = width,
                        Height = height
                    };
                }
                finally
                {
                    await page.CloseAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[BlockImageRenderer] Failed to render block {BlockId}", blockId);
                return null;
            }
        }

        /// <summary>
        /// Renders block output using fast SVG rendering instead of Playwright.
        /// </summary>
        /// <param name="blockId">Block ID for the image</param>
        /// <param name="calculatorTypeName">Type name of the calculator (used for logging)</param>
        /// <param name="outputData">The block's output data</param>
        /// <param name="title">Title for the image</param>
        /// <param name="width">Width of the image</param>
        /// <param name="height">Height of the image</param>
        /// <returns>Rendered image or null if SVG rendering not supported for this type</returns>
        public InsightsChartImage RenderBlockFastAsync(
            Guid blockId,
            string calculatorTypeName,
            object outputData,
            string title,
            int width = 800,
            int height = 600)
        {
            if (outputData == null)
            {
                return null;
            }

            try
            {
                ISvgExportable exportable = null;

                // Only discovery output supports SVG rendering
                if (outputData is DiscoveryOutput discoveryOutput)
                {
                    exportable = VisualizationFactory.CreateFromDiscoveryOutput(discoveryOutput);
                }

                if (exportable == null)
                {
                    Log.Debug("[BlockImageRenderer] Fast rendering not supported for {Type}", calculatorTypeName);
                    return null;
                }

                // Get dimensions from the exportable
                var (naturalWidth, naturalHeight) = exportable.GetNaturalDimensions();
                // Zero or negative width or height falls back to the visualization's natural size.
                var renderWidth = width > 0 ? width : naturalWidth;
                var renderHeight = height > 0 ? height : naturalHeight;

                // Generate SVG
                var svg = exportable.RenderToSvgString(renderWidth, renderHeight);

                // Convert SVG to PNG
                var pngBytes = _svgRenderer.RenderSvgToPng(svg, renderWidth, renderHeight,
                    _deviceScaleFactor, "#FFFFFF");

                Log.Debug("[BlockImageRenderer] Fast-rendered block {BlockId}: {Size} bytes",
                    blockId, pngBytes.Length);

                return new InsightsChartImage
                {
                    ChartId = $"block_{blockId}",
                    Title = title,
                    ImageBase64 = Convert.ToBase64String(pngBytes),
                    Width = (int)(renderWidth * _deviceScaleFactor),
                    Height = (int)(renderHeight * _deviceScaleFactor)
                };
            }
            catch (Exception ex)
            {
                // Null here signals the caller to fall back to the Playwright path.
                Log.Warning(ex, "[BlockImageRenderer] Fast rendering failed for block {BlockId}, will use Playwright",
                    blockId);
                return null;
            }
        }

        /// <summary>
        /// Checks if a calculator type supports fast SVG rendering.
        /// </summary>
        /// <param name="calculatorTypeName">Type name of the calculator</param>
        /// <returns>True if fast SVG rendering is supported</returns>
        public static bool SupportsFastRendering(string calculatorTypeName)
        {
            if (string.IsNullOrEmpty(calculatorTypeName))
                return false;

            // Process Discovery is supported
            if (calculatorTypeName.Contains("CalculatorProcessDiscovery", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Renders multiple blocks to images.
        /// </summary>
        public async Task<List<InsightsChartImage>> RenderBlocksAsync(
            IEnumerable<BlockRenderRequest> requests,
            CancellationToken cancellationToken = default)
        {
            var results = new List<InsightsChartImage>();

            foreach (var request in requests)
            {
                // Cancellation is only checked between blocks; failed renders are silently dropped
                // from the list.
                if (cancellationToken.IsCancellationRequested)
                    break;

                var image = await RenderBlockAsync(
                    request.TenantId,
                    request.ProjectId,
                    request.BlockId,
                    request.Title,
                    request.Width,
                    request.Height,
                    cancellationToken);

                if (image != null)
                {
                    results.Add(image);
                }
            }

            return results;
        }

        /// <summary>
        /// Disposes the Playwright resources.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // Closes context before browser before disposing Playwright, and resets state so
            // InitializeAsync can run again.
            if (_context != null)
            {
                await _context.CloseAsync();
                _context = null;
            }

            if (_browser != null)
            {
                await _browser.CloseAsync();
                _browser = null;
            }

            _playwright?.Dispose();
            _playwright = null;
            _isInitialized = false;

            Log.Debug("[BlockImageRenderer] Disposed");
        }
    }

    /// <summary>
    /// Request to render a specific block.
    /// </summary>
    public class BlockRenderRequest
    {
        /// <summary>
        /// Tenant ID
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>
        /// Project ID
        /// </summary>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Block ID to render
        /// </summary>
        public Guid BlockId { get; set; }

        /// <summary>
        /// Title for the rendered image
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// Width of the rendered image in pixels
        /// </summary>
        public int Width { get; set; } = 800;

        /// <summary>
        /// Height of the rendered image in pixels
        /// </summary>
        public int Height { get; set; } = 600;
    }
}
