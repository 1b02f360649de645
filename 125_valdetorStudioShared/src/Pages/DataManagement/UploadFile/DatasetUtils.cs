using System.Globalization;

namespace valdetor.Studio.Shared.Pages.DataManagement.UploadFile;

/// <summary>
/// Display helpers for the uploaded-files list.
/// </summary>
public static class DatasetUtils
{
    /// <summary>
    /// The size in megabytes (1024 x 1024 bytes) with two decimals, without the unit.
    /// </summary>
    public static string GetFormattedFileSizeInMB(long sizeInBytes)
    {
        return (sizeInBytes / (1024.0 * 1024.0)).ToString("0.00", CultureInfo.CurrentCulture);
    }
}
