namespace valdetor.Studio.Helpers;

/// <summary>
/// Represents the Microsoft Graph server settings required for sending emails using Microsoft Graph API
/// </summary>
public record GraphServerSettings
{
    /// <summary>The tenant ID</summary>
    public string TenantId { get; set; }

    /// <summary>The client ID</summary>
    public string ClientId { get; set; }

    /// <summary>The client secret</summary>
    public string ClientSecret { get; set; }

    /// <summary>The from email</summary>
    public string FromEmail { get; set; }

    /// <summary>The from display name</summary>
    public string FromDisplayName { get; set; }
}
