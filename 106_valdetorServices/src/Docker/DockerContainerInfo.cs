namespace valdetor.Services.Docker;

/// <summary>
/// A container known to the daemon, as IDockerService.ListContainersAsync returns it.
/// </summary>
public class DockerContainerInfo
{
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// The first 12 characters of the id, the short form Docker shows.
    /// </summary>
    public string ShortId => Id.Length > 12 ? Id.Substring(0, 12) : Id;

    public string Name { get; set; } = string.Empty;

    public string Image { get; set; } = string.Empty;

    public string ImageId { get; set; } = string.Empty;

    /// <summary>
    /// The daemon's state word (e.g. "running", "exited").
    /// </summary>
    public string State { get; set; } = string.Empty;

    /// <summary>
    /// The daemon's status text (e.g. "Up 2 hours").
    /// </summary>
    public string Status { get; set; } = string.Empty;

    public DateTime Created { get; set; }

    public List<DockerPortBinding> Ports { get; set; } = new List<DockerPortBinding>();
}

/// <summary>
/// A port of a container; PublicPort is null when the port is not published on the host.
/// </summary>
public class DockerPortBinding
{
    public string IP { get; set; } = string.Empty;

    public ushort PrivatePort { get; set; }

    public ushort? PublicPort { get; set; }

    public string Type { get; set; } = "tcp";
}
