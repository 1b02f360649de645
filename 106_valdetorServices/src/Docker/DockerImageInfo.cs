namespace valdetor.Services.Docker;

/// <summary>
/// A Docker image held by the daemon, as IDockerService.ListImagesAsync returns it.
/// </summary>
public class DockerImageInfo
{
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// The repository:tag strings of the image ("&lt;none&gt;:&lt;none&gt;" for an untagged one).
    /// </summary>
    public List<string> Tags { get; set; } = new List<string>();

    public long SizeBytes { get; set; }

    public DateTime Created { get; set; }
}
