/*
 * Holds a timestamp with two double values, with no logic or validation.
 */
using System;

namespace valdetor.Engine.Enrichment
{
    class PredictionValues
    {
        public double minValue { get; set; }

        public double dependantValue { get; set; }

        public DateTime time { get; set; }
    }
}
