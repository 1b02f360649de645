/*
 * Renders insights chart configurations to images through the AMCharts library's export service.
 * InitializeAsync must run first: it creates and starts one shared export service and then sets
 * _isInitialized, which GenerateChartImageAsync checks before doing any work. For each chart, the
 * config is mapped to the library's config type, turned into chart JSON and a chart type, and
 * exported at the configured size; the returned string is wrapped in an InsightsChartImage.
 * GenerateChartsAsync runs charts one after another and keeps only non-null results. DisposeAsync
 * releases the service and clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using valdetor.AMCharts;
using valdetor.AMCharts.Services;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// Generates chart images from configuration data using valdetor.AMCharts library.
    /// </summary>
    public class ChartImageGenerator : IAsyncDisposable
    {
        private AmChartExportService _exportService;
        private readonly SemaphoreSlim _initSemaphore = new SemaphoreSlim(1, 1);
        private bool _isInitialized;

        /// <summary>
        /// Initialize the chart export service.
        /// Must be called before generating charts.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Fast path that skips the semaphore once initialization has completed.
            if (_isInitialized)
                return;

            // Concurrent callers wait here one at a time, so only the first creates an export
            // service.
            await _initSemaphore.WaitAsync();
            try
            {
                // Checked again after the wait, because another caller may have finished
                // initializing while this one was blocked.
                if (_isInitialized)
                    return;

                Log.Information("[ChartImageGenerator] Initializing via valdetor.AMCharts library...");

                _exportService = new AmChartExportService();
                await _exportService.InitializeAsync();

                // Set only after the service's own InitializeAsync succeeds. If it throws, the
                // flag stays false, and the next call builds a fresh service.
                _isInitialized = true;
                Log.Information("[ChartImageGenerator] Initialized successfully");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[ChartImageGenerator] Failed to initialize");
                // Rethrown so the caller sees the failure; the finally block still releases the
                // semaphore.
                throw;
            }
            finally
            {
                // Runs on every exit, including the early return above, so later callers are never
                // left blocked.
                _initSemaphore.Release();
            }
        }

        /// <summary>
        /// Generate a chart image from configuration
        /// </summary>
        public async Task<InsightsChartImage> GenerateChartImageAsync(InsightsChartConfig config, System.Threading.CancellationToken cancellationToken = default)
        {
            // Both are checked because DisposeAsync nulls the service and clears the flag, and a
            // call made after disposal ends here.
            if (!_isInitialized || _exportService == null)
            {
                Log.Warning("[ChartImageGenerator] Not initialized. Call InitializeAsync first.");
                return null;
            }

            // A config with no data points is skipped before any conversion or export work.
            if (config.Data.Count == 0)
            {
                Log.Debug("[ChartImageGenerator] No data for chart {ChartId}, skipping", config.ChartId);
                return null;
            }

            try
            {
                Log.Debug("[ChartImageGenerator] Generating {ChartType} chart: {Title}",
                    config.ChartType, config.Title);

                // Convert our config to the library format
                var libraryConfig = ConvertToLibraryConfig(config);

                // Build the AmChart JSON
                var chartJson = InsightsChartBuilder.BuildChartJson(libraryConfig);
                // The chart type is derived from the same converted config as the JSON, so both
                // describe the same chart.
                var chartType = InsightsChartBuilder.GetChartType(libraryConfig);

                // Export to image
                var imageUrl = await _exportService.ExportChartFromJsonAsync(
                    chartJson,
                    chartType,
                    config.Width,
                    config.Height,
                    cancellationToken);

                // A null or empty export result is treated as failure and yields null, not an
                // image.
                if (string.IsNullOrEmpty(imageUrl))
                {
                    Log.Warning("[ChartImageGenerator] Export failed for chart {ChartId}", config.ChartId);
                    return null;
                }

                Log.Debug("[ChartImageGenerator] Generated chart image: {Size} chars", imageUrl.Length);

                // ImageBase64 holds the export result exactly as returned. Width and Height come
                // from the caller's config.
                return new InsightsChartImage
                {
                    ChartId = config.ChartId,
                    Title = config.Title,
                    ImageBase64 = imageUrl,
                    Width = config.Width,
                    Height = config.Height
                };
            }
            catch (Exception ex)
            {
                // This also catches cancellation of the export, so a cancelled chart is logged as
                // an error and returns null instead of throwing.
                Log.Error(ex, "[ChartImageGenerator] Failed to generate chart {ChartId}", config.ChartId);
                return null;
            }
        }

        /// <summary>
        /// Generate multiple chart images in batch
        /// </summary>
        public async Task<List<InsightsChartImage>> GenerateChartsAsync(IEnumerable<InsightsChartConfig> configs, System.Threading.CancellationToken cancellationToken = default)
        {
            var results = new List<InsightsChartImage>();

            foreach (var config in configs)
            {
                // Cancellation is only checked between charts. For example, with three configs and
                // a cancel during the second export, that call returns null, the loop breaks
                // before the third, and the list holds only the first image.
                if (cancellationToken.IsCancellationRequested)
                    break;

                var imageResult = await GenerateChartImageAsync(config, cancellationToken);
                if (imageResult != null)
                {
                    results.Add(imageResult);
                }
            }

            return results;
        }

        /// <summary>
        /// Convert our chart config to the library format
        /// </summary>
        private static valdetor.AMCharts.Services.InsightsChartConfig ConvertToLibraryConfig(InsightsChartConfig config)
        {
            // Data points are projected into a new list of library points. Width and Height go
            // into this config and are also passed separately to the export call.
            return new valdetor.AMCharts.Services.InsightsChartConfig
            {
                ChartId = config.ChartId,
                ChartType = ConvertChartType(config.ChartType),
                Title = config.Title,
                Data = config.Data.Select(d => new valdetor.AMCharts.Services.InsightsDataPoint
                {
                    Category = d.Category,
                    Value = d.Value,
                    Color = d.Color
                }).ToList(),
                CategoryAxisLabel = config.CategoryAxisLabel,
                ValueAxisLabel = config.ValueAxisLabel,
                ShowLegend = config.ShowLegend,
                Width = config.Width,
                Height = config.Height,
                PrimaryColor = config.PrimaryColor,
                ColorPalette = config.ColorPalette
            };
        }

        private static valdetor.AMCharts.Services.InsightsChartType ConvertChartType(InsightsChartType chartType)
        {
            // Any value not listed falls back to ColumnChart instead of throwing.
            return chartType switch
            {
                InsightsChartType.ColumnChart => valdetor.AMCharts.Services.InsightsChartType.ColumnChart,
                InsightsChartType.BarChart => valdetor.AMCharts.Services.InsightsChartType.BarChart,
                InsightsChartType.LineChart => valdetor.AMCharts.Services.InsightsChartType.LineChart,
                InsightsChartType.PieChart => valdetor.AMCharts.Services.InsightsChartType.PieChart,
                InsightsChartType.Histogram => valdetor.AMCharts.Services.InsightsChartType.Histogram,
                _ => valdetor.AMCharts.Services.InsightsChartType.ColumnChart
            };
        }

        public async ValueTask DisposeAsync()
        {
            if (_exportService != null)
            {
                await _exportService.DisposeAsync();
                // Nulled so a second DisposeAsync does not dispose the service twice.
                _exportService = null;
            }
            // After disposal, InitializeAsync can create a new service.
            _isInitialized = false;
            Log.Debug("[ChartImageGenerator] Disposed");
        }
    }
}
