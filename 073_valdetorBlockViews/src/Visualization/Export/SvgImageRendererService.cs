using System;
using SkiaSharp;
using Svg.Skia;

namespace valdetor.BlockViews.Visualization.Export
{
    /// <summary>
    /// Server-side service for rendering SVG to image formats (PNG, JPEG).
    /// Uses Svg.Skia for SVG rendering.
    /// </summary>
    public class SvgImageRendererService
    {
        /// <summary>
        /// Default scale factor for high-quality output.
        /// </summary>
        public const float DefaultScale = 2.0f;

        /// <summary>
        /// Renders SVG content to PNG bytes using Svg.Skia.
        /// </summary>
        public byte[] RenderSvgToPng(string svgContent, double width, double height, float scale = DefaultScale, string backgroundColor = "#FFFFFF")
        {
            using var svg = new SKSvg();
            svg.FromSvg(svgContent);

            // Svg.Skia leaves Picture null when parsing fails. Throwing here stops a blank image
            // from being returned as if it were a success.
            if (svg.Picture == null)
            {
                throw new InvalidOperationException("Failed to parse SVG content.");
            }

            // The cast truncates. Width 400.7 at scale 2 gives 801 pixels, not 802. Callers that
            // report sizes must truncate the same way.
            var scaledWidth = (int)(width * scale);
            var scaledHeight = (int)(height * scale);

            // The third argument is isOpaque. False keeps an alpha channel, but the Clear below
            // still fills every pixel.
            using var bitmap = new SKBitmap(scaledWidth, scaledHeight, false);
            using var canvas = new SKCanvas(bitmap);

            // Fill background color first
            var bgColor = SKColor.Parse(backgroundColor);
            // The clear must come before Scale and DrawPicture so it fills the whole bitmap under
            // the drawing. SKColor.Parse throws on an invalid colour string.
            canvas.Clear(bgColor);

            // Scale and draw the SVG picture
            canvas.Scale(scale);
            // The scale set just before this maps SVG user units to pixels, so the picture fills
            // the enlarged bitmap instead of its top-left corner.
            canvas.DrawPicture(svg.Picture);

            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }

        /// <summary>
        /// Renders SVG content to JPEG bytes using Svg.Skia.
        /// </summary>
        public byte[] RenderSvgToJpeg(string svgContent, double width, double height, float scale = DefaultScale, int quality = 90, string backgroundColor = "#FFFFFF")
        {
            using var svg = new SKSvg();
            svg.FromSvg(svgContent);

            if (svg.Picture == null)
            {
                throw new InvalidOperationException("Failed to parse SVG content.");
            }

            var scaledWidth = (int)(width * scale);
            var scaledHeight = (int)(height * scale);

            using var bitmap = new SKBitmap(scaledWidth, scaledHeight, false);
            using var canvas = new SKCanvas(bitmap);

            // Fill background color (JPEG doesn't support transparency)
            var bgColor = SKColor.Parse(backgroundColor);
            canvas.Clear(bgColor);

            // Scale and draw the SVG picture
            canvas.Scale(scale);
            canvas.DrawPicture(svg.Picture);

            using var image = SKImage.FromBitmap(bitmap);
            // Quality runs from 0 to 100; higher means larger files with fewer artifacts.
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
            return data.ToArray();
        }

        /// <summary>
        /// Renders a visualization component to PNG using Svg.Skia.
        /// </summary>
        public byte[] RenderToPng(ISvgExportable exportable, float scale = DefaultScale, string backgroundColor = "#FFFFFF")
        {
            // This always uses the natural size. The Width and Height from ExportOptions apply
            // only through VisualizationExporter.Export.
            var dims = exportable.GetNaturalDimensions();
            var svgContent = exportable.RenderToSvgString(dims.Width, dims.Height);
            return RenderSvgToPng(svgContent, dims.Width, dims.Height, scale, backgroundColor);
        }

        /// <summary>
        /// Renders a visualization component to JPEG using Svg.Skia.
        /// </summary>
        public byte[] RenderToJpeg(ISvgExportable exportable, float scale = DefaultScale, int quality = 90, string backgroundColor = "#FFFFFF")
        {
            var dims = exportable.GetNaturalDimensions();
            var svgContent = exportable.RenderToSvgString(dims.Width, dims.Height);
            return RenderSvgToJpeg(svgContent, dims.Width, dims.Height, scale, quality, backgroundColor);
        }

        /// <summary>
        /// Renders a visualization to a base64-encoded PNG string.
        /// </summary>
        public string RenderToBase64Png(ISvgExportable exportable, float scale = DefaultScale, string backgroundColor = "#FFFFFF")
        {
            var pngBytes = RenderToPng(exportable, scale, backgroundColor);
            var base64 = Convert.ToBase64String(pngBytes);
            // The "data:image/png;base64," prefix lets the string go straight into an img src
            // attribute.
            return $"data:image/png;base64,{base64}";
        }

        /// <summary>
        /// Gets the rendered PNG dimensions for a visualization.
        /// </summary>
        public (int width, int height, int dpi) GetRenderedDimensions(ISvgExportable exportable, float scale = DefaultScale)
        {
            var (width, height) = exportable.GetNaturalDimensions();
            var scaledWidth = (int)(width * scale);
            var scaledHeight = (int)(height * scale);
            // Example: scale 2.0 gives 192 DPI. Width and height use the same truncating cast as
            // the render methods, so they match the bitmap.
            var dpi = (int)(96 * scale); // 96 DPI is standard, times scale factor
            return (scaledWidth, scaledHeight, dpi);
        }
    }
}
