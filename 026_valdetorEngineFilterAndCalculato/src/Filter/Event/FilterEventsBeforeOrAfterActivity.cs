using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
    /// <summary>
    /// this version of the filter limits the events in a case view by finding
    /// an instance of a named activity and keeping or removing the events
    /// before it, after it, or between it and a second named activity
    /// </summary>
    public class FilterEventsBeforeOrAfterActivity : IFilter
    {
        public event FilterProgressChangedEventHandler ProgressEvent;

        public string ActivityName { get; set; }

        /// <summary>
        /// This is only read by the Between modes and marks where the kept or removed span ends.
        /// </summary>
        public string ActivityName2 { get; set; } = null;

        /// <summary>
        /// False keeps the selected span, and true keeps everything except that span.
        /// </summary>
        public bool RemoveEvents { get; set; } = false;

        /// <summary>
        /// After is the default when no selection is saved.
        /// </summary>
        public BeforeOrAfterEnum BeforeOrAfterSelection { get; set; } = BeforeOrAfterEnum.After;

        /// <summary>
        /// this is the main function of the class that actually does the work
        /// of filtering a working copy of the data that you pass to it
        /// </summary>
        /// <param name="caseView">
        /// A working copy of the data in the SSAS as a set of tables
        /// </param>
        /// <returns>
        /// The caseView with the filtered data
        /// </returns>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if ( this.ActivityName == null )
            {
                throw new ArgumentNullException(paramName: "ActivityName");
            }

            var eventList = new List<SuperEventRow>();

            // Each mode scans every case independently, and the surviving events of all cases are
            // collected into one list.
            if ( BeforeOrAfterSelection == BeforeOrAfterEnum.Before || BeforeOrAfterSelection == BeforeOrAfterEnum.BeforeAndIncluding || BeforeOrAfterSelection == BeforeOrAfterEnum.BeforeLastOccurrenceOfActivity )
            {
                foreach ( var row in caseView.Rows )
                {
                    BeforeProcessCaseRow(eventList, row);
                }
            }
            else if ( BeforeOrAfterSelection == BeforeOrAfterEnum.After || BeforeOrAfterSelection == BeforeOrAfterEnum.AfterAndIncluding || BeforeOrAfterSelection == BeforeOrAfterEnum.AfterFirstOccurrenceOfActivity )
            {
                foreach ( var row in caseView.Rows )
                {
                    AfterProcessCaseRow(eventList, row);
                }
            }
            else if ( BeforeOrAfterSelection == BeforeOrAfterEnum.Between || BeforeOrAfterSelection == BeforeOrAfterEnum.BetweenAndIncluding )
            {
                foreach ( var row in caseView.Rows )
                {
                    BetweenProcessCaseRow(row, eventList);
                }
            }
            else if ( BeforeOrAfterSelection == BeforeOrAfterEnum.CaseIDBetweenActivities )
            {
                foreach ( var row in caseView.Rows )
                {
                    // The first ActivityName is followed by ActivityName2 when the last ActivityName2 lies after it.
                    var first = Array.FindIndex(row.Events, e => e.Activity == ActivityName);
                    var between = first >= 0 && Array.FindLastIndex(row.Events, e => e.Activity == ActivityName2) > first;
                    if ( between != RemoveEvents )
                    {
                        eventList.AddRange(row.Events);
                    }
                }
            }
            else if ( BeforeOrAfterSelection == BeforeOrAfterEnum.NotApplicable )
            {
                foreach ( var row in caseView.Rows )
                {
                    eventList.AddRange(row.Events);
                }
            }

            // The progress event is invoked directly here, so an exception thrown by a listener
            // propagates out of Filter.
            ProgressEvent?.Invoke(this, 100);
            // The result is a new view built from the gathered event rows.
            return caseView.Log.GenerateCaseViewFromEventRows(eventList.ToArray(), false);
        }

        /// <summary>
        /// Events A B C B D with activity B give index 3, the last B. Remove After keeps A B C B,
        /// and Remove AfterAndIncluding keeps A B C. Keep After keeps D, and Keep AfterAndIncluding
        /// keeps B D.
        /// </summary>
        private void AfterProcessCaseRow(List<SuperEventRow> eventList, SuperCaseRow caseRow)
        {
            var index = -1;

            for ( int i = caseRow.Events.Length - 1; i >= 0; i-- )
            {
                //find the last instance in the flow of the activity (the first one for AfterFirstOccurrenceOfActivity)
                if ( caseRow.Events[i].Activity == ActivityName )
                {
                    index = i;
                    if ( BeforeOrAfterSelection != BeforeOrAfterEnum.AfterFirstOccurrenceOfActivity )
                    {
                        break;
                    }
                }
            }

            // A case that never contains the activity keeps all of its events, whether the mode is
            // keep or remove.
            if ( index == -1 )
            {
                eventList.AddRange(caseRow.Events);
                return;
            }

            if ( RemoveEvents )
            {
                if ( BeforeOrAfterSelection == BeforeOrAfterEnum.AfterAndIncluding )
                {
                    // Stepping back one position drops the activity itself along with everything
                    // after it.
                    index--;
                }

                for ( int i = 0; i <= index; i++ )
                {
                    var eventRow = caseRow.Events[i];
                    eventList.Add(eventRow);
                }
                return;
            }
            else
            {
                if ( BeforeOrAfterSelection == BeforeOrAfterEnum.After || BeforeOrAfterSelection == BeforeOrAfterEnum.AfterFirstOccurrenceOfActivity )
                {
                    // Stepping forward one position leaves out the activity itself. If it was the
                    // last event, nothing from this case is kept.
                    index++;
                }
                if ( index < caseRow.Events.Length )
                {
                    for ( int i = index; i < caseRow.Events.Length; i++ )
                    {
                        var eventRow = caseRow.Events[i];
                        eventList.Add(eventRow);
                    }
                }
            }
        }

        /// <summary>
        /// Events A B C B D with activity B give index 1, the first B. Remove Before keeps B C B D,
        /// and Remove BeforeAndIncluding keeps C B D. Keep Before keeps A, and Keep
        /// BeforeAndIncluding keeps A B.
        /// </summary>
        private void BeforeProcessCaseRow(List<SuperEventRow> eventList, SuperCaseRow caseRow)
        {
            var index = -1;

            for ( int i = 0; i < caseRow.Events.Length; i++ )
            {
                //find the first instance in the flow of the activity (the last one for BeforeLastOccurrenceOfActivity)
                if ( caseRow.Events[i].Activity == ActivityName )
                {
                    index = i;
                    if ( BeforeOrAfterSelection != BeforeOrAfterEnum.BeforeLastOccurrenceOfActivity )
                    {
                        break;
                    }
                }
            }
            if ( index == -1 )
            {
                eventList.AddRange(caseRow.Events);
                return;
            }

            if ( RemoveEvents )
            {
                if ( BeforeOrAfterSelection == BeforeOrAfterEnum.BeforeAndIncluding )
                {
                    // Moving the start forward one position also removes the activity itself.
                    index++;
                }
                for ( int i = index; i < caseRow.Events.Length; i++ )
                {
                    var eventRow = caseRow.Events[i];
                    eventList.Add(eventRow);
                }
            }
            else
            {
                if ( BeforeOrAfterSelection == BeforeOrAfterEnum.BeforeAndIncluding )
                {
                    // Raising the exclusive upper bound by one makes the activity itself part of
                    // the kept span.
                    index++;
                }
                for ( int i = 0; i < index; i++ )
                {
                    var eventRow = caseRow.Events[i];
                    eventList.Add(eventRow);
                }
            }
        }

        /// <summary>
        /// This walks the case in order. Events after an ActivityName event are held in a buffer
        /// until ActivityName2 decides their fate. In keep mode the buffer is kept when
        /// ActivityName2 is reached. In remove mode it is dropped then. A buffer that is still open
        /// when the case ends is added only in remove mode.
        /// </summary>
        private void BetweenProcessCaseRow(SuperCaseRow caseRow, List<SuperEventRow> eventList)
        {
            bool firstActivityFound = false;
            List<SuperEventRow> temporaryEventList = new List<SuperEventRow>();

            for ( int index = 0; index < caseRow.Events.Length; index++ )
            {
                var caseEvent = caseRow.Events[index];

                // ActivityName is tested first, so if both names are equal the event is always
                // treated as the first activity.
                if ( caseEvent.Activity == ActivityName )
                {
                    BetweenHandleFirstActivityEvent(eventList, caseEvent, ref firstActivityFound, ref temporaryEventList);
                }
                else if ( caseEvent.Activity == ActivityName2 )
                {
                    BetweenHandleSecondActivityEvent(eventList, caseEvent, ref firstActivityFound, ref temporaryEventList);
                }
                else
                {
                    BetweenHandleOtherActivityEvent(eventList, caseEvent, ref firstActivityFound, ref temporaryEventList);
                }
            }

            if ( RemoveEvents )
            {
                eventList.AddRange(temporaryEventList);
            }
        }

        private void BetweenHandleFirstActivityEvent(List<SuperEventRow> eventList, SuperEventRow currentEvent, ref bool firstActivityFound, ref List<SuperEventRow> temporaryEventList)
        {
            // A repeated first activity closes the previous span without an ActivityName2. In
            // remove mode the buffered events are kept, and in keep mode they are discarded.
            if ( temporaryEventList.Count > 0 )
            {
                if ( RemoveEvents )
                {
                    //found the first activity a 2nd time. Revert... copy remaining events to new list...
                    eventList.AddRange(temporaryEventList);
                }
                temporaryEventList.Clear();
            }
            // The flag is never reset within a case, so events after a completed span are buffered
            // again.
            firstActivityFound = true;

            // In exclusive Between the boundary event is never buffered, so it is kept only in
            // remove mode. In the including modes it joins the buffer and shares the fate of the
            // span.
            if ( BeforeOrAfterSelection == BeforeOrAfterEnum.Between )
            {
                if ( RemoveEvents )
                {
                    eventList.Add(currentEvent);
                }
            }
            else
            {
                temporaryEventList.Add(currentEvent);
            }
        }

        private void BetweenHandleSecondActivityEvent(List<SuperEventRow> eventList, SuperEventRow currentEvent, ref bool firstActivityFound, ref List<SuperEventRow> temporaryEventList)
        {
            // An ActivityName2 seen before any ActivityName does not close a span.
            if ( firstActivityFound )
            {
                if ( BeforeOrAfterSelection == BeforeOrAfterEnum.Between )
                {
                    if ( RemoveEvents )
                    {
                        eventList.Add(currentEvent);
                    }
                }
                else
                {
                    temporaryEventList.Add(currentEvent);
                }

                // found both events, everything we found in temporary list counts, we'll end up copying all of those to our new list.
                if ( temporaryEventList.Count > 0 )
                {
                    // In keep mode the completed span, including the boundaries in the including
                    // modes, is emitted. In remove mode it is cleared without being added.
                    if ( !RemoveEvents )
                    {
                        eventList.AddRange(temporaryEventList);
                    }
                    temporaryEventList.Clear();
                }
            }

            // Once the block above has run the buffer is empty. This only acts when the buffer
            // still holds events at this point.
            if ( temporaryEventList.Count > 0 )
            {
                if ( RemoveEvents )
                {
                    eventList.AddRange(temporaryEventList);
                }
                temporaryEventList.Clear();
            }
        }

        private void BetweenHandleOtherActivityEvent(List<SuperEventRow> eventList, SuperEventRow currentEvent, ref bool firstActivityFound, ref List<SuperEventRow> temporaryEventList)
        {
            // Once a first activity has been seen, events wait in the buffer. Before that, they
            // are kept immediately only in remove mode.
            if ( firstActivityFound )
            {
                temporaryEventList.Add(currentEvent);
            }
            else if ( RemoveEvents )
            {
                eventList.Add(currentEvent);
            }
        }

        /// <summary>
        /// this method takes a string as saved through the GUI dialog for this filter and
        /// deserializes it so that we can recreate the filter definition that the user has
        /// chosen for this work.
        /// </summary>
        /// <param name="text">
        /// The saved filter configuration as saved with the project.
        /// This version of the filter just makes sure that the data we have back is not null
        /// </param>
        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<FilterEventsBeforeOrAfterActivity>(text);

            if ( settings == null )
            {
                throw new ValdetorEngineException("Failed to deserialize FilterEventsBeforeOrAfterActivity settings");
            }

            // Fields are copied onto this instance rather than replacing it.
            ActivityName = settings.ActivityName;
            ActivityName2 = settings.ActivityName2;
            BeforeOrAfterSelection = settings.BeforeOrAfterSelection;
            RemoveEvents = settings.RemoveEvents;
        }

        /// <summary>
        /// this method serializes the filter definition that the user has
        /// chosen for this work so that it can be saved with the project.
        /// </summary>
        /// <returns>
        /// The filter configuration as a string.
        /// </returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// In English please
        /// </summary>
        /// <param name="caseView">The SuperCaseView (currently not used,
        /// this can be used in the future to tune results</param>
        /// <returns>The filter definition in English form</returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            // The Between modes fall through every branch and return null, the same as an unset
            // ActivityName.
            if ( ActivityName != null )
            {
                if ( RemoveEvents )
                {
                    if ( BeforeOrAfterSelection == BeforeOrAfterEnum.Before )
                    {
                        return "Remove events before the first activity: '" + this.ActivityName + "'";
                    }
                    else if ( BeforeOrAfterSelection == BeforeOrAfterEnum.BeforeAndIncluding )
                    {
                        return "Remove events before and including the first activity: '" + this.ActivityName + "'";
                    }
                    else if ( BeforeOrAfterSelection == BeforeOrAfterEnum.After )
                    {
                        return "Remove events after the last activity: '" + this.ActivityName + "'";
                    }
                    else if ( BeforeOrAfterSelection == BeforeOrAfterEnum.AfterAndIncluding )
                    {
                        return "Remove events after and including the last activity: '" + this.ActivityName + "'";
                    }
                }
                else
                {
                    if ( BeforeOrAfterSelection == BeforeOrAfterEnum.Before )
                    {
                        return "Select events before the first activity: '" + this.ActivityName + "'";
                    }
                    else if ( BeforeOrAfterSelection == BeforeOrAfterEnum.BeforeAndIncluding )
                    {
                        return "Select events before and including the first activity: '" + this.ActivityName + "'";
                    }
                    else if ( BeforeOrAfterSelection == BeforeOrAfterEnum.After )
                    {
                        return "Select events after the last activity: '" + this.ActivityName + "'";
                    }
                    else if ( BeforeOrAfterSelection == BeforeOrAfterEnum.AfterAndIncluding )
                    {
                        return "Select events after and including the last activity: '" + this.ActivityName + "'";
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// ValidateAndSuggest
        /// </summary>
        /// <param name="caseView">The SuperCaseView (currently not used,
        /// this can be used in the future to tune results</param>
        /// <returns>ValidationAndSuggestionReturn</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
        }

        public static string[] GetValidActivityNames(SuperCaseView caseView)
        {
            // Passes true to GetAllActivities.
            return caseView.GetAllActivities(true);
        }
    }
}
