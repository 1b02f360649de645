/*
 * An empty validator class for single-value operators, with no base type and no members.
 */
using FluentValidation;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.AlertOperators;

namespace valdetor.AlertViews.Count.SingleValue;

public class AlertOperatorSingleValueValidator
{
}
