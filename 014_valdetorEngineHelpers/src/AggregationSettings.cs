using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using System;

namespace valdetor.Engine.Helpers
{
    /// <summary>
    /// Settings for aggregating one value column per case; an unset selection collects any event
    /// and an unset function counts.
    /// </summary>
    public class AggregationSettings
    {
        public EnumAggregateFunction AggregateFunction { get; set; } = EnumAggregateFunction.Count;

        /// <summary>
        /// A fresh Guid is made per instance and only this class can set it, so two settings
        /// objects never share a column id.
        /// </summary>
        public Guid AggregateColumnGuid { get; private set; } = Guid.NewGuid();

        public string AggregateColumnName { get; set; }

        public EventSelectionType ActivitySelection { get; set; } = EventSelectionType.All;

        /// <summary>
        /// If ActivitySelection == SpecificEventName then than this is the name of the event to collect
        /// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// The value column to aggregate
        /// </summary>
        public string ValueColumnName { get; set; }
    }
}
