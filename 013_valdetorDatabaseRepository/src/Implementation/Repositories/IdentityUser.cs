using System;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Holds vendor user's email and display name for notification purposes.
	/// </summary>
	public record UserEmail(string Email, string DisplayName);

	/// <summary>
	/// Holds vendor user's id and display name for display purposes.
	/// </summary>
	public record UserDisplayName(Guid Id, string DisplayName);

	/// <summary>
	/// Represents a user and the associated Identity AspNetUser information.
	/// </summary>
	public class IdentityUser
	{
		/// <summary>
		/// Gets the tblUser object.
		/// </summary>
		public TblUser TblUser { get; internal set; }

		/// <summary>
		/// Like the other two properties, this is set only within this assembly, so callers read
		/// the pairing but do not build it.
		/// </summary>
		public TblRole TblRole { get; internal set; }

		/// <summary>
		/// Gets the AspNetUser object.
		/// </summary>
		public AspNetUser AspNetUsers { get; internal set; }
	}
}
