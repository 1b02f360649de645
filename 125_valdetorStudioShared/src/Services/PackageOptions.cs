/*
 * Picks which optional sections a troubleshooting package adds, plus the problem text written
 * verbatim.
 */
namespace valdetor.Studio.Shared.Services
{
	public class PackageOptions
	{
		public bool IncludeAnalysis { get; set; }
		public bool IncludeEnrichment { get; set; }
		public bool IncludeActions { get; set; }
		public bool IncludeDataset { get; set; }
		public string ProblemDescription { get; set; } = string.Empty;
	}
}
