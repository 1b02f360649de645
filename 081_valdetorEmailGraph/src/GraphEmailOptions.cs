namespace valdetor.Email.Graph;

/// <summary>
/// Configuration options for the Microsoft Graph email service.
/// Uses Azure AD application authentication (client credentials flow).
/// </summary>
public class GraphEmailOptions
{
	/// <summary>
	/// Configuration section name for appsettings.json binding.
	/// </summary>
	public const string GraphEmail = "GraphEmail";

	/// <summary>
	/// Azure AD Tenant ID (Directory ID).
	/// </summary>
	public string TenantId { get; set; }

	/// <summary>
	/// Azure AD Application (client) ID.
	/// </summary>
	public string ClientId { get; set; }

	/// <summary>
	/// Azure AD Application client secret.
	/// </summary>
	public string ClientSecret { get; set; }

	/// <summary>
	/// The email address to send from. Must be a valid mailbox in the tenant.
	/// </summary>
	public string FromEmail { get; set; }

	/// <summary>
	/// Display name for the sender.
	/// </summary>
	public string FromDisplayName { get; set; }

	/// <summary>
	/// Validates that all required configuration values are present.
	/// </summary>
	/// <returns>True if valid, false otherwise.</returns>
	public bool IsValid()
	{
		// FromDisplayName is not checked, so a sender with no display name still passes.
		// Whitespace-only values count as missing, the same test GetValidationError applies.
		return !string.IsNullOrWhiteSpace(TenantId) &&
			   !string.IsNullOrWhiteSpace(ClientId) &&
			   !string.IsNullOrWhiteSpace(ClientSecret) &&
			   !string.IsNullOrWhiteSpace(FromEmail);
	}

	/// <summary>
	/// Returns a detailed validation error message.
	/// </summary>
	/// <returns>Error message describing missing configuration, or empty string if valid.</returns>
	public string GetValidationError()
	{
		// Each field is checked on its own so the message names every missing value at once, e.g.
		// "Missing required Graph email configuration: ClientId, FromEmail".
		var missing = new List<string>();

		if (string.IsNullOrWhiteSpace(TenantId))
			missing.Add("TenantId");

		if (string.IsNullOrWhiteSpace(ClientId))
			missing.Add("ClientId");

		if (string.IsNullOrWhiteSpace(ClientSecret))
			missing.Add("ClientSecret");

		if (string.IsNullOrWhiteSpace(FromEmail))
			missing.Add("FromEmail");

		// Returns an empty string exactly when IsValid returns true, since both use the same four
		// checks.
		return missing.Count == 0
			? string.Empty
			: $"Missing required Graph email configuration: {string.Join(", ", missing)}";
	}
}
