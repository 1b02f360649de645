/*
 * Records one file attached to a project: its name, content type, storage path, size in bytes,
 * optional uploader id and creation time, tied to both a tenant and a project.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblSupportingFile
{
    public Guid SupportingFileId { get; set; }

    public Guid TenantId { get; set; }

    public Guid ProjectId { get; set; }

    public string FileName { get; set; } = null!;

    public string ContentType { get; set; }

    public string StoragePath { get; set; } = null!;

    public long ByteSize { get; set; }

    public Guid? UploadedBy { get; set; }

    public DateTime DateCreated { get; set; }

    public virtual TblProject Project { get; set; }
}
