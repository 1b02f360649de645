namespace valdetor.Email.TemplateModels;

/// <summary>
/// Model that holds details for failed authentication attempts
/// </summary>
public record FailedAuthDetails
{
	/// <summary>
	/// Tenant identifier for the failed attempt
	/// </summary>
	public Guid? TenantId { get; set; }

	/// <summary>
	/// User identifier for the failed attempt
	/// </summary>
	public Guid? UserId { get; set; }

	/// <summary>
	/// Specific error message or reason for the failure
	/// </summary>
	public string? Message { get; set; }

	/// <summary>
	/// Type of authentication request that failed
	/// </summary>
	public string? RequestType { get; set; }

	/// <summary>
	/// Environment where the failure occurred
	/// </summary>
	public string? Environment { get; set; }
}
