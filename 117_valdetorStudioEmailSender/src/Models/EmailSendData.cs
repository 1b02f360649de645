/*
 * Carries one email's subject, bodies and attachments. The attachment list starts empty, and the
 * group sender requires HtmlBody while leaving TextBody unread.
 */
using valdetor.Engine.Email.Models;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.EmailSender.Models
{
    public class EmailSendData
    {
        public EmailSendData()
        {
            AttachmentList = new List<EmailAttachment>();
        }

        public string Subject { get; set; }

        public string TextBody { get; set; }

        public string HtmlBody { get; set; }

        public List<EmailAttachment> AttachmentList { get; set; }
    }
}
