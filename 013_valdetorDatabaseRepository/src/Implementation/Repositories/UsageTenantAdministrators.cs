using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// A tenant name and the system-administrator role holders' mail
	/// addresses, in display order. Only tenant admins are returned, so there
	/// is no in-application filter to apply.
	/// </summary>
	public sealed record UsageTenantAdministrators(string TenantName, IReadOnlyList<string> Emails);
}
