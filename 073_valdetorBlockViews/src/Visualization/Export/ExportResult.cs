using System;
using System.Text;

namespace valdetor.BlockViews.Visualization.Export
{
    /// <summary>
    /// Result of an export operation, containing the exported data and metadata.
    /// </summary>
    public class ExportResult
    {
        /// <summary>
        /// Whether the export was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The exported image data (for PNG, JPEG).
        /// </summary>
        public byte[] ImageData { get; set; }

        /// <summary>
        /// The exported SVG content as a string.
        /// </summary>
        public string SvgContent { get; set; }

        /// <summary>
        /// MIME type of the exported content.
        /// </summary>
        public string MimeType { get; set; } = "image/png";

        /// <summary>
        /// Error message if export failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Width of the exported image/SVG in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height of the exported image/SVG in pixels.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// DPI of the exported PNG (only applicable for PNG).
        /// Standard is 96 for vector, 192 with 2x scale.
        /// </summary>
        public int Dpi { get; set; } = 96;

        /// <summary>
        /// Creates a successful export result.
        /// </summary>
        public static ExportResult Successful(byte[] imageData, string mimeType, int width, int height, int dpi = 96)
        {
            // SvgContent stays null here; only SuccessfulSvg sets it.
            return new ExportResult
            {
                Success = true,
                ImageData = imageData,
                MimeType = mimeType,
                Width = width,
                Height = height,
                Dpi = dpi
            };
        }

        /// <summary>
        /// Creates a successful SVG export result.
        /// </summary>
        public static ExportResult SuccessfulSvg(string svgContent, int width, int height)
        {
            // ImageData also carries the UTF-8 bytes of the SVG, so ToDataUri and byte-based
            // consumers work for SVG too. Dpi keeps its default of 96.
            return new ExportResult
            {
                Success = true,
                SvgContent = svgContent,
                ImageData = Encoding.UTF8.GetBytes(svgContent),
                MimeType = "image/svg+xml",
                Width = width,
                Height = height
            };
        }

        /// <summary>
        /// Creates a failed export result.
        /// </summary>
        public static ExportResult Failed(string errorMessage)
        {
            // ImageData stays null, which is how ToDataUri signals failure. MimeType keeps its
            // "image/png" default.
            return new ExportResult
            {
                Success = false,
                ErrorMessage = errorMessage
            };
        }

        /// <summary>
        /// Returns a data URI for the image data.
        /// </summary>
        public string ToDataUri()
        {
            // Null here is what ExportToDataUri turns into an exception carrying ErrorMessage.
            if (ImageData == null) return null;

            var base64 = Convert.ToBase64String(ImageData);
            // Example: "data:image/svg+xml;base64,..." for an SVG result.
            return $"data:{MimeType};base64,{base64}";
        }
    }
}
