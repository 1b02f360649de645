/*
 * Labels update events by how they sit relative to other listed activities in the same case,
 * writing the label into a new string event attribute. Execute builds the dependency list from
 * both activity lists, registers the column on the event table, and then walks each case's event
 * array in order. For every event whose activity is in UpdateActivityNames, it may consult an
 * optional change attribute. It then picks a label from same-day listed activities or from the
 * nearest listed activity at or before that event. Settings load from JSON only when
 * deserialization yields an object.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorUpdateCategorization : IEnrichmentOperator
    {
        public string OperatorName { get { return GetType().Name; } }

        public string[] UpdateActivityNames { get; set; }
        public string[] ActivityNames { get; set; }
        public string IsChangeAttributeName { get; set; }
        public string NewAttributeName { get; set; }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            var changeNotSpecified = false;

            // The change attribute is consulted only when a name is set and the log has that
            // column; otherwise every update event gets a label.
            if (IsChangeAttributeName != null && log.HasColumn(IsChangeAttributeName))
            {
                var changeColumn = log.GetColumn(IsChangeAttributeName);
                changeNotSpecified = true;
            }

            var dependent = new List<string>();

            // Both activity lists must be non-null, since they are enumerated here and searched
            // again for every event.
            foreach (var attribute in UpdateActivityNames)
            {
                dependent.Add(attribute);
            }

            foreach (var attribute in ActivityNames)
            {
                dependent.Add(attribute);
            }

            log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Derived, new string[] { IsChangeAttributeName }, dependent.ToArray(), NewAttributeName, DisplayFormatEnum.Unknown);

            foreach (var caseRow in log.CaseView.Rows)
            {
                var events = caseRow.GetEventArray();

                for (int index = 0; index < events.Length; index++)
                {
                    var eventRow = events[index];

                    if (UpdateActivityNames.Contains(eventRow.Activity))
                    {
                        var eventProcessedNoChange = true;

                        // When the change attribute is in play, an event is labelled only when its
                        // value is non-null and true; any other value leaves the event without a
                        // label.
                        if (changeNotSpecified)
                        {
                            if ((eventRow.GetValue(IsChangeAttributeName) != null) && eventRow.GetValue(IsChangeAttributeName) == true)
                            {
                                eventProcessedNoChange = true;
                            }
                            else
                            {
                                eventProcessedNoChange = false;
                            }
                        }

                        string resultValue = null;

                        if (eventProcessedNoChange)
                        {
                            // The same-day check compares calendar dates only and excludes the
                            // update event itself. When several events match, the last one in the
                            // case's event order names the label; a match on a listed activity
                            // Approve gives "SameDayAsApprove".
                            var sameDayActivities = caseRow.Events.Where(p => p.Time.Date == eventRow.Time.Date && p != eventRow && ActivityNames.Contains(p.Activity));

                            if (sameDayActivities.Any())
                            {
                                resultValue = "SameDayAs" + sameDayActivities.Last().Activity;
                            }
                            else
                            {
                                SuperEventRow otherActivity = null;

                                // The backward scan starts at the update event's own position and
                                // stops at the first listed activity, so the closest one at or
                                // before that position wins.
                                for (int i = index; i >= 0; i--)
                                {
                                    var testActivity = events[i];
                                    if (ActivityNames.Contains(testActivity.Activity))
                                    {
                                        otherActivity = testActivity;
                                        break;
                                    }
                                }

                                if (otherActivity != null)
                                {
                                    resultValue = "After" + otherActivity.Activity;
                                }
                                else
                                {
                                    // When no listed activity occurs at or before this event, it
                                    // gets this fixed label.
                                    resultValue = "UpdateBeforeOtherActivities";
                                }
                            }
                            eventRow.SetValue(NewAttributeName, resultValue);
                        }
                    }
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.EventTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            var loaded = JsonConvert.DeserializeObject<OperatorUpdateCategorization>(text);
            // A null result, such as from the JSON text "null", keeps the current settings.
            if (loaded != null)
            {
                ActivityNames = loaded.ActivityNames;
                IsChangeAttributeName = loaded.IsChangeAttributeName;
                NewAttributeName = loaded.NewAttributeName;
                UpdateActivityNames = loaded.UpdateActivityNames;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
