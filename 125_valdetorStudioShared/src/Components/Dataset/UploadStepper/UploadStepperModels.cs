using System.IO;
using valdetor.Engine.IO.Csv;

namespace valdetor.Studio.Shared.Components.Dataset.UploadStepper
{
    /// <summary>
    /// Step names for the upload wizard.
    /// </summary>
    public enum UploadStepName
    {
        /// <summary>
        /// Values are implicit and run from Upload = 0 to Create = 7. Inserting a step renumbers
        /// every step after it.
        /// </summary>
        Upload,
        Detect,
        Map,
        Process,
        Summary,
        Config,
        AIReports,
        Create
    }

    /// <summary>
    /// Status enumeration for upload steps.
    /// </summary>
    public enum UploadStepStatus
    {
        /// <summary>
        /// Pending is 0, so a fresh status starts as Pending.
        /// </summary>
        Pending,
        InProgress,
        Completed,
        Skipped,
        Error
    }

    /// <summary>
    /// File type for upload detection.
    /// </summary>
    public enum UploadFileType
    {
        Csv,
        Xes,
        Binary
    }
}
