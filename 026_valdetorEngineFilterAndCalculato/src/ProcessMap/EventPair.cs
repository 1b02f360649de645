/*
 * Joins two event rows, either of which may be null, and works out the time between them on first
 * read.
 */
using valdetor.Engine.Model.Super;
using System;


namespace valdetor.Engine.FilterAndCalculator.ProcessMap
{
    public class EventPair
    {
        /// <summary>
        /// A negative value marks the duration as not yet computed, and the getter fills it in.
        /// </summary>
        private TimeSpan _duration = TimeSpan.FromSeconds(-1);

        public EventPair(SuperEventRow first, SuperEventRow last)
        {
            First = first;
            Last = last;
        }

        public SuperEventRow First { get; }

        public SuperEventRow Last { get; }

        public TimeSpan Duration
        {
            get
            {
                if (_duration.TotalSeconds < 0)
                {
                    if (First == null || Last == null)
                    {
                        _duration = TimeSpan.Zero;
                    }
                    else
                    {
                        // The span starts at the first event's start time when it has one,
                        // otherwise at its event time, and ends at the last event's time.
                        var e = First.Time;
                        if (First.StartTime.HasValue) {
                            e = First.StartTime.Value;
                        }

                        var v = Last.Time;

                        // If either end falls exactly on midnight, only the dates are compared, so
                        // 00:00 on one day to 15:30 two days later gives exactly 2 days.
                        if (e.TimeOfDay == TimeSpan.Zero || v.TimeOfDay == TimeSpan.Zero)
                        {
                            _duration = v.Date - e.Date;
                        }
                        else
                        {
                            _duration = v - e;
                        }
                    }
                }
                return _duration;
            }
        }


    }
}
