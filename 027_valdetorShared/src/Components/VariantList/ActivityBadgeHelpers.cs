using valdetor.Engine.Model.Super;

namespace valdetor.Shared.Components.VariantList
{
    /// <summary>
    /// Turns activity names or the events of a case into badge items.
    /// </summary>
    public static class ActivityBadgeHelpers
    {
        /// <summary>
        /// Items for plain activity names, in their order, without tooltip data.
        /// </summary>
        public static ActivityBadgeItem[] FromActivityNames(string[] activities)
        {
            if (activities == null)
            {
                return Array.Empty<ActivityBadgeItem>();
            }

            return activities.Select((name, i) => new ActivityBadgeItem { ActivityName = name, Position = i + 1 }).ToArray();
        }

        /// <summary>
        /// Items for the events of a case. The events are ordered by start time (events without one
        /// by their time) unless useStartTimeForOrder is false, which keeps the order given.
        /// With removeStutter, consecutive events of the same activity become one item whose
        /// Count, start, end and duration cover them all. Display names and descriptions come
        /// from the activity info list when it has the activity.
        /// </summary>
        public static ActivityBadgeItem[] ProcessEvents(SuperEventRow[] events, bool removeStutter = false, SuperActivityInfoList activityInfoList = null, bool useStartTimeForOrder = true)
        {
            if (events == null || events.Length == 0)
            {
                return Array.Empty<ActivityBadgeItem>();
            }

            IEnumerable<SuperEventRow> ordered = useStartTimeForOrder
                ? events.OrderBy(e => e.StartTime ?? e.Time)
                : events;

            var items = new List<ActivityBadgeItem>();
            foreach (var e in ordered)
            {
                var last = items.Count > 0 ? items[^1] : null;
                if (removeStutter && last != null && last.ActivityName == e.Activity)
                {
                    last.Count++;
                    last.StartTime = Min(last.StartTime, e.StartTime);
                    last.EndTime = Max(last.EndTime, e.Time);
                    last.Duration = last.StartTime.HasValue && last.EndTime.HasValue ? last.EndTime - last.StartTime : AddDurations(last.Duration, e.Duration);
                    continue;
                }

                var info = activityInfoList?.FindInfo(e.Activity);
                items.Add(new ActivityBadgeItem
                {
                    ActivityName = e.Activity,
                    DisplayName = string.IsNullOrEmpty(info?.DisplayName) ? null : info.DisplayName,
                    Description = info?.Description,
                    Position = items.Count + 1,
                    StartTime = e.StartTime,
                    EndTime = e.Time,
                    Duration = e.Duration
                });
            }

            return items.ToArray();
        }

        private static DateTime? Min(DateTime? a, DateTime? b) => a.HasValue && b.HasValue ? (a < b ? a : b) : a ?? b;

        private static DateTime? Max(DateTime? a, DateTime? b) => a.HasValue && b.HasValue ? (a > b ? a : b) : a ?? b;

        private static TimeSpan? AddDurations(TimeSpan? a, TimeSpan? b) => a.HasValue && b.HasValue ? a + b : a ?? b;
    }
}
