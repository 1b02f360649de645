/*
 * Holds one email's body, subject and recipient addresses; `required` makes callers set all three
 * when creating it.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace valdetor.Engine.Email.Models;

[PublicAPI]
public record EmailServiceRequest
{
	public required string Content { get; set; }

	public required string Subject { get; set; }

	/// <summary>
	/// Email addresses to send
	/// </summary>
	public required string[] ToEmails { get; set; }
}
