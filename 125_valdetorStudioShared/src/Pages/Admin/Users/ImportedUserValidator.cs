using FluentValidation;

namespace valdetor.Studio.Shared.Pages.Admin.Users
{
    /// <summary>
    /// Checks one imported CSV row: the Firstname, Lastname, Role and Email cells must be filled and
    /// the email must be an address.
    /// </summary>
    public class ImportedUserValidator : AbstractValidator<ImportedUserObject>
    {
        public ImportedUserValidator()
        {
            RuleFor(u => u.FirstName).NotEmpty();
            RuleFor(u => u.LastName).NotEmpty();
            RuleFor(u => u.RoleName).NotEmpty();
            RuleFor(u => u.Email).NotEmpty().EmailAddress();
        }
    }
}
