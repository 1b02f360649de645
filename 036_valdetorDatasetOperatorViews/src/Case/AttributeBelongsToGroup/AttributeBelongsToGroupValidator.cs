/*
 * FluentValidation rules for the attribute-belongs-to-group operator, requiring column name, group
 * list and new attribute name each to be present and non-empty.
 */
using FluentValidation;
using valdetor.Engine.DatasetOperators.Attribute;

#nullable enable
namespace valdetor.DatasetOperatorViews.Case.AttributeBelongsToGroup
{
    internal class AttributeBelongsToGroupValidator : AbstractValidator<OperatorAttributeBelongsToGroup>
    {
        public AttributeBelongsToGroupValidator() : base()
        {
            // CascadeMode.Stop makes a null value report only the NotNull failure, skipping
            // NotEmpty.
            RuleFor(f => f.ColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.GroupList).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
#nullable restore
