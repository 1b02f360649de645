/*
 * Rejects an alert email step that has an empty subject or no recipient user IDs.
 */
using FluentValidation;
using valdetor.Email.ActionSteps;

namespace valdetor.ActionViews.Steps.Email.Alert
{
    public class ValdetorAlertEmailValidator : AbstractValidator<AlertEmailActionStep>
    {
        public ValdetorAlertEmailValidator()
        {
            RuleFor(x => x.Subject).NotEmpty();
            RuleFor(x => x.EmailUserIds).NotEmpty();
        }
    }
}
