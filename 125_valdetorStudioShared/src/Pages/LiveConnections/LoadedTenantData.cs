/*
 * Holds one tenant's usage: its name, whether it is in use, and optional last-use time and user.
 */
namespace valdetor.Studio.Shared.Pages.LiveConnections
{
	public record LoadedTenantData
	{
		public string TenantName { get; set; }
		public bool InUse { get; set; }
		public DateTime? LastInUse { get; set; }
		public string LastUsedBy { get; set; }
	}
}
