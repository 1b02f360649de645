/*
 * Describes one problem found for a standard attribute: the issue text, the attribute definition,
 * and the column name and side it concerns.
 */
using valdetor.Engine.Standards;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Process
{
    public class ValdetorAttributeIssue
    {
        public string IssueText { get; set; }
        public ValdetorAttribute Attribute { get; set; }
        public string[] MissingColumnNames { get; set; }
        public string AttributeName { get; set; }
        public AttributeType AttributeType { get; set; }
    }
}
