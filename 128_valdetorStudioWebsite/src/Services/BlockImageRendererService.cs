using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Playwright;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Website.Services;

/// <summary>
/// Service for rendering blocks and dashboards to PNG images using headless browser.
/// Uses Playwright to render Blazor pages in a headless Chromium browser.
/// </summary>
public class BlockImageRendererService : IBlockImageRendererService, IAsyncDisposable
{
    private readonly IServer _server;
    private readonly IConfiguration _configuration;
    private readonly IFastBlockRendererService _fastRenderer;
    private IPlaywright? _playwright;
    private IBrowser? _browser;
    private IBrowserContext? _context;
    private bool _isInitialized = false;
    private string? _baseUrl;

    // Scale factor for high-quality output (2x = retina quality)
    private const float DeviceScaleFactor = 2.0f;

    /// <summary>
    /// The fast renderer is optional; when it is null every block goes through the browser.
    /// </summary>
    public BlockImageRendererService(IServer server, IConfiguration configuration, IFastBlockRendererService? fastRenderer = null)
    {
        _server = server;
        _configuration = configuration;
        _fastRenderer = fastRenderer;
        // Don't initialize in constructor - do it lazily on first use
    }

    /// <summary>
    /// Stays false until the first render call, since setup is lazy.
    /// </summary>
    public bool IsReady => _isInitialized && _browser != null;

    private readonly SemaphoreSlim _initLock = new(1, 1);

    /// <summary>
    /// Initialize the Playwright browser instance (lazy, thread-safe)
    /// </summary>
    private async Task EnsureInitializedAsync()
    {
        // Unlocked fast path; the check inside the lock stops two callers that both pass here from
        // launching two browsers.
        if (_isInitialized) return;

        await _initLock.WaitAsync();
        try
        {
            if (_isInitialized) return;

            Log.Information("[BlockImageRendererService] Initializing Playwright browser (headless) with DeviceScaleFactor={ScaleFactor}...", DeviceScaleFactor);

            _baseUrl = GetServerBaseUrl();
            Log.Information("[BlockImageRendererService] Using base URL: {BaseUrl}", _baseUrl);

            _playwright = await Playwright.CreateAsync();
            _browser = await _playwright.Chromium.LaunchAsync(new BrowserTypeLaunchOptions
            {
                Headless = true
            });

            // Create a browser context with higher device scale factor for crisper images
            _context = await _browser.NewContextAsync(new BrowserNewContextOptions
            {
                DeviceScaleFactor = DeviceScaleFactor
            });

            // Set last, so a launch that fails partway leaves it false and the next call tries
            // again.
            _isInitialized = true;

            Log.Information("[BlockImageRendererService] Playwright initialized successfully");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[BlockImageRendererService] Failed to initialize Playwright");
            // Rethrown, so render callers see setup failures as exceptions rather than a null
            // result.
            throw;
        }
        finally
        {
            _initLock.Release();
        }
    }

    /// <summary>
    /// Get the server's base URL for constructing internal URLs
    /// </summary>
    private string GetServerBaseUrl()
    {
        // First check if there's a configured base URL
        var configuredUrl = _configuration["BlockRenderer:BaseUrl"];
        // A configured value always wins over the bound addresses; a trailing slash is removed so
        // "/render/..." joins cleanly.
        if (!string.IsNullOrEmpty(configuredUrl))
        {
            return configuredUrl.TrimEnd('/');
        }

        // Try to get from server addresses
        var addressesFeature = _server.Features.Get<IServerAddressesFeature>();
        // Loopback addresses are preferred because the render pages only accept local requests.
        if (addressesFeature != null && addressesFeature.Addresses.Count > 0)
        {
            // Prefer a loopback address for internal calls
            var httpsAddress = addressesFeature.Addresses.FirstOrDefault(a =>
                a.Contains("://localhost", StringComparison.OrdinalIgnoreCase) ||
                a.Contains("://127.0.0.1"));

            // Despite its name this is any loopback address, http or https.
            if (httpsAddress != null)
            {
                return httpsAddress.TrimEnd('/');
            }

            // Fallback to first available address
            var firstAddress = addressesFeature.Addresses.First();

            // Rewrite a non-loopback binding to localhost so the request passes the
            // localhost-only guard, preserving scheme + port.
            var match = System.Text.RegularExpressions.Regex.Match(
                firstAddress,
                @"^(?<scheme>https?)://[^/:]+(?::(?<port>\d+))?");

            if (match.Success)
            {
                var scheme = match.Groups["scheme"].Value;
                var port = match.Groups["port"].Success ? ":" + match.Groups["port"].Value : string.Empty;
                var rewritten = scheme + "://localhost" + port;
                Log.Information("[BlockImageRendererService] Rewriting non-loopback binding {Original} to loopback {Rewritten} so Playwright can pass the localhost-only guard", firstAddress, rewritten);
                return rewritten;
            }
        }

        // Default fallback
        Log.Warning("[BlockImageRendererService] Could not determine server URL, using default https://localhost:7330");
        // Reached when nothing is configured and no address matches, such as a binding that is not
        // http(s).
        return "https://localhost:7330";
    }

