using valdetor.Engine.Enrichment;
using FluentValidation;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.AttributeSetDisplayName
{
    /// <summary>
    /// This class validates the attributes of a given `OperatorAttributeSetDiplayName` object using FluentValidation.
    /// </summary>
    internal class AttributeSetDisplayNameValidator : AbstractValidator<OperatorAttributeSetDiplayName>
    {
        /// <summary>
        /// The AttributeSetDisplayNameValidator class is used to validate the attributes of an OperatorAttributeSetDiplayName object.
        /// </summary>
        public AttributeSetDisplayNameValidator()
        {
        }
    }
}
