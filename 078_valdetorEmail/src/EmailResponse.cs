using System;

namespace valdetor.Email
{
    /// <summary>
    /// Result of a send attempt; Success is false for every validation failure, and
    /// IsUserConfigurationError is set only for errors the tenant can fix in settings.
    /// </summary>
    public class EmailResponse : IEmailResponse
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public Exception Exception { get; set; }
        /// <summary>
        /// Indicates if the error is due to user configuration issues (e.g., incorrect SMTP settings, wrong username/password)
        /// </summary>
        public bool IsUserConfigurationError { get; set; }
    }
}
