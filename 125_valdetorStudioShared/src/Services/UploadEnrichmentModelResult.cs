/*
 * Reports the outcome of an enrichment model upload. The Ok and Fail factories keep Success
 * consistent with the fields set: Ok carries the id and extracted file count, while Fail carries
 * only the message.
 */
namespace valdetor.Studio.Shared.Services
{
	/// <summary>
	/// Result of uploading an enrichment model (.mzt file)
	/// </summary>
	public class UploadEnrichmentModelResult
	{
		public bool Success { get; init; }
		public Guid? EnrichmentModelId { get; init; }
		public int ExtractedFileCount { get; init; }
		/// <summary>
		/// Stays null on success because Ok never sets it.
		/// </summary>
		public string ErrorMessage { get; init; }

		public static UploadEnrichmentModelResult Ok(Guid enrichmentModelId, int extractedFileCount)
		{
			return new UploadEnrichmentModelResult
			{
				Success = true,
				EnrichmentModelId = enrichmentModelId,
				ExtractedFileCount = extractedFileCount
			};
		}

		public static UploadEnrichmentModelResult Fail(string errorMessage)
		{
			return new UploadEnrichmentModelResult
			{
				Success = false,
				ErrorMessage = errorMessage
			};
		}
	}
}
