namespace valdetor.Studio.Helpers
{
    /// <summary>
    /// Email transport encryption choice; None is the default value.
    /// </summary>
    public enum SMTPEncryptionType { None, TLS, SSL };
}
