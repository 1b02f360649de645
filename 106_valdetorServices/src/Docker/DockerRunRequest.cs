namespace valdetor.Services.Docker;

/// <summary>
/// What IDockerService.CreateAndStartContainerAsync creates and starts: the image, an optional
/// name, published ports, environment variables and bind mounts.
/// </summary>
public class DockerRunRequest
{
    public string Image { get; set; } = string.Empty;

    /// <summary>
    /// Blank lets Docker choose the name.
    /// </summary>
    public string? Name { get; set; }

    public List<DockerPortMapping> PortMappings { get; set; } = new List<DockerPortMapping>();

    public Dictionary<string, string> Environment { get; set; } = new Dictionary<string, string>();

    public List<DockerVolumeMount> Mounts { get; set; } = new List<DockerVolumeMount>();

    /// <summary>
    /// Removes the container when it stops; wins over RestartUnlessStopped.
    /// </summary>
    public bool AutoRemove { get; set; }

    public bool RestartUnlessStopped { get; set; }
}

/// <summary>
/// A host port published for a container port ("tcp" or "udp").
/// </summary>
public class DockerPortMapping
{
    public ushort HostPort { get; set; }

    public ushort ContainerPort { get; set; }

    public string Protocol { get; set; } = "tcp";
}

/// <summary>
/// A host path bound into the container.
/// </summary>
public class DockerVolumeMount
{
    public string HostPath { get; set; } = string.Empty;

    public string ContainerPath { get; set; } = string.Empty;

    public bool ReadOnly { get; set; }
}
