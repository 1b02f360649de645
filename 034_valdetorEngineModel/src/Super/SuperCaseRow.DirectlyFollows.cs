using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace valdetor.Engine.Model.Super
{
    public sealed partial class SuperCaseRow : SuperRow, IEquatable<SuperCaseRow>
    {
        /// <summary>
        /// Returns true on the first adjacent pair of events where activityFirst is immediately
        /// followed by activityFollows in attributeName, and the two events are not at the same
        /// time.
        /// </summary>
        public bool DirectlyFollows(string attributeName, string activityFirst, string activityFollows, string compareAttributeName, bool useDateIfOneNoTime = false)
        {
            // A case with fewer than two events has no adjacent pair, so the answer is false.
            if (Events.Length < 2)
            {
                return false;
            }

            if (compareAttributeName == null)
            {
                // if we do not want to compare two values on the event we will get the two events next to each other 
                // one with the first activity and one with a following activity then we will compare those events
                for (int i = 1; i < Events.Length; i++)
                {
                    // Only the direct predecessor is checked, so an event in between breaks the
                    // match.
                    int j = i - 1;

                    var evt1 = Events[j];
                    var evt2 = Events[i];


                    // A pair at the same time does not count, even when both activity values
                    // match.
                    if (evt1.GetValue(attributeName) == activityFirst && evt2.GetValue(attributeName) == activityFollows && !SameTime(evt1, evt2, useDateIfOneNoTime))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // here we want to compare two different events on the same values we will get the firststep and the second step and then we will compare those two events
                for (int i = 1; i < Events.Length; i++)
                {
                    int j = i - 1;

                    var evt1 = Events[j];
                    var evt2 = Events[i];

                    bool firstStep = evt1.GetValue(attributeName) == activityFirst && evt2.GetValue(attributeName) == activityFollows;
                    // Both events must also hold equal values in compareAttributeName.
                    bool followStep = evt1.GetValue(compareAttributeName) == evt2.GetValue(compareAttributeName) && !SameTime(evt1, evt2, useDateIfOneNoTime);

                    if (firstStep && followStep)
                    {
                        return true;
                    }

                }


            }

            return false;
        }
        /// <summary>
        /// Uses the log's activity column and passes no compare attribute, so only the activity
        /// names and the time check apply.
        /// </summary>
        public bool EventuallyFollows(string activityName1, string activityName2)
        {
            var log = GetLog();
            if (log == null)
            {
                // Throws if the row has no log, since the activity column name cannot be read.
                throw (new ArgumentNullException("log == null"));
            }

            if (log.EventTable.ActivityColumnName == null)
            {
                throw (new ArgumentNullException("log.EventTable.ActivityColumnName == null"));
            }

            return (EventuallyFollows(log.EventTable.ActivityColumnName, activityName1, activityName2, null));
        }

    }

}
