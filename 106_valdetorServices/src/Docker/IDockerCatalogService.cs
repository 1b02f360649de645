namespace valdetor.Services.Docker;

/// <summary>
/// Loads the docker image catalog and reports per-entry status.
/// </summary>
public interface IDockerCatalogService
{
    /// <summary>
    /// Full catalog with no status information.
    /// </summary>
    Task<IReadOnlyList<DockerCatalogEntry>> GetCatalogAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Catalog with per-entry status.
    /// </summary>
    Task<IReadOnlyList<DockerCatalogEntryStatus>> GetCatalogWithStatusAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Looks up an entry by id.
    /// </summary>
    Task<DockerCatalogEntry?> GetEntryAsync(string entryId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Opens a read stream over the entry's tar file. The caller must
    /// dispose the stream.
    /// </summary>
    Task<Stream> OpenTarStreamAsync(DockerCatalogEntry entry, CancellationToken cancellationToken = default);
}
