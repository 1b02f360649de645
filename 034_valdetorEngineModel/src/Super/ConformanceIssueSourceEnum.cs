/*
 * Lists three conformance issue sources, numbered from 1 with no zero member.
 */
namespace valdetor.Engine.Model.Super
{
    public enum ConformanceIssueSourceEnum
    {
        Rule = 1,
        Variant = 2,
        User = 3
    }
}
