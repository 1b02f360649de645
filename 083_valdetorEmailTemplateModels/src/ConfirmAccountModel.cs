/*
 * Carries one nullable confirmation link for an account confirmation email template.
 */
namespace valdetor.Email.TemplateModels;

public record ConfirmAccountModel
{
	public string? ConfirmationLink { get; set; }
}
