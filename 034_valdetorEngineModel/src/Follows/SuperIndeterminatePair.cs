/*
 * Collects pairs of events from two activities regardless of their order, under one key shared by
 * both orderings, and builds a case view of the distinct cases those pairs touch only when asked.
 * Adding a pair clears that cached view, so the next GetCaseView or CaseCount call rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Model.Follows
{
    public class SuperIndeterminatePair
    {
        public string Activity1 { get; }

        public string Activity2 { get; }

        public string Key { get; private set; }

        private SuperCaseView _caseView;

        public List<SuperEventPair> EventPairList { get; }

        public int PairCount => EventPairList.Count;

        public int CaseCount
        {
            get
            {
                GetCaseView();

                if (_caseView == null)
                    return 0;

                return _caseView.Rows.Count;
            }
        }

        public SuperIndeterminatePair(string activity1, string activity2)
        {
            Activity1 = activity1;
            Activity2 = activity2;

            Key = GenerateKey(activity1, activity2);
            EventPairList = new List<SuperEventPair>();
        }

        public static string GenerateKey(string activity1, string activity2)
        {
            // Puts the smaller name first, so ("B", "A") and ("A", "B") both give "A~~B".
            if (string.Compare(activity1, activity2, false) <= 0)
                return activity1 + "~~" + activity2;
            else
                return activity2 + "~~" + activity1;
        }

        public SuperCaseView GetCaseView()
        {
            if (_caseView == null)
            {
                // Takes each pair's first non-null event's case, skipping pairs with none, and
                // keeps one case per InternalCaseId.
                var cases = EventPairList
                    .Select(p => new { p, e = p.FirstNotNull })
                    .Where(a => a.e != null)
                    .Select(a => a.e.Case)
                    .DistinctBy(p => p.InternalCaseId).ToArray();

                var firstCases = cases.FirstOrDefault();

                // With no usable events the view stays null, so CaseCount returns 0 and the next
                // call tries again.
                if (firstCases != null)
                {
                    _caseView = new SuperCaseView(firstCases.Table, cases);
                }
            }

            return _caseView;
        }

        public void AddEventPair(SuperEventRow first, SuperEventRow second)
        {
            ArgumentNullException.ThrowIfNull(first, nameof(first));
            ArgumentNullException.ThrowIfNull(second, nameof(second));

            // Sorting by activity stores the lower-named activity's event first.
            var events = new[] { first, second }.OrderBy(p => p.Activity).ToArray();

            EventPairList.Add(new SuperEventPair(events[0], events[1]));

            // Drops the cached view so it includes the new pair.
            _caseView = null;
        }
    }
}
