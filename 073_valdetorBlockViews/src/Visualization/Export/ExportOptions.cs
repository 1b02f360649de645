namespace valdetor.BlockViews.Visualization.Export
{
    /// <summary>
    /// Options for exporting visualizations to various formats.
    /// </summary>
    public class ExportOptions
    {
        /// <summary>
        /// Output image format.
        /// </summary>
        public ImageFormat Format { get; set; }

        /// <summary>
        /// Scale factor for raster output (PNG, JPEG).
        /// Default is 2.0 for 192 DPI equivalent.
        /// </summary>
        public float Scale { get; set; } = 2.0f;

        /// <summary>
        /// Background color (hex format, e.g., "#FFFFFF").
        /// Default is white.
        /// </summary>
        public string BackgroundColor { get; set; } = "#FFFFFF";

        /// <summary>
        /// Optional width constraint. If set, output will fit within this width.
        /// </summary>
        public double? Width { get; set; }

        /// <summary>
        /// Optional height constraint. If set, output will fit within this height.
        /// </summary>
        public double? Height { get; set; }

        /// <summary>
        /// JPEG quality (0-100). Only used when Format is Jpeg.
        /// </summary>
        public int JpegQuality { get; set; } = 90;
    }
}
