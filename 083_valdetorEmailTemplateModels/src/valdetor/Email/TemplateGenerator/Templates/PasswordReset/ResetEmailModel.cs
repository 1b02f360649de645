/*
 * Carries the nullable link for a password reset email template.
 */
namespace valdetor.Email.TemplateGenerator.Templates.PasswordReset
{
    public record ResetEmailModel
    {
        public string? ResetLink { get; set; }
    }
}
