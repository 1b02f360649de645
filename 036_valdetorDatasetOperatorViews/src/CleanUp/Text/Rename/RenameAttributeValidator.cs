using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.Rename
{
    /// <summary>
    /// Represents a validator for renaming attributes.
    /// </summary>
    internal class RenameAttributeValidator : AbstractValidator<OperatorRenameAtribute>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenameAttributeValidator"/> class.
        /// </summary>
        public RenameAttributeValidator()
        {
            // With Stop, a null value reports only the NotNull failure, not a second NotEmpty
            // message as well.
            RuleFor(f => f.AttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            // Both the new name and the new display name are required; neither may be left empty.
            RuleFor(f => f.NewAttributeDisplayName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
