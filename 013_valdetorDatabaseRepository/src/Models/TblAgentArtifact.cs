namespace valdetor.DatabaseRepository.Models;

using System;

public partial class TblAgentArtifact
{
    /// <summary>
    /// Primary key.
    /// </summary>
    public Guid ArtifactId { get; set; }

    public string FeatureKind { get; set; }

    public Guid FeatureId { get; set; }

    /// <summary>
    /// Path to the artifact RELATIVE to the kind's storage root (logs/, reports/, periodics/). Never absolute; never starts with '/'. Contents of each kind are tenant-private on the agent; the relative path replicates up to central.
    /// </summary>
    public string RelativePath { get; set; }

    public string ArtifactKind { get; set; }

    public string MimeType { get; set; }

    /// <summary>
    /// Actual file content for small artifacts (logs, traces, typically &lt;1 MB). Replicated up via the artifact mirror endpoint.
    /// </summary>
    public byte[] ContentBytes { get; set; }

    public string Sha256 { get; set; }

    public long SizeBytes { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime DateModified { get; set; }

    public string StorageKind { get; set; }

    public Guid? CentralSessionId { get; set; }

    public string PromotionStatus { get; set; }

    public string PromotionError { get; set; }

    /// <summary>
    /// Hash of RelativePath, kept as bytes beside it so the path can be matched by a fixed-size
    /// value.
    /// </summary>
    public byte[] RelativePathHash { get; set; }

    /// <summary>
    /// Navigation to the related report; EF Core loads it only when included or lazy-loaded.
    /// </summary>
    public virtual TblAiReport TblAiReport { get; set; }
}
