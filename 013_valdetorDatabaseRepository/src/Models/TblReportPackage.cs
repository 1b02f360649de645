/*
 * Describes one report package uploaded to a project: its name, entry point, file count, total
 * size in bytes, original file name, uploader and times, beside a Project reference.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblReportPackage
{
    public Guid PackageId { get; set; }

    public Guid ProjectId { get; set; }

    public string Name { get; set; } = null!;

    public string Description { get; set; }

    public string EntryPoint { get; set; } = null!;

    public int FileCount { get; set; }

    public long SizeBytes { get; set; }

    public string OriginalFilename { get; set; }

    public string UploadedBy { get; set; }

    public DateTime UploadedAt { get; set; }

    public DateTime? DateModified { get; set; }

    public virtual TblProject Project { get; set; }
}
