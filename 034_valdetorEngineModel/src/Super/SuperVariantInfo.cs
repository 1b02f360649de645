/*
 * A mutable set of descriptive and conformance fields for one variant, keyed elsewhere by
 * VariantFullString; null in the nullable severity and source means no value has been set.
 */
namespace valdetor.Engine.Model.Super
{
    using Follows;
    using Super;

    using SuperWriter;

    public sealed class SuperVariantInfo
    {
        public string VariantFullString { get; set; }

        public string VariantName { get; set; }

        public string VariantDescription { get; set; }

        public string VariantGroupname { get; set; }

        public Types.SeverityEnum? ConformanceIssueSeverity { get; set; }

        public ConformanceIssueSourceEnum? ConformanceSource { get; set; }

        public string ConformanceNotes { get; set; }

    }
}
