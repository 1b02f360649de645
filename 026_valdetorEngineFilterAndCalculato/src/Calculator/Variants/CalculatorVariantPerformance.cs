/*
 * Groups the rows of a case view by variant, drops groups with fewer cases than MinCaseCount,
 * sorts the groups by one chosen duration statistic and keeps the first MaxVariants of them as
 * rows of a DataTable. Only the statistic used as the sort key is computed before sorting;
 * CalculateTheRest fills in the other statistics afterwards, for the kept groups alone. Each
 * VariantGroup caches its case durations, so all statistics of one group read one array, in the
 * unit DurationType sets. Settings can be written to and read from JSON text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Variants
{
    public class CalculatorVariantPerformance : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Upper bound on the number of rows in the output table; zero makes Calculate return the
        /// empty table at once.
        /// </summary>
        public int MaxVariants { get; set; } = 10;

        public StatisticsValuesEnum StatisticsSortValue { get; set; } = StatisticsValuesEnum.MeanDuration;

        public SortOrderEnum SortOrder { get; set; } = SortOrderEnum.Descending;

        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.Days;

		/// <summary>
		/// Groups with fewer cases than this are dropped before sorting; zero or a negative value
		/// keeps every group.
		/// </summary>
		public int MinCaseCount { get; set; } = 10;

        /// <summary>
        /// Raised once with 100 after the table is filled; the early returns in Calculate never
        /// raise it.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

		public string ToEnglish( SuperCaseView caseView )
        {
            return null;
        }

		public ValidationAndSuggestionReturn ValidateAndSuggest( SuperCaseView caseView )
        {
            return new ValidationAndSuggestionReturn( ValidationAndSuggestionResultEnum.NotImplemented );
        }

		/// <summary>
		/// The calculator reads only the cases and events of the view, so any view will do;
		/// a missing view is an error.
		/// </summary>
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			var result = new CalculatorResult(caseView != null);
			if (caseView == null)
				result.MessageList.Add("No case view to calculate on.");
			return result;
		}

		/// <summary>
		/// This calculator will group all Variants together and calculate a performance for each of them.
		/// The performance data will be returned in a DataTable. This datatable will be Filtered and sorted 
		/// by the parameters that are set.
		/// </summary>
		public CalculatorOutputBase Calculate( SuperCaseView caseView )
        {
            // An empty table with all columns is built up front and handed to the result, which is
            // what the early returns below give back.
            var table = CreateTable();
            var result = new CalculatorOutputBase( GetType().ToString(), null, table );

            // caseView must not be null here; IsCaseViewValid is the check for that.
            if ( caseView.Rows.Count == 0 )
                return result;

			if ( MaxVariants == 0 )
                return result;

            // The query is deferred, so grouping and the MinCaseCount filter run in one pass when
            // it is materialised below. For example, variants A, A, B with MinCaseCount 2 leave
            // only A.
            var sort = caseView.Rows.GroupBy( c => c.Variant ).Select( grp => new VariantGroup
            {
                Variant = grp.Key,
                Rows = grp.ToArray()
            } );

            if ( MinCaseCount > 0 )
            {
                sort = sort.Where( p => p.CaseCount >= MinCaseCount );
            }

            // Materialised once so that the Calculate methods store statistics on the same
            // VariantGroup objects that the sort and FillTable later read; re-enumerating the
            // query would build fresh groups without them.
            var variantGroups = sort.ToArray();

            IEnumerable< VariantGroup > sorted = null;

            // Only the statistic that serves as the sort key is computed here, for every surviving
            // group. A sort value not listed leaves sorted null, which ends in an empty result.
            switch ( StatisticsSortValue )
            {
                // Case count comes straight from the rows, so no statistic needs computing before
                // this sort.
                case StatisticsValuesEnum.CaseCount:
                    if ( SortOrder == SortOrderEnum.Ascending )
                        sorted = variantGroups.OrderBy( p => p.CaseCount );
                    else
                        sorted = variantGroups.OrderByDescending( p => p.CaseCount );
                    break;
                case StatisticsValuesEnum.MeanDuration:
                    CalculateMeans( variantGroups );

                    if ( SortOrder == SortOrderEnum.Ascending )
                        sorted = variantGroups.OrderBy( p => p.MeanDuration );
                    else
                        sorted = variantGroups.OrderByDescending( p => p.MeanDuration );
                    break;
                case StatisticsValuesEnum.MedianDuration:
                    CalculateMedian( variantGroups );

                    if ( SortOrder == SortOrderEnum.Ascending )
                        sorted = variantGroups.OrderBy( p => p.MedianDuration );
                    else
                        sorted = variantGroups.OrderByDescending( p => p.MedianDuration );
                    break;
                case StatisticsValuesEnum.MaximumDuration:
                    CalculateMaxDurations( variantGroups );

                    if ( SortOrder == SortOrderEnum.Ascending )
                        sorted = variantGroups.OrderBy( p => p.MaxDuration );
                    else
                        sorted = variantGroups.OrderByDescending( p => p.MaxDuration );
                    break;
                case StatisticsValuesEnum.TotalDuration:
                    CalculateTotalDurations( variantGroups );

                    if ( SortOrder == SortOrderEnum.Ascending )
                        sorted = variantGroups.OrderBy( p => p.TotalDuration );
                    else
                        sorted = variantGroups.OrderByDescending( p => p.TotalDuration );
                    break;
            }

            // Reached when no group passed the MinCaseCount filter or the sort value had no case.
            if ( sorted == null || !sorted.Any() )
                return result;

            // The sorts are stable, so groups with equal keys keep the order in which GroupBy
            // first met their variants. For example, 25 groups with the default settings keep the
            // 10 with the largest mean duration.
            var sortedArray = sorted.Take( MaxVariants ).ToArray();
            // The other statistics are computed only for the kept groups, not for those that Take
            // dropped.
            CalculateTheRest( sortedArray );
            // FillTable builds a new table, so the empty table given to the result is replaced
            // rather than filled.
            var filledTable = FillTable( caseView, sortedArray );
            result.Tables = new[] { filledTable };

            // A throwing progress handler is logged and swallowed, so the computed result is still
            // returned.
            try
            {
                ProgressEvent?.Invoke( 100 );
            }
            catch ( Exception ex )
            {
                valdetor.SuperLogging.Log.Error( ex, ex.Message ?? "" );
            }

			return result;
        }

        /// <summary>
        /// Skips the statistic already computed as the sort key. When sorting by CaseCount, none of
        /// the four was computed before, so all of them run here.
        /// </summary>
        private void CalculateTheRest( VariantGroup[] categories )
        {
            if ( StatisticsSortValue != StatisticsValuesEnum.MeanDuration )
            {
                CalculateMeans( categories );
            }

            if ( StatisticsSortValue != StatisticsValuesEnum.MedianDuration )
            {
                CalculateMedian( categories );
            }

            if ( StatisticsSortValue != StatisticsValuesEnum.MaximumDuration )
            {
                CalculateMaxDurations( categories );
            }

            if ( StatisticsSortValue != StatisticsValuesEnum.TotalDuration )
            {
                CalculateTotalDurations( categories );
            }
        }

        /// <summary>
        /// Writes one row per group, in sorted order. The label is the first row's VariantName when
        /// it has one; otherwise it is a two-digit position label, so the third group becomes
        /// Variant03.
        /// </summary>
        private static DataTable FillTable( SuperCaseView caseView, VariantGroup[] sortedArray )
        {
            var dataTable = CreateTable();
            var count = 1;
            foreach ( var p in sortedArray )
            {
                var dataRow = dataTable.NewRow();
                var superCaseRow = p.Rows?.FirstOrDefault();
                if ( superCaseRow != null && superCaseRow.VariantName != null )
                    dataRow[ "Variant" ] = superCaseRow.VariantName;
                else
                    dataRow[ "Variant" ] = $"Variant{count:00}";

                dataRow[ "CaseCount" ] = p.CaseCount;
                dataRow[ "MeanDuration" ] = p.MeanDuration;
                dataRow[ "MedianDuration" ] = p.MedianDuration;
                dataRow[ "MaxDuration" ] = p.MaxDuration;
                dataRow[ "TotalDuration" ] = p.TotalDuration;
                if ( p.Rows != null )
                {
                    // Each row carries a view over the shared case table limited to this group's
                    // rows. The column was created as CaseView; the lookup by name still finds it
                    // because DataTable column names match case-insensitively when no column of
                    // the exact case exists.
                    dataRow[ "caseView" ] = new SuperCaseView( caseView.CaseTable, p.Rows );
                }

                dataTable.Rows.Add( dataRow );
                count++;
            }

            return dataTable;
        }

        /// <summary>
        /// Builds six typed visible columns, then appends an object column for the per-variant case
        /// view, flagged Hidden in its extended properties.
        /// </summary>
        private static DataTable CreateTable()
        {
            var dataTable = new DataTable( "CalculatorVariantPerformance" )
            {
                Columns =
                {
                    new DataColumn
                    {
                        ColumnName = "Variant",
                        DataType = typeof ( string ),
                        Caption = "Variant"
                    },
                    new DataColumn
                    {
                        ColumnName = "CaseCount",
                        DataType = typeof ( int ),
                        Caption = "Case Count"
                    },
                    new DataColumn
                    {
                        ColumnName = "MeanDuration",
                        DataType = typeof ( double ),
                        Caption = "Mean Duration"
                    },
                    new DataColumn
                    {
                        ColumnName = "MedianDuration",
                        DataType = typeof ( double ),
                        Caption = "Median Duration"
                    },
                    new DataColumn
                    {
                        ColumnName = "MaxDuration",
                        DataType = typeof ( double ),
                        Caption = "Maximum Duration"
                    },
                    new DataColumn
                    {
                        ColumnName = "TotalDuration",
                        DataType = typeof ( double ),
                        Caption = "Total Duration"
                    }
                }
            };
            var dataColumn = new DataColumn
            {
                ColumnName = "CaseView",
                DataType = typeof ( object )
            };
            dataColumn.ExtendedProperties.Add( "Hidden", true );
            dataTable.Columns.Add( dataColumn );
            return dataTable;
        }

        /// <summary>
        /// The four Calculate methods share one pattern: durations come from the group's cache, so
        /// whichever method runs first fixes the array the others reuse. A null array leaves the
        /// statistic at its previous value, 0 by default.
        /// </summary>
        private void CalculateTotalDurations( VariantGroup[] variantGroupArrays )
        {
            foreach ( var variantGroup in variantGroupArrays )
            {
                var durations = variantGroup.GetOrGenerateCaseDurations( DurationType );
                if ( durations != null )
                    variantGroup.TotalDuration = SuperStatistics.Sum( durations );
            }
        }

        private void CalculateMaxDurations( VariantGroup[] variantGroupArrays )
        {
            foreach ( var variantGroup in variantGroupArrays )
            {
                var durations = variantGroup.GetOrGenerateCaseDurations( DurationType );
                if ( durations != null )
                    variantGroup.MaxDuration = SuperStatistics.Max( durations );
            }
        }

        private void CalculateMedian( VariantGroup[] variantGroupArrays )
        {
            foreach ( var variantGroup in variantGroupArrays )
            {
                var durations = variantGroup.GetOrGenerateCaseDurations( DurationType );
                if ( durations != null )
                    variantGroup.MedianDuration = SuperStatistics.Median( durations );
            }
        }

        private void CalculateMeans( VariantGroup[] variantGroupArrays )
        {
            foreach ( var variantGroup in variantGroupArrays )
            {
                var durations = variantGroup.GetOrGenerateCaseDurations( DurationType );
                if ( durations != null )
                    variantGroup.MeanDuration = SuperStatistics.Mean( durations );
            }
        }

        /// <summary>
        /// Lists exactly the statistics the switch in Calculate handles; any other value produces
        /// an empty table.
        /// </summary>
        public static StatisticsValuesEnum[] GetValidSortValues()
        {
            return new List< StatisticsValuesEnum >()
            {
                StatisticsValuesEnum.CaseCount,
                StatisticsValuesEnum.MaximumDuration,
                StatisticsValuesEnum.MeanDuration,
                StatisticsValuesEnum.MedianDuration,
                StatisticsValuesEnum.TotalDuration
            }.ToArray();
        }

        /// <summary>
        /// Lists the units that GetOrGenerateCaseDurations converts durations into.
        /// </summary>
        public static TimeSpanDurationTypeEnum[] GetValidDurationTypes()
        {
            return new List< TimeSpanDurationTypeEnum >()
            {
                TimeSpanDurationTypeEnum.Days,
                TimeSpanDurationTypeEnum.Hours,
                TimeSpanDurationTypeEnum.Minutes,
                TimeSpanDurationTypeEnum.Seconds,
                TimeSpanDurationTypeEnum.Weeks,
                TimeSpanDurationTypeEnum.Months,
                TimeSpanDurationTypeEnum.Years
            }.ToArray();
        }

        /// <summary>
        /// Copies MaxVariants, StatisticsSortValue, SortOrder and DurationType from the parsed
        /// object. A property missing from the text comes back at its class default, so an absent
        /// MaxVariants resets it to 10. JSON text of null yields no object and leaves every setting
        /// unchanged.
        /// </summary>
        public void LoadSettingsFromText( string text )
        {
            var settings = JsonConvert.DeserializeObject< CalculatorVariantPerformance >( text );
            if ( settings != null )
            {
                MaxVariants = settings.MaxVariants;
                StatisticsSortValue = settings.StatisticsSortValue;
                SortOrder = settings.SortOrder;
                DurationType = settings.DurationType;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject( this );
        }
    }
}
