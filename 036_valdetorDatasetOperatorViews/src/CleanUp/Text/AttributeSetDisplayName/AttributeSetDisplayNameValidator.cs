using valdetor.Engine.Enrichment;
using FluentValidation;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.AttributeSetDisplayName
{
    /// <summary>
    /// This class validates the attributes of a given `OperatorAttributeSetDiplayName` object using FluentValidation.
    /// </summary>
    internal partial class AttributeSetDisplayNameValidator : AbstractValidator<OperatorAttributeSetDiplayName>
    {
    }
}
