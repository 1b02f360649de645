/*
 * Builds a list of activity follow pairs from the most common case variants of a case view.
 * Calculate first runs an activity-frequency filter over the view, then groups the filtered cases
 * by variant and keeps the largest groups up to MaxVariants. It builds a new view over those cases
 * and copies the pairs from that view's direct-follow matrix, ordered by edge count, into the
 * return object. The other private paths take one sample case per top variant. They pair either
 * the next distinct activity or every later one, and can attach matched event pairs with
 * working-calendar durations to each pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    public class CalculatorMainDurationPairsHelper
    {
        /// <summary>
        /// Passed to the frequency filter as MinimumPercent with MaximumPercent fixed at 1, so it
        /// is read on a 0–1 scale.
        /// </summary>
        public double MinimumActivityCaseFrequency { get; set; } = 0.1;

        public double PercentVariantCaseCoverage { get; set; } = 0.9;

        /// <summary>
        /// Caps how many variant groups FilterTopVariants keeps; FindTopVariants uses its own
        /// maxVariants argument instead.
        /// </summary>
        public int MaxVariants { get; set; } = 100;

        public FollowMethodEnum FollowMethod { get; set; } = FollowMethodEnum.EventuallyFollowsFirstToLast;

        /// <summary>
        /// Times each stage and prints the elapsed milliseconds to the console; the pairs come back
        /// in PairList of the returned object.
        /// </summary>
        public CalculatorMainDurationPairsReturn Calculate(SuperCaseView caseView)
        {
            var retVal = new CalculatorMainDurationPairsReturn();

            var timer = System.Diagnostics.Stopwatch.StartNew();

            var filterActivityFrequency = new FilterActivityFrequency()
            {
                MinimumPercent = MinimumActivityCaseFrequency,
                MaximumPercent = 1
            };

            var filteredCaseView = filterActivityFrequency.Filter(caseView);


            Console.WriteLine($"filterActivityFrequency.Filter {timer.ElapsedMilliseconds} ms");

            // Restarting makes the second printed time cover only pair extraction, not the filter.
            timer.Restart();

            DirectlyFollowsNew(caseView, filteredCaseView, retVal);

            Console.WriteLine($"DirectlyFollowsNew {timer.ElapsedMilliseconds} ms");

            return retVal;
        }

        /// <summary>
        /// Fills retVal.PairList largest EdgeCount first; a null matrix or a null pair list leaves
        /// PairList as it was.
        /// </summary>
        private void DirectlyFollowsNew(SuperCaseView caseView, SuperCaseView filteredCaseView, CalculatorMainDurationPairsReturn retVal)
        {
            // The pairs below are read from the top-variant view's matrix.
            var matrix = FilterTopVariants(filteredCaseView).DirectFollowMatrix;

            if (matrix != null)
            {
                var pairList = matrix.GetFollowPairs();

                if (pairList != null)
                {
                    // AddRange appends, so any pairs already in PairList stay ahead of these.
                    retVal.PairList.AddRange(pairList.OrderByDescending(p => p.EdgeCount).ToList());
                }
            }
        }

        /// <summary>
        /// Builds candidate pairs from each top variant's sample case. It then swaps each one for
        /// the matching pair in the filtered view's direct-follow matrix and drops those the matrix
        /// returns null for.
        /// </summary>
        private void DirectlyFollows(SuperCaseView caseView, SuperCaseView filteredCaseView, CalculatorMainDurationPairsReturn retVal)
        {
            var topVariants = FindTopVariants(caseView, filteredCaseView);

            var matrix = filteredCaseView.DirectFollowMatrix;

            var tempPairList = new List<SuperFollowPair>();

            foreach (var variant in topVariants)
            {
                if (variant.SampleCase != null)
                {
                    FillPairList(variant.SampleCase, tempPairList, filteredCaseView);
                }
            }

            if (matrix != null)
            {
                foreach (var pair in tempPairList)
                {
                    var followPair = matrix.GetFollowPair(pair.Activity1, pair.Activity2);

                    if (followPair != null)
                    {
                        retVal.PairList.Add(followPair);
                    }
                }
            }
        }

        /// <summary>
        /// Puts consecutive distinct-activity pairs straight into retVal.PairList. Each pair then
        /// gathers event pairs and durations from the unfiltered caseView, not from the filtered
        /// one.
        /// </summary>
        private void EventuallyFollowsFirstToLast(SuperCaseView caseView, SuperCaseView filteredCaseView, CalculatorMainDurationPairsReturn retVal)
        {
            var topVariants = FindTopVariants(caseView, filteredCaseView);

            foreach (var variant in topVariants)
            {
                if (variant.SampleCase != null)
                {
                    FillDirectlyFollowsPairList(variant.SampleCase, retVal.PairList, filteredCaseView);
                }
            }

            foreach (var pair in retVal.PairList)
            {
                AddAllEventuallyFollowsFirstLastCasesWithThisPair(pair, caseView);
            }
        }

        /// <summary>
        /// Orders variant groups by case count descending, then by the first case's event count
        /// ascending, and takes whole groups. Example with MaxVariants 2: groups A (50 cases), B
        /// (30 cases, 7 events) and C (30 cases, 4 events) sort as A, C, B, so A and C are kept for
        /// 80 cases. The new view reuses the source CaseTable.
        /// </summary>
        private SuperCaseView FilterTopVariants(SuperCaseView caseView)
        {
            var sortedCases = caseView.Rows.GroupBy(c => c.Variant)
                .Select(grp => new
                {
                    Variant = grp.Key,
                    Count = grp.Count(),
                    EventCount = grp.First().EventCount,
                    Grp = grp
                })
                .OrderByDescending(p => p.Count)
                .ThenBy(p => p.EventCount).ToArray();

            var totalCaseCount = caseView.Rows.Count;
            var maxCoverage = totalCaseCount * PercentVariantCaseCoverage;

            var caseCount = 0;
            var variantCount = 0;

            var newCaseList = new List<SuperCaseRow>();

            foreach (var group in sortedCases)
            {
                variantCount++;

                caseCount += group.Count;

                newCaseList.AddRange(group.Grp.ToArray());

                // The check runs after a group is added, so a MaxVariants of 0 or less still keeps
                // the first group.
                if (variantCount >= MaxVariants)
                {
                    break;
                }
            }
            return new SuperCaseView(caseView.CaseTable, newCaseList);
        }

        /// <summary>
        /// Uses the same ordering as FilterTopVariants but reads groups from the filtered view. It
        /// returns one VariantInfo per group, with the group's first case as its sample.
        /// </summary>
        private List<VariantInfo> FindTopVariants(SuperCaseView caseView, SuperCaseView filteredCaseView, int maxVariants = 100)
        {
            var sortedCases = filteredCaseView.Rows.GroupBy(c => c.Variant)
                .Select(grp => new VariantInfo
                {
                    Variant = grp.Key,
                    Count = grp.Count(),
                    SampleCase = grp.First(),
                    EventCount = grp.First().EventCount
                })
                .OrderByDescending(p => p.Count)
                .ThenBy(p => p.EventCount).ToArray();

            var totalCaseCount = caseView.Rows.Count;
            var maxCoverage = totalCaseCount * PercentVariantCaseCoverage;

            var caseCount = 0;
            var variantCount = 0;

            List<VariantInfo> returnList = new List<VariantInfo>();

            foreach (var group in sortedCases)
            {
                variantCount++;
                if (group.SampleCase != null)
                {
                    caseCount += group.Count;

                    returnList.Add(group);

                    if (variantCount >= maxVariants)
                    {
                        break;
                    }
                }
            }

            return returnList;
        }
        
        /// <summary>
        /// Cases where GetEventPair lacks either event add nothing. Each remaining case adds the
        /// working-calendar duration between the two events' raw times, computed with the view's
        /// Log.
        /// </summary>
        private void AddAllEventuallyFollowsFirstLastCasesWithThisPair(SuperFollowPair pair, SuperCaseView caseView)
        {
            var caseEventPair = caseView.Rows.Select(c => new { caseRow = c, casePair = GetEventPair(pair, c) }).Where(a => a.casePair.Item1 != null && a.casePair.Item2 != null).Select(a => a.casePair).ToList();

            foreach (var casePair in caseEventPair)
            {
                var durationValue = WorkingCalendarCalculator.CalculateDuration(casePair.Item1.TimeRaw, casePair.Item2.TimeRaw, caseView.Log);
                pair.AddEventPair(durationValue, casePair.Item1, casePair.Item2);
            }
        }

        /// <summary>
        /// Takes the first event with Activity1, then keeps the last later event with Activity2,
        /// giving a first-to-last span. Example: events A, B, C, B with pair (A, B) give index 0
        /// and index 3. With pair (B, A) the second item is null because no A follows the first B.
        /// </summary>
        private (SuperEventRow activity1, SuperEventRow activity2) GetEventPair(SuperFollowPair pair, SuperCaseRow caseRow)
        {
            SuperEventRow? retVal1 = null;
            SuperEventRow? retVal2 = null;

            for (var  i = 0; i < caseRow.Events.Length; i++)
            {
                if (retVal1 == null)
                {
                    var activity1 = caseRow.Events[i];
                    if (activity1.Activity == pair.Activity1)
                    {
                        retVal1 = activity1;
                    }
                } else
                {
                    var activity2 = caseRow.Events[i];
                    if (activity2.Activity == pair.Activity2)
                    {
                        retVal2 = activity2;
                    }
                }
            }
            return (retVal1, retVal2);
        }

        /// <summary>
        /// Reduces the case to distinct activities in first-occurrence order and pairs each with
        /// the next one. Example: A, B, A, C becomes A, B, C and gives (A,B) and (B,C). A name
        /// missing from the filtered activities drops both pairs it sits in and is not bridged
        /// over.
        /// </summary>
        private void FillDirectlyFollowsPairList(SuperCaseRow caseRow, List<SuperFollowPair> pairList, SuperCaseView filteredCaseView)
        {
            var reducedList = new List<string>();
            foreach (var activity in caseRow.Events.Select(p => p.Activity))
            {
                if (!reducedList.Contains(activity))
                {
                    reducedList.Add(activity);
                }
            }

            var activities = filteredCaseView.GetAllActivities();

            for (var index = 0; index < reducedList.Count - 1; index++)
            {
                var activityName1 = reducedList[index];
                var activityName2 = reducedList[index + 1];

                // FirstOrDefault returns the name itself or null, so this is a membership test
                // against the filtered view's activities.
                var activity1 = activities.Where(p => p == activityName1).FirstOrDefault();
                var activity2 = activities.Where(p => p == activityName2).FirstOrDefault();

                if (activity1 != null && activity2 != null)
                {
                    AddPairIfNotAlreadyAdded(pairList, activity1, activity2);
                }
            }
        }

        /// <summary>
        /// Pairs each distinct activity with every later one. A, B, C gives (A,B), (A,C) and (B,C),
        /// that is n·(n−1)/2 candidates for n distinct activities before filtering.
        /// </summary>
        private void FillPairList(SuperCaseRow caseRow, List<SuperFollowPair> pairList, SuperCaseView filteredCaseView)
        {
            var reducedList = new List<string>();
            foreach (var activity in caseRow.Events.Select(p => p.Activity))
            {
                if (!reducedList.Contains(activity))
                {
                    reducedList.Add(activity);
                }
            }

            var activities = filteredCaseView.GetAllActivities();

            for (var index1 = 0; index1 < reducedList.Count - 1; index1++)
            {
                var activityName1 = reducedList[index1];

                for (var index2 = index1 + 1; index2 < reducedList.Count; index2++)
                {
                    var activityName2 = reducedList[index2];

                    var activity1 = activities.Where(p => p == activityName1).FirstOrDefault();
                    var activity2 = activities.Where(p => p == activityName2).FirstOrDefault();

                    if (activity1 != null && activity2 != null)
                    {
                        AddPairIfNotAlreadyAdded(pairList, activity1, activity2);
                    }
                }
            }
        }

        /// <summary>
        /// Compares ordered names, so (A,B) and (B,A) are separate entries; the first insertion
        /// fixes a pair's position in the list.
        /// </summary>
        private static void AddPairIfNotAlreadyAdded(List<SuperFollowPair> pairList, string activity1, string activity2)
        {
            if (!pairList.Where(p => p.Activity1 == activity1 && p.Activity2 == activity2).Any())
            {
                var pair = new SuperFollowPair(activity1, activity2);
                pairList.Add(pair);
            }
        }
    }
}
