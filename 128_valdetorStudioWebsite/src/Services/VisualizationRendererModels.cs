using System;

namespace valdetor.Studio.Website.Services
{
    /// <summary>
    /// Result from rendering a single block visualization
    /// </summary>
    public class BlockRenderResult
    {
        /// <summary>
        /// PNG image as base64 string
        /// </summary>
        public string ImageBase64 { get; set; } = string.Empty;

        /// <summary>
        /// Final rendered width in pixels
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Final rendered height in pixels
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Content type (defaults to "image/png")
        /// </summary>
        public string ContentType { get; set; } = "image/png";

        /// <summary>
        /// Block ID that was rendered
        /// </summary>
        public Guid BlockId { get; set; }

        /// <summary>
        /// Size of the PNG in bytes
        /// </summary>
        public int SizeBytes { get; set; }

        /// <summary>
        /// Optional validation warning
        /// </summary>
        public string? ValidationWarning { get; set; }
    }

    /// <summary>
    /// Result from rendering a notebook (multiple blocks)
    /// </summary>
    public class NotebookRenderResult
    {
        /// <summary>
        /// Total number of blocks in the notebook
        /// </summary>
        public int TotalBlocks { get; set; }

        /// <summary>
        /// Number of blocks successfully rendered
        /// </summary>
        public int SuccessfulBlocks { get; set; }

        /// <summary>
        /// Individual block render results
        /// </summary>
        public BlockRenderResult[] BlockResults { get; set; } = Array.Empty<BlockRenderResult>();

        /// <summary>
        /// Notebook ID that was rendered
        /// </summary>
        public Guid NotebookId { get; set; }

        /// <summary>
        /// Notebook name (optional)
        /// </summary>
        public string? NotebookName { get; set; }
    }

    /// <summary>
    /// Result from rendering a dashboard
    /// </summary>
    public class DashboardRenderResult
    {
        /// <summary>
        /// PNG image as base64 string
        /// </summary>
        public string ImageBase64 { get; set; } = string.Empty;

        /// <summary>
        /// Final rendered width in pixels
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Final rendered height in pixels
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Content type (defaults to "image/png")
        /// </summary>
        public string ContentType { get; set; } = "image/png";

        /// <summary>
        /// Dashboard ID that was rendered
        /// </summary>
        public Guid DashboardId { get; set; }

        /// <summary>
        /// Dashboard name
        /// </summary>
        public string? DashboardName { get; set; }

        /// <summary>
        /// Size of the PNG in bytes
        /// </summary>
        public int SizeBytes { get; set; }

        /// <summary>
        /// Number of panels rendered
        /// </summary>
        public int PanelCount { get; set; }
    }
}
