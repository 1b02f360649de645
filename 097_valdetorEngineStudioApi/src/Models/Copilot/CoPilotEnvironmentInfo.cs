/*
 * Describes the caller's context for a copilot request: tenant, user, product, license, analysis,
 * dataset, source URL and product version, each an optional string starting as null.
 */
namespace valdetor.Api.Client.Models
{
	public class CoPilotEnvironmentInfo
	{
		public string tenant_name { get; set; } = null;

		public string user_name { get; set; } = null;

		public string user_email { get; set; } = null;

		public string product_name { get; set; } = null;

		public string license_email { get; set; } = null;

		public string analysis_name { get; set; } = null;

		public string dataset_name { get; set; } = null;

		public string source_url { get; set; } = null;

		public string product_version { get; set; } = null;
	}
}
