namespace valdetor.Studio.Api.Dto.ReportPackages
{
    /// <summary>
    /// One uploaded report package of a project, as the report packages list shows it.
    /// </summary>
    public record ReportPackageListItemDto
    {
        public Guid PackageId { get; set; }
        public Guid ProjectId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string EntryPoint { get; set; } = string.Empty;
        public int FileCount { get; set; }
        public long SizeBytes { get; set; }
        public string? OriginalFilename { get; set; }
        public string? UploadedBy { get; set; }
        public DateTime UploadedAt { get; set; }
        public DateTime? DateModified { get; set; }
    }
}
