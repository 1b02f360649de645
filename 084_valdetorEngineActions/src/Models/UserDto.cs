using System;

namespace valdetor.Engine.Actions.Models;

/// <summary>
/// User DTO Class
/// </summary>
public record UserDto
{
	/// <summary>
	/// Id property
	/// </summary>
	public required Guid UserId { get; set; }

	/// <summary>
	/// Returns the role name of the user.
	/// </summary>
	public required string RoleName { get; set; }

	/// <summary>
	/// Returns the display name of the user.
	/// </summary>
	public required string DisplayName { get; set; }

	/// <summary>
	/// Gets/Sets the email of the user.
	/// </summary>
	public required string Email { get; set; }

	/// <summary>
	/// Gets/Sets if the user account is disabled or not.
	/// </summary>
	public required bool Disabled { get; set; }
}
