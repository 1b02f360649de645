using Microsoft.AspNetCore.Identity;

namespace valdetor.IdentityAuthentication.Models;

/// <summary>
/// The ASP.NET Core Identity user of the web site's own accounts (the AspNetUsers rows), with the
/// names and company shown in the admin pages and the valdetor user it signs in as.
/// </summary>
public class ApplicationUser : IdentityUser<Guid>
{
	public string FirstName { get; set; }

	public string LastName { get; set; }

	public string Company { get; set; }

	/// <summary>The tbl_user row this account is; Guid.Empty until it is linked.</summary>
	public Guid ValdetorUserId { get; set; }
}
