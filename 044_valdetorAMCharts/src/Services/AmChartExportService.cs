using Microsoft.Playwright;
using valdetor.AMCharts.Components;

namespace valdetor.AMCharts.Services;

/// <summary>
/// Server-side service for exporting amCharts 4 charts to PNG images using Playwright.
/// </summary>
public class AmChartExportService : IAsyncDisposable
{
    private IPlaywright? _playwright;
    private IBrowser? _browser;
    private bool _isInitialized;
    private readonly SemaphoreSlim _initSemaphore = new(1, 1);

    /// <summary>
    /// AmCharts license key - automatically included in all exported charts.
    /// </summary>
    public const string LicenseKey = "YOUR_AMCHARTS_LICENSE_KEY";

    /// <summary>
    /// Initializes the Playwright browser instance.
    /// Call this once at application startup or lazily on first export.
    /// </summary>
    public async Task InitializeAsync()
    {
        // Repeat calls after a successful start return here without launching another browser.
        if (_isInitialized)
            return;

        await _initSemaphore.WaitAsync();
        try
        {
            if (_isInitialized)
                return;

            _playwright = await Playwright.CreateAsync();
            _browser = await _playwright.Chromium.LaunchAsync(new BrowserTypeLaunchOptions
            {
                Headless = true
            });

            // Set only after both Playwright and Chromium have started, so a failed launch leaves the
            // service uninitialized.
            _isInitialized = true;
        }
        finally
        {
            _initSemaphore.Release();
        }
    }

    /// <summary>
    /// Exports an amCharts 4 chart configuration to a base64-encoded PNG image.
    /// </summary>
    /// <param name="chart">The UI framework chart to export.</param>
    /// <param name="width">Width of the output image in pixels.</param>
    /// <param name="height">Height of the output image in pixels.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Base64-encoded PNG image string.</returns>
    public async Task<string?> ExportXYChartAsync(Chart chart, int width = 600, int height = 400, CancellationToken cancellationToken = default)
    {
        // Null properties are left out of the JSON, so amCharts keeps its defaults for them.
        var configJson = Newtonsoft.Json.JsonConvert.SerializeObject(chart, new Newtonsoft.Json.JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
        return await ExportChartFromJsonAsync(configJson, ChartType.XYChart, width, height, cancellationToken);
    }

    /// <summary>
    /// Exports an amCharts 4 pie chart configuration to a base64-encoded PNG image.
    /// </summary>
    /// <param name="chart">The UI framework chart to export.</param>
    /// <param name="width">Width of the output image in pixels.</param>
    /// <param name="height">Height of the output image in pixels.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Base64-encoded PNG image string.</returns>
    public async Task<string?> ExportPieChartAsync(Chart chart, int width = 600, int height = 400, CancellationToken cancellationToken = default)
    {
        var configJson = Newtonsoft.Json.JsonConvert.SerializeObject(chart, new Newtonsoft.Json.JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
        return await ExportChartFromJsonAsync(configJson, ChartType.PieChart, width, height, cancellationToken);
    }

    /// <summary>
    /// Exports a chart from raw JSON configuration.
    /// </summary>
    /// <param name="configJson">The chart configuration as JSON string.</param>
    /// <param name="chartType">The type of chart (XYChart or PieChart).</param>
    /// <param name="width">Width of the output image in pixels.</param>
    /// <param name="height">Height of the output image in pixels.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Base64-encoded PNG image string.</returns>
    public async Task<string?> ExportChartFromJsonAsync(string configJson, ChartType chartType, int width = 600, int height = 400, CancellationToken cancellationToken = default)
    {
        // Exports never start the browser themselves; InitializeAsync must have finished first.
        if (!_isInitialized || _browser == null)
        {
            throw new InvalidOperationException("AmChartExportService not initialized. Call InitializeAsync first.");
        }

        var html = BuildExportHtml(configJson, chartType, width, height);
        // Each export uses its own page, closed in the finally block even when waiting or
        // capturing throws.
        var page = await _browser.NewPageAsync();

        // The 40 extra viewport pixels match the 20px body padding on each side: a 600x400 chart
        // needs 640x440.
        try
        {
            // Set viewport to match chart size with some padding
            await page.SetViewportSizeAsync(width + 40, height + 40);

            // Load the HTML
            await page.SetContentAsync(html);

            // Wait for chart to be ready
            await page.WaitForFunctionAsync("() => window.chartReady === true", null, new PageWaitForFunctionOptions { Timeout = 15000 });

            // Additional wait for animations to complete
            await page.WaitForTimeoutAsync(500);

            // Capture only the chart element
            var chartElement = await page.QuerySelectorAsync("#chartdiv");
            // Null when #chartdiv is absent from the page; callers get null rather than an
            // exception.
            if (chartElement != null)
            {
                var screenshot = await chartElement.ScreenshotAsync(new ElementHandleScreenshotOptions
                {
                    Type = ScreenshotType.Png
                });
                return Convert.ToBase64String(screenshot);
            }

            return null;
        }
        finally
        {
            await page.CloseAsync();
        }
    }

    /// <summary>
    /// PieChart and TreeMap map to their own amCharts classes; every other value builds an XYChart.
    /// The name is emitted unquoted as a JavaScript constructor reference.
    /// </summary>
    private string BuildExportHtml(string configJson, ChartType chartType, int width, int height)
    {
        var chartClass = chartType switch
        {
            ChartType.PieChart => "am4charts.PieChart",
            ChartType.TreeMap => "am4charts.TreeMap",
            _ => "am4charts.XYChart"
        };

        // Braces are doubled to stay literal in the interpolated string. configJson is inserted
        // raw as a JavaScript object literal, so it must be valid JSON. The scripts load from the
        // amCharts CDN, so the browser needs network access. chartReady turns true 200 ms after
        // the ready event, or after 3000 ms regardless, so the 15 s wait normally ends far
        // earlier.
        return $@"<!DOCTYPE html>
<html>
<head>
    <meta charset=""UTF-8"">
    <script src=""https://cdn.amcharts.com/lib/4/core.js""></script>
    <script src=""https://cdn.amcharts.com/lib/4/charts.js""></script>
    <script src=""https://cdn.amcharts.com/lib/4/themes/frozen.js""></script>
    <style>
        body {{ margin: 0; padding: 20px; background: white; font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif; }}
        #chartdiv {{ width: {width}px; height: {height}px; }}
    </style>
</head>
<body>
    <div id=""chartdiv""></div>
    <script>
        window.chartReady = false;
        window.chart = null;

        // Register valdetor license
        am4core.addLicense(""{LicenseKey}"");
        am4core.useTheme(am4themes_frozen);

        // Parse config
        var config = {configJson};

        // Create chart using createFromConfig
        window.chart = am4core.createFromConfig(config, ""chartdiv"", {chartClass});

        // Signal ready after chart is fully rendered
        window.chart.events.on(""ready"", function() {{
            setTimeout(function() {{
                window.chartReady = true;
            }}, 200);
        }});

        // Fallback timeout in case ready event doesn't fire
        setTimeout(function() {{
            window.chartReady = true;
        }}, 3000);
    </script>
</body>
</html>";
    }

    /// <summary>
    /// Releases resources used by the export service.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // The browser is closed before Playwright is disposed; clearing the flag lets
        // InitializeAsync start a fresh browser afterwards.
        if (_browser != null)
        {
            await _browser.CloseAsync();
            _browser = null;
        }

        _playwright?.Dispose();
        _playwright = null;
        _isInitialized = false;
    }
}
