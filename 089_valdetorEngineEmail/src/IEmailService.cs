/*
 * Declares an asynchronous email-sending contract with HTML, HTML-with-attachments and plain-text
 * variants, each completing with an EmailServiceResponse that holds an HTTP status, body and
 * headers.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using valdetor.Engine.Email.Models;

namespace valdetor.Engine.Email
{
    public interface IEmailService
    {
        Task<EmailServiceResponse> SendEmailFromHTML(string htmlContent, string subject, IEnumerable<string> toEmails, string toName = null);

        Task<EmailServiceResponse> SendEmailFromHTMLAttachments(
            string htmlBody,
            string subject,
            List<EmailAttachment> attachments,
            IEnumerable<string> toEmails
        );

        /// <summary>
        /// Unlike the HTML variants, this takes one recipient address rather than a sequence;
        /// toName is optional and defaults to null.
        /// </summary>
        Task<EmailServiceResponse> SendEmailFromPlainText(string plainText, string subject, string toEmail, string toName = null);
    }
}
