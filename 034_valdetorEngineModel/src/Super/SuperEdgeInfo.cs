/*
 * Describes one directed edge between two named activities, with its display color, description
 * and optional conformance details. UpdateRuleSeverityIfHigher sets the severity and sets the
 * source to Rule.
 */
using valdetor.Engine.Types;
using valdetor.SuperWriter;

namespace valdetor.Engine.Model.Super
{
    public sealed class SuperEdgeInfo
    {
        public SuperEdgeInfo()
        {
        }

        public SuperEdgeInfo(string activityName1, string activityName2, string color)
        {
            ActivityName1 = activityName1;
            ActivityName2 = activityName2;
            Color = color;
        }

        public string ActivityName1 { get; set; }

        public string ActivityName2 { get; set; }

        public SeverityEnum? ConformanceIssueSeverity { get; set; }

        public ConformanceIssueSourceEnum? ConformanceSource { get; set; }

        public string ConformanceNotes { get; set; }

        public string Color { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Overwrites the severity when the source is missing or is not Rule, or when the severity
        /// is unset or lower, comparing enum values. For example, an edge from another source is
        /// set to Rule even if its old severity was higher.
        /// </summary>
        public void UpdateRuleSeverityIfHigher(SeverityEnum severity)
        {
            if (ConformanceSource == null || ConformanceSource != ConformanceIssueSourceEnum.Rule ||
                ConformanceIssueSeverity == null || ConformanceIssueSeverity < severity)
            {
                ConformanceIssueSeverity = severity;
                ConformanceSource = ConformanceIssueSourceEnum.Rule;
            }
        }
    }
}
