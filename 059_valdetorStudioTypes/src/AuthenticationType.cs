namespace valdetor.Studio.Types
{
    /// <summary>
    /// Explicit numbers keep each member's value fixed if members are reordered.
    /// </summary>
    public enum AuthenticationType
    {
        Desktop = 0,
        Identity = 1,
        EntraID = 2,
        None,
        OpenIdConnect,
    }
}
