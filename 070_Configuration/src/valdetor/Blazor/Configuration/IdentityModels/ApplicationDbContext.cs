using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace valdetor.IdentityAuthentication.Models;

/// <summary>
/// The Identity store of the web site's own accounts: the AspNetUsers, AspNetRoles and related
/// tables of the valdetor database, read and written by UserManager and SignInManager.
/// </summary>
public class ApplicationDbContext : IdentityDbContext<ApplicationUser, IdentityRole<Guid>, Guid>
{
	public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options)
		: base(options)
	{
	}
}
