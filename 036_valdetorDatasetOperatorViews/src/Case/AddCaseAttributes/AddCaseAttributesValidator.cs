/*
 * Defines the rules that the editor checks before reporting valid input: at least two attribute
 * names must be selected, and a new attribute name must be entered. Each rule stops at its first
 * failing check, so it reports only one message.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.AddCaseAttributes
{
    internal class AddCaseAttributesValidator : AbstractValidator<OperatorAddCaseAtributes>
    {
        public AddCaseAttributesValidator()
        {
            // The Stop cascade keeps Must from running on a null array, where f.Length would
            // throw; one selected name fails only at Must, while two names pass.
            RuleFor(f => f.AttributeNames).Cascade(CascadeMode.Stop).NotNull()
                .WithMessage("There should be at least 2 attributes selected").NotEmpty()
                .WithMessage("There should be at least 2 attributes selected").Must(f => f.Length > 1)
                .WithMessage("There should be at least 2 attributes selected");

            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull()
                .WithMessage("New Attribute Name should be entered").NotEmpty()
                .WithMessage("New Attribute Name should be entered");
        }
    }
}
