namespace valdetor.Email
{
    public enum EmailServiceType
    {
        valdetorEmail = 0,
        SMTP = 1,
        Microsoft365 = 2,
        /// <summary>
        /// 99 keeps OFF apart from the transport values, which are stored as numbers in tenant
        /// settings.
        /// </summary>
        OFF = 99,

        /// <summary>Names the e-mail settings pages use for the values above.</summary>
        Valdetor = valdetorEmail,
        ValdetorEmailClient = valdetorEmail,
        SMTPClient = SMTP,
        Disabled = OFF
    }

    public enum EmailType
    {
        General = 0,        // Emails that respect the OFF setting
        Transactional = 1   // Emails that are still sent when the service is OFF
    }
}
