namespace valdetor.Api.Client.Models;

/// <summary>
/// A prompt for ChatBotClient to turn into a block, with who asked it; the fields after Prompt are
/// stored with the prompt row.
/// </summary>
public record BlockRequest
{
    public string Prompt { get; init; }

    public Guid? UserId { get; init; }

    public Guid? TenantId { get; init; }

    public string? LicenseId { get; init; }

    public string? LicenseUserEmail { get; init; }

    public bool? IsTrialLicense { get; init; }

    public string? ProductName { get; init; }
}
