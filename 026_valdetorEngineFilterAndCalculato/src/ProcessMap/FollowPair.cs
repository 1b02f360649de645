/*
 * Collects the occurrences of one follows relation between two activities, given as integer
 * indexes, with -2 and -1 standing for the start and end of a case. Each occurrence is an
 * EventPair. Adding one records the owning log from the first pair whose case is known and clears
 * the cached duration statistics, which are rebuilt from all pair durations on the next read.
 * CreateCaseView needs that log and builds a view over the distinct cases behind the pairs.
 */
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;


namespace valdetor.Engine.FilterAndCalculator.ProcessMap
{
    public class FollowPair
    {
        public const int StartIndex = -2;
        public const int EndIndex = -1;

        public FollowPair(int first, int second)
        {
            First = first;
            Second = second;

            // Identifies the pair as text, so First 3 and Second 7 give "3|7" and a start pair
            // into 7 gives "-2|7".
            Key = $"{First}|{Second}";

            _eventPairList = new List<EventPair>();
        }

        /// <summary>
        /// Taken from the first added pair whose case can be found and not replaced afterwards.
        /// </summary>
        private SuperLog _log = null;

        private SuperCaseView _caseView = null;
        public int First { get; private set; }

        public int Second { get; private set; }
        public string Key { get; private set; }

        private readonly List<EventPair> _eventPairList;
        public List<EventPair> EventPairList => _eventPairList;

        /// <summary>
        /// Prefers the case of the first event and falls back to the last one, because start and
        /// end pairs leave one side null.
        /// </summary>
        private static SuperCaseRow GetCaseFromOneOfTheEvents(EventPair e)
        {
            if (e.First != null)
            {
                return e.First.Case;
            }

            if (e.Last != null)
            {
                return e.Last.Case;
            }

            return null;
        }

        public void AddEventPair(EventPair newPair)
        {
            _eventPairList.Add(newPair);
            var x = GetCaseFromOneOfTheEvents(newPair);
            if (x != null && _log == null)
            {
                _log = x.GetLog();
            }
            durationStats = null;
        }

        public SuperCaseView CaseView => _caseView;
        /// <summary>
        /// Unlike the other overload, this one takes the log from the given case, so the case must
        /// not be null while no log is set yet.
        /// </summary>
        public void AddEventPair(SuperCaseRow superCase, EventPair newPair)
        {
            _eventPairList.Add(newPair);
            if (_log == null)
            {
                _log = superCase.GetLog();
            }
            durationStats = null;
        }

        public void CreateCaseView()
        {
            if (_eventPairList == null)
            {
                throw new ArgumentNullException("_eventPairList == null");
            }
            if (_log == null)
            {
                throw new InvalidOperationException("Cannot create case view - log is null");
            }

            // Cases are reached through the events, so pairs with both sides null are skipped.
            // DistinctBy on InternalCaseId keeps a case once even when it contributes several
            // pairs.
            var caseQuery = (from eventPair in _eventPairList
                            let q = new { eventPair, caseRow = GetCaseFromOneOfTheEvents(eventPair) }
                            where q.caseRow != null
                            select q.caseRow);
            if (caseQuery == null)
            {
                throw new ArgumentNullException("caseQuery == null");
            }

            var caseArray = caseQuery.ToArray();
            if (caseArray == null)
            {
                throw new ArgumentNullException("caseArray == null");
            }

            var distinctCases = caseArray.DistinctBy(p => p.InternalCaseId);
            if (distinctCases == null)
            {
                throw new ArgumentNullException("distinctCases == null");
            }

            _caseView = new SuperCaseView(_log.CaseTable, distinctCases);

        }

        private int _count = 0;
        /// <summary>
        /// Returns the number of stored event pairs when there are any, and otherwise the value
        /// last assigned through the setter, which is zero by default.
        /// </summary>
        public int Count
        {
            get
            {
                if (_eventPairList.Count > 0)
                {
                    return _eventPairList.Count;
                }
                return _count;
            }

            set => _count = value;
        }

        public TimeSpan DurationMean => GetCalculatorDurationStats().Mean;

        public TimeSpan DurationSum => GetCalculatorDurationStats().Sum;

        public TimeSpan DurationMedian => GetCalculatorDurationStats().Median;

        public TimeSpan DurationStdev => GetCalculatorDurationStats().Stdev;

        public TimeSpan DurationMax => GetCalculatorDurationStats().Max;

        public TimeSpan DurationMAD => GetCalculatorDurationStats().MAD;

        private DurationStats durationStats = null;

        /// <summary>
        /// Builds the statistics once under a lock on this instance and caches them until the next
        /// AddEventPair. With no event pairs, the cached object is a fresh DurationStats on which
        /// CalculateStats never ran.
        /// </summary>
        private DurationStats GetCalculatorDurationStats()
        {
            lock (this)
            {
                if (durationStats != null)
                {
                    return durationStats;
                }

                durationStats = new DurationStats();
                if (_eventPairList.Count == 0)
                {
                    return durationStats;
                }

                var explicitDurationArray = _eventPairList.Select(p => p.Duration).ToArray();

                durationStats.CalculateStats(explicitDurationArray);

                return durationStats;
            }
        }

        /// <summary>
        /// Maps the start and end markers to fixed labels and any other index to its text in the
        /// string cache, using an empty string when the cache returns null.
        /// </summary>
        public static string GetText(StringCache cache, int index)
        {
            if (index == StartIndex)
            {
                return "START";
            }

            if (index == EndIndex)
            {
                return "END";
            }
            
            var item = cache.GetText(index);
            return item ?? string.Empty;
        }

        /// <summary>
        /// Finds the log through the first pair's case to render names, for example (START,A). An
        /// empty list gives "()".
        /// </summary>
        public override string ToString()
        {
            if (_eventPairList.Count == 0)
            {
                return "()";
            }

            var eventRow = _eventPairList.First().First;
            if (eventRow == null)
            {
                eventRow = _eventPairList.First().Last;
            }
            if (eventRow?.Case == null)
            {
                return "eventRow == null";
            }
            var log = eventRow.Case.GetLog();

            return $"({GetText(log.StringCache, First)},{GetText(log.StringCache, Second)})";
        }

    }


}
