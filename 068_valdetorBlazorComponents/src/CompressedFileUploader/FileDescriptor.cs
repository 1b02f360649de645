/*
 * Plain data holder for one uploaded file: its full and original names, size in bytes, chunk
 * count, sequence number, error text, id string, progress values and optional start and finish
 * times.
 */
using System;

namespace valdetor.Blazor.Components.CompressedFileUploader;


public class FileDescriptor
{
    public string FileFullName { get; set; }
    public string FileOriginalName { get; set; }
    public long FileSizeInBytes { get; set; }
    public int ChunksCount { get; set; }
    public short Seq { get; set; }
    public string ErrorMessage { get; set; }
    public string Guid { get; set; }
    public int PercentProgress { get; set; }
    public long? SaveProgress { get; set; }
    public DateTime? UploadStartDate { get; set; }
    public DateTime? UploadFinishDate { get; set; }
}
