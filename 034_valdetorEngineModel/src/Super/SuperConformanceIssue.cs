/*
 * Holds one conformance issue and moves it to and from a binary stream. Key joins the rule and
 * group names, and the issue list uses it to reject issues that have neither name. SaveToStream
 * writes a version number and then the fields in a fixed order, and LoadFromStream reads them back
 * in that same order. Because of this, the two methods must change together.
 */
using valdetor.Engine.Types;
using valdetor.SuperWriter;
using System.IO;

namespace valdetor.Engine.Model.Super
{
    public sealed class SuperConformanceIssue
    {
        public SuperConformanceIssue()
        {
        }

        public SuperConformanceIssue(ConformanceIssueSourceEnum source, SeverityEnum severity, string ruleName, string ruleGroupName, string notes)
        {
            Source = source;
            Severity = severity;
            RuleName = ruleName;
            RuleGroupName = ruleGroupName;
            Notes = notes;
        }

        public int ConformanceIssueId { get; set; }

        public ConformanceIssueSourceEnum Source { get; set; } = ConformanceIssueSourceEnum.Rule;

        public SeverityEnum Severity { get; set; }

        public string RuleName { get; set; }

        public string RuleGroupName { get; set; }

        public string Notes { get; set; }

        public bool ControlFlowIssue { get; set; } = true;

        public string Key
        {
            get
            {
                return GenerateKey(RuleName, RuleGroupName);
            }
        }

        /// <summary>
        /// Joins the names as ruleName-ruleGroupName. For example, "Check" and "G1" give
        /// "Check-G1", a group alone gives just "G1", and null for both gives null.
        /// </summary>
        public static string GenerateKey(string ruleName, string ruleGroupName)
        {
            if (ruleName != null && ruleGroupName != null)
                return ruleName + "-" + ruleGroupName;

            if (ruleGroupName != null)
                return ruleGroupName;

            if (ruleName != null)
                return ruleName;

            return null;
        }

        public void SaveToStream(Stream stream)
        {
            var writer = new SuperBinaryWriter(stream);

            // Version 2 tells LoadFromStream that the ControlFlowIssue boolean follows the
            // strings.
            int version = 2;
            writer.Write(version);
            writer.Write(ConformanceIssueId);
            writer.Write((int)Source);
            writer.Write((int)Severity);
            // The three strings use the null-aware form so that null names survive the round trip,
            // and they must be read back in this order.
            writer.WriteUsingNull(RuleName, typeof(string));
            writer.WriteUsingNull(RuleGroupName, typeof(string));
            writer.WriteUsingNull(Notes, typeof(string));
            writer.Write(ControlFlowIssue);
        }

        public void LoadFromStream(Stream stream)
        {
            var reader = new SuperBinaryReader(stream);

            int version = reader.ReadInt32();
            ConformanceIssueId = reader.ReadInt32();
            Source = (ConformanceIssueSourceEnum)reader.ReadInt32();
            Severity = (SeverityEnum)reader.ReadInt32();
            RuleName = reader.ReadUsingNull(typeof(string)) as string;
            RuleGroupName = reader.ReadUsingNull(typeof(string)) as string;
            Notes = reader.ReadUsingNull(typeof(string)) as string;

            // A version-1 stream ends after Notes, so ControlFlowIssue keeps its default of true.
            if (version >= 2)
                ControlFlowIssue = reader.ReadBoolean();
        }
    }
}
