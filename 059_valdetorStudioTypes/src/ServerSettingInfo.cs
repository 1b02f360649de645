namespace valdetor.Studio.Types;

/// <summary>
/// A record, so two instances with equal property values compare equal.
/// </summary>
public record ServerSettingInfo
{
    /// <summary>
    /// Your product name, if null defaults to "cyraNex" 
    /// </summary>
    public string? ProductDisplayName { get; set; } = "cyraNex";

    public string? CompanyName { get; set; } = "valdetor";

    /// <summary>
    /// Should the help link appear in the top menu bar
    /// default is true
    /// </summary>
    public bool ShowHelpLink { get; set; } = true;

    public bool ShowTermsOfService { get; set; } = true;

    /// <summary>
    /// Defaults to false, so support chat stays hidden unless set.
    /// </summary>
    public bool ShowSupportChat { get; set; }

    public string? SupportEmail { get; set; } = "support@vendor.example";
        
    /// <summary>
    /// Disable the auto-sync of templates on server startup
    /// When enabled (default false), templates are not automatically synchronized
    /// </summary>
    public bool DisableAutoTemplateSync { get; set; } = false;

    /// <summary>
    ///     Link back to the original company that made this product
    /// </summary>
    public MediaLink? CompanyLink { get; set; } = null;

    /// <summary>
    /// Each new instance gets its own MediaLink object for this default.
    /// </summary>
    public MediaLink? PrivacyPolicyLink { get; set; } = new MediaLink()
    {
        Name = "Privacy Policy",
        Link = "https://www.vendor.example/privacy-policy/",
    };

    public MediaLink? ContactLink { get; set; } = new MediaLink()
    {
        Name = "Contact Us",
        Link = "https://www.vendor.example/contact/",
    };
}
