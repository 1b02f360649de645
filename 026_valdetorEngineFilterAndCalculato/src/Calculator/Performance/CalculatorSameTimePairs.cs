/*
 * Finds activity pairs whose events have ambiguous timing and reports those whose direct-follow
 * event pairs still include at least one pair with a determinable order. For each case, events are
 * flagged as trouble when they are date-only on a day shared with other events, or share an exact
 * timestamp with another event. The distinct activities of flagged events are expanded into every
 * ordered pair, and each pair is looked up in the case view's direct-follow matrix and counted
 * with KnownOrder. Calculate wraps this in progress reporting and turns any exception into an
 * error output that still carries the empty pair table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    public class CalculatorSameTimePairs : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent = null;

        /// <summary>
        /// Column names for the pair table: the stored column name is the constant's value itself,
        /// while the caption set in CreatePairTable carries the readable label.
        /// </summary>
        public const string KnownOrderPairCountColumnName = "KnownOrderPairCountColumnName";

        public const string Activity1CountColumnName = "Activity1CountColumnName";

        public const string ConfidenceColumnName = "ConfidenceColumnName";

        public const string SameTimeCountColumnName = "SameTimeCountColumnName";

        public const string DateVsTimeCountColumnName = "DateVsTimeCountColumnName";

        /// <summary>
        /// No precondition is checked; every case view is accepted.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Builds the table schema first, fills it, then reports 100 percent progress; a throwing
        /// progress subscriber is logged and ignored, so the filled table is still returned.
        /// </summary>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            try
            {
                var result = new CalculatorOutputBase();

                var check = IsCaseViewValid(caseView);
                if (!check.IsOk)
                {
                    result.Result = check;
                    return result;
                }

                var table = CreatePairTable();

                FillTable(caseView, table);

                try
                {
                    ProgressEvent?.Invoke(100);
                }
                catch (Exception exception)
                {
                    valdetor.SuperLogging.Log.Error(exception, exception.Message ?? "");
                }

                result.Tables = new DataTable[] { table };

                return result;
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, "PairPerformanceOutput.Calculate error: " + ex.Message);
                // Any failure while filling gives an output with a fresh empty pair table and the
                // exception attached.
                return EmptyResultWithError("PairPerformanceOutput.Calculate - Unknown System Error", ex);
            }
        }

        /// <summary>
        /// Forwards a progress percentage to ProgressEvent, ignoring null event args.
        /// </summary>
        private void Miner_CreateListProgressChanged(System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (e != null)
            {
                ProgressEvent?.Invoke(e.ProgressPercentage);
            }
        }

        /// <summary>
        /// The result that is sent back when an error is encountered.  Will generate an output empty model.
        /// </summary>
        /// <param name="errorMessage">The error message that you want to attach to the response</param>
        /// <param name="exception">An optional exception that will be included in the response</param>
        /// <returns>The output we are going to use to send back to the caller</returns>
        private CalculatorOutputBase EmptyResultWithError(string errorMessage, Exception exception = null)
        {
            // Uses the same schema as a successful run, so consumers find the same columns on
            // error.
            var table = CreatePairTable();
            var calculatorResult = new CalculatorOutputBase()
            {
                OperatorName = this.GetType().Name ?? "",
                Tables = new DataTable[] { table },
                Result = new CalculatorResult(false),
                RemovedCaseView = null
            };

            calculatorResult.Result.AddErrorMessage(errorMessage);
            calculatorResult.Result.Exception = exception;

            return calculatorResult;
        }


        /// <summary>
        /// Flags trouble events per case and takes the distinct activities among them. Adds one row
        /// per ordered activity pair that the direct-follow matrix holds and that has at least one
        /// event pair in known order; pairs not in the matrix, or with no such event pair, are left
        /// out.
        /// </summary>
        private void FillTable(SuperCaseView caseView, DataTable table)
        {
            var troubleEvents = new List<SuperEventRow>();

            foreach (var c in caseView.Rows)
            {
                AddTroubleEvents(troubleEvents, c);
            }

            var notTroubleEvents = caseView.GetAllEvents().Except(troubleEvents).ToList();

            caseView.Log.GenerateCaseViewFromEventRows(troubleEvents, false);

            Console.WriteLine($"troubleEvents.Count: {troubleEvents.Count}, notTroubleEvents.Count: {notTroubleEvents.Count}");

            // Distinct activity names among flagged events, in first-seen order; only these seed
            // the candidate pairs.
            var activitiesWithTroubleEvents = troubleEvents.DistinctBy(p => p.Activity).Select(p => p.Activity).ToArray();

            var allPairs = GenerateTroublePairs(activitiesWithTroubleEvents);

            foreach (var pair in allPairs)
            {
                int knownOrderCount = 0;

                // A missing matrix, or a pair the matrix does not hold, gives null, and that pair
                // produces no row.
                var troublePair = caseView.DirectFollowMatrix?.GetFollowPair(pair.Activity1, pair.Activity2);

                if (troublePair != null)
                {
                    // look through all the event pairs and check for knows order
                    foreach (var eventPair in troublePair.EventPairList)
                    {
                        // Event pairs with a missing side are skipped rather than counted.
                        if (eventPair.First != null && eventPair.Second != null && KnownOrder(eventPair.First, eventPair.Second))
                        {
                            knownOrderCount++;
                        }
                    }
                }

                // if we have trouble pairs that are in an known order lets add it
                if (troublePair != null && troublePair.EventPairList.Count > 0 && knownOrderCount > 0)
                {
                    // Only the pair label, both activity names and the known-order count are
                    // written here.
                    var newRow = table.NewRow();
                    newRow["Activity Pair"] = pair.Activity1 + "->" + pair.Activity2;
                    newRow["Activity1"] = pair.Activity1;
                    newRow["Activity2"] = pair.Activity2;
                    newRow[KnownOrderPairCountColumnName] = knownOrderCount;
                    table.Rows.Add(newRow);
                }
            }
        }


        /// <summary>
        /// Expands activities into every ordered pair of two different activities: n activities
        /// give n*(n-1) pairs. For example, A, B, C give A-&gt;B, B-&gt;A, A-&gt;C, C-&gt;A,
        /// B-&gt;C, C-&gt;B; zero or one activity gives an empty list.
        /// </summary>
        private List<SuperFollowPair> GenerateTroublePairs(string[] troubleActivities)
        {
            var output = new List<SuperFollowPair>();
            for (int i = 0; i < troubleActivities.Length - 1; i++)
            {
                for (int j = i + 1; j < troubleActivities.Length; j++)
                {
                    // we have them in both directions
                    output.Add(new SuperFollowPair(troubleActivities[i], troubleActivities[j]));
                    output.Add(new SuperFollowPair(troubleActivities[j], troubleActivities[i]));
                }
            }
            return output;
        }


        /// <summary>
        /// Order is known when the timestamps differ and both carry a time of day or both are
        /// date-only. Example: 09:00 then 09:30 on one day gives true; a date-only event against
        /// one at 14:00 gives false; two date-only events on different days give true; identical
        /// timestamps give false.
        /// </summary>
        private bool KnownOrder(SuperEventRow first, SuperEventRow second)
        {
            if (first.TimeRaw == second.TimeRaw)
            {
                return false;
            }

            if (first.TimeRaw.TimeOfDay == TimeSpan.Zero)
            {
                if (second.TimeRaw.TimeOfDay > TimeSpan.Zero)
                {
                    return false;
                }
            }

            if (first.TimeRaw.TimeOfDay > TimeSpan.Zero)
            {
                if (second.TimeRaw.TimeOfDay == TimeSpan.Zero)
                {
                    return false;
                }
            }

            // we know the order of the pair.  So we are done here.
            return true;
        }

        /// <summary>
        /// Add trouble events to the trouble event list
        /// </summary>
        /// <param name="troubleEvents"></param>
        /// <param name="c"></param>
        private static void AddTroubleEvents(List<SuperEventRow> troubleEvents, SuperCaseRow c)
        {
            // Works on a copy of the case's events, collecting flagged ones in removeFromList
            // before appending them to the shared list.
            var eventListForCase = new List<SuperEventRow>(c.Events);
            var removeFromList = new List<SuperEventRow>();
            // identify events with same date
            foreach (var dateGroup in eventListForCase.GroupBy(e => e.TimeRaw.Date).Select(dateGroup => dateGroup).ToArray())
            {
                var eventsByDate = dateGroup.ToArray();
                // Example on one day: A at 00:00, B at 10:00, C at 10:00. This pass flags A as
                // date-only among several events, and the next pass flags B and C for sharing a
                // timestamp. A date-only event alone on its day is not flagged.
                if (eventsByDate.Length > 1)
                {
                    // we have more than one events with the same date
                    foreach (var e in eventsByDate)
                    {
                        if (e.TimeRaw.TimeOfDay == TimeSpan.Zero)
                        {
                            // no time information, so it is only a problem.
                            removeFromList.Add(e);
                        }
                    }
                }
            }
            // identify events with same time
            foreach (var timeGroup in eventListForCase.Except(removeFromList).ToList().GroupBy(e => e.TimeRaw).Select(timeGroup => timeGroup).ToArray())
            {
                // Events flagged by the date pass are excluded before grouping, so they are not
                // added a second time.
                var eventsByTime = timeGroup.ToArray();
                if (eventsByTime.Length > 1)
                {
                    // we have more than one events with the same timestamp
                    foreach (var e in eventsByTime)
                    {
                        removeFromList.Add(e);
                    }
                }
            }
            // The shared list accumulates across cases, so it ends up holding trouble events from
            // the whole view.
            troubleEvents.AddRange(removeFromList);
        }

        /// <summary>
        /// Eight columns: the pair label, the two activity names, and integer and double columns
        /// keyed by the public name constants.
        /// </summary>
        private static DataTable CreatePairTable()
        {
            var table = new DataTable("Same Time Pairs")
            {
                Columns =
                {
                    new DataColumn()
                    {
                        ColumnName = "Activity Pair",
                        DataType = typeof(string),
                        Caption = "Activity Pair"
                    },

                    new DataColumn()
                    {
                        ColumnName = "Activity1",
                        DataType = typeof(string),
                        Caption = "Activity 1"
                    },

                    new DataColumn()
                    {
                        ColumnName = "Activity2",
                        DataType = typeof(string),
                        Caption = "Activity 2"
                    },

                    new DataColumn()
                    {
                        ColumnName = KnownOrderPairCountColumnName,
                        DataType = typeof(Int32),
                        Caption = "Known Order Pair Count"
                    },

                    new DataColumn()
                    {
                        ColumnName = Activity1CountColumnName,
                        DataType = typeof(Int32),
                        Caption = "Activity1 Count"
                    },

                    new DataColumn()
                    {
                        ColumnName = ConfidenceColumnName,
                        DataType = typeof(double),
                        Caption = "Confidence"
                    },

                    new DataColumn()
                    {
                        ColumnName = SameTimeCountColumnName,
                        DataType = typeof(Int32),
                        Caption = "Same Time Pair Count"
                    },

                    new DataColumn()
                    {
                        ColumnName = DateVsTimeCountColumnName,
                        DataType = typeof(Int32),
                        Caption = "Date vs Time Pair Count"
                    }
                }
            };
            return table;
        }

        /// <summary>
        /// Serializes the calculator itself with JsonSuperConverter.
        /// </summary>
        public string SaveSettingsToString()
        {
            return JsonSuperConverter.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
        }
    }
}
