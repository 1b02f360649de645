/*
 * A mutable set of figures describing one variant and its cases, with a sample case and the case
 * rows; it has no logic of its own and the values are filled in by other code.
 */
using valdetor.SuperWriter;

namespace valdetor.Engine.Model.Super
{
    using Follows;
    using Types;

    public sealed class SuperVariantGroup
    {
        public string Variant { get; set; }

        public string VariantFullString { get; set; }

        public int CaseCount { get; set; }

        public double CaseRatio { get; set; }

        public double VariantCount { get; set; }

        public SuperCaseRow SampleCase { get; set; }

        public SuperCaseRow[] CaseRows { get; set; }

        public double ImportanceScore { get; set; }

        public int EventCount { get; set; }
    }
}
