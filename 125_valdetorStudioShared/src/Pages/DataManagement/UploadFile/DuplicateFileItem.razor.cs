namespace valdetor.Studio.Shared.Pages.DataManagement.UploadFile;

/// <summary>
/// Represents a file that has been renamed due to duplicate file name
/// </summary>
public record DuplicateFileItem
{
    /// <summary>
    /// The file
    /// </summary>
    public string FileId { get; set; }

    /// <summary>
    /// The old name of the file
    /// </summary>
    public string OldFileName { get; set; }

    /// <summary>
    /// The new name of the file
    /// </summary>
    public string NewFileName { get; set; }
}
