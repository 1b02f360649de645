using System;

namespace valdetor.Email
{
    /// <summary>
    /// Common result of a send on every transport; failures are reported here rather than thrown.
    /// </summary>
    public interface IEmailResponse
    {
        /// <summary>
        /// Returns true if the call was successful, otherwise false
        /// </summary>
        bool Success { get; set; }

        /// <summary>
        /// The error description
        /// </summary>
        string ErrorMessage { get; set; }

        /// <summary>
        /// The exception that is being thrown if there is any
        /// </summary>
        Exception Exception { get; set; }
        
        /// <summary>
        /// Indicates if the error is due to user configuration issues (e.g., incorrect SMTP settings, wrong username/password)
        /// </summary>
        bool IsUserConfigurationError { get; set; }
    }
}
