using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Artifact metadata + content for a session. Central harvests these on terminal state.
/// client.bin / client.bin.b64 / exp.fex.py / investigation_plan.json / analysis_notes.md /
/// screenshots/*.png. Small artifacts inline as bytes; large artifacts (client.bin etc.) go
/// to S3.
/// </summary>
public partial class TblCentralAgentArtifact
{
    public Guid ArtifactId { get; set; }

    public Guid SessionId { get; set; }

    public string RelativePath { get; set; } = null!;

    public string ArtifactKind { get; set; } = null!;

    public string? MimeType { get; set; }

    /// <summary>
    /// Decides where the content lives: inline in ContentBytes, which then holds the bytes, or
    /// external storage, which leaves it null.
    /// </summary>
    public string StorageKind { get; set; } = null!;

    public byte[]? ContentBytes { get; set; }

    public string? Sha256 { get; set; }

    /// <summary>
    /// Recorded even when ContentBytes is null, so sizes are known for externally stored artifacts.
    /// </summary>
    public long SizeBytes { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime DateModified { get; set; }

    public virtual TblCentralAgentSession Session { get; set; } = null!;
}
