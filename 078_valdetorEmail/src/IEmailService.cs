/*
 * Abstraction for sending an HTML message to a set of addresses, with optional attachments and
 * recipient name.
 */
using valdetor.Email.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Email;

public interface IEmailService
{
    Task<IEmailResponse> SendEmail(
        string subject,
        string body,
        IEnumerable<string> toEmails,
        IEnumerable<EmailAttachment> attachments = null,
        string toName = null);
}
