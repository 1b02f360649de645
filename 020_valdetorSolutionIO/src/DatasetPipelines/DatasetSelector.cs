namespace valdetor.Studio.DatasetPipelines
{
	/// <summary>
	/// Which dataset a pipeline reads, from which point in its history, and the tenant it belongs to.
	/// </summary>
	public class DatasetSelector
	{
		public Guid DatasetSelectorId { get; set; }
		public Guid DatasetId { get; set; }
		public DateTime? HistoryDatetime { get; set; }
		public int? HistoryDayOffset { get; set; }
		public DateTime CreatedDate { get; set; }
		public Guid? CreatedBy { get; set; }
		public bool UseDateOnlySorting { get; set; }
		public TenantInfo? Tenant { get; set; }
	}

	/// <summary>
	/// The tenant of a pipeline's dataset: its keys for the encrypted dataset files and its main time zone.
	/// </summary>
	public class TenantInfo
	{
		public Guid TenantId { get; set; }
		public string Name { get; set; } = string.Empty;
		public byte[]? AesEncryptionKey { get; set; }
		public byte[]? AesEncryptionIv { get; set; }
		public string? TimeZoneName { get; set; }
	}
}
