namespace valdetor.Services.Docker;

/// <summary>
/// Abstraction over the Docker Engine API so the UI layer never
/// references Docker.DotNet directly.
/// </summary>
public interface IDockerService
{
    /// <summary>
    /// Points the Docker client at <paramref name="url"/>.
    /// </summary>
    void UpdateEndpoint(string url);

    /// <summary>Currently configured daemon URL.</summary>
    string CurrentEndpointUrl { get; }

    /// <summary>Default endpoint URL.</summary>
    string DefaultEndpointUrl { get; }

    /// <summary>
    /// True when the daemon is reachable.
    /// </summary>
    Task<bool> IsDaemonAvailableAsync(CancellationToken cancellationToken = default);

    /// <summary>Daemon version info.</summary>
    Task<DockerVersionInfo?> GetVersionAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Images held by the daemon at the configured endpoint.
    /// </summary>
    Task<IReadOnlyList<DockerImageInfo>> ListImagesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// With includeStopped false only running containers are returned.
    /// </summary>
    Task<IReadOnlyList<DockerContainerInfo>> ListContainersAsync(
        bool includeStopped,
        CancellationToken cancellationToken = default);

    Task StartContainerAsync(string containerId, CancellationToken cancellationToken = default);

    Task StopContainerAsync(string containerId, CancellationToken cancellationToken = default);

    Task RestartContainerAsync(string containerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The force flag is passed straight through to the daemon.
    /// </summary>
    Task RemoveContainerAsync(
        string containerId,
        bool force,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The force flag is passed straight through to the daemon.
    /// </summary>
    Task RemoveImageAsync(
        string imageId,
        bool force,
        CancellationToken cancellationToken = default);

    /// <summary>Returns the last <paramref name="tailLines"/> log lines of the container.</summary>
    Task<string> GetContainerLogsAsync(
        string containerId,
        int tailLines,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates and starts a container. Returns the container id.
    /// </summary>
    Task<string> CreateAndStartContainerAsync(
        DockerRunRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads an image from a tar stream. Progress lines are
    /// forwarded through <paramref name="progress"/> if supplied.
    /// </summary>
    Task LoadImageFromTarAsync(
        Stream tarStream,
        IProgress<string>? progress,
        CancellationToken cancellationToken = default);
}
