/*
 * FluentValidation validator for case-count alert operators; it declares no rules, so every
 * instance passes.
 */
using FluentValidation;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.AlertOperators;

namespace valdetor.AlertViews.Count.CaseCount;

public class AlertOperatorCaseCountValidator : AbstractValidator<AlertOperatorCaseCount>
{
}
