/*
 * Holds one aggregation outcome: the settings used, a result value with its data type, and the
 * rows it drew on. Each settings constructor fills either Cases or Events, leaving the other null.
 */
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;
using System.Collections.Generic;
using System;

namespace valdetor.Engine.Helpers
{
    public class AggregationResult
    {
        /// <summary>
        /// Leaves Events and Cases null, and their private setters mean outside code cannot assign
        /// them later.
        /// </summary>
        public AggregationResult() { }

        public AggregationResult(AggregationSettings aggregationSettings, IEnumerable<SuperCaseRow> cases)
        {
            AggregationSettings = aggregationSettings;
            Cases = cases;
        }

        public AggregationResult(AggregationSettings aggregationSettings, IEnumerable<SuperEventRow> events)
        {
            AggregationSettings = aggregationSettings;
            Events = events;
        }


        /// <summary>
        /// Stays Unknown unless a caller sets it.
        /// </summary>
        public TypeEnum DataType { get; set; } = TypeEnum.Unknown;
        public Object Value { get; set; }

        public AggregationSettings AggregationSettings { get; set; }

        public IEnumerable<SuperEventRow> Events { get; private set; }

        public IEnumerable<SuperCaseRow> Cases { get; private set; }
    }
}
