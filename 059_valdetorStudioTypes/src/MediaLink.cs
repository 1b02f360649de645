namespace valdetor.Studio.Types;

/// <summary>
/// A named link of the server settings (company, privacy policy, contact). A record, so that
/// <see cref="ServerSettingInfo"/> instances with equal links compare equal.
/// </summary>
public record MediaLink
{
    public string? Name { get; set; }

    public string? Link { get; set; }
}
