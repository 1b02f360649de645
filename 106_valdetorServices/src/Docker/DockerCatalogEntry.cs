namespace valdetor.Services.Docker;

/// <summary>
/// One image of the docker image catalog (docker-catalog.json): the image reference it installs
/// as, and where its tar file is (an absolute path, a path under the catalog folder, or an
/// http(s) URL).
/// </summary>
public class DockerCatalogEntry
{
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// The repository:tag the image has once loaded.
    /// </summary>
    public string ImageRef { get; set; } = string.Empty;

    public string TarUrl { get; set; } = string.Empty;
}

/// <summary>
/// A catalog entry and whether its image is loaded in the daemon.
/// </summary>
public class DockerCatalogEntryStatus
{
    public DockerCatalogEntry Entry { get; set; } = new DockerCatalogEntry();

    public bool IsInstalled { get; set; }

    public string? InstalledImageId { get; set; }
}
