/*
 * Builds a table of duration statistics for pairs of activities that follow each other in a case
 * view. Calculate passes its settings to CalculatorMainDurationPairsHelper and takes the pair list
 * it returns. It then adds one row per pair, highest edge count first, skipping pairs whose share
 * of cases is not above MinimumPairCasePercent. Each row holds counts, the case share, duration
 * statistics and the pair's own case view in a hidden column. Progress is reported once, at 100,
 * after the table is built, and the settings round-trip through JSON.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    public class CalculatorMainDurationPairs : CalculatorBase, ICalculator<CalculatorMainDurationPairsOutput>
    {
        /// <summary>
        /// Column names shared by CreateTable and AddRow. AddRow writes the Max, Stdev, Sum and MAD
        /// columns through string literals equal to these values, so any change here must match
        /// those literals and CreateTable's column definitions.
        /// </summary>
        public const string CountColumnName = "Count";
        public const string CaseCountColumnName = "CaseCount";
        public const string CasePercentColumnName = "CasePercent";
        public const string MaxColumnName = "Max Duration";
        public const string MeanColumnName = "Mean Duration";
        public const string MedianColumnName = "Median Duration";
        public const string StdevColumnName = "Stdev Duration";
        public const string SumColumnName = "Sum Duration";
        public const string MADColumnName = "MAD Duration";

        // public event events
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Calculate copies this and the next three properties onto the helper, and this class
        /// reads none of them itself.
        /// </summary>
        public double MinimumActivityCaseFrequency { get; set; } = 0.1;

        public double PercentVariantCaseCoverage { get; set; } = 0.9;

        public int MaxVariants { get; set; } = 100;

        public FollowMethodEnum FollowMethod { get; set; } = FollowMethodEnum.DirectlyFollows;

        /// <summary>
        /// Exclusive lower bound on the fraction of cases that contain a pair. With 200 cases and
        /// 0.25, a pair in 50 cases gives exactly 0.25 and is dropped, while one in 51 cases gives
        /// 0.255 and gets a row.
        /// </summary>
        public double MinimumPairCasePercent { get; set; } = 0.25;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Runs the helper and turns its pairs into a single table. The result always holds exactly
        /// one table, which is empty when no pair passes AddRow's checks.
        /// </summary>
        public CalculatorMainDurationPairsOutput Calculate(SuperCaseView caseView)
        {
            CalculatorMainDurationPairsOutput output = new CalculatorMainDurationPairsOutput();

            var helper = new CalculatorMainDurationPairsHelper();
            helper.MinimumActivityCaseFrequency = MinimumActivityCaseFrequency;
            helper.PercentVariantCaseCoverage = PercentVariantCaseCoverage;
            helper.FollowMethod = FollowMethod;
            helper.MaxVariants = MaxVariants;

            // The helper gets a fresh instance on every call, so no pair data carries over between
            // calculations.
            var list = helper.Calculate(caseView).PairList;

            var table = CreateTable();

            // Sorting here fixes the row order, because AddRow only appends and filters and never
            // reorders.
            foreach (var pair in list.OrderByDescending(p => p.EdgeCount))
            {
                AddRow(caseView, table, pair);
            }

            // If a progress subscriber throws, the exception is logged and swallowed, so the
            // finished table is still returned.
            try
            {
                if (ProgressEvent != null)
                {
                    ProgressEvent(100);
                }
            }
            catch (Exception error)
            {
                valdetor.SuperLogging.Log.Error(error, error.Message ?? "");
            }

            output.Tables = new DataTable[] { table };

            return output;
        }

        private int _lastPercent = 0;

        private void Helper_Progress(double percent, bool cancel, object data)
        {
            if (_lastPercent != (int)percent)
            {
                _lastPercent = (int)percent;
                if (ProgressEvent != null)
                {
                    ProgressEvent(_lastPercent);
                }
            }
        }

        /// <summary>
        /// Appends one row for the pair, or nothing when either argument is null, the case view has
        /// no rows, the pair has no edges, or its case share is too low.
        /// </summary>
        private void AddRow(SuperCaseView caseView, DataTable table, SuperFollowPair pair)
        {
            if (pair == null || caseView == null)
            {
                return;
            }

            var caseCount = caseView.Rows.Count;
            // Returning here also keeps the share division below from dividing by zero.
            if (caseCount == 0)
            {
                return;
            }

            if (pair.EdgeCount > 0)
            {
                var pairCaseCount = 0;
                // A pair whose case view is null counts as 0 cases, which gives a share of 0, so
                // it can never pass the threshold.
                var pairCaseView = pair.GetCaseView();
                if (pairCaseView != null)
                {
                    pairCaseCount = pairCaseView.Rows.Count;
                }

                // Both counts are cast to double so the share is fractional: 30 of 120 cases gives
                // 0.25, not the 0 that integer division would give.
                var percent = (double)pairCaseCount / (double)caseCount;

                if (percent > MinimumPairCasePercent)
                {
                    var row = table.NewRow();

                    var firstActivity = pair.Activity1;
                    var secondActivity = pair.Activity2;

                    // The combined label joins the names with a hyphen, for example "A" and "B"
                    // give "A-B". It can be ambiguous when an activity name itself contains a
                    // hyphen.
                    row["Activity Pair"] = firstActivity + "-" + secondActivity;

                    row["Activity1"] = firstActivity;
                    row["Activity2"] = secondActivity;
                    row[CountColumnName] = pair.EdgeCount;
                    row[CaseCountColumnName] = pairCaseCount;
                    row[CasePercentColumnName] = percent;
                    // Each statistic comes from the pair's recorded durations and goes into a
                    // TimeSpan column.
                    row[MeanColumnName] = pair.GetDurationValue(StatisticsCalculationType.Mean);

                    row[MedianColumnName] = pair.GetDurationValue(StatisticsCalculationType.Median);
                    row["Max Duration"] = pair.GetDurationValue(StatisticsCalculationType.Max);
                    row["Stdev Duration"] = pair.GetDurationValue(StatisticsCalculationType.Stdev);
                    row["Sum Duration"] = pair.GetDurationValue(StatisticsCalculationType.Sum);
                    row["MAD Duration"] = pair.GetDurationValue(StatisticsCalculationType.MedianAbsoluteDeviation);
                    // Stores the pair's case view object so that a consumer of the table can reach
                    // the cases behind a row.
                    row["CaseView"] = pairCaseView;

                    table.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Defines the table schema: three text columns, two int counts, a double share, six
        /// TimeSpan statistics and a trailing object column. The column names must match the keys
        /// AddRow writes, or row assignment fails at run time.
        /// </summary>
        private static DataTable CreateTable()
        {
            var table = new DataTable("Pair Performance")
            {
                Columns =
                {
                    new DataColumn
                    {
                        ColumnName = "Activity Pair",
                        DataType = typeof(string),
                        Caption = "Activity Pair"
                    },
                    new DataColumn
                    {
                        ColumnName = "Activity1",
                        DataType = typeof(string),
                        Caption = "Activity 1"
                    },
                    new DataColumn
                    {
                        ColumnName = "Activity2",
                        DataType = typeof(string),
                        Caption = "Activity 2"
                    },
                    new DataColumn
                    {
                        ColumnName = CountColumnName,
                        DataType = typeof(int),
                        Caption = CountColumnName
                    },
                    new DataColumn
                    {
                        ColumnName = CaseCountColumnName,
                        DataType = typeof(int),
                        Caption = "Case Count"
                    },
                    new DataColumn
                    {
                        ColumnName = CasePercentColumnName,
                        DataType = typeof(double),
                        Caption = "Case Percent"
                    },
                    new DataColumn
                    {
                        ColumnName = "Max Duration",
                        DataType = typeof(TimeSpan),
                        Caption = "Maximum Duration"
                    },
                    new DataColumn
                    {
                        ColumnName = "Mean Duration",
                        DataType = typeof(TimeSpan),
                        Caption = "Mean Duration"
                    },
                    new DataColumn
                    {
                        ColumnName = "Median Duration",
                        DataType = typeof(TimeSpan),
                        Caption = "Median Duration"
                    },
                    new DataColumn
                    {
                        ColumnName = "Stdev Duration",
                        DataType = typeof(TimeSpan),
                        Caption = "Stdev Duration"
                    },
                    new DataColumn
                    {
                        ColumnName = "Sum Duration",
                        DataType = typeof(TimeSpan),
                        Caption = "Total Duration"
                    },
                    new DataColumn
                    {
                        ColumnName = "MAD Duration",
                        DataType = typeof(TimeSpan),
                        Caption = "Median Absolute Deviation"
                    }
                }
            };

            DataColumn dataColumn = new DataColumn
            {
                ColumnName = "CaseView",
                DataType = typeof(object),
                Caption = "CaseView"
            };

            // The "Hidden" extended property marks the case view column so that consumers can
            // leave it out of display, while its value stays available to code.
            dataColumn.ExtendedProperties.Add("Hidden", true);
            table.Columns.Add(dataColumn);

            return table;
        }

        /// <summary>
        /// Accepts every case view, including null, without inspecting it.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        /// <summary>
        /// Serializes the calculator into a string
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            // Serializes the whole calculator, so every public property, the settings included,
            // ends up in the text that LoadSettingsFromText reads back.
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Restores the variables from the JSON
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public void LoadSettingsFromText(string text)
        {
            // Deserializes into a temporary instance and copies only the five settings onto this
            // one. When the result is null, for example when the text is the JSON literal null,
            // the current values stay unchanged.
            var settings = JsonConvert.DeserializeObject<CalculatorMainDurationPairs>(text);
            if (settings != null)
            {
                MinimumActivityCaseFrequency = settings.MinimumActivityCaseFrequency;
                PercentVariantCaseCoverage = settings.PercentVariantCaseCoverage;
                FollowMethod = settings.FollowMethod;
                MaxVariants = settings.MaxVariants;
                MinimumPairCasePercent = settings.MinimumPairCasePercent;
            }
        }
    }
}
