/*
 * Record holding one settable, nullable authentication code; it starts null.
 */
namespace valdetor.Email.TemplateModels
{
    public record TwoFactorLoginEmailModel
    {
        public string? AuthenticationCode
        {
            get; set;
        }
    }
}
