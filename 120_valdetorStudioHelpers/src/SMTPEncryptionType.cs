namespace valdetor.Studio.Helpers
{
    /// <summary>
    /// Email transport encryption choice; None is the default value.
    /// </summary>
    public enum SMTPEncryptionType { None, TLS, SSL,
        /// <summary>Names the e-mail settings pages use for <see cref="TLS"/> (STARTTLS).</summary>
        StartTLS = TLS, STARTTLS = TLS,
        /// <summary>Lets the mail client choose from the port (SSL on 465, STARTTLS where offered).</summary>
        Auto = 3 };
}
