using System;

namespace valdetor.BlockViews.Visualization.Export
{
    /// <summary>
    /// Central export service for all visualization components.
    /// Works server-side - no downloads, just returns data.
    /// </summary>
    public class VisualizationExporter
    {
        private readonly SvgImageRendererService _svgRenderer;

        public VisualizationExporter()
        {
            // Without injection, each exporter gets its own renderer. The renderer holds no state
            // between calls.
            _svgRenderer = new SvgImageRendererService();
        }

        /// <summary>
        /// Constructor with DI for SvgImageRendererService if needed in the future.
        /// </summary>
        public VisualizationExporter(SvgImageRendererService svgRenderer)
        {
            // No null check. The SVG format never touches the renderer, but PNG and JPEG do.
            _svgRenderer = svgRenderer;
        }

        /// <summary>
        /// Exports the visualization with the specified options.
        /// </summary>
        public ExportResult Export(ISvgExportable exportable, ExportOptions options = null)
        {
            // Null options mean the default options. Any Format other than Svg or Jpeg falls to
            // the PNG branch.
            options ??= new ExportOptions();

            try
            {
                var (naturalWidth, naturalHeight) = exportable.GetNaturalDimensions();
                // Each dimension is overridden on its own and replaces the natural size outright;
                // the aspect ratio is not preserved. The SVG is generated at the chosen size.
                var width = options.Width ?? naturalWidth;
                var height = options.Height ?? naturalHeight;

                // Generate SVG
                var svgContent = exportable.RenderToSvgString(width, height);

                switch (options.Format)
                {
                    case ImageFormat.Svg:
                        return ExportResult.SuccessfulSvg(svgContent, (int)width, (int)height);

                    case ImageFormat.Jpeg:
                    {
                        var imageData = _svgRenderer.RenderSvgToJpeg(svgContent, width, height, options.Scale, options.JpegQuality, options.BackgroundColor);
                        // The same truncating cast as the renderer keeps the reported size equal
                        // to the bitmap. Example: width 300.5 at scale 1.5 gives 450.
                        var (scaledWidth, scaledHeight, dpi) = ((int)(width * options.Scale), (int)(height * options.Scale), (int)(96 * options.Scale));
                        return ExportResult.Successful(imageData, "image/jpeg", scaledWidth, scaledHeight, dpi);
                    }

                    case ImageFormat.Png:
                    default:
                    {
                        var imageData = _svgRenderer.RenderSvgToPng(svgContent, width, height, options.Scale, options.BackgroundColor);
                        var (scaledWidth, scaledHeight, dpi) = ((int)(width * options.Scale), (int)(height * options.Scale), (int)(96 * options.Scale));
                        return ExportResult.Successful(imageData, "image/png", scaledWidth, scaledHeight, dpi);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including SVG parse errors and bad colour strings, becomes a
                // Failed result, so nothing propagates to the caller.
                return ExportResult.Failed($"Export failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Exports to PNG with default 192 DPI
        /// </summary>
        public byte[] ExportToPng(ISvgExportable exportable, float scale = 2.0f)
        {
            // This bypasses Export, so exceptions propagate. The natural size and a white
            // background are always used.
            return _svgRenderer.RenderToPng(exportable, scale);
        }

        /// <summary>
        /// Exports to JPEG with 192 DPI
        /// </summary>
        public byte[] ExportToJpeg(ISvgExportable exportable, float scale = 2.0f, int quality = 90)
        {
            return _svgRenderer.RenderToJpeg(exportable, scale, quality);
        }

        /// <summary>
        /// Exports to SVG string
        /// </summary>
        public string ExportToSvg(ISvgExportable exportable)
        {
            var (width, height) = exportable.GetNaturalDimensions();
            return exportable.RenderToSvgString(width, height);
        }

        /// <summary>
        /// Gets a data URI that can be used directly in an img src attribute.
        /// </summary>
        public string ExportToDataUri(ISvgExportable exportable, ImageFormat format = ImageFormat.Png, float scale = 2.0f)
        {
            var result = Export(exportable, new ExportOptions { Format = format, Scale = scale });
            // Converts the null data URI of a failed export into an exception instead of handing
            // null to markup.
            return result.ToDataUri() ?? throw new InvalidOperationException($"Export failed: {result.ErrorMessage}");
        }
    }
}
