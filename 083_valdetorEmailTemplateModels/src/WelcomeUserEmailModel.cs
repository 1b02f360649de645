/*
 * Record of four settable, nullable strings for a welcome email (reset link, tenant name, role
 * name, home URL); all start null.
 */
namespace valdetor.Email.TemplateModels
{
    public record WelcomeUserEmailModel
    {
        public string? ResetLink
        {
            get; set;
        }
        public string? TenantName
        {
            get; set;
        }
        public string? RoleName
        {
            get; set;
        }
        public string? HomeUrl
        {
            get; set;
        }
    }

}
