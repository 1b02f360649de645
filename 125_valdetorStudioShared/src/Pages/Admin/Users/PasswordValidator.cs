/*
 * Checks a password reset form: Password must be 8 to 64 characters and include an uppercase
 * letter, a lowercase letter, a digit and one of @ ! ? *.
 */
using FluentValidation;
using valdetor.Studio.Shared.Pages.Admin.Identity;

namespace valdetor.Studio.Shared.Pages.Admin.Users
{
    public class PasswordValidator : AbstractValidator<ResetPasswordDTO>
    {
        public PasswordValidator()
        {
            // Each Matches is unanchored, so one matching character anywhere passes it.
            RuleFor(p => p.Password).NotEmpty().Length(8, 64)
            .Matches(@"[A-Z]+").WithMessage("Your password must contain at least one uppercase letter.")
            .Matches(@"[a-z]+").WithMessage("Your password must contain at least one lowercase letter.")
            .Matches(@"[0-9]+").WithMessage("Your password must contain at least one number.")
            .Matches(@"[\@\!\?\*]+").WithMessage("Your password must contain at least one (@!? *).");

            // The custom message is attached only to Equal.
            RuleFor(c => c.ConfirmPassword).NotEmpty().Equal(x => x.Password).WithMessage("Password don't match.");
        }
    }


}
