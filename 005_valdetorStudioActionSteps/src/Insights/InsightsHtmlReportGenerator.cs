/*
 * Builds one self-contained HTML insight report from a list of section results, guided by section
 * specs loaded once at construction, and can print any such HTML to PDF with a headless Chromium.
 * GenerateChartsAsync, GenerateBlockImagesAsync and GenerateNarrativesAsync store chart images,
 * block screenshots and narratives on the section results or in fields, so they must run before
 * GenerateHtmlReport for their output to appear. GenerateNarrativesAsync and GenerateHtmlReport
 * each install the shared metric context and then rebuild a per-section metric cache. Section
 * bodies, the table of contents and the coverage counts are read from that cache. The report type
 * switches most renderers between a user view, which drops sections and metrics without data, and
 * a developer view that adds status badges, coverage figures and implementation gaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Playwright;
using Serilog;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// Generates HTML reports from Insights Engine section results.
    /// Produces a professional, self-contained HTML document with all sections, metrics, and visualizations.
    /// </summary>
    public class InsightsHtmlReportGenerator
    {
        /// <summary>
        /// Dataset label. It is HTML-escaped wherever it is printed (the page title and the header)
        /// and is passed unchanged to every narrative generator call as context.
        /// </summary>
        private readonly string _datasetName;
        /// <summary>
        /// Project label. It is shown in the header and handed to the executive summary and
        /// executive overview narrative calls; the per-section narrative calls do not receive it.
        /// </summary>
        private readonly string _projectName;
        /// <summary>
        /// Timestamp printed in the header and footer with a fixed UTC suffix. The value is
        /// formatted exactly as stored, so a caller-supplied local time would still carry the UTC
        /// label.
        /// </summary>
        private readonly DateTime _generatedDate;
        /// <summary>
        /// Base address with any trailing slash removed, so fallback links built as base plus
        /// "/analysis/..." contain a single separator. The same value is passed to the short link
        /// generator and to the block renderer.
        /// </summary>
        private readonly string _baseUrl;
        /// <summary>
        /// Optional tenant. When it has a value, the report's links go through the short link
        /// generator; when it is null, links are plain paths under the base address and both
        /// Generate...Url helpers return empty strings.
        /// </summary>
        private readonly Guid? _tenantId;
        /// <summary>
        /// Section specifications loaded once in the constructor. Report sections, the table of
        /// contents and the metric cache iterate this list in SectionNumber order, and
        /// FindMatchingSectionResult pairs each spec with a result.
        /// </summary>
        private readonly List<InsightsSectionSpec> _specs;
        /// <summary>
        /// Turns a spec plus a section result into a list of ExtractedMetric. It also holds the
        /// shared context installed by SetupSharedContext, which is why both public entry points
        /// call SetupSharedContext before PreExtractAllMetrics.
        /// </summary>
        private readonly MetricExtractor _metricExtractor;
        /// <summary>
        /// Chooses between the user view and the developer view. Most renderers branch on it, and
        /// in the user view sections and metrics without data are dropped.
        /// </summary>
        private readonly InsightsReportType _reportType;
        /// <summary>
        /// Null until SetNarrativeGenerator is called. While it is null, GenerateNarrativesAsync
        /// returns at once, so the three narrative fields below stay null and the report falls back
        /// to data-only summaries.
        /// </summary>
        private InsightsNarrativeGenerator _narrativeGenerator;
        /// <summary>
        /// Set by GenerateNarrativesAsync and null if the generator returns nothing.
        /// GenerateUserExecutiveSummary shows it only when no executive overview is available.
        /// </summary>
        private ExecutiveSummaryNarrative _executiveSummaryNarrative;
        /// <summary>
        /// Set by GenerateNarrativesAsync before the executive overview is requested, because that
        /// request takes this synthesis as input. In the user view it is rendered as the Connected
        /// Insights block when it holds at least one insight.
        /// </summary>
        private CrossSectionSynthesis _crossSectionSynthesis;
        /// <summary>
        /// When non-null, it replaces the whole user executive summary with the verdict-based
        /// overview layout. It is also exposed through the ExecutiveOverview property.
        /// </summary>
        private ExecutiveOverviewNarrative _executiveOverviewNarrative;

        // Cache of pre-extracted metrics per section (using SectionType as key)
        private Dictionary<string, List<ExtractedMetric>> _extractedMetricsBySection = new Dictionary<string, List<ExtractedMetric>>();
        /// <summary>
        /// Number of available metrics across all specs, recomputed by PreExtractAllMetrics. With
        /// 45 available out of 60 defined, the developer summary and the footer show 45/60 and
        /// 75.0%.
        /// </summary>
        private int _totalAvailableMetrics;
        /// <summary>
        /// Number of all metrics across all specs, available or not, recomputed together with the
        /// field above. When it is zero, the coverage percentage is shown as 0 instead of being
        /// divided by zero.
        /// </summary>
        private int _totalMetrics;

        /// <summary>
        /// Gets the generated executive overview narrative (available after GenerateNarrativesAsync is called).
        /// </summary>
        public ExecutiveOverviewNarrative ExecutiveOverview => _executiveOverviewNarrative;

        /// <summary>
        /// Gets the cached extracted metrics for all sections (available after GenerateHtmlReport or PreExtractAllMetrics is called).
        /// </summary>
        public Dictionary<string, List<ExtractedMetric>> ExtractedMetricsBySection => _extractedMetricsBySection;

        /// <summary>
        /// Initializes a new instance of the InsightsHtmlReportGenerator class.
        /// </summary>
        /// <param name="datasetName">Name of the dataset/event log being analyzed</param>
        /// <param name="projectName">Name of the valdetor project</param>
        /// <param name="baseUrl">The base URL for analysis links (default: https://localhost:7330)</param>
        /// <param name="generatedDate">Date the report was generated (defaults to now)</param>
        /// <param name="reportType">Type of report to generate (User or Developer)</param>
        /// <param name="tenantId">Tenant ID for generating TinyUrl short links (optional)</param>
        /// <param name="useFallbackExamples">If true, enables fallback mock values for dimension metrics</param>
        public InsightsHtmlReportGenerator(
            string datasetName,
            string projectName,
            string baseUrl = "https://localhost:7330",
            DateTime? generatedDate = null,
            InsightsReportType reportType = InsightsReportType.User,
            Guid? tenantId = null,
            bool useFallbackExamples = false)
        {
            // Stored as given. A null name prints as an empty string, because EscapeHtml maps null
            // to empty.
            _datasetName = datasetName;
            _projectName = projectName;
            // baseUrl must not be null, since TrimEnd is called on it. Removing trailing slashes
            // keeps later concatenations such as base + "/analysis/" + id from doubling the
            // separator.
            _baseUrl = baseUrl.TrimEnd('/');
            // Without an explicit date the current UTC time is used, which matches the UTC label
            // printed in the header and footer.
            _generatedDate = generatedDate ?? DateTime.UtcNow;
            _reportType = reportType;
            _tenantId = tenantId;
            // Specs are loaded here and not reloaded anywhere in this class, so later changes to
            // the specifications need a new generator instance to take effect.
            _specs = SpecificationLoader.LoadAllSpecs();
            // The fallback flag is copied onto the extractor. It therefore affects every metric
            // extraction this instance performs, including the on-demand path in
            // GetMetricsForSection.
            _metricExtractor = new MetricExtractor
            {
                UseFallbackExamples = useFallbackExamples
            };
        }

        /// <summary>
        /// Sets the narrative generator for LLM-powered insights.
        /// Call this before GenerateHtmlReport to enable narratives.
        /// </summary>
        public void SetNarrativeGenerator(InsightsNarrativeGenerator generator)
        {
            // Replaces any earlier generator. Only GenerateNarrativesAsync uses it, and
            // GenerateHtmlReport renders what that call stored. The generator must therefore be
            // set and GenerateNarrativesAsync awaited before the report is built for narratives to
            // appear.
            _narrativeGenerator = generator;
        }

        /// <summary>
        /// Generates a TinyUrl for a specific block within an analysis.
        /// </summary>
        /// <param name="notebookId">The notebook/analysis ID</param>
        /// <param name="blockId">The block ID within the notebook</param>
        /// <returns>The TinyUrl string</returns>
        private string GenerateBlockUrl(Guid notebookId, Guid blockId)
        {
            // Without a tenant no short link can be built, so an empty string comes back. Callers
            // in this class check _tenantId first and build a plain path instead, so the empty
            // result does not reach the markup through them.
            if (!_tenantId.HasValue)
            {
                return string.Empty;
            }

            // The link generator receives the notebook, block and tenant ids as strings in default
            // Guid format, under the parameter names used for a block link.
            var parameters = new Dictionary<string, string>
            {
                { "analysisId", notebookId.ToString() },
                { "blockId", blockId.ToString() },
                { "tenantId", _tenantId.Value.ToString() }
            };

            // Builds an internal short link for the "block" route under the base address. The
            // returned string is placed into href attributes as is.
            return valdetor.Studio.Helpers.TinyUrl.TinyUrlGenerator.GenerateInternalLink(
                _baseUrl,
                "block",
                valdetor.Studio.Helpers.TinyUrl.ETinyUrlSourceType.Block,
                parameters);
        }

        /// <summary>
        /// Generates a TinyUrl for an analysis using the new hash format.
        /// </summary>
        /// <param name="notebookId">The notebook/analysis ID</param>
        /// <returns>The TinyUrl string</returns>
        private string GenerateAnalysisUrl(Guid notebookId)
        {
            // Same tenant guard as GenerateBlockUrl. GenerateSectionFromSpec checks _tenantId
            // before calling and otherwise falls back to a plain analysis path.
            if (!_tenantId.HasValue)
            {
                return string.Empty;
            }

            // Only the analysis and tenant ids are passed, with no block id, because this link
            // targets the whole analysis rather than a single block.
            var parameters = new Dictionary<string, string>
            {
                { "analysisId", notebookId.ToString() },
                { "tenantId", _tenantId.Value.ToString() }
            };

            // Produces the short link used as a section's "Based on" source link, under the
            // "analysis" route.
            return valdetor.Studio.Helpers.TinyUrl.TinyUrlGenerator.GenerateInternalLink(
                _baseUrl,
                "analysis",
                valdetor.Studio.Helpers.TinyUrl.ETinyUrlSourceType.Block,
                parameters);
        }

        /// <summary>
        /// Generates LLM narratives for all sections with data.
        /// Call this after executing sections but before GenerateHtmlReport.
        /// </summary>
        public async Task GenerateNarrativesAsync(
            List<InsightsSectionResult> sectionResults,
            CancellationToken cancellationToken = default)
        {
            // With no generator there are no narratives at all. This early return also skips
            // rebuilding the shared context and metric cache, which GenerateHtmlReport rebuilds on
            // its own anyway.
            if (_narrativeGenerator == null)
            {
                return;
            }

            // Set up shared context from Process Overview for efficiency and accuracy metrics
            SetupSharedContext(sectionResults);

            // Pre-extract metrics for all sections upfront to avoid double extraction
            // and enable accurate coverage reporting at executive summary level
            PreExtractAllMetrics(sectionResults);

            // Generate narratives for each section
            foreach (var spec in _specs.OrderBy(s => s.SectionNumber))
            {
                // Disabled specs get no narrative here. GenerateHtmlReport does not check Enabled,
                // so such a section can still appear in the report with its metrics.
                if (!spec.Enabled)
                    continue;

                // A spec without a matching result, or whose result reports a missing template,
                // has no data for the generator and gets no narrative.
                var result = FindMatchingSectionResult(spec, sectionResults);
                if (result == null || result.Status == InsightsSectionStatus.MissingTemplate)
                    continue;

                // Skip if narrative already exists
                if (!string.IsNullOrEmpty(result.NarrativeJson))
                    continue;

                // Read from the cache that PreExtractAllMetrics just filled. A section is sent to
                // the narrative generator only if at least one of its metrics is available;
                // sections whose metrics are all unavailable are skipped.
                var metrics = GetMetricsForSection(spec, result);
                if (metrics.Where(m => m.IsAvailable).ToList().Count == 0)
                    continue;

                // Sections are processed one at a time in SectionNumber order, and each call is
                // awaited before the next. An exception from the generator is not caught here, so
                // it ends the method and leaves later sections and all executive narratives unset.
                var narrative = await _narrativeGenerator.GenerateSectionNarrativeAsync(
                    spec,
                    result,
                    metrics,
                    _datasetName,
                    cancellationToken);

                // A null narrative leaves the result untouched, so the section is rendered without
                // a narrative block.
                if (narrative != null)
                {
                    // Stores the narrative on the section result itself. GenerateSectionFromSpec
                    // reads it back with GetNarrative when it renders the user view.
                    result.SetNarrative(narrative);
                }
            }

            // Generate executive summary narrative, cross-section synthesis, and executive overview
            _executiveSummaryNarrative = await _narrativeGenerator.GenerateExecutiveSummaryAsync(
                sectionResults,
                _specs,
                _extractedMetricsBySection,
                _datasetName,
                _projectName,
                cancellationToken);

            // Runs after the executive summary and before the executive overview. The overview
            // call below takes this synthesis as an argument, so reordering these awaits would
            // hand it a null or stale synthesis.
            _crossSectionSynthesis = await _narrativeGenerator.GenerateCrossSectionSynthesisAsync(
                sectionResults,
                _specs,
                _extractedMetricsBySection,
                _datasetName,
                cancellationToken);

            // Uses every earlier product: the section results now carrying narratives, the metric
            // cache and the cross-section synthesis. A non-null result makes
            // GenerateUserExecutiveSummary switch to the overview layout.
            _executiveOverviewNarrative = await _narrativeGenerator.GenerateExecutiveOverviewAsync(
                sectionResults,
                _specs,
                _extractedMetricsBySection,
                _crossSectionSynthesis,
                _datasetName,
                _projectName,
                cancellationToken);
        }

        /// <summary>
        /// Generates visualization charts for all sections with chartable data.
        /// Uses Playwright to render charts as embedded images.
        /// Call this after executing sections but before GenerateHtmlReport.
        /// </summary>
        public async Task GenerateChartsAsync(
            List<InsightsSectionResult> sectionResults,
            CancellationToken cancellationToken = default)
        {
            // Create chart generator
            await using var chartGenerator = new ChartImageGenerator();

            // Any exception from initialization or from a section is logged as a warning and
            // swallowed here. This includes a non-numeric table value rejected by the chart
            // extractors and a cancellation raised inside the generator. Charts already set on
            // earlier results stay; later sections get none.
            try
            {
                // The browser-backed generator must be initialized before its first
                // GenerateChartsAsync call. The await using declaration disposes it when the
                // method exits, whether or not an exception was caught.
                await chartGenerator.InitializeAsync();

                // Generate charts for each section
                foreach (var result in sectionResults)
                {
                    // Cancellation ends the loop without throwing, so the caller sees a normal
                    // completion with charts only for the sections handled so far.
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // Sections with no template or with an execution error are skipped, so no
                    // chart extraction is attempted for them.
                    if (result.Status == InsightsSectionStatus.MissingTemplate ||
                        result.Status == InsightsSectionStatus.Error)
                        continue;

                    // Skip if already has charts (e.g., from previous execution)
                    if (!string.IsNullOrEmpty(result.ChartsJson))
                        continue;

                    // Extract chart configurations for this section
                    var chartConfigs = ExtractChartConfigs(result);

                    // Only five section types produce configs, and each produces at most one
                    // chart. Other sections reach this check with an empty list and are left
                    // unchanged.
                    if (chartConfigs.Count > 0)
                    {
                        // All configs of a section are rendered in one call. The returned list may
                        // be shorter than the input, and it is stored only when it is non-empty.
                        var chartImages = await chartGenerator.GenerateChartsAsync(chartConfigs, cancellationToken);

                        if (chartImages.Count > 0)
                        {
                            // Wraps the images so SetCharts can store them on the result.
                            // GenerateSectionChartsHtml later reads them back through GetCharts
                            // and embeds them as data URLs.
                            var sectionCharts = new SectionCharts
                            {
                                ChartImages = chartImages
                            };
                            result.SetCharts(sectionCharts);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Chart failures do not fail report generation; the report is simply built without
                // the charts that were not produced.
                Log.Warning(ex, "[InsightsHtmlReportGenerator] Failed to generate charts");
            }
        }

        /// <summary>
        /// Generates visualization images for calculator blocks in all sections.
        /// Uses Playwright to render actual cyraNex blocks including dynamic charts.
        /// Call this after executing sections but before GenerateHtmlReport.
        /// </summary>
        public async Task GenerateBlockImagesAsync(
            List<InsightsSectionResult> sectionResults,
            Guid tenantId,
            Guid projectId,
            CancellationToken cancellationToken = default)
        {
            // Create block renderer - renders actual cyraNex blocks
            await using var blockRenderer = new BlockImageRenderer(_baseUrl, deviceScaleFactor: 2.0f);

            // Same error policy as GenerateChartsAsync: any failure, including a cancellation
            // exception thrown by the renderer, is logged and swallowed. Block images already
            // stored on earlier sections remain.
            try
            {
                // The renderer is created with a device scale factor of 2, so captured images have
                // twice the pixel width and height that each block requests. It is disposed at
                // method exit by the await using declaration.
                await blockRenderer.InitializeAsync();

                // Generate block images for each section
                foreach (var result in sectionResults)
                {
                    // Cancellation is checked per section here and again per block below, so work
                    // stops at the next block boundary without throwing.
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // Sections without a template or with an error are skipped, matching the chart
                    // pass.
                    if (result.Status == InsightsSectionStatus.MissingTemplate ||
                        result.Status == InsightsSectionStatus.Error)
                        continue;

                    // Skip if already has block images (e.g., from previous execution)
                    if (!string.IsNullOrEmpty(result.BlockImagesJson))
                        continue;

                    // Find blocks that need visual rendering (chart/graph blocks)
                    var blocksToRender = FindVisualizationBlocks(result);

                    // Only sections that contain successful blocks of the recognized operator
                    // types get renderings; the rest are left without block images.
                    if (blocksToRender.Count > 0)
                    {
                        var blockImages = new List<InsightsChartImage>();

                        // Blocks are rendered one after another through the single shared
                        // renderer. A render that returns null only omits that one image.
                        foreach (var block in blocksToRender)
                        {
                            if (cancellationToken.IsCancellationRequested)
                                break;

                            // The render uses the tenant and project passed to this method, not
                            // _tenantId, so block images do not depend on whether the report
                            // builds short links. The title falls back to a generic caption when
                            // it is absent.
                            var image = await blockRenderer.RenderBlockAsync(
                                tenantId,
                                projectId,
                                block.BlockId,
                                block.Title ?? "Block Visualization",
                                block.Width,
                                block.Height,
                                cancellationToken);

                            // A null image is dropped silently, and the section still gets the
                            // images that did render.
                            if (image != null)
                            {
                                blockImages.Add(image);
                            }
                        }

                        // If every render in the section returned null, nothing is stored and the
                        // section shows no block images.
                        if (blockImages.Count > 0)
                        {
                            var sectionCharts = new SectionCharts
                            {
                                ChartImages = blockImages
                            };
                            // Block images are stored apart from charts.
                            // GenerateSectionBlockImagesHtml reads them back with GetBlockImages
                            // and renders them in both report views, while charts appear only in
                            // the user view.
                            result.SetBlockImages(sectionCharts);
                            // Logged at debug level with the image count and section name, once
                            // per section that received images.
                            Log.Debug("[InsightsHtmlReportGenerator] Generated {Count} block images for section {Section}",
                                blockImages.Count, result.SectionName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged at warning level together with the exception; the method still completes
                // normally.
                Log.Warning(ex, "[InsightsHtmlReportGenerator] Failed to generate block images");
            }
        }

        /// <summary>
        /// Information about a block that needs visual rendering.
        /// </summary>
        private class BlockRenderInfo
        {
            /// <summary>
            /// Identifier passed to the renderer to locate the block within the given tenant and
            /// project.
            /// </summary>
            public Guid BlockId { get; set; }
            public string Title { get; set; }
            public string OperatorName { get; set; }
            /// <summary>
            /// Defaults of 800 by 600 CSS pixels. FindVisualizationBlocks sets both values
            /// explicitly, per operator.
            /// </summary>
            public int Width { get; set; } = 800;
            public int Height { get; set; } = 600;
        }

        /// <summary>
        /// Tracks a data source reference with notebook and block info for HTML output.
        /// </summary>
        private class DataSourceReference
        {
            /// <summary>
            /// Notebook used in both the plain fallback path and the short block link built in
            /// GetDataSourcesFromSections.
            /// </summary>
            public Guid NotebookId { get; set; }
            public string NotebookName { get; set; } = "";
            public Guid BlockId { get; set; }
            public string BlockTitle { get; set; } = "";
            /// <summary>
            /// Holds either a short link or a plain path, depending on whether a tenant was given
            /// at construction.
            /// </summary>
            public string BlockUrl { get; set; } = "";
        }

        /// <summary>
        /// Finds blocks in a section that need visual rendering (charts/graphs).
        /// </summary>
        private List<BlockRenderInfo> FindVisualizationBlocks(InsightsSectionResult result)
        {
            // Collects render requests across all notebooks of the section in notebook-then-block
            // order. This is also the order in which the images appear in the report.
            var blocksToRender = new List<BlockRenderInfo>();

            // Block types that benefit from visual rendering
            var visualBlockOperators = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "CalculatorProcessFollows",  // Directly-Follows Extended - two-column layout with gap filter
                "CalculatorCaseFrequencyByVariant"  // Case Frequency by Variant - variant distribution
            };

            foreach (var notebook in result.NotebookResults)
            {
                foreach (var block in notebook.BlockResults)
                {
                    // Failed blocks are skipped, as are blocks without an operator name, since the
                    // operator name decides both whether a block is rendered and at what size.
                    if (!block.Success)
                        continue;

                    if (string.IsNullOrEmpty(block.OperatorName))
                        continue;

                    // The set uses a case-insensitive comparer, so operator names that differ only
                    // in letter case still match. The size checks below use the same ordinal
                    // ignore-case comparison.
                    if (visualBlockOperators.Contains(block.OperatorName))
                    {
                        // Wider canvas for Directly-Follows Extended two-column layout (all content visible without scroll)
                        // Default 800x600 with 2x scale = 1600x1200 for standard charts
                        int width = 800;
                        int height = 600;

                        // Set larger size for Directly-Follows Extended to capture all content without scroll
                        if (block.OperatorName.Equals("CalculatorProcessFollows", StringComparison.OrdinalIgnoreCase))
                        {
                            // For the follows operator the canvas is 900 by 700, which at scale 2
                            // yields an image of 1800 by 1400 pixels.
                            width = 900;
                            height = 700;
                        }
                        else if (block.OperatorName.Equals("CalculatorCaseFrequencyByVariant", StringComparison.OrdinalIgnoreCase))
                        {
                            // Case Frequency by Variant: 5 columns need extra width
                            width = 1000;
                            // For the variant-frequency operator the canvas is 1000 wide but only
                            // 400 tall, which gives a 2000 by 800 pixel image at scale 2.
                            height = 400;
                        }

                        // The title falls back to the operator name, which is non-empty at this
                        // point, so every block sent to the renderer has a caption.
                        blocksToRender.Add(new BlockRenderInfo
                        {
                            BlockId = block.BlockId,
                            Title = block.Title ?? block.OperatorName,
                            OperatorName = block.OperatorName,
                            Width = width,
                            Height = height
                        });
                    }
                }
            }

            // May be empty, in which case GenerateBlockImagesAsync leaves the section untouched.
            return blocksToRender;
        }


        /// <summary>
        /// Generates a self-contained HTML report from section results.
        /// </summary>
        /// <param name="sectionResults">List of section execution results</param>
        /// <returns>Complete HTML document as a string</returns>
        public string GenerateHtmlReport(List<InsightsSectionResult> sectionResults)
        {
            // Set up shared context from ProcessOverview for efficiency and accuracy metrics
            SetupSharedContext(sectionResults);

            // Pre-extract all metrics upfront to avoid double extraction in GenerateSectionFromSpec
            PreExtractAllMetrics(sectionResults);

            // Get available specs - only sections with data for User Report
            var availableSpecs = _reportType == InsightsReportType.User
                ? GetSpecsWithAvailableMetrics()
                : _specs;

            // The whole document is built in one StringBuilder in a fixed order: head with inline
            // styles, header, executive summary, optional connected insights, table of contents,
            // sections, optional gap analysis, data sources and footer.
            var html = new StringBuilder();

            // HTML document start
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html lang=\"en\">");
            html.AppendLine("<head>");
            html.AppendLine("    <meta charset=\"UTF-8\">");
            html.AppendLine("    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
            // The dataset name is HTML-escaped before it goes into the title; the rest of the head
            // is constant markup.
            html.AppendLine($"    <title>AI Insight Report - {EscapeHtml(_datasetName)}</title>");
            // With styles inlined, the document needs no separate stylesheet file. The only
            // external reference is the font import at the top of the style block.
            html.AppendLine(GetEmbeddedStyles());
            html.AppendLine("</head>");
            // The body opens here. GenerateHeader opens a container div that stays open through
            // all sections and is closed only by the markup GenerateFooter returns, so both must
            // be emitted and kept in this order.
            html.AppendLine("<body>");

            // Header
            html.AppendLine(GenerateHeader());

            // Executive Summary (with LLM narrative if available)
            html.AppendLine(GenerateExecutiveSummary(sectionResults));

            // Cross-Section Synthesis (for User Report if available)
            if (_reportType == InsightsReportType.User &&
                _crossSectionSynthesis != null &&
                _crossSectionSynthesis.Insights.Count > 0)
            {
                // Connected Insights appear only in the user view and only when
                // GenerateNarrativesAsync produced a synthesis with at least one insight. The
                // block sits between the executive summary and the table of contents.
                html.AppendLine(GenerateCrossSectionInsightsHtml(_crossSectionSynthesis));
            }

            // Table of Contents with coverage indicators
            html.AppendLine(GenerateTableOfContents(sectionResults));

            // Section results - sorted by section number from YAML specs
            foreach (var spec in availableSpecs.OrderBy(s => s.SectionNumber))
            {
                // A spec without a matching result still reaches GenerateSectionFromSpec with
                // null. In the developer view that produces a section with a No Data badge and the
                // cached unavailable metrics.
                var result = FindMatchingSectionResult(spec, sectionResults);
                var sectionHtml = GenerateSectionFromSpec(spec, result);
                // An empty string means the user view skipped the section for lacking available
                // metrics, so nothing is appended for it.
                if (!string.IsNullOrEmpty(sectionHtml))
                {
                    html.AppendLine(sectionHtml);
                }
            }

            // Gap analysis summary (for Developer Report)
            if (_reportType == InsightsReportType.Developer)
            {
                // The gap tables come from SpecificationLoader calls that receive no section
                // results; they are added only to developer reports, after the sections.
                html.AppendLine(GenerateGapAnalysisSummary());
            }

            // Data Sources section (at end of report)
            html.AppendLine(GenerateDataSourcesSection(sectionResults));

            // Footer
            html.AppendLine(GenerateFooter());

            html.AppendLine("</body>");
            html.AppendLine("</html>");

            // Returns the complete document without writing it anywhere. GeneratePdfAsync can turn
            // this string into PDF bytes.
            return html.ToString();
        }

        /// <summary>
        /// Gets only the specs that have at least one available metric.
        /// </summary>
        private List<InsightsSectionSpec> GetSpecsWithAvailableMetrics()
        {
            // Depends on the cache filled by PreExtractAllMetrics: a spec whose SectionType has no
            // cache entry counts as having no data. GenerateHtmlReport and GenerateTableOfContents
            // both call it after the cache is rebuilt, so their lists match.
            return _specs.Where(spec =>
            {
                if (!_extractedMetricsBySection.TryGetValue(spec.SectionType, out var metrics))
                    return false;
                // One available metric is enough to keep a spec. The order of _specs is preserved,
                // and callers sort by SectionNumber.
                return metrics.Any(m => m.IsAvailable);
            }).ToList();
        }

        /// <summary>
        /// Pre-extracts metrics for all sections and caches them.
        /// This avoids double extraction when computing coverage and generating HTML.
        /// </summary>
        private void PreExtractAllMetrics(List<InsightsSectionResult> sectionResults)
        {
            // The cache dictionary is cleared in place rather than replaced. A reference obtained
            // from ExtractedMetricsBySection therefore sees its contents emptied and refilled on
            // each call.
            _extractedMetricsBySection.Clear();
            _totalAvailableMetrics = 0;
            _totalMetrics = 0;

            foreach (var spec in _specs.OrderBy(s => s.SectionNumber))
            {
                // Results are matched by section type or display name, and the first match in the
                // list is used.
                var result = FindMatchingSectionResult(spec, sectionResults);
                List<ExtractedMetric> metrics;

                // Results with a missing template are treated like absent results: every metric of
                // the spec becomes unavailable with the same reason text.
                if (result != null && result.Status != InsightsSectionStatus.MissingTemplate)
                {
                    // Runs with whatever shared context SetupSharedContext installed on the
                    // extractor just before this method was called.
                    metrics = _metricExtractor.ExtractMetrics(spec, result);
                }
                else
                {
                    // Create unavailable metrics for missing sections
                    metrics = spec.Metrics.Select(m =>
                        ExtractedMetric.CreateUnavailable(m, "No data available")).ToList();
                }

                // Keyed by SectionType, the same key that GetMetricsForSection and
                // GetSpecsWithAvailableMetrics look up. If two specs shared a SectionType, the
                // later one in SectionNumber order would overwrite the cached list while both
                // lists were still added to the totals.
                _extractedMetricsBySection[spec.SectionType] = metrics;
                _totalMetrics += metrics.Count;
                // The totals cover every spec, including disabled ones and those without results.
                // A spec with 5 metrics and no data adds 5 to the total and 0 to the available
                // count.
                _totalAvailableMetrics += metrics.Count(m => m.IsAvailable);
            }
        }

        /// <summary>
        /// Gets cached metrics for a section, or extracts them if not cached.
        /// </summary>
        private List<ExtractedMetric> GetMetricsForSection(InsightsSectionSpec spec, InsightsSectionResult result)
        {
            // Normal path: after PreExtractAllMetrics, each spec in _specs has a cache entry, so
            // the cached list, including unavailable metrics, is returned.
            if (_extractedMetricsBySection.TryGetValue(spec.SectionType, out var cachedMetrics))
            {
                // The cached list instance itself is returned. Code in this class filters it into
                // new lists rather than changing it.
                return cachedMetrics;
            }

            // Fallback: extract on demand (shouldn't normally happen)
            if (result != null && result.Status != InsightsSectionStatus.MissingTemplate)
            {
                // On-demand extraction does not store its result, so repeated calls for an
                // uncached spec extract again each time.
                return _metricExtractor.ExtractMetrics(spec, result);
            }

            // Same unavailable-metric construction as in PreExtractAllMetrics, so both paths agree
            // for missing sections.
            return spec.Metrics.Select(m =>
                ExtractedMetric.CreateUnavailable(m, "No data available")).ToList();
        }

        /// <summary>
        /// Sets up shared context from Process Overview results for metric calculations.
        /// </summary>
        private void SetupSharedContext(List<InsightsSectionResult> sectionResults)
        {
            // Find Process Overview results (check both SectionName and DisplayName)
            var processOverview = sectionResults.FirstOrDefault(r =>
                (r.SectionName?.Equals("ProcessOverview", StringComparison.OrdinalIgnoreCase) ?? false) ||
                (r.DisplayName?.Equals("Basic Statistics", StringComparison.OrdinalIgnoreCase) ?? false));

            // The first result named ProcessOverview or displayed as Basic Statistics is used. If
            // none is found, the extractor's shared context is left as it was, possibly one set by
            // an earlier call.
            if (processOverview != null)
            {
                // The context is built from that single overview result and then installed on the
                // extractor, where later ExtractMetrics calls use it.
                var sharedContext = _metricExtractor.BuildSharedContext(processOverview);
                _metricExtractor.SetSharedContext(sharedContext);
            }
        }

        /// <summary>
        /// Finds the matching section result for a given spec.
        /// </summary>
        private InsightsSectionResult FindMatchingSectionResult(InsightsSectionSpec spec, List<InsightsSectionResult> results)
        {
            // A result matches when its SectionName equals the spec's SectionType, or its
            // DisplayName equals the spec's DisplayName, both ignoring case; a null name does not
            // match. The first match in list order wins, so a second result for the same spec is
            // ignored.
            return results.FirstOrDefault(r =>
                (r.SectionName?.Equals(spec.SectionType, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (r.DisplayName?.Equals(spec.DisplayName, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        /// <summary>
        /// Generates HTML for a section using the YAML specification.
        /// Uses pre-extracted cached metrics for efficiency.
        /// </summary>
        private string GenerateSectionFromSpec(InsightsSectionSpec spec, InsightsSectionResult result)
        {
            var html = new StringBuilder();

            // Use cached metrics (already extracted in PreExtractAllMetrics)
            var metrics = GetMetricsForSection(spec, result);

            // User Report: Only available metrics; skip sections with none
            if (_reportType == InsightsReportType.User)
            {
                // In the user view the cached list is filtered into a new list of available
                // metrics, so the category groups and counts below cover only those.
                metrics = metrics.Where(m => m.IsAvailable).ToList();
                // An empty string tells GenerateHtmlReport to omit the section.
                // GetSpecsWithAvailableMetrics applies the same rule from the same cache, so specs
                // it returned do not take this branch.
                if (metrics.Count == 0)
                {
                    // Skip this section entirely for User Report
                    return string.Empty;
                }
            }

            // Calculate availability for this section
            var availableCountForDisplay = metrics.Count(m => m.IsAvailable);
            // After user-view filtering both counts are equal. Only the developer header shows
            // them, for example 3/5 metrics.
            var totalCount = metrics.Count;

            // The id uses SectionNumber, matching the href that GenerateTableOfContents builds for
            // the same spec, which is how table-of-contents links find their section.
            html.AppendLine($"<div class=\"section\" id=\"section-{spec.SectionNumber}\">");

            // Section header - User Report: Clean headers without emojis
            if (_reportType == InsightsReportType.User)
            {
                html.AppendLine($"    <h2>{EscapeHtml(spec.DisplayName)}</h2>");
            }
            else
            {
                // Developer Report: Keep status badges for debugging
                var statusBadge = result != null ? GetStatusBadge(result.Status) : "<span class=\"badge badge-info\">No Data</span>";
                // Shows available over defined metrics for the section, such as 3/5 when two of
                // five metrics lack data.
                var coverageBadge = $"<span class=\"badge badge-coverage\">{availableCountForDisplay}/{totalCount} metrics</span>";
                html.AppendLine($"    <h2>{EscapeHtml(spec.DisplayName)} {statusBadge} {coverageBadge}</h2>");
            }

            // Source notebook link (if we have results)
            if (result?.NotebookResults != null && result.NotebookResults.Count > 0)
            {
                // Only the first notebook is linked, even if the section ran several. A notebook
                // without a name gets no source link at all.
                var firstNotebook = result.NotebookResults.FirstOrDefault();
                if (firstNotebook != null && !string.IsNullOrEmpty(firstNotebook.Name))
                {
                    // With a tenant the short analysis link is used; otherwise a plain analysis
                    // path under the base address is built.
                    var analysisUrl = _tenantId.HasValue
                        ? GenerateAnalysisUrl(firstNotebook.NotebookId)
                        : $"{_baseUrl}/analysis/{firstNotebook.NotebookId}";

                    html.AppendLine("    <div class=\"section-source\">");
                    html.AppendLine("        <span class=\"source-label\">Based on:</span>");
                    // The notebook name is escaped, and the link opens in a new tab.
                    html.AppendLine($"        <a href=\"{analysisUrl}\" class=\"source-link\" target=\"_blank\">{EscapeHtml(firstNotebook.Name)} -></a>");
                    html.AppendLine("    </div>");
                }
            }

            // Section description and business context
            html.AppendLine($"    <p class=\"section-description\">{EscapeHtml(spec.Description)}</p>");
            // Both spec texts go through EscapeHtml, so a null description or business context
            // renders as an empty paragraph instead of failing.
            html.AppendLine($"    <p class=\"business-context\"><strong>Business Context:</strong> {EscapeHtml(spec.BusinessContext)}</p>");

            // LLM Narrative (if available)
            if (_reportType == InsightsReportType.User && result != null)
            {
                // Narratives are shown only in the user view, even if GenerateNarrativesAsync
                // stored one on the result.
                var narrative = result.GetNarrative();
                if (narrative != null)
                {
                    html.AppendLine(GenerateNarrativeHtml(narrative));
                }
            }

            // Group metrics by category
            var metricsByCategory = metrics.GroupBy(m => m.Category);

            // GroupBy keeps categories in the order they first appear in the metric list, so the
            // order of the extracted metrics decides the order of the category blocks.
            foreach (var category in metricsByCategory)
            {
                // Get list once to avoid multiple enumeration
                var categoryMetrics = category.ToList();

                // Skip empty categories (dynamic content may not exist)
                if (categoryMetrics.Count == 0)
                    continue;

                html.AppendLine("    <div class=\"metric-group\">");
                // Category keys are turned into readable headings, and a null or empty key becomes
                // General.
                html.AppendLine($"        <h3>{FormatCategoryName(category.Key)}</h3>");
                html.AppendLine("        <div class=\"metrics-list\">");

                foreach (var metric in categoryMetrics)
                {
                    // GenerateMetricHtml returns an empty string for an unavailable metric in the
                    // user view, and empty results are not appended.
                    var metricHtml = GenerateMetricHtml(metric);
                    if (!string.IsNullOrEmpty(metricHtml))
                    {
                        html.AppendLine(metricHtml);
                    }
                }

                html.AppendLine("        </div>");
                html.AppendLine("    </div>");
            }

            // Section-specific charts (embedded images)
            if (_reportType == InsightsReportType.User && result != null)
            {
                // Charts produced by GenerateChartsAsync appear only in the user view, while block
                // images below appear in both views.
                var chartsHtml = GenerateSectionChartsHtml(spec, result);
                if (!string.IsNullOrEmpty(chartsHtml))
                {
                    html.AppendLine(chartsHtml);
                }
            }

            // Section block images (visual operators like Directly-Follows Extended)
            if (result != null)
            {
                // Block images follow the charts and come before the interpretation guide.
                var blockImagesHtml = GenerateSectionBlockImagesHtml(spec, result);
                if (!string.IsNullOrEmpty(blockImagesHtml))
                {
                    html.AppendLine(blockImagesHtml);
                }
            }

            // Interpretation guide
            if (spec.InterpretationGuide != null)
            {
                // Rendered only when the spec defines a guide. Its three indicator lists are
                // output in a fixed good, warning, critical order.
                html.AppendLine(GenerateInterpretationGuide(spec.InterpretationGuide));
            }

            // Execution info (Developer report only)
            if (_reportType == InsightsReportType.Developer && result != null && result.TotalExecutionDurationMs > 0)
            {
                // Shown only in the developer view and only for a positive duration, formatted by
                // FormatDuration, so 2500 ms reads 2.5 sec.
                html.AppendLine($"    <p class=\"execution-info\">Execution time: {FormatDuration(result.TotalExecutionDurationMs)}</p>");
            }

            // Closes the section div that was opened with the anchor id above.
            html.AppendLine("</div>");
            return html.ToString();
        }

        /// <summary>
        /// Generates HTML for a single metric.
        /// </summary>
        private string GenerateMetricHtml(ExtractedMetric metric)
        {
            // Skip unavailable metrics for User Report
            if (_reportType == InsightsReportType.User && !metric.IsAvailable)
            {
                // Keeps unavailable metrics out of the user view even if a caller passes one;
                // GenerateSectionFromSpec already filters them out there.
                return string.Empty;
            }

            var html = new StringBuilder();

            // User Report: Clean version with plain metric name, just business meaning
            if (_reportType == InsightsReportType.User)
            {
                html.AppendLine("            <div class=\"metric-card available\">");
                html.AppendLine("                <div class=\"metric-header\">");
                html.AppendLine($"                    <h4>{EscapeHtml(metric.Name)}</h4>");
                html.AppendLine("                </div>");

                // Link to source block
                var sourceLink = "";
                // A link is built only when both ids are present and the notebook id is not
                // Guid.Empty. A metric lacking either shows its value without a link.
                if (metric.BlockId.HasValue && metric.NotebookId.HasValue &&
                    metric.NotebookId.Value != Guid.Empty)
                {
                    // Short block link when a tenant exists, otherwise a plain
                    // analysis/notebook/block path; the nullable ids interpolate as their Guid
                    // values.
                    var blockUrl = _tenantId.HasValue
                        ? GenerateBlockUrl(metric.NotebookId.Value, metric.BlockId.Value)
                        : $"{_baseUrl}/analysis/{metric.NotebookId}/block/{metric.BlockId}";
                    // Appended after the value inside the same div, so the arrow sits right next
                    // to the number.
                    sourceLink = $" <a href=\"{blockUrl}\" class=\"metric-source-link\" target=\"_blank\" title=\"View source\">-></a>";
                }

                // A null formatted value prints as N/A. The value text is escaped, and the link
                // markup built above is appended after it.
                html.AppendLine($"                <div class=\"metric-value\">{EscapeHtml(metric.FormattedValue ?? "N/A")}{sourceLink}</div>");
                // Note: No source notebook name - only show block link via metric-source-link
                html.AppendLine($"                <p class=\"business-meaning\">{EscapeHtml(metric.BusinessMeaning)}</p>");
                html.AppendLine("            </div>");
            }
            else
            {
                // Developer Report: Full version with availability status, reasons, and source
                var availabilityClass = metric.IsAvailable ? "available" : "unavailable";
                // Required metrics get a badge, and only in the developer view.
                var requiredBadge = metric.Required ? "<span class=\"badge badge-required\">Required</span>" : "";

                html.AppendLine($"            <div class=\"metric-card {availabilityClass}\">");
                html.AppendLine("                <div class=\"metric-header\">");
                html.AppendLine($"                    <h4>{EscapeHtml(metric.Name)} {requiredBadge}</h4>");

                // In the developer view the source link sits in the card header rather than next
                // to the value, and only available metrics get one.
                if (metric.IsAvailable)
                {
                    // Link to source block
                    if (metric.BlockId.HasValue && metric.NotebookId.HasValue &&
                        metric.NotebookId.Value != Guid.Empty)
                    {
                        var blockUrl = _tenantId.HasValue
                            ? GenerateBlockUrl(metric.NotebookId.Value, metric.BlockId.Value)
                            : $"{_baseUrl}/analysis/{metric.NotebookId}/block/{metric.BlockId}";
                        html.AppendLine($"                    <a href=\"{blockUrl}\" class=\"block-link\" target=\"_blank\">View in cyraNex</a>");
                    }
                }

                html.AppendLine("                </div>");

                // Available metrics show their formatted value. Unavailable ones show the
                // extractor's reason, or Not available when the reason is null.
                if (metric.IsAvailable)
                {
                    html.AppendLine($"                <div class=\"metric-value\">{EscapeHtml(metric.FormattedValue ?? "N/A")}</div>");
                }
                else
                {
                    html.AppendLine("                <div class=\"metric-unavailable\">");
                    html.AppendLine("                    <span class=\"unavailable-icon\">[!]</span>");
                    html.AppendLine("                    <span class=\"unavailable-text\">Needs Implementation</span>");
                    html.AppendLine($"                    <span class=\"unavailable-reason\">({EscapeHtml(metric.UnavailableReason ?? "Not available")})</span>");
                    html.AppendLine("                </div>");
                }

                html.AppendLine($"                <p class=\"business-meaning\">{EscapeHtml(metric.BusinessMeaning)}</p>");

                // When set, the calculator name is printed as the metric's source reference.
                if (!string.IsNullOrEmpty(metric.CalculatorName))
                {
                    html.AppendLine($"                <p class=\"calculator-ref\">Source: {EscapeHtml(metric.CalculatorName)}</p>");
                }

                html.AppendLine("            </div>");
            }

            return html.ToString();
        }

        /// <summary>
        /// Generates HTML for an interpretation guide.
        /// </summary>
        private string GenerateInterpretationGuide(InterpretationGuide guide)
        {
            // Builds the three indicator lists from the guide. An empty list still produces its
            // heading and an empty ul.
            var html = new StringBuilder();

            html.AppendLine("    <div class=\"interpretation-guide\">");
            html.AppendLine("        <h4>How to Interpret These Metrics</h4>");

            html.AppendLine("        <div class=\"indicators-grid\">");

            // Good indicators
            html.AppendLine("            <div class=\"indicator-group good\">");
            html.AppendLine("                <h5>Good Signs</h5>");
            html.AppendLine("                <ul>");
            foreach (var indicator in guide.GoodIndicators)
            {
                html.AppendLine($"                    <li>{EscapeHtml(indicator)}</li>");
            }
            html.AppendLine("                </ul>");
            html.AppendLine("            </div>");

            // Warning indicators
            html.AppendLine("            <div class=\"indicator-group warning\">");
            html.AppendLine("                <h5>Warning Signs</h5>");
            html.AppendLine("                <ul>");
            foreach (var indicator in guide.WarningIndicators)
            {
                html.AppendLine($"                    <li>{EscapeHtml(indicator)}</li>");
            }
            html.AppendLine("                </ul>");
            html.AppendLine("            </div>");

            // Critical indicators
            html.AppendLine("            <div class=\"indicator-group critical\">");
            html.AppendLine("                <h5>Critical Issues</h5>");
            html.AppendLine("                <ul>");
            foreach (var indicator in guide.CriticalIndicators)
            {
                html.AppendLine($"                    <li>{EscapeHtml(indicator)}</li>");
            }
            html.AppendLine("                </ul>");
            html.AppendLine("            </div>");

            html.AppendLine("        </div>");
            html.AppendLine("    </div>");

            return html.ToString();
        }

        /// <summary>
        /// Generates HTML image elements for charts in a section.
        /// Charts are embedded as base64 PNG data URLs (no JavaScript required).
        /// </summary>
        private string GenerateSectionChartsHtml(InsightsSectionSpec spec, InsightsSectionResult result)
        {
            // Returns empty when GenerateChartsAsync stored no charts for the section, or stored
            // an empty list.
            var charts = result.GetCharts();
            if (charts == null || charts.ChartImages.Count == 0)
                return string.Empty;

            var html = new StringBuilder();

            html.AppendLine("    <div class=\"charts-container\">");

            foreach (var chart in charts.ChartImages)
            {
                // One wrapper per stored image, in stored order. The title heading is omitted when
                // the title is empty, while the alt text is still taken from it, which escapes
                // null to an empty string.
                var dataUrl = chart.GetDataUrl();

                html.AppendLine("        <div class=\"chart-wrapper\" style=\"text-align: center;\">");

                if (!string.IsNullOrEmpty(chart.Title))
                {
                    html.AppendLine($"            <h4 class=\"chart-title\">{EscapeHtml(chart.Title)}</h4>");
                }

                // The inline style lets images shrink to the container width while keeping their
                // aspect ratio.
                html.AppendLine($"            <img src=\"{dataUrl}\" alt=\"{EscapeHtml(chart.Title)}\" style=\"max-width: 100%; height: auto;\" />");

                html.AppendLine("        </div>");
            }

            html.AppendLine("    </div>");

            return html.ToString();
        }

        /// <summary>
        /// Generates HTML image elements for block visualizations in a section.
        /// Unlike charts, these render actual website components like Directly-Follows Extended.
        /// </summary>
        private string GenerateSectionBlockImagesHtml(InsightsSectionSpec spec, InsightsSectionResult result)
        {
            // Reads the images stored by GenerateBlockImagesAsync. When none are stored, no
            // container is emitted.
            var blockImages = result.GetBlockImages();
            if (blockImages == null || blockImages.ChartImages.Count == 0)
                return string.Empty;

            var html = new StringBuilder();

            html.AppendLine("    <div class=\"block-images-container\">");

            foreach (var image in blockImages.ChartImages)
            {
                var dataUrl = image.GetDataUrl();

                html.AppendLine("        <div class=\"block-image-wrapper\" style=\"text-align: center; margin: 20px 0;\">");

                if (!string.IsNullOrEmpty(image.Title))
                {
                    html.AppendLine($"            <h4 class=\"block-image-title\" style=\"margin-bottom: 10px;\">{EscapeHtml(image.Title)}</h4>");
                }

                // Inline styles add spacing and a light border around each rendering; the title
                // heading appears only when a title is set.
                html.AppendLine($"            <img src=\"{dataUrl}\" alt=\"{EscapeHtml(image.Title)}\" style=\"max-width: 100%; height: auto; border: 1px solid #ddd; border-radius: 4px;\" />");

                html.AppendLine("        </div>");
            }

            html.AppendLine("    </div>");

            return html.ToString();
        }

        /// <summary>
        /// Extracts chart configurations from section results based on section type.
        /// </summary>
        public List<InsightsChartConfig> ExtractChartConfigs(InsightsSectionResult result)
        {
            // Reads the section's tables and returns new config objects without changing the
            // result. GenerateChartsAsync calls it once per section.
            var configs = new List<InsightsChartConfig>();
            // The prefix interpolates the section type enum by name, giving ids such as
            // chart-TrendAnalysis-trend for the trend chart.
            var chartIdPrefix = $"chart-{result.SectionType}";

            // Each section type yields at most one chart. Types without a case here, and the three
            // cases listed without charts, yield an empty list.
            switch (result.SectionType)
            {
                case InsightsSectionType.VariantAnalysis:
                    // Process Paths - Pie chart of top variants
                    var variantChart = ExtractVariantChart(result, chartIdPrefix);
                    if (variantChart != null)
                        configs.Add(variantChart);
                    break;

                case InsightsSectionType.AttributeAnalysis:
                    // Activity Types - Bar chart of activity frequency
                    // Note: DirectlyFollowsExtended is rendered as a visual block image instead
                    var activityChart = ExtractActivityFrequencyChart(result, chartIdPrefix);
                    if (activityChart != null)
                        configs.Add(activityChart);
                    break;

                case InsightsSectionType.TrendAnalysis:
                    // Process Trends - Line chart of cases over time
                    var trendChart = ExtractTrendChart(result, chartIdPrefix);
                    if (trendChart != null)
                        configs.Add(trendChart);
                    break;

                case InsightsSectionType.BottleneckAnalysis:
                    // Process Delays - Bar chart of wait times between activities
                    var bottleneckChart = ExtractBottleneckChart(result, chartIdPrefix);
                    if (bottleneckChart != null)
                        configs.Add(bottleneckChart);
                    break;

                case InsightsSectionType.ResourcePerformance:
                    // Resource Performance - Bar chart of resource workload
                    var resourceChart = ExtractResourceChart(result, chartIdPrefix);
                    if (resourceChart != null)
                        configs.Add(resourceChart);
                    break;

                case InsightsSectionType.CaseDuration:
                    // Case Duration - no chart
                    break;

                case InsightsSectionType.RootCauseAnalysis:
                    // Root Cause Analysis - Skip donut; MetricsGrid handles breakdown display
                    break;

                case InsightsSectionType.ConformanceChecking:
                    // Conformance Checking - Skip gauge; InterpretationGuide handles displays
                    break;
            }

            return configs;
        }

        /// <summary>
        /// Extracts variant data for a pie chart.
        /// </summary>
        private InsightsChartConfig ExtractVariantChart(InsightsSectionResult result, string chartIdPrefix)
        {
            // Look for table results with variant data
            var variantBlock = result.NotebookResults
                .SelectMany(n => n.BlockResults)
                .FirstOrDefault(b => b.TableRows != null && b.TableRows.Count > 0 &&
                    b.TableRows.Any(r => r.ContainsKey("~calc~Variant") || r.ContainsKey("Variant")));

            // The first block whose table has any row with a variant column is used, and the other
            // blocks in the section are ignored.
            if (variantBlock?.TableRows == null || variantBlock.TableRows.Count == 0)
                return null;

            var dataPoints = new List<InsightsChartDataPoint>();
            // The first eight rows are charted in table order. These are the top variants when the
            // source table is sorted by count.
            var topVariants = variantBlock.TableRows.Take(8).ToList(); // Top 8 variants

            foreach (var row in topVariants)
            {
                // Each row starts with no name and a count of 0, so a row without any recognized
                // count column is still charted with value 0.
                string variantName = null;
                double count = 0;

                // Extract variant name
                if (row.TryGetValue("~calc~Variant", out var variantVal))
                    variantName = variantVal?.ToString();
                else if (row.TryGetValue("Variant", out variantVal))
                    variantName = variantVal?.ToString();
                else
                    variantName = "Unknown";

                // Extract count
                if (row.TryGetValue("Case Count", out var countVal))
                    count = Convert.ToDouble(countVal);
                else if (row.TryGetValue("CaseCount", out countVal))
                    count = Convert.ToDouble(countVal);
                else if (row.TryGetValue("Count", out countVal))
                    count = Convert.ToDouble(countVal);

                // Truncate long variant names for readability
                if (variantName != null && variantName.Contains("|"))
                {
                    // Show first and last activity for long variants
                    var parts = variantName.Split('|');
                    // Pipe-separated variants with three or more steps are reduced to the first
                    // and last step, each cut to 12 characters. For example, "Receive
                    // Order|Check|Ship Goods Out" becomes "Receive O......Ship Good...". A
                    // two-step variant keeps its full text here.
                    if (parts.Length > 2)
                    {
                        // Each end goes through TruncateString, so a step of 12 characters or
                        // fewer is kept whole and a longer one keeps 9 characters plus three dots.
                        variantName = $"{TruncateString(parts[0], 12)}...{TruncateString(parts[parts.Length - 1], 12)}";
                    }
                }

                // A label still longer than 28 characters is cut to 25 plus three dots, so a
                // 40-character name ends up 28 characters long. The first-and-last form above is
                // at most 27 characters, so this only shortens names that were not reduced.
                if (variantName != null && variantName.Length > 28)
                {
                    variantName = variantName.Substring(0, 25) + "...";
                }

                // A null name becomes Unknown, so every charted row gets a slice.
                dataPoints.Add(new InsightsChartDataPoint
                {
                    Category = variantName ?? "Unknown",
                    Value = count
                });
            }

            if (dataPoints.Count == 0)
                return null;

            // The pie config is 350 high, taller than the 300 used by the column, line and bar
            // configs, and the legend is turned on.
            return new InsightsChartConfig
            {
                ChartId = $"{chartIdPrefix}-variants",
                ChartType = InsightsChartType.PieChart,
                Title = "Top Process Variants by Case Count",
                Data = dataPoints,
                ShowLegend = true,
                Height = 350
            };
        }

        /// <summary>
        /// Extracts activity frequency data for a bar chart.
        /// </summary>
        private InsightsChartConfig ExtractActivityFrequencyChart(InsightsSectionResult result, string chartIdPrefix)
        {
            // Look for activity name data
            var activityBlock = result.NotebookResults
                .SelectMany(n => n.BlockResults)
                .FirstOrDefault(b => b.TableRows != null && b.TableRows.Count > 0 &&
                    b.TableRows.Any(r => r.ContainsKey("ActivityName") || r.ContainsKey("Activity")));

            // Uses the first block that has an ActivityName or Activity column in any row.
            if (activityBlock?.TableRows == null || activityBlock.TableRows.Count == 0)
                return null;

            var dataPoints = new List<InsightsChartDataPoint>();
            // Takes up to ten rows in table order.
            var topActivities = activityBlock.TableRows.Take(10).ToList(); // Top 10 activities

            foreach (var row in topActivities)
            {
                string activityName = null;
                double count = 0;

                // Extract activity name
                if (row.TryGetValue("ActivityName", out var nameVal))
                    activityName = nameVal?.ToString();
                else if (row.TryGetValue("Activity", out nameVal))
                    activityName = nameVal?.ToString();

                // Extract count
                if (row.TryGetValue("Event Count", out var countVal))
                    count = Convert.ToDouble(countVal);
                else if (row.TryGetValue("EventCount", out countVal))
                    count = Convert.ToDouble(countVal);
                else if (row.TryGetValue("Case Count", out countVal))
                    count = Convert.ToDouble(countVal);
                else if (row.TryGetValue("Count", out countVal))
                    count = Convert.ToDouble(countVal);

                // Rows without a name are dropped, but rows without a count are kept with value 0.
                // Names longer than 25 characters are cut to 22 plus three dots.
                if (!string.IsNullOrEmpty(activityName))
                {
                    // Truncate long names
                    if (activityName.Length > 25)
                        activityName = activityName.Substring(0, 22) + "...";

                    dataPoints.Add(new InsightsChartDataPoint
                    {
                        Category = activityName,
                        Value = count
                    });
                }
            }

            if (dataPoints.Count == 0)
                return null;

            // Count columns are tried in the order Event Count, EventCount, Case Count, Count, and
            // the first one present supplies the value. The axis is labelled Event Count.
            return new InsightsChartConfig
            {
                ChartId = $"{chartIdPrefix}-activities",
                ChartType = InsightsChartType.ColumnChart,
                Title = "Activity Frequency",
                Data = dataPoints,
                CategoryAxisLabel = "Activity",
                ValueAxisLabel = "Event Count",
                ShowLegend = false,
                Height = 300
            };
        }

        /// <summary>
        /// Extracts trend data for a line chart.
        /// </summary>
        private InsightsChartConfig ExtractTrendChart(InsightsSectionResult result, string chartIdPrefix)
        {
            // Look for temporal data - case counts over time
            var trendBlock = result.NotebookResults
                .SelectMany(n => n.BlockResults)
                .FirstOrDefault(b => b.TableRows != null && b.TableRows.Count > 0 &&
                    b.TableRows.Any(r => r.ContainsKey("PeriodDate") || r.ContainsKey("Year")));

            // A trend needs at least two rows, so a single-row table produces no chart.
            if (trendBlock?.TableRows == null || trendBlock.TableRows.Count < 2)
                return null;

            var dataPoints = new List<InsightsChartDataPoint>();
            // Takes at most twelve rows, in the order the table supplies them.
            var timePoints = trendBlock.TableRows.Take(12).ToList(); // Last 12 periods

            foreach (var row in timePoints)
            {
                string period = null;
                double count = 0;

                // Extract period label
                if (row.TryGetValue("Year", out var yearVal) && row.TryGetValue("SubYear", out var subYearVal))
                {
                    // Year and SubYear together form the label: an integer SubYear of 4 is padded
                    // to 04 after the year and a hyphen.
                    period = $"{yearVal}-{subYearVal:D2}";
                }
                else if (row.TryGetValue("PeriodDate", out var dateVal))
                {
                    // A parsable PeriodDate is reduced to year and month in yyyy-MM form, parsed
                    // with the current culture. An unparsable value is used as its raw text.
                    if (DateTime.TryParse(dateVal?.ToString(), out var dt))
                        period = dt.ToString("yyyy-MM");
                    else
                        period = dateVal?.ToString();
                }

                // Extract count
                if (row.TryGetValue("Value", out var countVal))
                    count = Convert.ToDouble(countVal);
                else if (row.TryGetValue("Count", out countVal))
                    count = Convert.ToDouble(countVal);
                else if (row.TryGetValue("CaseCount", out countVal))
                    count = Convert.ToDouble(countVal);

                // Rows that produced no label are dropped. The count defaults to 0 when none of
                // Value, Count or CaseCount is present.
                if (!string.IsNullOrEmpty(period))
                {
                    dataPoints.Add(new InsightsChartDataPoint
                    {
                        Category = period,
                        Value = count
                    });
                }
            }

            // After unlabelled rows are dropped, at least two points must remain for a line to be
            // drawn.
            if (dataPoints.Count < 2)
                return null;

            return new InsightsChartConfig
            {
                ChartId = $"{chartIdPrefix}-trend",
                ChartType = InsightsChartType.LineChart,
                Title = "Cases Over Time",
                Data = dataPoints,
                CategoryAxisLabel = "Period",
                ValueAxisLabel = "Case Count",
                ShowLegend = false,
                Height = 300,
                PrimaryColor = "#38a169"
            };
        }

        /// <summary>
        /// Extracts bottleneck data for a bar chart showing wait times between activities.
        /// </summary>
        private InsightsChartConfig ExtractBottleneckChart(InsightsSectionResult result, string chartIdPrefix)
        {
            // Look for transition duration data
            var bottleneckBlock = result.NotebookResults
                .SelectMany(n => n.BlockResults)
                .FirstOrDefault(b => b.TableRows != null && b.TableRows.Count > 0 &&
                    b.TableRows.Any(r => r.ContainsKey("Activity1") || r.ContainsKey("Activity Pair")));

            // Uses the first block with an Activity1 or Activity Pair column. Endpoint names are
            // then read from Activity1 and Activity2, or from From and To.
            if (bottleneckBlock?.TableRows == null || bottleneckBlock.TableRows.Count == 0)
                return null;

            var dataPoints = new List<InsightsChartDataPoint>();
            // Takes up to eight transitions in table order.
            var topBottlenecks = bottleneckBlock.TableRows.Take(8).ToList();

            foreach (var row in topBottlenecks)
            {
                string fromActivity = null;
                string toActivity = null;
                double duration = 0;

                // Extract activity names
                if (row.TryGetValue("Activity1", out var from))
                    fromActivity = from?.ToString();
                else if (row.TryGetValue("From", out from))
                    fromActivity = from?.ToString();

                if (row.TryGetValue("Activity2", out var to))
                    toActivity = to?.ToString();
                else if (row.TryGetValue("To", out to))
                    toActivity = to?.ToString();

                // Extract duration (prefer mean or median)
                if (row.TryGetValue("Mean Duration", out var mean))
                    duration = Convert.ToDouble(mean);
                else if (row.TryGetValue("Median Duration", out var median))
                    duration = Convert.ToDouble(median);
                else if (row.TryGetValue("Duration", out var dur))
                    duration = Convert.ToDouble(dur);

                // A point needs both endpoint names and a positive duration, so zero or missing
                // durations are skipped. The label cuts each name to 12 characters, so "Approve
                // Request" becomes "Approve R...".
                if (!string.IsNullOrEmpty(fromActivity) && !string.IsNullOrEmpty(toActivity) && duration > 0)
                {
                    // Create transition label
                    var transition = $"{TruncateString(fromActivity, 12)} -> {TruncateString(toActivity, 12)}";

                    dataPoints.Add(new InsightsChartDataPoint
                    {
                        Category = transition,
                        Value = duration
                    });
                }
            }

            if (dataPoints.Count == 0)
                return null;

            // Durations are charted as read from the table, under an axis labelled in seconds. The
            // ten-colour palette is handed to the chart generator as given.
            return new InsightsChartConfig
            {
                ChartId = $"{chartIdPrefix}-bottlenecks",
                ChartType = InsightsChartType.BarChart,
                Title = "Transition Wait Times",
                Data = dataPoints,
                CategoryAxisLabel = "Transition",
                ValueAxisLabel = "Duration (seconds)",
                ShowLegend = false,
                Height = 300,
                // Use orange/red gradient for wait times
                ColorPalette = new List<string>
                {
                    "#D69E2E", "#DD8E22", "#E47E1C", "#EB6E16", "#F15E10",
                    "#E53E3E", "#C53030", "#9B2C2C", "#742A2A", "#5A1A1A"
                }
            };
        }

        /// <summary>
        /// Extracts resource data for a bar chart showing workload by resource.
        /// </summary>
        private InsightsChartConfig ExtractResourceChart(InsightsSectionResult result, string chartIdPrefix)
        {
            // Look for resource workload data
            var resourceBlock = result.NotebookResults
                .SelectMany(n => n.BlockResults)
                .FirstOrDefault(b => b.TableRows != null && b.TableRows.Count > 0 &&
                    b.TableRows.Any(r => r.ContainsKey("Resource")));

            // Selection requires a Resource column, so the Performer fallback below applies only
            // to rows of that block that lack Resource.
            if (resourceBlock?.TableRows == null || resourceBlock.TableRows.Count == 0)
                return null;

            var dataPoints = new List<InsightsChartDataPoint>();
            // Takes up to ten rows in table order.
            var topResources = resourceBlock.TableRows.Take(10).ToList();

            foreach (var row in topResources)
            {
                string resourceName = null;
                double count = 0;

                // Extract resource name
                if (row.TryGetValue("Resource", out var resVal))
                    resourceName = resVal?.ToString();
                else if (row.TryGetValue("Performer", out resVal))
                    resourceName = resVal?.ToString();

                // Extract count
                if (row.TryGetValue("Case Count", out var countVal))
                    count = Convert.ToDouble(countVal);
                else if (row.TryGetValue("CaseCount", out countVal))
                    count = Convert.ToDouble(countVal);
                else if (row.TryGetValue("Event Count", out countVal))
                    count = Convert.ToDouble(countVal);
                else if (row.TryGetValue("Count", out countVal))
                    count = Convert.ToDouble(countVal);

                // A row needs a name and a positive count. Names longer than 20 characters become
                // 17 characters plus three dots.
                if (!string.IsNullOrEmpty(resourceName) && count > 0)
                {
                    // Truncate long names
                    if (resourceName.Length > 20)
                        resourceName = resourceName.Substring(0, 17) + "...";

                    dataPoints.Add(new InsightsChartDataPoint
                    {
                        Category = resourceName,
                        Value = count
                    });
                }
            }

            if (dataPoints.Count == 0)
                return null;

            // Count columns are tried in the order Case Count, CaseCount, Event Count, Count. The
            // axis reads Events whichever of them supplied the value.
            return new InsightsChartConfig
            {
                ChartId = $"{chartIdPrefix}-resources",
                ChartType = InsightsChartType.ColumnChart,
                Title = "Resource Workload",
                Data = dataPoints,
                CategoryAxisLabel = "Resource",
                ValueAxisLabel = "Events",
                ShowLegend = false,
                Height = 300,
                // Use blue gradient for resources
                PrimaryColor = "#2D5A6B"
            };
        }

        /// <summary>
        /// Truncates a string to a maximum length.
        /// </summary>
        private string TruncateString(string input, int maxLength)
        {
            // Null or empty input becomes an empty string.
            if (string.IsNullOrEmpty(input)) return "";
            if (input.Length <= maxLength) return input;
            // Longer strings keep maxLength minus 3 characters plus three dots, so the result is
            // exactly maxLength long: with 12, "Receive Order" becomes "Receive O...". maxLength
            // must be at least 3, or Substring throws.
            return input.Substring(0, maxLength - 3) + "...";
        }

        /// <summary>
        /// Generates HTML for an LLM-generated section narrative.
        /// Implements the 6-section contract: Summary, WhatThisMeans, Assessment, RootCauses, Findings, Recommendations.
        /// </summary>
        private string GenerateNarrativeHtml(SectionNarrative narrative)
        {
            // Renders only the parts that are present, so a completely empty narrative still emits
            // an empty section-narrative div.
            var html = new StringBuilder();

            html.AppendLine("    <div class=\"section-narrative\">");

            // Summary (lead-in)
            if (!string.IsNullOrEmpty(narrative.Summary))
            {
                // The summary is escaped and kept as one block; unlike the subsections, it is not
                // split into paragraphs.
                html.AppendLine($@"        <div class=""narrative-summary"">
            {EscapeHtml(narrative.Summary)}
        </div>");
            }

            // What This Means subsection
            if (!string.IsNullOrEmpty(narrative.WhatThisMeans))
            {
                // Each of the three subsections gets its own heading and is split into paragraphs
                // by RenderParagraphs.
                html.AppendLine(@"        <div class=""narrative-section"">
            <h4>Understanding the Data</h4>");
                RenderParagraphs(html, narrative.WhatThisMeans);
                html.AppendLine("        </div>");
            }

            // Assessment subsection
            if (!string.IsNullOrEmpty(narrative.Assessment))
            {
                html.AppendLine(@"        <div class=""narrative-section"">
            <h4>Assessment</h4>");
                RenderParagraphs(html, narrative.Assessment);
                html.AppendLine("        </div>");
            }

            // Root Causes subsection
            if (!string.IsNullOrEmpty(narrative.RootCauses))
            {
                html.AppendLine(@"        <div class=""narrative-section"">
            <h4>Root Causes</h4>");
                RenderParagraphs(html, narrative.RootCauses);
                html.AppendLine("        </div>");
            }

            // Fallback: if no new structure, use legacy Findings
            if (string.IsNullOrEmpty(narrative.WhatThisMeans) &&
                string.IsNullOrEmpty(narrative.Assessment) &&
                string.IsNullOrEmpty(narrative.RootCauses) &&
                !string.IsNullOrEmpty(narrative.Findings))
            {
                // Findings are rendered only when none of the three subsection texts is present. A
                // narrative that has both forms shows the subsections and leaves Findings out.
                html.AppendLine("        <div class=\"narrative-findings\">");
                RenderParagraphs(html, narrative.Findings);
                html.AppendLine("        </div>");
            }

            // Recommendations
            if (narrative.Recommendations != null && narrative.Recommendations.Count > 0)
            {
                // Recommendations do not depend on the fallback: they appear whenever the list has
                // entries, each one escaped.
                html.AppendLine(@"        <div class=""narrative-recommendations"">
            <h4>Recommended Actions</h4>
            <ul>");
                foreach (var rec in narrative.Recommendations)
                {
                    html.AppendLine($"                <li>{EscapeHtml(rec)}</li>");
                }
                html.AppendLine(@"            </ul>
        </div>");
            }

            html.AppendLine("    </div>");

            return html.ToString();
        }

        /// <summary>
        /// Renders text with proper paragraph breaks.
        /// </summary>
        private void RenderParagraphs(StringBuilder html, string text)
        {
            // Split by paragraph markers and render each as a <p>
            var paragraphs = text.Split(new[] { "\n\n", "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // The text is split on blank lines, so "a\n\nb" gives two paragraphs. A single newline
            // stays inside its paragraph and displays as a space in HTML.
            foreach (var para in paragraphs)
            {
                // Pieces that are empty after trimming are skipped, so runs of three or more
                // newlines do not create empty paragraphs.
                var trimmed = para.Trim();
                if (!string.IsNullOrEmpty(trimmed))
                {
                    html.AppendLine($"            <p>{EscapeHtml(trimmed)}</p>");
                }
            }
        }

        #region HTML Structure Methods

        private string GenerateHeader()
        {
            // Opens the container div that GenerateFooter closes. The date is printed to the
            // minute and labelled UTC.
            return $@"
    <div class=""container"">
        <div class=""header"">
            <h1>AI Insight Report</h1>
            <p class=""dataset-name"">{EscapeHtml(_datasetName)}</p>
            <p class=""project-name"">Project: {EscapeHtml(_projectName)}</p>
            <p class=""generated-date"">Generated: {_generatedDate:yyyy-MM-dd HH:mm} UTC</p>
        </div>";
        }

        /// <summary>
        /// The developer view gets coverage and status counts; the user view gets the
        /// narrative-driven summary.
        /// </summary>
        private string GenerateExecutiveSummary(List<InsightsSectionResult> sections)
        {
            // Route to appropriate summary based on report type
            if (_reportType == InsightsReportType.Developer)
            {
                return GenerateDeveloperExecutiveSummary(sections);
            }

            // User report: Executive Overview replaces Executive Summary completely
            return GenerateUserExecutiveSummary(sections);
        }

        /// <summary>
        /// Uses three tiers: the executive overview when present; otherwise the executive summary
        /// narrative plus the metric grid; otherwise an intro line, the grid and rule-based key
        /// insights.
        /// </summary>
        private string GenerateUserExecutiveSummary(List<InsightsSectionResult> sections)
        {
            // If we have Executive Overview narrative, use it instead of Executive Summary
            if (_executiveOverviewNarrative != null)
            {
                return GenerateExecutiveOverviewHtml(_executiveOverviewNarrative, sections);
            }

            // Fallback: Generate basic Executive Summary from raw data (if no overview available)
            var keyMetrics = ExtractKeyMetricsForSummary(sections);

            var html = new StringBuilder();

            html.AppendLine(@"
        <div class=""section executive-summary"">
            <h2>Executive Summary</h2>");

            // Show LLM narrative if available (otherwise just show intro paragraph)
            if (_executiveSummaryNarrative != null)
            {
                html.AppendLine(GenerateExecutiveNarrativeHtml(_executiveSummaryNarrative));
            }
            else
            {
                // Default overview paragraph
                html.AppendLine(@"            <p class=""summary-intro"">Key findings from analyzing your process data.</p>");
            }

            // Key metrics grid
            html.AppendLine(@"            <div class=""metrics-grid"">");
            // Shows up to six key metrics that have a real value. Empty values and the "-"
            // placeholder from FormatMetricValue are skipped before counting, so valid metrics
            // listed after skipped ones can still fill the six slots.
            foreach (var metric in keyMetrics.Where(m => !string.IsNullOrEmpty(m.Value) && m.Value != "-").Take(6))
            {
                html.AppendLine($@"
                <div class=""metric-card"">
                    <div class=""metric-value"">{EscapeHtml(metric.Value)}</div>
                    <div class=""metric-label"">{EscapeHtml(metric.Key)}</div>
                </div>");
            }
            html.AppendLine("</div>");

            // Key insights - only show if no LLM narrative
            if (_executiveSummaryNarrative == null)
            {
                // Rule-based insights are used only when no narrative exists, and they are built
                // from the same key metrics shown in the grid.
                html.AppendLine(GenerateKeyInsights(sections, keyMetrics));
            }

            html.AppendLine("</div>");
            return html.ToString();
        }

        /// <summary>
        /// Generates the Executive Overview HTML from the LLM-generated overview.
        /// </summary>
        private string GenerateExecutiveOverviewHtml(ExecutiveOverviewNarrative overview, List<InsightsSectionResult> sections)
        {
            // Key metrics are computed from the raw section results even in this layout, so the
            // grid shows data-derived figures next to the generated text.
            var keyMetrics = ExtractKeyMetricsForSummary(sections);

            var html = new StringBuilder();

            html.AppendLine(@"
        <div class=""section executive-summary executive-overview"">
            <h2>Executive Summary</h2>");

            // Verdict Banner
            var verdictClass = overview.Verdict?.ToLowerInvariant() switch
            {
                "healthy" => "verdict-healthy",
                "needs attention" => "verdict-attention",
                "critical" => "verdict-critical",
                _ => "verdict-attention"
            };

            // The verdict is lower-cased and mapped to a banner class: healthy, needs attention
            // and critical each have their own, and anything else, including null, uses the
            // attention style. The label shows the original text, or Unknown when it is null.
            html.AppendLine($@"
            <div class=""verdict-banner {verdictClass}"">
                <span class=""verdict-label"">Process Health:</span>
                <span class=""verdict-value"">{EscapeHtml(overview.Verdict ?? "Unknown")}</span>
            </div>");

            // Overview paragraph
            if (!string.IsNullOrEmpty(overview.Overview))
            {
                // FormatParagraphs escapes the text and wraps it in p tags, so blank-line breaks
                // in the overview become separate paragraphs.
                html.AppendLine($@"
            <div class=""executive-overview-text"">
                {FormatParagraphs(overview.Overview)}
            </div>");
            }

            // Key metrics grid
            html.AppendLine(@"            <div class=""metrics-grid"">");
            foreach (var metric in keyMetrics.Where(m => !string.IsNullOrEmpty(m.Value) && m.Value != "-").Take(6))
            {
                html.AppendLine($@"
                <div class=""metric-card"">
                    <div class=""metric-value"">{EscapeHtml(metric.Value)}</div>
                    <div class=""metric-label"">{EscapeHtml(metric.Key)}</div>
                </div>");
            }
            html.AppendLine("</div>");

            // Audience-specific sections
            html.AppendLine(@"
            <div class=""audience-columns"">");

            // For Data Scientists column
            if (overview.ForDataScientists?.Count > 0)
            {
                // Each audience column appears only when its list is non-null and non-empty. The
                // wrapper div is emitted even when both lists are missing.
                html.AppendLine(@"
                <div class=""audience-column data-scientists"">
                    <h4>For Data Scientists</h4>
                    <p class=""column-subtitle"">Key areas requiring deeper analysis:</p>
                    <ul>");
                foreach (var item in overview.ForDataScientists)
                {
                    html.AppendLine($"                        <li>{EscapeHtml(item)}</li>");
                }
                html.AppendLine(@"                    </ul>
                </div>");
            }

            // For Business Leaders column
            if (overview.ForBusinessLeaders?.Count > 0)
            {
                html.AppendLine(@"
                <div class=""audience-column business-leaders"">
                    <h4>For Business Leaders</h4>
                    <p class=""column-subtitle"">Priority actions to consider:</p>
                    <ul>");
                foreach (var item in overview.ForBusinessLeaders)
                {
                    html.AppendLine($"                        <li>{EscapeHtml(item)}</li>");
                }
                html.AppendLine(@"                    </ul>
                </div>");
            }

            html.AppendLine("            </div>"); // End audience-columns

            // Strengths (What's Working Well)
            if (overview.Strengths?.Count > 0)
            {
                html.AppendLine(@"
            <div class=""strengths-section"">
                <h4>What's Working Well</h4>
                <ul class=""strengths-list"">");
                foreach (var strength in overview.Strengths)
                {
                    html.AppendLine($"                    <li>{EscapeHtml(strength)}</li>");
                }
                html.AppendLine(@"                </ul>
            </div>");
            }

            // Red Flags - Critical issues requiring immediate attention
            if (overview.RedFlags?.Count > 0)
            {
                html.AppendLine(@"
            <div class=""red-flags-section"">
                <h4>Requires Immediate Attention</h4>
                <ul class=""red-flags-list"">");
                foreach (var redFlag in overview.RedFlags)
                {
                    html.AppendLine($"                    <li>{EscapeHtml(redFlag)}</li>");
                }
                html.AppendLine(@"                </ul>
            </div>");
            }

            // Conclusion
            if (!string.IsNullOrEmpty(overview.Conclusion))
            {
                // The conclusion is formatted into paragraphs inside a blockquote, styled by the
                // professional-assessment rules.
                html.AppendLine($@"
            <div class=""professional-assessment"">
                <h4>Conclusion</h4>
                <blockquote>
                    {FormatParagraphs(overview.Conclusion)}
                </blockquote>
            </div>");
            }

            html.AppendLine("</div>"); // End executive-summary
            return html.ToString();
        }

        /// <summary>
        /// Lists the successful blocks used by the sections at the end of the report. When there
        /// are none it returns an empty string and nothing is emitted.
        /// </summary>
        private string GenerateDataSourcesSection(List<InsightsSectionResult> sections)
        {
            var dataSources = GetDataSourcesFromSections(sections);
            if (dataSources.Count == 0)
                return string.Empty;

            var html = new StringBuilder();

            html.AppendLine(@"
    <div class=""data-sources-section"">
        <h3>Data Sources</h3>
        <p>The following data sources were used to generate this report:</p>
        <ul class=""data-sources-list"">");

            foreach (var source in dataSources)
            {
                // The notebook name and block title are escaped; the href is the short link or
                // plain path chosen in GetDataSourcesFromSections.
                html.AppendLine($"            <li>{EscapeHtml(source.NotebookName)} > <a href=\"{source.BlockUrl}\" target=\"_blank\">{EscapeHtml(source.BlockTitle)} -></a></li>");
            }

            html.AppendLine(@"        </ul>
    </div>");

            return html.ToString();
        }

        private List<DataSourceReference> GetDataSourcesFromSections(List<InsightsSectionResult> sections)
        {
            var sources = new List<DataSourceReference>();
            // Blocks are de-duplicated by BlockId across all sections and notebooks, and the first
            // occurrence decides which notebook name is shown.
            var seenBlocks = new HashSet<Guid>();

            foreach (var section in sections)
            {
                // Sections with a null notebook list are skipped.
                if (section.NotebookResults == null) continue;

                foreach (var notebook in section.NotebookResults)
                {
                    foreach (var block in notebook.BlockResults)
                    {
                        // The id is marked as seen before the success check, so a block id that
                        // first appears as failed is not listed when a later successful occurrence
                        // has the same id.
                        if (seenBlocks.Contains(block.BlockId)) continue;
                        seenBlocks.Add(block.BlockId);

                        if (block.Success)
                        {
                            // The title falls back to the operator name and then to Unknown Block;
                            // a missing notebook name shows as Unknown Notebook.
                            sources.Add(new DataSourceReference
                            {
                                NotebookId = notebook.NotebookId,
                                NotebookName = notebook.Name ?? "Unknown Notebook",
                                BlockId = block.BlockId,
                                BlockTitle = block.Title ?? block.OperatorName ?? "Unknown Block",
                                BlockUrl = _tenantId.HasValue
                                    ? GenerateBlockUrl(notebook.NotebookId, block.BlockId)
                                    : $"{_baseUrl}/analysis/{notebook.NotebookId}/block/{block.BlockId}"
                            });
                        }
                    }
                }
            }

            return sources;
        }

        /// <summary>
        /// Formats text with paragraph breaks to improve readability.
        /// Preserves blank-line sequences as paragraph separators.
        /// </summary>
        private string FormatParagraphs(string text)
        {
            // Null or empty text yields an empty string, which leaves an empty wrapper in the
            // caller's markup.
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Split on double newlines (paragraph breaks)
            var paragraphs = text.Split(new[] { "\n\n", "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Without a blank-line break, the whole untrimmed text becomes one paragraph.
            // Otherwise each piece is trimmed, escaped, wrapped in p and joined with newlines, so
            // "A\n\nB" gives <p>A</p> and <p>B</p> on two lines.
            if (paragraphs.Length <= 1)
            {
                // No paragraph breaks, return as single paragraph
                return "<p>" + EscapeHtml(text) + "</p>";
            }

            // Wrap each paragraph in <p> tags
            return string.Join("\n", paragraphs.Select(p => "<p>" + EscapeHtml(p.Trim()) + "</p>"));
        }

        /// <summary>
        /// Renders the executive summary narrative used when no executive overview exists, and each
        /// of its parts is optional.
        /// </summary>
        private string GenerateExecutiveNarrativeHtml(ExecutiveSummaryNarrative narrative)
        {
            var html = new StringBuilder();

            html.AppendLine("            <div class=\"executive-narrative\">");

            if (!string.IsNullOrEmpty(narrative.Overview))
            {
                html.AppendLine($"                <div class=\"overview\">{EscapeHtml(narrative.Overview)}</div>");
            }

            if (!string.IsNullOrEmpty(narrative.OverallAssessment))
            {
                // The accepted words differ from the overview verdict: good, needs attention and
                // critical map to badge classes, compared in lower case. Other values get the
                // attention style, while the badge still shows the original text.
                var assessmentClass = narrative.OverallAssessment.ToLowerInvariant() switch
                {
                    "good" => "assessment-good",
                    "needs attention" => "assessment-attention",
                    "critical" => "assessment-critical",
                    _ => "assessment-attention"
                };
                html.AppendLine($@"                <div style=""margin: 15px 0;"">
                    <span class=""assessment-badge {assessmentClass}"">{EscapeHtml(narrative.OverallAssessment)}</span>
                </div>");
            }

            if (narrative.KeyFindings != null && narrative.KeyFindings.Count > 0)
            {
                html.AppendLine(@"                <div class=""key-findings"">
                    <h4>Key Findings</h4>
                    <ul>");
                foreach (var finding in narrative.KeyFindings)
                {
                    html.AppendLine($"                        <li>{EscapeHtml(finding)}</li>");
                }
                html.AppendLine(@"                    </ul>
                </div>");
            }

            if (narrative.TopRecommendations != null && narrative.TopRecommendations.Count > 0)
            {
                html.AppendLine(@"                <div class=""top-recommendations"">
                    <h4>Priority Actions</h4>
                    <ul>");
                foreach (var rec in narrative.TopRecommendations)
                {
                    html.AppendLine($"                        <li>{EscapeHtml(rec)}</li>");
                }
                html.AppendLine(@"                    </ul>
                </div>");
            }

            html.AppendLine("            </div>");
            return html.ToString();
        }

        /// <summary>
        /// Generates HTML for cross-section insights.
        /// </summary>
        private string GenerateCrossSectionInsightsHtml(CrossSectionSynthesis synthesis)
        {
            // Called only when the synthesis has insights, as GenerateHtmlReport checks first.
            var html = new StringBuilder();

            html.AppendLine(@"
        <div class=""section connected-insights"">
            <h2>Connected Insights</h2>");

            // Show introduction if available (better flow)
            if (!string.IsNullOrEmpty(synthesis.Introduction))
            {
                // An introduction from the synthesis replaces the fixed intro sentence.
                html.AppendLine($@"            <p class=""connected-intro"">{EscapeHtml(synthesis.Introduction)}</p>");
            }
            else
            {
                // Fallback intro
                html.AppendLine(@"            <p class=""connected-intro"">These insights connect findings across multiple analysis sections to reveal deeper patterns and root causes.</p>");
            }

            html.AppendLine(@"            <div class=""insights-list"">");

            foreach (var insight in synthesis.Insights)
            {
                // The impact text decides both the card's colour class and the badge label,
                // through two helpers that share the same prefix rules.
                var impactClass = GetImpactClass(insight.Impact);
                // Related section names become escaped tags joined by commas.
                var sectionsHtml = string.Join(", ", insight.RelatedSections.Select(s => $"<span class=\"section-tag\">{EscapeHtml(s)}</span>"));

                html.AppendLine($@"
                <div class=""connected-insight {impactClass}"">
                    <div class=""insight-header"">
                        <span class=""impact-badge {impactClass}"">{GetImpactLabel(insight.Impact)}</span>
                    </div>
                    <div class=""insight-content"">
                        <p class=""insight-text"">{EscapeHtml(insight.Insight)}</p>
                        <div class=""insight-meta"">
                            <div class=""related-sections"">
                                <strong>Related:</strong> {sectionsHtml}
                            </div>
                        </div>
                        <div class=""suggested-action"">
                            <strong>Action:</strong> {EscapeHtml(insight.SuggestedAction)}
                        </div>
                    </div>
                </div>");
            }

            html.AppendLine(@"            </div>
        </div>");

            return html.ToString();
        }

        /// <summary>
        /// Gets the CSS class for impact level.
        /// </summary>
        private string GetImpactClass(string impact)
        {
            // A null or empty impact counts as medium.
            if (string.IsNullOrEmpty(impact))
                return "impact-medium";

            var lower = impact.ToLowerInvariant();
            // Matching is by lower-cased prefix: "High - urgent" and "highly likely" map to
            // impact-high, "Low" maps to impact-low, and anything else, such as "critical", maps
            // to impact-medium.
            if (lower.StartsWith("high")) return "impact-high";
            if (lower.StartsWith("low")) return "impact-low";
            return "impact-medium";
        }

        /// <summary>
        /// Gets the display label for impact level.
        /// </summary>
        private string GetImpactLabel(string impact)
        {
            // Uses the same rules as GetImpactClass, so the label agrees with the colour class;
            // "HIGH" gives High Impact.
            if (string.IsNullOrEmpty(impact))
                return "Medium Impact";

            var lower = impact.ToLowerInvariant();
            if (lower.StartsWith("high")) return "High Impact";
            if (lower.StartsWith("low")) return "Low Impact";
            return "Medium Impact";
        }

        /// <summary>
        /// The developer summary shows up to six key metrics, without filtering placeholder values,
        /// followed by metric coverage from the PreExtractAllMetrics totals and counts of results
        /// by status. With 45 of 60 metrics available it shows 60, 45 (75.0%) and 15 unavailable.
        /// </summary>
        private string GenerateDeveloperExecutiveSummary(List<InsightsSectionResult> sections)
        {
            // This method uses cached extracted metrics to avoid double extraction.
            // The cached metrics were already extracted in PreExtractAllMetrics() during
            // GenerateNarrativesAsync() or GenerateHtmlReport().
            var coveragePercent = _totalMetrics > 0 ? (_totalAvailableMetrics * 100.0 / _totalMetrics) : 0;
            var unavailableCount = _totalMetrics - _totalAvailableMetrics;

            // Status counts cover the results passed in, not the specs, so a spec with no result
            // is not counted in any of the four boxes.
            var completedSections = sections.Count(s => s.Status == InsightsSectionStatus.Complete);
            var partialSections = sections.Count(s => s.Status == InsightsSectionStatus.Partial);
            var errorSections = sections.Count(s => s.Status == InsightsSectionStatus.Error);
            var missingSections = sections.Count(s => s.Status == InsightsSectionStatus.MissingTemplate);

            var keyMetrics = ExtractKeyMetricsForSummary(sections);

            var html = new StringBuilder();
            html.AppendLine(@"
        <div class=""section executive-summary"">
            <h2>Executive Summary</h2>
            <div class=""metrics-grid"">");

            // Process-level metrics
            foreach (var metric in keyMetrics.Take(6))
            {
                html.AppendLine($@"
                <div class=""metric-card"">
                    <div class=""metric-value"">{EscapeHtml(metric.Value)}</div>
                    <div class=""metric-label"">{EscapeHtml(metric.Key)}</div>
                </div>");
            }
            html.AppendLine("</div>");

            // Add coverage summary
            html.AppendLine($@"
            <h3>Report Coverage</h3>
            <div class=""coverage-summary"">
                <div class=""coverage-item"">
                    <span class=""coverage-value"">{_totalMetrics}</span>
                    <span class=""coverage-label"">Total Metrics Defined</span>
                </div>
                <div class=""coverage-item available"">
                    <span class=""coverage-value"">{_totalAvailableMetrics}</span>
                    <span class=""coverage-label"">Available ({coveragePercent:F1}%)</span>
                </div>
                <div class=""coverage-item needs-work"">
                    <span class=""coverage-value"">{unavailableCount}</span>
                    <span class=""coverage-label"">Unavailable</span>
                </div>
            </div>");

            // Add section status summary
            html.AppendLine(@"
            <h3>Analysis Status</h3>
            <div class=""status-summary"">");

            html.AppendLine($@"
                <div class=""status-item status-complete"">
                    <span class=""status-count"">{completedSections}</span>
                    <span class=""status-label"">Complete</span>
                </div>
                <div class=""status-item status-partial"">
                    <span class=""status-count"">{partialSections}</span>
                    <span class=""status-label"">Partial</span>
                </div>
                <div class=""status-item status-error"">
                    <span class=""status-count"">{errorSections}</span>
                    <span class=""status-label"">Error</span>
                </div>
                <div class=""status-item status-missing"">
                    <span class=""status-count"">{missingSections}</span>
                    <span class=""status-label"">Missing</span>
                </div>");

            html.AppendLine(@"
            </div>
        </div>");

            return html.ToString();
        }

        /// <summary>
        /// Turns key metrics into fixed English sentences. A metric that is missing, empty or equal
        /// to "-" produces no sentence, and no block is emitted when no sentence results.
        /// </summary>
        private string GenerateKeyInsights(List<InsightsSectionResult> sections, List<KeyValuePair<string, string>> keyMetrics)
        {
            // Keys from ExtractKeyMetricsForSummary are each added at most once, so building a
            // case-insensitive dictionary from them meets no duplicate keys.
            var insights = new List<string>();

            // Parse key metrics values
            var metricsDict = keyMetrics.ToDictionary(m => m.Key, m => m.Value, StringComparer.OrdinalIgnoreCase);

            // Generate insights based on available metrics
            if (metricsDict.TryGetValue("Total Cases", out var totalCasesStr) && !string.IsNullOrEmpty(totalCasesStr) && totalCasesStr != "-")
            {
                // The date range is added only when both a start and an end can be found and
                // parsed in the overview section's key metrics.
                var dateRange = GetDateRangeFromSections(sections);
                if (!string.IsNullOrEmpty(dateRange))
                {
                    insights.Add($"Your process completed {totalCasesStr} cases during {dateRange}.");
                }
                else
                {
                    insights.Add($"This analysis covers {totalCasesStr} completed cases.");
                }
            }

            if (metricsDict.TryGetValue("Avg Case Duration", out var avgDurStr) && !string.IsNullOrEmpty(avgDurStr) && avgDurStr != "-")
            {
                insights.Add($"On average, each case takes {avgDurStr} to complete.");
            }

            if (metricsDict.TryGetValue("Process Variants", out var variantsStr) && !string.IsNullOrEmpty(variantsStr) && variantsStr != "-")
            {
                insights.Add($"There are {variantsStr} different paths through your process.");
            }

            // A rate of exactly "0.0%" is suppressed, as is the same value for long cases below,
            // so zero percentages produce no sentence.
            if (metricsDict.TryGetValue("Rework Rate", out var reworkStr) && !string.IsNullOrEmpty(reworkStr) && reworkStr != "-" && reworkStr != "0.0%")
            {
                insights.Add($"{reworkStr} of cases experience rework or repeated activities.");
            }

            if (metricsDict.TryGetValue("Long Cases", out var longCasesStr) && !string.IsNullOrEmpty(longCasesStr) && longCasesStr != "-" && longCasesStr != "0.0%")
            {
                insights.Add($"{longCasesStr} of cases take significantly longer than average.");
            }

            var html = new StringBuilder();
            if (insights.Count > 0)
            {
                html.AppendLine(@"
            <div class=""key-insights"">
                <h3>Key Insights</h3>
                <ul>");
                foreach (var insight in insights)
                {
                    html.AppendLine($"                    <li>{EscapeHtml(insight)}</li>");
                }
                html.AppendLine(@"
                </ul>
            </div>");
            }

            return html.ToString();
        }

        /// <summary>
        /// Extracts date range from a section result using ProcessOverview metrics.
        /// </summary>
        private string GetDateRangeFromSections(List<InsightsSectionResult> sections)
        {
            // Try to find Process Overview section which contains Time Range metric
            // Match by SectionType, not just DisplayName
            var processOverview = sections.FirstOrDefault(s =>
                s.SectionType == InsightsSectionType.ProcessOverview ||
                s.SectionType == InsightsSectionType.EventLogQuality);

            // Uses the first result of either overview type; when there is none, there is no date
            // range.
            if (processOverview == null)
                return string.Empty;

            // Check KeyMetrics dictionary for date-related entries
            var hasStart = processOverview.KeyMetrics.TryGetValue("Start", out var startVal) ||
                          processOverview.KeyMetrics.TryGetValue("Data Start", out startVal) ||
                          processOverview.KeyMetrics.TryGetValue("First", out startVal);

            // For each bound the keys are tried in order, such as Start, then Data Start, then
            // First. The first key present wins even if its value is null, in which case the range
            // is given up.
            var hasEnd = processOverview.KeyMetrics.TryGetValue("End", out var endVal) ||
                        processOverview.KeyMetrics.TryGetValue("Data End", out endVal) ||
                        processOverview.KeyMetrics.TryGetValue("Last", out endVal);

            // Both bounds must exist and be non-null before parsing is attempted.
            if (hasStart && hasEnd && startVal != null && endVal != null)
            {
                if (DateTime.TryParse(startVal.ToString(), out var start) &&
                    DateTime.TryParse(endVal.ToString(), out var end))
                {
                    // Both values must parse as dates under the current culture. The range prints
                    // the abbreviated month and four-digit year of each end.
                    return $"{start:MMM yyyy} to {end:MMM yyyy}";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists the same specs as the sections GenerateHtmlReport emits, in the same SectionNumber
        /// order and with the same user-view filter, so each entry points to an existing anchor.
        /// </summary>
        private string GenerateTableOfContents(List<InsightsSectionResult> sections)
        {
            // Use the same filtered specs as GenerateHtmlReport for User Reports
            var availableSpecs = _reportType == InsightsReportType.User
                ? GetSpecsWithAvailableMetrics()
                : _specs;

            var html = new StringBuilder();

            html.AppendLine(@"
        <div class=""section toc"">
            <h2>Table of Contents</h2>
            <ul class=""toc-list"">");

            // Sort by section number to ensure consistent 01, 02, 03... ordering
            foreach (var spec in availableSpecs.OrderBy(s => s.SectionNumber))
            {
                // The result is used only for the developer status icon, and a spec without a
                // result shows [-].
                var result = FindMatchingSectionResult(spec, sections);

                if (_reportType == InsightsReportType.User)
                {
                    // User Report: Clean TOC without status icons and coverage badges
                    html.AppendLine($@"
                <li>
                    <a href=""#section-{spec.SectionNumber}"">{EscapeHtml(spec.DisplayName)}</a>
                </li>");
                }
                else
                {
                    // Developer Report: Keep status and coverage indicators
                    var statusIcon = result != null ? GetStatusIcon(result.Status) : "[-]";

                    // Calculate section coverage (use cached metrics)
                    var metrics = GetMetricsForSection(spec, result);
                    // Counts come from the cached metrics and produce entries such as (3/5
                    // metrics).
                    var sectionAvailable = metrics.Count(m => m.IsAvailable);
                    var sectionTotal = metrics.Count;

                    html.AppendLine($@"
                <li>
                    <a href=""#section-{spec.SectionNumber}"">{statusIcon} {EscapeHtml(spec.DisplayName)}</a>
                    <span class=""toc-coverage"">({sectionAvailable}/{sectionTotal} metrics)</span>
                </li>");
                }
            }

            html.AppendLine(@"
            </ul>
        </div>");

            return html.ToString();
        }

        /// <summary>
        /// Developer-only appendix that lists, from SpecificationLoader, the calculators and
        /// extraction logic the specifications still need.
        /// </summary>
        private string GenerateGapAnalysisSummary()
        {
            var missingCalcs = SpecificationLoader.GetMissingCalculators();
            var needingExtraction = SpecificationLoader.GetMetricsNeedingExtraction();

            var html = new StringBuilder();

            html.AppendLine(@"
        <div class=""section gap-analysis"">
            <h2>Implementation Gap Analysis</h2>
            <p class=""section-description"">Summary of calculators and extraction logic needed to complete this report.</p>");

            if (missingCalcs.Count > 0)
            {
                html.AppendLine(@"
            <h3>New Calculators Needed</h3>
            <table class=""data-table"">
                <thead>
                    <tr>
                        <th>Calculator</th>
                        <th>Metrics</th>
                        <th>Required</th>
                        <th>Sections</th>
                    </tr>
                </thead>
                <tbody>");

                // At most fifteen calculators are listed: with 18 missing, 15 rows appear followed
                // by a line saying 3 more.
                foreach (var calc in missingCalcs.Take(15))
                {
                    // Shows up to three distinct section names per calculator and appends an
                    // ellipsis when there are more.
                    var sections = string.Join(", ", calc.Metrics.Select(m => m.SectionName).Distinct().Take(3));
                    if (calc.Metrics.Select(m => m.SectionName).Distinct().Count() > 3)
                        sections += "...";

                    html.AppendLine($@"
                    <tr>
                        <td>{EscapeHtml(calc.CalculatorName)}</td>
                        <td>{calc.Metrics.Count}</td>
                        <td>{calc.RequiredMetricCount}</td>
                        <td>{EscapeHtml(sections)}</td>
                    </tr>");
                }

                html.AppendLine(@"
                </tbody>
            </table>");

                if (missingCalcs.Count > 15)
                {
                    html.AppendLine($@"<p class=""more-items"">... and {missingCalcs.Count - 15} more calculators</p>");
                }
            }

            if (needingExtraction.Count > 0)
            {
                html.AppendLine($@"
            <h3>Metrics Needing Extraction Logic ({needingExtraction.Count} total)</h3>
            <p>These metrics have available calculator data but need extraction logic to be implemented.</p>
            <table class=""data-table"">
                <thead>
                    <tr>
                        <th>Metric</th>
                        <th>Section</th>
                        <th>Calculator</th>
                        <th>Required</th>
                    </tr>
                </thead>
                <tbody>");

                // Up to ten metrics are listed, followed by a count of the rest; required ones are
                // marked [REQ].
                foreach (var gap in needingExtraction.Take(10))
                {
                    var requiredStr = gap.IsRequired ? "[REQ]" : "";

                    html.AppendLine($@"
                    <tr>
                        <td>{EscapeHtml(gap.MetricName)}</td>
                        <td>{EscapeHtml(gap.SectionName)}</td>
                        <td>{EscapeHtml(gap.CalculatorName)}</td>
                        <td>{requiredStr}</td>
                    </tr>");
                }

                html.AppendLine(@"
                </tbody>
            </table>");

                if (needingExtraction.Count > 10)
                {
                    html.AppendLine($@"<p class=""more-items"">... and {needingExtraction.Count - 10} more metrics</p>");
                }
            }

            html.AppendLine("</div>");

            return html.ToString();
        }

        private string GenerateFooter()
        {
            // The user footer shows only the report date to the minute; the developer footer adds
            // seconds and a coverage line. Both close the container div opened in GenerateHeader.
            if (_reportType == InsightsReportType.User)
            {
                // User Report: No internal metadata, no tool attribution
                return $@"
        <div class=""footer"">
            <p>Generated by valdetor Process Insights</p>
            <p>Report Date: {_generatedDate:yyyy-MM-dd HH:mm} UTC</p>
        </div>
    </div>";
            }
            else
            {
                // Developer Report: Full metadata for debugging
                var coveragePercent = _totalMetrics > 0 ? (_totalAvailableMetrics * 100.0 / _totalMetrics) : 0;
                // The coverage line repeats the executive summary figures, for example 45/60
                // metrics available (75.0%).
                return $@"
        <div class=""footer"">
            <p>Generated by valdetor Process Insights</p>
            <p>Report Date: {_generatedDate:yyyy-MM-dd HH:mm:ss} UTC</p>
            <p>Coverage: {_totalAvailableMetrics}/{_totalMetrics} metrics available ({coveragePercent:F1}%)</p>
        </div>
    </div>";
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Collects up to seven labelled values from specific section types: overview totals,
        /// variant count, rework rate and long-case share. A missing section or metric just leaves
        /// its entry out, so the list can be empty.
        /// </summary>
        private List<KeyValuePair<string, string>> ExtractKeyMetricsForSummary(List<InsightsSectionResult> sections)
        {
            var metrics = new List<KeyValuePair<string, string>>();

            // Try to get metrics from ProcessOverview
            var basicStats = sections.FirstOrDefault(s =>
                s.SectionType == InsightsSectionType.ProcessOverview ||
                s.SectionType == InsightsSectionType.EventLogQuality);

            // Process Overview or Event Log Quality, whichever result comes first, supplies the
            // basic totals.
            if (basicStats != null)
            {
                // Try to get primary keys from KeyMetrics

                // Total Cases
                if (TryGetMetric(basicStats, "Total Case Count", out var totalCases))
                {
                    // Each label is looked up through TryGetMetric, which also accepts keys that
                    // merely contain the text, so "Total Case Count" also matches a longer key
                    // that contains it.
                    metrics.Add(new KeyValuePair<string, string>("Total Cases", FormatMetricValue(totalCases)));
                }

                // Total Events
                if (TryGetMetric(basicStats, "Total Activity Count", out var totalEvents))
                {
                    metrics.Add(new KeyValuePair<string, string>("Total Events", FormatMetricValue(totalEvents)));
                }

                // Activities
                if (TryGetMetric(basicStats, "Activities", out var activities))
                {
                    metrics.Add(new KeyValuePair<string, string>("Activities", FormatMetricValue(activities)));
                }

                // Average Case Duration
                if (TryGetMetric(basicStats, "Average Case Time", out var avgCaseTime))
                {
                    // Average case time is read as seconds and shortened, so 90061 gives 1d 1h.
                    var formattedDuration = FormatDurationSeconds(avgCaseTime);
                    metrics.Add(new KeyValuePair<string, string>("Avg Case Duration", formattedDuration));
                }
            }

            // Get Variants from Process Paths
            var variants = sections.FirstOrDefault(s =>
                s.SectionType == InsightsSectionType.VariantAnalysis);
            if (variants != null)
            {
                // Look for variant count in KeyMetrics
                foreach (var kvp in variants.KeyMetrics)
                {
                    // Prefers a key containing "Variant" (case-sensitive) and "count" (any case).
                    // The first such key in enumeration order wins.
                    if (kvp.Key.Contains("Variant") && kvp.Key.Contains("count", StringComparison.OrdinalIgnoreCase))
                    {
                        metrics.Add(new KeyValuePair<string, string>("Process Variants", FormatMetricValue(kvp.Value)));
                        break;
                    }
                }

                // Fallback: if no specific variant count found, look for any variant-related metric
                if (!metrics.Any(m => m.Key == "Process Variants"))
                {
                    // The fallback takes any key containing "Variant". When none exists,
                    // FirstOrDefault returns a default pair with a null value, which the next
                    // check rejects.
                    var variantMetric = variants.KeyMetrics.FirstOrDefault(m => m.Key.Contains("Variant"));
                    if (variantMetric.Value != null)
                    {
                        metrics.Add(new KeyValuePair<string, string>("Process Variants", FormatMetricValue(variantMetric.Value)));
                    }
                }
            }

            // Get Rework
            var rework = sections.FirstOrDefault(s =>
                s.SectionType == InsightsSectionType.ReworkAndLoops);
            if (rework != null)
            {
                // Rework sections typically have percent as a direct metric
                if (TryGetMetric(rework, "Percent", out var reworkPercent))
                {
                    // The rework value is read as a fraction and shown as a percentage, so 0.125
                    // becomes 12.5%. A value that does not parse as a double adds nothing. The
                    // long-case figure below uses the same conversion.
                    if (double.TryParse(reworkPercent?.ToString(), out var pct))
                        metrics.Add(new KeyValuePair<string, string>("Rework Rate", $"{pct * 100:F1}%"));
                }
            }

            // Get Duration info from Root Cause Analysis section
            var causeAnalysis = sections.FirstOrDefault(s =>
                s.SectionType == InsightsSectionType.RootCauseAnalysis);
            if (causeAnalysis != null)
            {
                // Long cases percentage
                if (TryGetMetric(causeAnalysis, "Percent", out var longPercent))
                {
                    if (double.TryParse(longPercent?.ToString(), out var pct))
                        metrics.Add(new KeyValuePair<string, string>("Long Cases", $"{pct * 100:F1}%"));
                }
            }

            return metrics;
        }

        /// <summary>
        /// Tries to get a metric value from KeyMetrics by exact or partial key match.
        /// </summary>
        private bool TryGetMetric(InsightsSectionResult section, string key, out object value)
        {
            // The out value is reset to null so that a failed lookup reports null.
            value = null;

            // First try KeyMetrics dictionary
            if (section.KeyMetrics.TryGetValue(key, out value) && value != null)
                return true;

            // Then try a case-insensitive or partial key match
            var metric = section.KeyMetrics
                .FirstOrDefault(m => m.Key.Equals(key, StringComparison.OrdinalIgnoreCase) ||
                                     m.Key.Contains(key, StringComparison.OrdinalIgnoreCase));
            // The fallback accepts a key equal to the search text ignoring case, or any key
            // containing it, taking the first in enumeration order; "Percent" can match "Rework
            // Percent". A null value under the exact key also falls through to this search.
            if (metric.Value != null)
            {
                value = metric.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Formats a duration in seconds to a human-readable time string.
        /// </summary>
        private string FormatDurationSeconds(object seconds)
        {
            // Null input gives N/A, and a value that does not parse as a number is returned as its
            // text.
            if (seconds == null)
                return "N/A";

            if (!double.TryParse(seconds.ToString(), out var totalSeconds))
                return seconds.ToString() ?? "N/A";

            // Whole days, remaining hours and remaining minutes are derived by truncation. For
            // 90061 seconds: days 1, hours 3661/3600 = 1, minutes 61/60 = 1.
            var days = (int)(totalSeconds / 86400);
            var hours = (int)((totalSeconds % 86400) / 3600);
            var minutes = (int)((totalSeconds % 3600) / 60);

            // At most the two largest non-zero units are shown: 90061 gives 1d 1h, 172800 gives 2
            // days, 5400 gives 1h 30m, 7200 gives 2 hours, 150 gives 2 min and 45 gives 45 sec.
            if (days > 0)
                return hours > 0 ? $"{days}d {hours}h" : $"{days} days";

            if (hours > 0)
                return minutes > 0 ? $"{hours}h {minutes}m" : $"{hours} hours";

            if (minutes > 0)
                return $"{minutes} min";

            return $"{totalSeconds:F0} sec";
        }

        /// <summary>
        /// A null or empty category is headed General.
        /// </summary>
        private string FormatCategoryName(string category)
        {
            if (string.IsNullOrEmpty(category))
                return "General";

            // Convert snake_case, kebab-case and camelCase to Title Case
            var result = new StringBuilder();
            // Underscores and hyphens become spaces first, so "wait_time" and "wait-time" both
            // give "Wait Time".
            var normalized = category.Replace('_', ' ').Replace('-', ' ');
            var capitalizeNext = true;

            foreach (var c in normalized)
            {
                if (char.IsWhiteSpace(c))
                {
                    result.Append(c);
                    capitalizeNext = true;
                }
                else if (char.IsUpper(c) && result.Length > 0 && !capitalizeNext)
                {
                    // An uppercase letter inside a word starts a new word, so "waitTime" gives
                    // "Wait Time".
                    result.Append(' ');
                    result.Append(c);
                    capitalizeNext = false;
                }
                else if (capitalizeNext)
                {
                    // The first character at the start or after a space is upper-cased, and
                    // following non-uppercase characters are lower-cased, so "order count" gives
                    // "Order Count".
                    result.Append(char.ToUpper(c));
                    capitalizeNext = false;
                }
                else
                {
                    result.Append(char.ToLower(c));
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Formats raw metric objects for the summary grids. Null yields "-", which the user-view
        /// grids treat as no value.
        /// </summary>
        private string FormatMetricValue(object value)
        {
            if (value == null)
                return "-";

            // Integers get group separators (12345 shows as 12,345 under an English culture).
            // Doubles are scaled: 1234567.0 gives 1.2M, 2500.0 gives 2.5K and 12.5 gives 12.50.
            // Decimals keep two places with separators; TimeSpans, and strings that parse as one,
            // go through FormatTimeSpan; anything else uses ToString.
            return value switch
            {
                int i => i.ToString("N0"),
                long l => l.ToString("N0"),
                double d when d >= 1_000_000 => $"{d / 1_000_000:F1}M",
                double d when d >= 1000 => $"{d / 1000:F1}K",
                double d => d.ToString("F2"),
                decimal dec => dec.ToString("N2"),
                TimeSpan ts => FormatTimeSpan(ts),
                string s when TimeSpan.TryParse(s, out var ts) => FormatTimeSpan(ts),
                _ => value.ToString() ?? "-"
            };
        }

        /// <summary>
        /// Picks the largest unit of at least one and prints one decimal: 90 minutes gives 1.5
        /// hours, 36 hours gives 1.5 days and 45 seconds gives 45.0 sec.
        /// </summary>
        private string FormatTimeSpan(TimeSpan ts)
        {
            if (ts.TotalDays >= 1)
                return $"{ts.TotalDays:F1} days";
            if (ts.TotalHours >= 1)
                return $"{ts.TotalHours:F1} hours";
            if (ts.TotalMinutes >= 1)
                return $"{ts.TotalMinutes:F1} min";
            return $"{ts.TotalSeconds:F1} sec";
        }

        /// <summary>
        /// Converts execution milliseconds, so 2500 gives 2.5 sec and 90000 gives 1.5 min.
        /// </summary>
        private string FormatDuration(long milliseconds)
        {
            var ts = TimeSpan.FromMilliseconds(milliseconds);
            return FormatTimeSpan(ts);
        }

        /// <summary>
        /// Developer-view badge per status; any status not listed produces no badge.
        /// </summary>
        private string GetStatusBadge(InsightsSectionStatus status)
        {
            return status switch
            {
                InsightsSectionStatus.Complete => "<span class=\"badge badge-success\">Complete</span>",
                InsightsSectionStatus.Partial => "<span class=\"badge badge-warning\">Partial</span>",
                InsightsSectionStatus.MissingTemplate => "<span class=\"badge badge-info\">Missing Template</span>",
                InsightsSectionStatus.Error => "<span class=\"badge badge-error\">Error</span>",
                _ => ""
            };
        }

        /// <summary>
        /// Plain-text status markers for developer table-of-contents entries; a missing template
        /// shows [-], the same marker used for a spec without a result.
        /// </summary>
        private string GetStatusIcon(InsightsSectionStatus status)
        {
            return status switch
            {
                InsightsSectionStatus.Complete => "[OK]",
                InsightsSectionStatus.Partial => "[!]",
                InsightsSectionStatus.MissingTemplate => "[-]",
                InsightsSectionStatus.Error => "[X]",
                _ => ""
            };
        }

        /// <summary>
        /// Text from specs, data and narratives passes through here. Null and empty map to empty,
        /// and WebUtility.HtmlEncode turns characters such as &lt; and &amp; into entities so they
        /// display as text.
        /// </summary>
        private static string EscapeHtml(string input)
        {
            if (string.IsNullOrEmpty(input))
                return "";
            return System.Net.WebUtility.HtmlEncode(input);
        }

        /// <summary>
        /// Returns the complete inline style element, including print media rules and page-break
        /// avoidance that take effect when the HTML is printed to PDF. Its only external reference
        /// is the font import at the top.
        /// </summary>
        private static string GetEmbeddedStyles()
        {
            return @"
    <style>
        @import url('https://fonts.googleapis.com/css2?family=Inter:wght@300;400;500;600;700&display=swap');

        * {
            margin: 0;
            padding: 0;
            box-sizing: border-box;
        }

        @page {
            size: letter portrait;
            margin: 0.5in;
        }

        body {
            font-family: 'Inter', 'Segoe UI', -apple-system, BlinkMacSystemFont, sans-serif;
            line-height: 1.6;
            color: #1a202c;
            background: linear-gradient(135deg, #4a90a4 0%, #2d5a6b 100%);
            min-height: 100vh;
            padding: 20px 0;
        }

        .container {
            margin: 0 auto;
            padding: 20px;
        }

        .header {
            background-color: #2d5a6b; /* Solid fallback for email clients */
            background: linear-gradient(135deg, #4a90a4 0%, #2d5a6b 100%);
            color: white;
            padding: 40px;
            border-radius: 16px;
            margin-bottom: 30px;
            text-align: center;
            box-shadow: 0 10px 30px rgba(0,0,0,0.2);
        }

        .header h1 {
            font-size: 2.5em;
            margin-bottom: 10px;
            font-weight: 700;
        }

        .header .dataset-name {
            font-size: 1.4em;
            margin-bottom: 5px;
            opacity: 0.95;
        }

        .header .project-name,
        .header .generated-date {
            font-size: 1em;
            opacity: 0.85;
        }

        .section {
            background: white;
            border-radius: 12px;
            padding: 30px;
            margin-bottom: 25px;
            box-shadow: 0 4px 15px rgba(0,0,0,0.1);
        }

        .section h2 {
            color: #2d5a6b;
            border-bottom: 3px solid #4a90a4;
            padding-bottom: 12px;
            margin-bottom: 20px;
            font-size: 1.6em;
            font-weight: 600;
            display: flex;
            align-items: center;
            flex-wrap: wrap;
            gap: 10px;
        }

        .section h3 {
            color: #2d3748;
            font-size: 1.2em;
            margin: 25px 0 15px;
            font-weight: 600;
            border-bottom: 2px solid #e2e8f0;
            padding-bottom: 8px;
        }

        .section h4 {
            color: #4a5568;
            font-size: 1em;
            margin: 0 0 8px;
            font-weight: 600;
        }

        .section-description {
            color: #666;
            font-size: 0.95em;
            margin-bottom: 10px;
            font-style: italic;
        }

        .business-context {
            color: #4a5568;
            font-size: 0.9em;
            margin-bottom: 20px;
            padding: 15px;
            background: #f7fafc;
            border-left: 4px solid #4a90a4;
            border-radius: 0 8px 8px 0;
        }

        .executive-summary {
            background: linear-gradient(135deg, #e8f4f8, #f8fafb);
        }

        .metrics-grid {
            display: grid;
            grid-template-columns: repeat(4, 1fr);
            gap: 20px;
            margin-bottom: 20px;
        }

        .metric-card {
            background: white;
            padding: 15px;
            border-radius: 10px;
            border-left: 4px solid #4a90a4;
            box-shadow: 0 2px 8px rgba(0,0,0,0.08);
            transition: transform 0.2s ease;
        }

        .metric-card:hover {
            transform: translateY(-2px);
        }

        .metric-card.unavailable {
            border-left-color: #a0aec0;
            background: #f7fafc;
        }

        .metric-card.available {
            border-left-color: #38a169;
        }

        .metric-header {
            display: flex;
            justify-content: space-between;
            align-items: flex-start;
            margin-bottom: 10px;
            flex-wrap: wrap;
            gap: 8px;
        }

        .metric-value {
            font-size: 1.4em;
            font-weight: 700;
            color: #2d5a6b;
            margin-bottom: 8px;
        }

        .metric-label {
            color: #666;
            font-size: 0.85em;
            text-transform: uppercase;
            letter-spacing: 0.5px;
        }

        .metric-unavailable {
            padding: 12px;
            background: #edf2f7;
            border-radius: 6px;
            margin-bottom: 10px;
        }

        .unavailable-icon {
            color: #718096;
            font-weight: bold;
            margin-right: 8px;
        }

        .unavailable-text {
            color: #4a5568;
            font-weight: 600;
        }

        .unavailable-reason {
            display: block;
            color: #718096;
            font-size: 0.85em;
            margin-top: 4px;
        }

        .business-meaning {
            color: #718096;
            font-size: 0.85em;
            margin-top: 10px;
            line-height: 1.5;
        }

        .calculator-ref {
            color: #a0aec0;
            font-size: 0.75em;
            margin-top: 8px;
            font-family: monospace;
        }

        .block-link {
            color: #4a90a4;
            text-decoration: none;
            font-size: 0.8em;
            font-weight: 500;
            padding: 4px 8px;
            background: #e8f4f8;
            border-radius: 4px;
            transition: background 0.2s;
        }

        .block-link:hover {
            background: #d1e9f0;
            text-decoration: underline;
        }

        .metric-group {
            margin-bottom: 30px;
        }

        .metrics-list {
            display: grid;
            grid-template-columns: repeat(auto-fit, minmax(280px, 1fr));
            gap: 15px;
        }

        .coverage-summary {
            display: flex;
            gap: 20px;
            flex-wrap: wrap;
            margin: 15px 0;
        }

        .coverage-item {
            padding: 15px 25px;
            background: #f7fafc;
            border-radius: 8px;
            text-align: center;
        }

        .coverage-item.available { border-left: 4px solid #38a169; }
        .coverage-item.needs-work { border-left: 4px solid #d69e2e; }
        .coverage-item.needs-new { border-left: 4px solid #e53e3e; }

        .coverage-value {
            display: block;
            font-size: 1.8em;
            font-weight: 700;
            color: #2d5a6b;
        }

        .coverage-label {
            color: #666;
            font-size: 0.85em;
        }

        .status-summary {
            display: flex;
            gap: 20px;
            flex-wrap: wrap;
            margin-top: 15px;
        }

        .status-item {
            display: flex;
            align-items: center;
            gap: 8px;
            padding: 10px 20px;
            border-radius: 8px;
            background: #f7fafc;
        }

        .status-count {
            font-size: 1.4em;
            font-weight: 700;
        }

        .status-label {
            color: #666;
            font-size: 0.9em;
        }

        .status-complete .status-count { color: #38a169; }
        .status-partial .status-count { color: #d69e2e; }
        .status-error .status-count { color: #e53e3e; }
        .status-missing .status-count { color: #718096; }

        .toc {
            background: #f8fafb;
        }

        .toc-list {
            list-style: none;
            columns: 2;
            column-gap: 40px;
        }

        .toc-list li {
            padding: 8px 0;
            border-bottom: 1px solid #e2e8f0;
            display: flex;
            justify-content: space-between;
            align-items: center;
        }

        .toc-list a {
            color: #2d5a6b;
            text-decoration: none;
            font-weight: 500;
        }

        .toc-list a:hover {
            color: #4a90a4;
        }

        .toc-coverage {
            color: #718096;
            font-size: 0.85em;
        }

        .interpretation-guide {
            background: #f7fafc;
            border-radius: 8px;
            padding: 20px;
            margin-top: 25px;
        }

        .indicators-grid {
            display: grid;
            grid-template-columns: repeat(3, 1fr);
            gap: 20px;
            margin-top: 15px;
        }

        .indicator-group {
            padding: 15px;
            border-radius: 8px;
        }

        .indicator-group.good {
            background: #f0fff4;
            border-left: 4px solid #38a169;
        }

        .indicator-group.warning {
            background: #fffbeb;
            border-left: 4px solid #d69e2e;
        }

        .indicator-group.critical {
            background: #fff5f5;
            border-left: 4px solid #e53e3e;
        }

        .indicator-group h5 {
            margin-bottom: 10px;
            font-size: 0.9em;
            text-transform: uppercase;
            letter-spacing: 0.5px;
        }

        .indicator-group.good h5 { color: #276749; }
        .indicator-group.warning h5 { color: #975a16; }
        .indicator-group.critical h5 { color: #c53030; }

        .indicator-group ul {
            list-style: none;
            font-size: 0.9em;
            color: #4a5568;
        }

        .indicator-group li {
            padding: 4px 0;
            padding-left: 15px;
            position: relative;
        }

        .indicator-group li:before {
            content: '-';
            position: absolute;
            left: 0;
        }

        .gap-analysis {
            background: #fffbeb;
        }

        /* Page break control for PDF generation */
        .interpretation-guide,
        .indicators-grid,
        .indicator-group,
        .metric-card,
        .narrative-section,
        .executive-summary,
        .cross-section-insights,
        .data-sources-section {
            page-break-inside: avoid;
            break-inside: avoid;
        }

        .section {
            page-break-inside: avoid;
            break-inside: avoid;
        }

        /* Keep headers with their content */
        h2, h3, h4, h5 {
            page-break-after: avoid;
            break-after: avoid;
        }

        .data-table {
            width: 100%;
            border-collapse: collapse;
            margin: 15px 0;
            background: white;
            border-radius: 8px;
            overflow: hidden;
            box-shadow: 0 2px 8px rgba(0,0,0,0.06);
        }

        .data-table th {
            background: #2d5a6b;
            color: white;
            padding: 14px 16px;
            text-align: left;
            font-weight: 600;
            font-size: 0.9em;
            text-transform: uppercase;
            letter-spacing: 0.5px;
        }

        .data-table td {
            padding: 12px 16px;
            border-bottom: 1px solid #e2e8f0;
            font-size: 0.95em;
        }

        .data-table tbody tr:nth-child(even) {
            background: #f7fafc;
        }

        .data-table tbody tr:hover {
            background: #edf2f7;
        }

        .more-items {
            color: #718096;
            font-style: italic;
            margin-top: 10px;
        }

        .badge {
            display: inline-block;
            padding: 4px 12px;
            border-radius: 20px;
            font-size: 0.75em;
            font-weight: 600;
        }

        .badge-success { background: #c6f6d5; color: #276749; }
        .badge-warning { background: #fefcbf; color: #975a16; }
        .badge-error { background: #fed7d7; color: #c53030; }
        .badge-info { background: #bee3f8; color: #2c5282; }
        .badge-coverage { background: #e2e8f0; color: #4a5568; }
        .badge-required { background: #fed7d7; color: #c53030; font-size: 0.7em; }

        .execution-info {
            font-size: 0.85em;
            color: #718096;
            margin-top: 15px;
            text-align: right;
        }

        .footer {
            background: #2d3748;
            color: white;
            padding: 25px;
            text-align: center;
            border-radius: 12px;
            margin-top: 30px;
        }

        .footer p {
            margin: 5px 0;
            opacity: 0.9;
        }

        .summary-intro {
            color: #718096;
            font-size: 1.1em;
            margin-bottom: 20px;
        }

        .key-insights {
            margin-top: 25px;
            padding: 20px;
            background: #f8fafb;
            border-radius: 8px;
        }

        .key-insights h3 {
            color: #2d5a6b;
            margin-bottom: 15px;
            font-size: 1.2em;
        }

        .key-insights ul {
            list-style: none;
            margin: 0;
            padding: 0;
        }

        .key-insights li {
            padding: 10px 0;
            padding-left: 25px;
            position: relative;
            color: #4a5568;
            font-size: 1.05em;
            line-height: 1.5;
            border-bottom: 1px solid #e2e8f0;
        }

        .key-insights li:last-child {
            border-bottom: none;
        }

        .key-insights li:before {
            content: '->';
            position: absolute;
            left: 0;
            color: #4a90a4;
            font-weight: bold;
        }

        /* LLM Narrative Styles */
        .section-narrative {
            background: linear-gradient(135deg, #f8fafb, #f0f7fa);
            border-left: 4px solid #4a90a4;
            padding: 25px;
            margin: 20px 0;
            border-radius: 0 12px 12px 0;
        }

        .narrative-summary {
            font-size: 1.15em;
            font-weight: 500;
            color: #2d5a6b;
            margin-bottom: 20px;
            line-height: 1.5;
        }

        .narrative-findings {
            color: #4a5568;
            line-height: 1.7;
        }

        .narrative-findings p {
            margin-bottom: 15px;
        }

        .narrative-findings p:last-child {
            margin-bottom: 0;
        }

        .narrative-section {
            margin-bottom: 25px;
        }

        .narrative-section h4 {
            color: #2d5a6b;
            font-size: 1.05em;
            margin-bottom: 12px;
            font-weight: 600;
            border-bottom: 1px solid #e2e8f0;
            padding-bottom: 8px;
        }

        .narrative-section p {
            color: #4a5568;
            line-height: 1.7;
            margin-bottom: 12px;
        }

        .narrative-section p:last-child {
            margin-bottom: 0;
        }

        .narrative-recommendations {
            margin-top: 20px;
            padding-top: 20px;
            border-top: 2px solid #e2e8f0;
        }

        .narrative-recommendations h4 {
            color: #2d5a6b;
            font-size: 1em;
            margin-bottom: 12px;
            font-weight: 600;
        }

        .narrative-recommendations ul {
            list-style: none;
            margin: 0;
            padding: 0;
        }

        .narrative-recommendations li {
            padding: 10px 0 10px 25px;
            position: relative;
            color: #4a5568;
            border-bottom: 1px solid #e2e8f0;
        }

        .narrative-recommendations li:last-child {
            border-bottom: none;
        }

        .narrative-recommendations li:before {
            content: '->';
            position: absolute;
            left: 0;
            color: #38a169;
            font-weight: bold;
        }

        /* Executive Summary Narrative */
        .executive-narrative {
            background: linear-gradient(135deg, #e8f4f8, #f0f7fa);
            border-radius: 12px;
            padding: 25px;
            margin: 20px 0;
        }

        .executive-narrative .overview {
            font-size: 1.1em;
            color: #2d5a6b;
            line-height: 1.6;
            margin-bottom: 20px;
        }

        .executive-narrative .key-findings,
        .executive-narrative .top-recommendations {
            margin-bottom: 20px;
        }

        .executive-narrative h4 {
            color: #2d5a6b;
            font-size: 1em;
            margin-bottom: 10px;
        }

        .executive-narrative ul {
            list-style: none;
            margin: 0;
            padding: 0;
        }

        .executive-narrative li {
            padding: 8px 0 8px 20px;
            position: relative;
            color: #4a5568;
        }

        .executive-narrative li:before {
            content: '-';
            position: absolute;
            left: 0;
            color: #4a90a4;
        }

        .assessment-badge {
            display: inline-block;
            padding: 8px 20px;
            border-radius: 20px;
            font-weight: 600;
            font-size: 0.9em;
        }

        .assessment-good {
            background: #c6f6d5;
            color: #276749;
        }

        .assessment-attention {
            background: #fefcbf;
            color: #975a16;
        }

        .assessment-critical {
            background: #fed7d7;
            color: #c53030;
        }

        /* Connected Insights Section */
        .connected-insights {
            background: linear-gradient(135deg, #f0f7fa, #e8f4f8);
        }

        .connected-intro {
            color: #4a5568;
            font-size: 1.05em;
            margin-bottom: 25px;
            line-height: 1.6;
        }

        .insights-list {
            display: flex;
            flex-direction: column;
            gap: 20px;
        }

        .connected-insight {
            background: white;
            border-radius: 12px;
            padding: 20px;
            box-shadow: 0 4px 12px rgba(0,0,0,0.08);
            border-left: 5px solid #4a90a4;
        }

        .connected-insight.impact-high {
            border-left-color: #e53e3e;
        }

        .connected-insight.impact-medium {
            border-left-color: #d69e2e;
        }

        .connected-insight.impact-low {
            border-left-color: #38a169;
        }

        .insight-header {
            display: flex;
            justify-content: space-between;
            align-items: center;
            margin-bottom: 15px;
        }

        .impact-badge {
            display: inline-block;
            padding: 6px 14px;
            border-radius: 20px;
            font-size: 0.8em;
            font-weight: 600;
        }

        .impact-badge.impact-high {
            background: #fed7d7;
            color: #c53030;
        }

        .impact-badge.impact-medium {
            background: #fefcbf;
            color: #975a16;
        }

        .impact-badge.impact-low {
            background: #c6f6d5;
            color: #276749;
        }

        .insight-text {
            font-size: 1.1em;
            color: #2d3748;
            line-height: 1.6;
            margin-bottom: 15px;
        }

        .insight-meta {
            display: flex;
            gap: 20px;
            margin-bottom: 15px;
            flex-wrap: wrap;
        }

        .related-sections {
            color: #718096;
            font-size: 0.9em;
        }

        .section-tag {
            display: inline-block;
            background: #e2e8f0;
            color: #4a5568;
            padding: 3px 10px;
            border-radius: 15px;
            font-size: 0.85em;
            margin-left: 5px;
        }

        .suggested-action {
            background: #f7fafc;
            padding: 12px 15px;
            border-radius: 8px;
            color: #4a5568;
            font-size: 0.95em;
            line-height: 1.5;
        }

        .suggested-action strong {
            color: #2d5a6b;
        }

        /* Chart Styles */
        .charts-container {
            margin: 25px 0;
            padding: 20px;
            background: #f8fafb;
            border-radius: 12px;
        }

        .chart-wrapper {
            background: white;
            border-radius: 10px;
            padding: 20px;
            margin-bottom: 15px;
            box-shadow: 0 2px 8px rgba(0,0,0,0.06);
            position: relative;
        }

        .chart-wrapper:last-child {
            margin-bottom: 0;
        }

        .chart-wrapper canvas {
            width: 100% !important;
            max-width: 100%;
        }

        /* Executive Overview Styles */
        .executive-overview {
            background: linear-gradient(135deg, #e8f4f8, #f0f7fa);
        }

        .verdict-banner {
            display: flex;
            align-items: center;
            justify-content: center;
            gap: 15px;
            padding: 20px 30px;
            border-radius: 12px;
            margin-bottom: 25px;
            font-size: 1.2em;
        }

        .verdict-banner.verdict-healthy {
            background: linear-gradient(135deg, #c6f6d5, #9ae6b4);
            color: #22543d;
        }

        .verdict-banner.verdict-attention {
            background: linear-gradient(135deg, #fefcbf, #faf089);
            color: #744210;
        }

        .verdict-banner.verdict-critical {
            background: linear-gradient(135deg, #fed7d7, #feb2b2);
            color: #742a2a;
        }

        .verdict-label {
            font-weight: 500;
        }

        .verdict-value {
            font-weight: 700;
            text-transform: uppercase;
            letter-spacing: 1px;
        }

        .executive-overview-text {
            margin-bottom: 25px;
            line-height: 1.7;
        }

        .executive-overview-text p {
            color: #2d3748;
            margin-bottom: 15px;
        }

        .executive-overview-text p:last-child {
            margin-bottom: 0;
        }

        .audience-columns {
            display: grid;
            grid-template-columns: 1fr 1fr;
            gap: 25px;
            margin: 30px 0;
        }

        .audience-column {
            background: white;
            border-radius: 12px;
            padding: 25px;
            box-shadow: 0 4px 12px rgba(0,0,0,0.08);
        }

        .audience-column.data-scientists {
            border-left: 5px solid #4a90a4;
        }

        .audience-column.business-leaders {
            border-left: 5px solid #38a169;
        }

        .audience-column h4 {
            color: #2d5a6b;
            font-size: 1.1em;
            margin-bottom: 8px;
        }

        .audience-column .column-subtitle {
            color: #718096;
            font-size: 0.9em;
            margin-bottom: 15px;
        }

        .audience-column ul {
            list-style: none;
            margin: 0;
            padding: 0;
        }

        .audience-column li {
            padding: 10px 0 10px 20px;
            position: relative;
            color: #4a5568;
            border-bottom: 1px solid #e2e8f0;
            line-height: 1.5;
        }

        .audience-column li:last-child {
            border-bottom: none;
        }

        .audience-column li:before {
            content: '->';
            position: absolute;
            left: 0;
            color: #4a90a4;
            font-weight: bold;
        }

        .audience-column.business-leaders li:before {
            color: #38a169;
        }

        .strengths-section {
            background: #f0fff4;
            border-left: 5px solid #38a169;
            border-radius: 0 12px 12px 0;
            padding: 20px 25px;
            margin: 25px 0;
        }

        .strengths-section h4 {
            color: #276749;
            margin-bottom: 15px;
        }

        .strengths-list {
            list-style: none;
            margin: 0;
            padding: 0;
        }

        .strengths-list li {
            padding: 8px 0 8px 20px;
            position: relative;
            color: #2f855a;
        }

        .strengths-list li:before {
            content: '+';
            position: absolute;
            left: 0;
            color: #38a169;
            font-weight: bold;
        }

        .red-flags-section {
            background: #fff5f5;
            border-left: 5px solid #e53e3e;
            border-radius: 0 12px 12px 0;
            padding: 20px 25px;
            margin: 25px 0;
        }

        .red-flags-section h4 {
            color: #c53030;
            margin-bottom: 15px;
        }

        .red-flags-list {
            list-style: none;
            margin: 0;
            padding: 0;
        }

        .red-flags-list li {
            padding: 8px 0 8px 20px;
            position: relative;
            color: #c53030;
            font-weight: 500;
        }

        .red-flags-list li:before {
            content: '!';
            position: absolute;
            left: 0;
            color: #e53e3e;
            font-weight: bold;
        }

        .professional-assessment {
            margin-top: 30px;
            padding-top: 25px;
            border-top: 2px solid #e2e8f0;
        }

        .professional-assessment h4 {
            color: #2d5a6b;
            margin-bottom: 15px;
        }

        .professional-assessment blockquote {
            background: white;
            border-left: 4px solid #4a90a4;
            padding: 20px 25px;
            margin: 0;
            border-radius: 0 12px 12px 0;
            font-style: italic;
            color: #4a5568;
            line-height: 1.7;
        }

        .professional-assessment blockquote p {
            margin-bottom: 12px;
        }

        .professional-assessment blockquote p:last-child {
            margin-bottom: 0;
        }

        /* Source Link Styles */
        .section-source {
            font-size: 0.85em;
            color: #718096;
            margin: -10px 0 20px 0;
            padding: 10px 15px;
            background: #f7fafc;
            border-radius: 6px;
            display: flex;
            align-items: center;
            gap: 8px;
        }

        .section-source .source-label {
            color: #a0aec0;
        }

        .section-source .source-link {
            color: #4a90a4;
            text-decoration: none;
            font-weight: 500;
        }

        .section-source .source-link:hover {
            text-decoration: underline;
        }

        .metric-source-link {
            font-size: 0.75em;
            color: #a0aec0;
            text-decoration: none;
            margin-left: 6px;
            font-weight: 500;
        }

        .metric-source-link:hover {
            color: #4a90a4;
        }

        .narrative-sources {
            margin-top: 25px;
            padding-top: 20px;
            border-top: 1px solid #e2e8f0;
        }

        .narrative-sources h5 {
            color: #718096;
            font-size: 0.9em;
            margin-bottom: 12px;
            font-weight: 600;
            text-transform: uppercase;
            letter-spacing: 0.5px;
        }

        .narrative-sources ul {
            list-style: none;
            margin: 0;
            padding: 0;
            display: grid;
            grid-template-columns: repeat(auto-fill, minmax(280px, 1fr));
            gap: 8px;
        }

        .narrative-sources li {
            font-size: 0.85em;
            color: #4a5568;
            padding: 6px 0;
        }

        .narrative-sources li a {
            color: #4a90a4;
            text-decoration: none;
        }

        .narrative-sources li a:hover {
            text-decoration: underline;
        }

        /* Data Sources section at bottom of report */
        .data-sources-section {
            margin-top: 40px;
            padding: 30px;
            background: #f8fafc;
            border-radius: 8px;
            border: 1px solid #e2e8f0;
        }

        .data-sources-section h3 {
            color: #2d3748;
            font-size: 1.3em;
            margin-bottom: 10px;
            font-weight: 600;
        }

        .data-sources-section p {
            color: #718096;
            font-size: 0.9em;
            margin-bottom: 20px;
        }

        .data-sources-list {
            list-style: none;
            margin: 0;
            padding: 0;
            display: grid;
            grid-template-columns: repeat(auto-fill, minmax(300px, 1fr));
            gap: 10px;
        }

        .data-sources-list li {
            font-size: 0.9em;
            color: #4a5568;
            padding: 8px 12px;
            background: #fff;
            border-radius: 4px;
            border: 1px solid #e2e8f0;
        }

        .data-sources-list li a {
            color: #4a90a4;
            text-decoration: none;
        }

        .data-sources-list li a:hover {
            text-decoration: underline;
        }

        @media (max-width: 768px) {
            .audience-columns {
                grid-template-columns: 1fr;
            }
        }

        @media (max-width: 768px) {
            .container { padding: 10px; }
            .header h1 { font-size: 1.8em; }
            .metrics-grid { grid-template-columns: repeat(3, 1fr); }
            .metrics-list { grid-template-columns: 1fr; }
            .toc-list { columns: 1; }
            .status-summary { flex-direction: column; }
            .indicators-grid { grid-template-columns: repeat(3, 1fr); }
        }

        @media print {
            body { background: white; padding: 0; }
            .container { padding: 0; }
            .section { box-shadow: none; border: 1px solid #e2e8f0; }
            .header {
                background-color: #2d5a6b;
                background: #2d5a6b !important;
                -webkit-print-color-adjust: exact;
                print-color-adjust: exact;
            }
            .block-link { display: none; }
            .metrics-grid { grid-template-columns: repeat(4, 1fr) !important; }
            .metrics-list { grid-template-columns: repeat(2, 1fr) !important; }
            .indicators-grid { grid-template-columns: repeat(4, 1fr) !important; }

            /* Prevent page breaks inside key elements */
            .interpretation-guide,
            .indicators-grid,
            .indicator-group,
            .metric-card,
            .narrative-section,
            .executive-summary,
            .cross-section-insights,
            .data-sources-section {
                page-break-inside: avoid !important;
                break-inside: avoid !important;
            }

            /* Prevent page breaks inside entire sections when possible */
            .section {
                page-break-inside: avoid !important;
                break-inside: avoid !important;
            }

            /* Allow page breaks before major sections */
            .section {
                page-break-before: auto;
            }

            /* Keep headers with their content */
            h2, h3, h4, h5 {
                page-break-after: avoid !important;
                break-after: avoid !important;
            }

            /* Keep metric cards together in their grid */
            .metrics-grid,
            .metrics-list {
                page-break-inside: avoid !important;
                break-inside: avoid !important;
            }
        }
    </style>";
        }

        #endregion

        /// <summary>
        /// Generates a PDF from the HTML report using Playwright.
        /// </summary>
        /// <param name="htmlContent">The HTML report content to convert</param>
        /// <returns>PDF file content as byte array</returns>
        public static async Task<byte[]> GeneratePdfAsync(string htmlContent)
        {
            // Both handles start as null so the finally block can release whatever was created
            // before a failure.
            IPlaywright playwright = null;
            IBrowser browser = null;
            try
            {
                Log.Information("[InsightsHtmlReportGenerator] Initializing Playwright for PDF generation...");

                // A new Playwright driver is created for each call, so nothing is shared between
                // PDF generations.
                playwright = await Microsoft.Playwright.Playwright.CreateAsync();

                // Try to launch browser, install if missing
                try
                {
                    // Launch options come from PlaywrightLaunch.HeadlessOptions, and the same
                    // options are used for the retry below.
                    browser = await playwright.Chromium.LaunchAsync(PlaywrightLaunch.HeadlessOptions());
                }
                catch (PlaywrightException ex) when (
                    ex.Message.Contains("Executable doesn't exist") ||
                    ex.Message.Contains("browserType.launch"))
                {
                    // When the exception message indicates a missing browser executable, Chromium
                    // is installed in-process through the Playwright command-line entry point, and
                    // the launch is retried once. Other launch errors propagate unchanged.
                    Log.Warning("[InsightsHtmlReportGenerator] Chromium not found, attempting to install...");

                    // Install Chromium browser programmatically
                    var exitCode = Microsoft.Playwright.Program.Main(new[] { "install", "chromium" });
                    // A non-zero installer exit code becomes an InvalidOperationException that
                    // carries the original launch error message. An exception from the retried
                    // launch also propagates.
                    if (exitCode != 0)
                    {
                        Log.Error("[InsightsHtmlReportGenerator] Failed to install Chromium, exit code: {ExitCode}", exitCode);
                        throw new InvalidOperationException($"Failed to install Chromium browser. Exit code: {exitCode}. Original error: {ex.Message}");
                    }

                    Log.Information("[InsightsHtmlReportGenerator] Chromium installed successfully, retrying launch...");

                    // Retry launching after installation
                    browser = await playwright.Chromium.LaunchAsync(PlaywrightLaunch.HeadlessOptions());
                }

                // A single page renders the whole report.
                var page = await browser.NewPageAsync();
                // The 1200 by 1600 viewport sets the width the styles lay out against before
                // printing.
                await page.SetViewportSizeAsync(1200, 1600);

                // NetworkIdle waits until network activity settles, which gives the font import
                // time to load; data URL images need no network.
                await page.SetContentAsync(htmlContent, new PageSetContentOptions
                {
                    WaitUntil = WaitUntilState.NetworkIdle
                });

                // Prints A4 at 66 percent scale with half-centimetre margins on every side.
                // Backgrounds are enabled so the gradients and coloured boxes from the styles
                // appear, and the print media rules in the embedded styles apply.
                var pdfBytes = await page.PdfAsync(new PagePdfOptions
                {
                    Format = "A4",
                    Scale = 0.66f,
                    PrintBackground = true,
                    Margin = new Margin
                    {
                        Top = "0.5cm",
                        Bottom = "0.5cm",
                        Left = "0.5cm",
                        Right = "0.5cm"
                    }
                });

                Log.Information("[InsightsHtmlReportGenerator] PDF generated successfully, size: {Size} bytes", pdfBytes.Length);

                // The PDF bytes are returned to the caller and nothing is written to disk.
                return pdfBytes;
            }
            finally
            {
                // The browser is closed and the driver disposed whether the PDF succeeded or
                // failed, including after a failed install or retry.
                if (browser != null)
                {
                    await browser.CloseAsync();
                }
                playwright?.Dispose();
            }
        }
    }
}
