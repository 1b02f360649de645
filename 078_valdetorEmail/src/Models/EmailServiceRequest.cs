/*
 * Email request record; the compiler requires every object initializer to set content, subject and
 * recipient addresses.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace valdetor.Email.Models
{
    public record EmailServiceRequest
    {
        public required string Content { get; set; }

        public required string Subject { get; set; }

        public required string[] ToEmails { get; set; }
    }
}
