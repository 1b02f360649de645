/*
 * Holds the case rows of one variant together with the duration statistics the performance
 * calculator writes into it. Case durations are computed once, converted to the requested time
 * unit and cached in CaseDurations, so later requests get the same array whatever unit they ask
 * for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Variants
{
    public class VariantGroup
    {
        public string Variant { get; set; }

        public SuperCaseRow[] Rows { get; set; }

        /// <summary>
        /// Cache filled by GetOrGenerateCaseDurations; setting it to null makes the next call
        /// recompute it.
        /// </summary>
        public double[] CaseDurations { get; set; }

        public int CaseCount
        {
            get
            {
                if ( Rows == null )
                    return 0;

                return Rows.Length;
            }
        }

        /// <summary>
        /// Taken from the first row alone; zero when there are no rows.
        /// </summary>
        public int EventCount
        {
            get
            {
                if ( Rows == null )
                    return 0;

                if ( Rows.Length == 0 )
                    return 0;

                return Rows[ 0 ].EventCount;
            }
        }

        /// <summary>
        /// The four statistics are set by the calculator and stay 0 until computed.
        /// </summary>
        public double MaxDuration { get; set; }

        public double MeanDuration { get; set; }

        public double MedianDuration { get; set; }

        public double TotalDuration { get; set; }

        public double[] GetOrGenerateCaseDurations( TimeSpanDurationTypeEnum durationType )
        {
            // Once cached, the array is returned as is, even when durationType differs from the
            // unit it was built with.
            if ( CaseDurations != null )
                return CaseDurations;

            if ( Rows == null )
                return Array.Empty< double >();

            // Each row's duration is computed once into the dictionary, and the unit conversion
            // below reads it from there.
            var durationCache = new Dictionary< SuperCaseRow, TimeSpan >();

            foreach ( var row in Rows )
            {
                durationCache[ row ] = row.GetCaseDuration();
            }

            // A unit without a case below leaves this empty array, and the empty array is still
            // cached.
            var result = Array.Empty< double >();
            switch ( durationType )
            {
                case TimeSpanDurationTypeEnum.Seconds:
                    result = Rows.Select( p => durationCache[ p ].TotalSeconds ).ToArray();
                    break;
                case TimeSpanDurationTypeEnum.Minutes:
                    result = Rows.Select( p => durationCache[ p ].TotalMinutes ).ToArray();
                    break;
                case TimeSpanDurationTypeEnum.Hours:
                    result = Rows.Select( p => durationCache[ p ].TotalHours ).ToArray();
                    break;
                case TimeSpanDurationTypeEnum.Days:
                    result = Rows.Select( p => durationCache[ p ].TotalDays ).ToArray();
                    break;
                case TimeSpanDurationTypeEnum.Weeks:
                    result = Rows.Select( p => durationCache[ p ].TotalDays / 7 ).ToArray();
                    break;
                case TimeSpanDurationTypeEnum.Months:
                    // A month is taken as an average of 365/12, about 30.42 days, so 60 days is
                    // about 1.97 months. Years below use 365 days, with no leap days.
                    var daysPerMonth = 365.0 / 12.0;
                    result = Rows.Select( p =>
                            durationCache[ p ].TotalDays / daysPerMonth )
                        .ToArray();
                    break;
                case TimeSpanDurationTypeEnum.Years:
                    result = Rows.Select( p => durationCache[ p ].TotalDays / 365 ).ToArray();
                    break;
            }

            // Cached so that later statistic calls reuse this array instead of recomputing every
            // duration.
            CaseDurations = result;
            return result;
        }
    }
}