    /// <summary>
    /// Render a block to a PNG image.
    /// Tries fast SVG renderer first if available, falls back to Playwright.
    /// </summary>
    public async Task<BlockRenderResult?> RenderBlockAsync(
        Guid tenantId,
        Guid projectId,
        Guid blockId,
        int width = 800,
        int height = 600,
        CancellationToken cancellationToken = default)
    {
        // The short form always tries the fast renderer first.
        return await RenderBlockAsync(tenantId, projectId, blockId, width, height, useFastRendererIfAvailable: true, cancellationToken);
    }

    /// <summary>
    /// Render a block to a PNG image with option to control renderer selection.
    /// </summary>
    public async Task<BlockRenderResult?> RenderBlockAsync(
        Guid tenantId,
        Guid projectId,
        Guid blockId,
        int width,
        int height,
        bool useFastRendererIfAvailable,
        CancellationToken cancellationToken = default)
    {
        // Try fast SVG renderer first if available and requested
        if (useFastRendererIfAvailable && _fastRenderer != null)
        {
            var fastResult = await _fastRenderer.RenderBlockFastAsync(
                tenantId, projectId, blockId, width, height, DeviceScaleFactor, cancellationToken);

            if (fastResult != null)
            {
                // The block id is set here, so the fast renderer need not fill it in.
                fastResult.BlockId = blockId;
                Log.Information("[BlockImageRendererService] Used fast SVG renderer for block {BlockId}", blockId);
                return fastResult;
            }

            Log.Debug("[BlockImageRendererService] Fast rendering not available for block {BlockId}, using Playwright", blockId);
        }

        // Fall back to Playwright browser renderer
        await EnsureInitializedAsync();

        // Defensive check; once initialization has succeeded both values are set.
        if (_context == null || _baseUrl == null)
        {
            Log.Warning("[BlockImageRendererService] Browser context not initialized");
            return null;
        }

        IPage? page = null;
        try
        {
            Log.Information("[BlockImageRendererService] Rendering block {BlockId} at {Width}x{Height} (scale={Scale})",
                blockId, width, height, DeviceScaleFactor);

            // Create a new page from the context (inherits high DPI settings)
            page = await _context.NewPageAsync();

            // Set viewport size with some padding for rendering
            await page.SetViewportSizeAsync(width + 50, height + 50);

            // Build the render URL with export mode
            var renderUrl = $"{_baseUrl}/render/block/{tenantId}/{projectId}/{blockId}?mode=export&width={width}&height={height}";

            Log.Debug("[BlockImageRendererService] Navigating to {Url}", renderUrl);

            // Navigate to the render page
            var response = await page.GotoAsync(renderUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.NetworkIdle,
                Timeout = 60000 // 60 second timeout
            });

            // A non-2xx status, for example when the local-only guard rejects the request, gives
            // null before any waiting.
            if (response == null || !response.Ok)
            {
                Log.Warning("[BlockImageRendererService] Failed to load page for block {BlockId}: Status {Status}",
                    blockId, response?.Status);
                return null;
            }

            // Wait for rendering to complete
            try
            {
                await page.WaitForSelectorAsync("[data-render-complete='true']",
                    new PageWaitForSelectorOptions { Timeout = 60000 });
            }
            catch (TimeoutException)
            {
                Log.Warning("[BlockImageRendererService] Timeout waiting for block {BlockId} to render", blockId);
                // Continue anyway - might have rendered partially
            }

            // Give a brief moment for any final rendering and resources to settle
            await page.WaitForTimeoutAsync(500);

            // Check for errors on the page
            var errorElement = await page.QuerySelectorAsync("[style*='color: red']");
            if (errorElement != null)
            {
                var errorText = await errorElement.InnerTextAsync();
                Log.Warning("[BlockImageRendererService] Block {BlockId} rendered with error: {Error}", blockId, errorText);
                return null;
            }

            // Get the block container element for cropped screenshot
            var container = await page.QuerySelectorAsync("#blockRenderContainer");
            if (container == null)
            {
                Log.Warning("[BlockImageRendererService] Could not find container for block {BlockId}", blockId);
                return null;
            }

            Log.Information("[BlockImageRendererService] Block {BlockId} rendering at {Width}x{Height}",
                blockId, width, height);

            // Take screenshot of just the block container element
            var imageBytes = await container.ScreenshotAsync(new ElementHandleScreenshotOptions
            {
                Type = ScreenshotType.Png
            });

            var base64 = Convert.ToBase64String(imageBytes);

            Log.Information("[BlockImageRendererService] Generated image for block {BlockId}: {Size} bytes, {Width}x{Height}",
                blockId, imageBytes.Length, width, height);

            // The width and height reported are the requested ones; at scale 2 the PNG holds twice
            // as many pixels each way.
            return new BlockRenderResult
            {
                ImageBase64 = base64,
                Width = width,  // Return requested dimensions, not actual rendered dimensions
                Height = height,
                ContentType = "image/png",
                BlockId = blockId,
                SizeBytes = imageBytes.Length,
                ValidationWarning = null
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[BlockImageRendererService] Failed to render block {BlockId}", blockId);
            return null;
        }
        finally
        {
            // Each render owns its page and closes it on every path; the shared context stays
            // open.
            if (page != null)
            {
                await page.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Render a dashboard to a PNG image using screenshot capture
    /// </summary>
    public async Task<DashboardRenderResult?> RenderDashboardAsync(
        Guid tenantId,
        Guid projectId,
        Guid dashboardId,
        int width = 1920,
        int height = 1080,
        CancellationToken cancellationToken = default)
    {
        // Dashboards never use the fast renderer.
        await EnsureInitializedAsync();

        if (_context == null || _baseUrl == null)
        {
            Log.Warning("[BlockImageRendererService] Browser context not initialized");
            return null;
        }

        IPage? page = null;
        try
        {
            Log.Information("[BlockImageRendererService] Rendering dashboard {DashboardId} at {Width}x{Height}",
                dashboardId, width, height);

            // Create a new page from the context (inherits high DPI settings)
            page = await _context.NewPageAsync();

            // Set viewport size with some padding for rendering
            await page.SetViewportSizeAsync(width + 50, height + 50);

            // Build the render URL with export mode
            var renderUrl = $"{_baseUrl}/render/dashboard/{tenantId}/{projectId}/{dashboardId}?mode=export&width={width}&height={height}";

            Log.Debug("[BlockImageRendererService] Navigating to {Url}", renderUrl);

            // Navigate to the render page
            var response = await page.GotoAsync(renderUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.NetworkIdle,
                Timeout = 120000 // 120 second timeout for dashboards with multiple panels
            });

            if (response == null || !response.Ok)
            {
                Log.Warning("[BlockImageRendererService] Failed to load page for dashboard {DashboardId}: Status {Status}",
                    dashboardId, response?.Status);
                return null;
            }

            // Wait for rendering to complete
            try
            {
                await page.WaitForSelectorAsync("[data-render-complete='true']",
                    new PageWaitForSelectorOptions { Timeout = 120000 }); // 2 minute timeout for complex dashboards
            }
            catch (TimeoutException)
            {
                Log.Warning("[BlockImageRendererService] Timeout waiting for dashboard {DashboardId} to render", dashboardId);
                // Continue anyway - might have rendered partially
            }

            // Get panel count from data attribute
            var panelCountStr = await page.GetAttributeAsync("#dashboardRenderContainer", "data-panel-count");
            int.TryParse(panelCountStr, out int panelCount);

            // Give a brief moment for any final rendering and resources to settle
            await page.WaitForTimeoutAsync(1000);

            // Check for errors on the page
            var errorElement = await page.QuerySelectorAsync("[style*='color: red']");
            if (errorElement != null)
            {
                var errorText = await errorElement.InnerTextAsync();
                Log.Warning("[BlockImageRendererService] Dashboard {DashboardId} rendered with error: {Error}", dashboardId, errorText);
                return null;
            }

            // Get the dashboard container element for cropped screenshot
            var container = await page.QuerySelectorAsync("#dashboardRenderContainer");
            if (container == null)
            {
                Log.Warning("[BlockImageRendererService] Could not find container for dashboard {DashboardId}", dashboardId);
                return null;
            }

            // Take screenshot of just the dashboard container element
            var imageBytes = await container.ScreenshotAsync(new ElementHandleScreenshotOptions
            {
                Type = ScreenshotType.Png
            });

            var base64 = Convert.ToBase64String(imageBytes);

            Log.Information("[BlockImageRendererService] Generated image for dashboard {DashboardId}: {Size} bytes, {PanelCount} panels",
                dashboardId, imageBytes.Length, panelCount);

            return new DashboardRenderResult
            {
                ImageBase64 = base64,
                Width = width,
                Height = height,
                ContentType = "image/png",
                DashboardId = dashboardId,
                SizeBytes = imageBytes.Length,
                PanelCount = panelCount
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[BlockImageRendererService] Failed to render dashboard {DashboardId}", dashboardId);
            return null;
        }
        finally
        {
            if (page != null)
            {
                await page.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Render each block in a notebook to separate PNG images.
    /// </summary>
    public async Task<NotebookRenderResult?> RenderNotebookAsync(
        Guid tenantId,
        Guid projectId,
        Guid notebookId,
        Guid[]? includeBlocks = null,
        int blockWidth = 800,
        int blockHeight = 600,
        CancellationToken cancellationToken = default)
    {
        await EnsureInitializedAsync();

        if (_context == null || _baseUrl == null)
        {
            Log.Warning("[BlockImageRendererService] Browser context not initialized");
            return null;
        }

        IPage? page = null;
        try
        {
            Log.Information("[BlockImageRendererService] Rendering notebook {NotebookId}", notebookId);

            page = await _context.NewPageAsync();
            await page.SetViewportSizeAsync(blockWidth + 50, blockHeight + 50);

            // Build the render URL
            var renderUrl = $"{_baseUrl}/render/notebook/{tenantId}/{projectId}/{notebookId}?mode=export&blockWidth={blockWidth}&blockHeight={blockHeight}";
            // Without any block ids the parameter is left out entirely, which is different from
            // sending an empty list.
            if (includeBlocks != null && includeBlocks.Length > 0)
            {
                // Joins the Guids with commas in their default hyphenated form.
                renderUrl += "&blocks=" + string.Join(",", includeBlocks);
            }

            Log.Debug("[BlockImageRendererService] Navigating to {Url}", renderUrl);

            var response = await page.GotoAsync(renderUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.NetworkIdle,
                Timeout = 120000 // 120 seconds for complex notebooks
            });

            if (response == null || !response.Ok)
            {
                Log.Warning("[BlockImageRendererService] Failed to load page for notebook {NotebookId}: Status {Status}",
                    notebookId, response?.Status);
                return null;
            }

            // Wait for rendering to complete
            try
            {
                await page.WaitForSelectorAsync("[data-render-complete='true']",
                    new PageWaitForSelectorOptions { Timeout = 120000 });
            }
            catch (TimeoutException)
            {
                Log.Warning("[BlockImageRendererService] Timeout waiting for notebook {NotebookId} to render", notebookId);
            }

            // Brief delay for final rendering
            await page.WaitForTimeoutAsync(500);

            // Get total block count
            var blockCountStr = await page.GetAttributeAsync("#notebookRenderContainer", "data-block-count");
            // The total comes from the page and can differ from how many wrappers are captured
            // below.
            int.TryParse(blockCountStr, out int totalBlocks);

            // Check for errors
            var errorElement = await page.QuerySelectorAsync("[style*='color: red']");
            // One red element anywhere fails the whole notebook, including blocks that rendered
            // correctly.
            if (errorElement != null)
            {
                var errorText = await errorElement.InnerTextAsync();
                Log.Warning("[BlockImageRendererService] Notebook {NotebookId} rendered with error: {Error}", notebookId, errorText);
                return null;
            }

            // Find all block wrappers and take individual screenshots
            var blockResults = new List<BlockRenderResult>();
            var blockWrappers = await page.QuerySelectorAllAsync(".block-wrapper");

            // Wrappers whose id is missing or not a Guid are skipped, so SuccessfulBlocks can be
            // lower than TotalBlocks.
            foreach (var wrapper in blockWrappers)
            {
                var blockIdStr = await wrapper.GetAttributeAsync("data-block-id");
                if (Guid.TryParse(blockIdStr, out var blockId))
                {
                    // Wrappers are captured one after another on the same page and keep the page's
                    // order.
                    var imageBytes = await wrapper.ScreenshotAsync(new ElementHandleScreenshotOptions
                    {
                        Type = ScreenshotType.Png
                    });

                    blockResults.Add(new BlockRenderResult
                    {
                        ImageBase64 = Convert.ToBase64String(imageBytes),
                        Width = blockWidth,
                        Height = blockHeight,
                        ContentType = "image/png",
                        BlockId = blockId,
                        SizeBytes = imageBytes.Length
                    });
                }
            }

            Log.Information("[BlockImageRendererService] Rendered notebook {NotebookId}: {SuccessCount}/{TotalCount} blocks",
                notebookId, blockResults.Count, totalBlocks);

            return new NotebookRenderResult
            {
                BlockResults = blockResults.ToArray(),
                TotalBlocks = totalBlocks,
                SuccessfulBlocks = blockResults.Count,
                NotebookId = notebookId
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[BlockImageRendererService] Failed to render notebook {NotebookId}", notebookId);
            return null;
        }
        finally
        {
            if (page != null)
            {
                await page.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Closes the context before the browser and the browser before Playwright, so each part is
    /// shut down before what it runs on.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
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
        // After the lock is disposed, a later render call fails when it tries to initialize.
        _initLock.Dispose();

        Log.Debug("[BlockImageRendererService] Disposed");
    }
}
