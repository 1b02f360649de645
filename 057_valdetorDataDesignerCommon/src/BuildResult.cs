namespace valdetor.DataDesigner.Common;

/// <summary>
/// Class is used to transfer the result of a build
/// </summary>
public class BuildResult
{
    /// <summary>
    /// The build text that contains any warnings or errors found during the build.
    /// </summary>
    public string BuildText { get; internal set; }

    /// <summary>
    /// Indicates if the build was successful.
    /// </summary>
    public bool Success { get; internal set; }

    /// <summary>
    /// Any error message that was found during the build process.
    /// </summary>
    public string ErrorMessage { get; internal set; }

    /// <summary>
    /// Check to see if there were any warnings from the build.
    /// </summary>
    public bool HasWarnings { get; internal set; }
}
