/*
 * Records two events and the time from the first to the last, computed once at construction. The
 * activity indexes stay zero unless the four-argument constructor supplies them.
 */
using valdetor.Engine.Model.Super;
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
    public class DirectFollowPair
    {
        public DirectFollowPair(SuperEventRow first, SuperEventRow last)
        {
            First = first;
            Last = last;
            // The duration is negative if last is earlier than first.
            Duration = last.Time - first.Time;
        }

        public DirectFollowPair(SuperEventRow first, SuperEventRow last, int firstActivityIndex, int lastActivityIndex) : 
            this(first, last)
        {
            FirstActivityIndex = firstActivityIndex;
            LastActivityIndex = lastActivityIndex;
        }

        public SuperEventRow First { get; }

        public int FirstActivityIndex { get; }

        public SuperEventRow Last { get; }
        public int LastActivityIndex { get; }

        public TimeSpan Duration { get; }
    }
}
