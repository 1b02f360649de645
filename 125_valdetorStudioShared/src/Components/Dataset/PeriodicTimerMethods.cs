/*
 * Keeps the TimeSpan passed to its constructor in a private field.
 */
using System;

namespace valdetor.Studio.Shared.Components.Dataset
{
    internal class PeriodicTimerMethods
    {
        private TimeSpan timeSpan;

        public PeriodicTimerMethods(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
        }
    }
}
