/*
 * Rules for an AI report step, run from the editor's ValidateInputSettings. A step needs a
 * non-empty subject, a dashboard id other than Guid.Empty, and at least one user id or external
 * email. Each external email must pass the AspNetCoreCompatible address check. Each rule supplies
 * its own failure message.
 */
using FluentValidation;
using valdetor.Email.ActionSteps;

namespace valdetor.ActionViews.Steps.Email.AiIntelligenceReport;

public class AiIntelligenceReportValidator : AbstractValidator<AiIntelligenceReportActionStep>
{
    public AiIntelligenceReportValidator()
    {
        RuleFor(step => step.Subject)
            .NotEmpty()
            .WithMessage("Subject is required.");

        RuleFor(step => step.DashboardId)
            .NotEqual(Guid.Empty)
            .WithMessage("An AI Dashboard must be selected.");

        RuleFor(step => step)
            .Must(HasAtLeastOneRecipient)
            .WithMessage("At least one recipient (valdetor user or external email) is required.");

        RuleForEach(step => step.ExternalEmails)
            .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible)
            .WithMessage("'{PropertyValue}' is not a valid email address.");
    }

    /// <summary>
    /// A null list counts as zero, so a step with neither list set fails.
    /// </summary>
    private static bool HasAtLeastOneRecipient(AiIntelligenceReportActionStep step)
    {
        var userCount = step.EmailUserIds?.Count ?? 0;
        var externalCount = step.ExternalEmails?.Count ?? 0;
        return userCount > 0 || externalCount > 0;
    }
}
