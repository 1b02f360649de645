/*
 * Describes one problem found for a standard activity, such as its absence from the log.
 */
using valdetor.Engine.Standards;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Process
{
    public class ValdetorActivityIssue
    {
        public string IssueText { get; set; }
        public ValdetorActivity Activity { get; set; }
        public string[] MissingColumnNames { get; set; }
    }
}
