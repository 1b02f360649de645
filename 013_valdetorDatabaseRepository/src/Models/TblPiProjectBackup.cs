using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// An S3 snapshot (object key + metadata) of a PI project's Firebird
/// database. Created by taking a project down or by the end job, and
/// before another project change overwrites the live database.
/// </summary>
public partial class TblPiProjectBackup
{
    /// <summary>
    /// A backup belongs to one PI project; TenantId is copied onto the row too.
    /// </summary>
    public Guid PiProjectBackupId { get; set; }

    public Guid PiProjectId { get; set; }

    public Guid TenantId { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Pending | Uploading | Completed | Error
    /// </summary>
    public string State { get; set; }

    /// <summary>
    /// A pre-change rollback point (auto-expires via S3 lifecycle rule).
    /// </summary>
    public bool IsSafety { get; set; }

    /// <summary>
    /// The S3 object key that locates the snapshot.
    /// </summary>
    public string ObjectKey { get; set; }

    public long? SizeBytes { get; set; }

    public int? FileCount { get; set; }

    /// <summary>
    /// Hash of the snapshot data, recorded with its size and file count.
    /// </summary>
    public string Sha256 { get; set; }

    /// <summary>
    /// The platform image commit the snapshot was taken with.
    /// </summary>
    public string ImageCommit { get; set; }

    /// <summary>
    /// Counts captured from the project database at snapshot time.
    /// </summary>
    public long? EventCount { get; set; }

    public long? CaseCount { get; set; }

    public Guid? CreatedBy { get; set; }

    public string CreatedByName { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateCompleted { get; set; }

    /// <summary>
    /// Null means no expiry is recorded for the backup.
    /// </summary>
    public DateTime? DateExpires { get; set; }

    /// <summary>
    /// The task that produced the snapshot; LastError holds its failure text.
    /// </summary>
    public string JobTaskArn { get; set; }

    public string LastError { get; set; }

    /// <summary>
    /// Set when "restore selected" replaces the live project database with
    /// this snapshot (the live database is safety-dumped first, so the
    /// previous state stays restorable from the safety snapshot).
    /// </summary>
    public DateTime? DateLastRestored { get; set; }

    /// <summary>
    /// Who ran the last restore, with the name copied for display.
    /// </summary>
    public Guid? LastRestoredBy { get; set; }

    public string LastRestoredByName { get; set; }
}
