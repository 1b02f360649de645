using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using valdetor.BlockViews.Visualization.Export;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.FilterAndCalculator.Calculator.Discovery;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace valdetor.Studio.Website.Services
{
    /// <summary>
    /// Fast block renderer that bypasses Playwright browser automation.
    /// Uses cached BlockOutput data and server-side SVG rendering.
    ///
    /// Supported calculators:
    /// - CalculatorProcessDiscovery
    ///
    /// For unsupported calculators, returns null and caller should fall back to Playwright rendering.
    /// </summary>
    public class FastBlockRendererService : IFastBlockRendererService
    {
        private readonly SvgImageRendererService _svgRenderer;
        private readonly ValdetorDbService _database;
        /// <summary>
        /// Both the short name and the fully qualified type name are listed; matching ignores case.
        /// </summary>
        private static readonly HashSet<string> SupportedCalculators = new(StringComparer.OrdinalIgnoreCase)
        {
            "CalculatorProcessDiscovery",
            "valdetor.Engine.FilterAndCalculator.Calculator.Discovery.CalculatorProcessDiscovery"
        };

        public FastBlockRendererService(SvgImageRendererService svgRenderer, ValdetorDbService database)
        {
            _svgRenderer = svgRenderer;
            _database = database;
        }

        /// <summary>
        /// Check if this service can render the specified block type
        /// </summary>
        public bool SupportsFastRendering(string? calculatorTypeName)
        {
            // Null or empty names are never supported, so these blocks go straight to the fallback
            // path.
            if (string.IsNullOrEmpty(calculatorTypeName))
                return false;

            // Check exact match
            if (SupportedCalculators.Contains(calculatorTypeName))
                return true;

            // Check if it's a partial match (e.g., for fully qualified names)
            return SupportedCalculators.Any(s => calculatorTypeName.EndsWith(s, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Render a block using cached BlockOutput data and server-side SVG rendering.
        /// </summary>
        public async Task<BlockRenderResult?> RenderBlockFastAsync(
            Guid tenantId,
            Guid projectId,
            Guid blockId,
            int width = 800,
            int height = 600,
            float scale = 2.0f,
            CancellationToken cancellationToken = default)
        {
            try
            {
                Log.Debug("[FastBlockRenderer] Attempting fast render for block {BlockId}", blockId);

                // 1. Load the block with output data
                var block = await Task.Run(() =>
                {
                    // The synchronous Find runs on a worker thread; the token only stops a task
                    // that has not yet started and does not end a query already running.
                    return _database.Database.Blocks.Find(blockId);
                }, cancellationToken);

                if (block == null)
                {
                    Log.Warning("[FastBlockRenderer] Block {BlockId} not found", blockId);
                    return null;
                }

                // 2. Check if this block type is supported
                if (!SupportsFastRendering(block.BlockOperatorName))
                {
                    Log.Debug("[FastBlockRenderer] Calculator type {Type} does not support fast rendering", block.BlockOperatorName);
                    return null;
                }

                // 3. Check if block has cached output
                if (string.IsNullOrEmpty(block.BlockOutput))
                {
                    Log.Warning("[FastBlockRenderer] Block {BlockId} has no output data", blockId);
                    return null;
                }

                // 4. Deserialize the output based on block type
                var outputData = DeserializeOutput(block.BlockOperatorName, block.BlockOutput);
                if (outputData == null)
                {
                    Log.Warning("[FastBlockRenderer] Failed to deserialize output for block {BlockId}", blockId);
                    return null;
                }

                // 5. Create visualization and render to SVG
                return RenderFromOutputData(block.BlockOperatorName, outputData, width, height, scale);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[FastBlockRenderer] Failed to render block {BlockId}", blockId);
                return null;
            }
        }

        /// <summary>
        /// Render a visualization from deserialized output data
        /// </summary>
        public BlockRenderResult? RenderFromOutputData(
            string calculatorTypeName,
            object outputData,
            int width = 800,
            int height = 600,
            float scale = 2.0f)
        {
            if (!SupportsFastRendering(calculatorTypeName) || outputData == null)
                return null;

            try
            {
                // Create the appropriate visualization
                ISvgExportable? visualization = null;

                // Only DiscoveryOutput can produce a visualization; any other object falls through
                // and null is returned.
                if (outputData is DiscoveryOutput discoveryOutput)
                {
                    visualization = VisualizationFactory.CreateFromDiscoveryOutput(discoveryOutput);
                }

                if (visualization == null)
                {
                    Log.Debug("[FastBlockRenderer] Could not create visualization from output data");
                    return null;
                }

                // Get natural dimensions
                var (naturalWidth, naturalHeight) = visualization.GetNaturalDimensions();

                // Use provided dimensions or fall back to natural dimensions
                var renderWidth = width > 0 ? width : naturalWidth;
                // Zero or negative sizes fall back to the visualization's own natural size, each
                // dimension on its own.
                var renderHeight = height > 0 ? height : naturalHeight;

                // Render to SVG
                var svgString = visualization.RenderToSvgString(renderWidth, renderHeight);

                // Convert SVG to PNG
                var pngBytes = _svgRenderer.RenderSvgToPng(svgString, renderWidth, renderHeight, scale, "#FFFFFF");

                // The reported size is the scaled PNG size, truncated. Example: 800x600 at scale
                // 2.0 gives 1600x1200.
                var finalWidth = (int)(renderWidth * scale);
                var finalHeight = (int)(renderHeight * scale);

                Log.Information("[FastBlockRenderer] Fast-rendered visualization: {Width}x{Height}, {Size} bytes",
                    finalWidth, finalHeight, pngBytes.Length);

                // BlockId is not set here and keeps its default empty Guid.
                return new BlockRenderResult
                {
                    ImageBase64 = Convert.ToBase64String(pngBytes),
                    Width = finalWidth,
                    Height = finalHeight,
                    ContentType = "image/png",
                    SizeBytes = pngBytes.Length,
                    ValidationWarning = null
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[FastBlockRenderer] Failed to render from output data");
                return null;
            }
        }

        /// <summary>
        /// Deserialize output JSON based on calculator type
        /// </summary>
        private object? DeserializeOutput(string calculatorTypeName, string outputJson)
        {
            if (string.IsNullOrEmpty(calculatorTypeName) || string.IsNullOrEmpty(outputJson))
                return null;

            try
            {
                // Match calculator type by name containment
                if (calculatorTypeName.Contains("CalculatorProcessDiscovery", StringComparison.OrdinalIgnoreCase))
                {
                    // Case-insensitive property names let stored JSON load into DiscoveryOutput
                    // whether its keys are camelCase or PascalCase.
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };
                    return JsonSerializer.Deserialize<DiscoveryOutput>(outputJson, options);
                }

                return null;
            }
            catch (Exception ex)
            {
                // A deserialize failure is logged as a warning and returned as null, which the
                // caller then logs again.
                Log.Warning(ex, "[FastBlockRenderer] Failed to deserialize output for {Type}", calculatorTypeName);
                return null;
            }
        }
    }
}
