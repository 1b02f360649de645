/*
 * Describes one operator's catalog entry. It records where the entry may appear (environment and
 * access role), how it is shown (category, names, view, editor and mini view types) and which type
 * builds the operator. SetID derives the key the factory uses to de-duplicate entries, and
 * CreateInstance constructs the operator from OperatorType.
 */
using System;
using System.Text;

namespace valdetor.BlockViews
{
    public class ValdetorViewMapper
    {
        /// <summary>
        /// Defaults to All so that an unrestricted mapper passes every filter stage in
        /// GetFilteredViewMapper. BlockViewAccess below works the same way.
        /// </summary>
        public EBlockEnvironment BlockEnvironment { get; set; } = EBlockEnvironment.All;
        public valdetor.Studio.Types.EBlockType BlockType { get; set; }
        public EBlockViewAccess BlockViewAccess { get; set; } = EBlockViewAccess.All;
        public string Category { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Computed from BlockType on every read. Block types not listed in the switch get null.
        /// </summary>
        public string Documentation
        {
            get
            {
                switch (BlockType)
                {
                    case valdetor.Studio.Types.EBlockType.FilterBlockType: return "https://docs.vendor.example/studio/filters";
                    case valdetor.Studio.Types.EBlockType.CalculatorBlockType: return "https://docs.vendor.example/studio/calculators";
                    // All enrichment types share the same docs landing page.
                    case valdetor.Studio.Types.EBlockType.ActivityEnrichment: return "https://docs.vendor.example/studio/enrichments";
                    case valdetor.Studio.Types.EBlockType.CaseEnrichment: return "https://docs.vendor.example/studio/enrichments";
                    case valdetor.Studio.Types.EBlockType.EdgeEnrichment: return "https://docs.vendor.example/studio/enrichments";
                    case valdetor.Studio.Types.EBlockType.EventEnrichment: return "https://docs.vendor.example/studio/enrichments";
                    case valdetor.Studio.Types.EBlockType.OtherEnrichment: return "https://docs.vendor.example/studio/enrichments";
                    default: return null;
                }
            }
        }
        public bool Hidden { get; set; }
        public bool RequiresNewFeatures { get; set; }
        public string OperatorName { get; set; }
        public Type OperatorType { get; set; }
        public string ProcessName { get; set; }
        public bool ExcludeFromOrFilter { get; set; }
        public bool AutoTitleEnabled { get; set; }
        public Type EditorType { get; set; }
        public Type ViewType { get; set; }
        public Type MiniViewType { get; set; }
        /// <summary>
        /// Stays null until SetID runs. The factory calls SetID on every mapper it stores.
        /// </summary>
        public String ID { get; private set; }
        public double UsageFrequencyPercent { get; set; }

        /// <summary>
        /// OperatorType takes precedence over OperatorName. With OperatorType Foo and an empty
        /// ProcessName the ID is "Foo_null". With no OperatorType, OperatorName "Bar" and
        /// ProcessName "P" it is "Bar_P". Throws when both are missing.
        /// </summary>
        public void SetID()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Null, empty and a literal "null" process name all give the same ID.
            string processName = string.IsNullOrEmpty(ProcessName) ? "null" : this.ProcessName;
            if (OperatorType != null)
            {
                stringBuilder.Append(OperatorType.Name);
                stringBuilder.Append('_');
                stringBuilder.Append(processName);
                ID = stringBuilder.ToString();
                return;
            }

            if (!string.IsNullOrEmpty(OperatorName))
            {
                stringBuilder.Append(OperatorName);
                stringBuilder.Append('_');
                stringBuilder.Append(processName);
                ID = stringBuilder.ToString();
                return;
            }

            throw new InvalidOperationException($"Cannot determine uniqueness for mapper {DisplayName}");
        }

        /// <summary>
        /// Returns null both when OperatorType is unset and when construction throws, for example
        /// with no public parameterless constructor or an abstract type. Callers cannot tell these
        /// cases apart.
        /// </summary>
        public object CreateInstance()
        {
            try
            {
                if (OperatorType == null)
                {
                    return null;
                }
                return Activator.CreateInstance(OperatorType);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
