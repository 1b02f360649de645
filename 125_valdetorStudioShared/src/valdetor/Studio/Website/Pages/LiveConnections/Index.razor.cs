/*
 * Describes one live connection by its user name and current tenant.
 */
namespace valdetor.Studio.Website.Pages.LiveConnections
{
	public class Index
	{
		public class Connection
		{
			public string UserName { get; set; }
			public string CurrentTenant { get; set; }
			/// <summary>
			/// Only code in the same assembly can set this.
			/// </summary>
			public string CurrentTenantDisplayName { get; internal set; }
		}
	}
}
