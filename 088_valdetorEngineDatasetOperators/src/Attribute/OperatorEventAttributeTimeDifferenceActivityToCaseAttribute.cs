using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Types;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using valdetor.Engine.Standards;
using valdetor.SuperLogging;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Represents an Enrichment operator that takes adds an attribute that shows the time difference between a case attribute and event activity. 
    /// This operator can be used to determine how long its taking to do a step in an activity after an order has been placed.
    /// </summary>
    public class OperatorEventAttributeTimeDifferenceActivityToCaseAttribute : IEnrichmentOperator
    {
        /// <summary>
        /// Is the name of the activity to use in the event file
        /// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// Is the name of the case attribute to use as the beginning of the time difference 
        /// </summary>
        public string CaseAttributeName { get; set; }

        /// <summary>
        /// Is a duration ennumerator value that determines the duration to be calculated. 
        /// </summary>
        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.Days;

        /// <summary>
        /// Is the name of the new attribute that will show the time difference
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// Is a human readable name for the operator
        /// </summary>
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Executes the operator
        /// </summary>
        /// <param name="log">The Super Log dataset to run the operator against</param>
        /// <param name="enrichmentBlockId">Is the enrichment block identifier that called this operator.</param>
        /// <param name="executionSettings">Are the dataset calculation settings</param>
        /// <returns>Returns the Super Log after the operator has been applied</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // If the case attribute is missing, the log is returned without adding the event
            // column, so IsAlreadyCalculated will still report false.
            if (!log.CaseTable.HasColumn(CaseAttributeName))
            {
                
                return log;
            }
            // TimeDays stores a raw TimeSpan, so it needs a TimeSpan column. Every other unit is
            // stored as a double.
            if (DurationType == TimeSpanDurationTypeEnum.TimeDays)
            {
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Data, new string[] { CaseAttributeName }, null, NewAttributeName, DisplayFormatEnum.TimeSpan);
            }
            else
            {
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Double, false, SuperColumnType.Data, new string[] { CaseAttributeName }, null, NewAttributeName, DisplayFormatEnum.Unknown);
            }

            foreach (var sCase in log.CaseView.Rows)
            {
                // A case value that is not a DateTime gives null here, and every event in that
                // case then gets null.
                var OrderDate = sCase.GetValue(CaseAttributeName) as DateTime?;
                foreach (var eRow in sCase.Events)
                {
                    if (eRow.Activity == ActivityName && OrderDate.HasValue)
                    {
                        var condRow = eRow.TimeRaw;
                        var orderTime = OrderDate.Value;


                        TimeSpan timeDifference;
                        // When either time is exactly midnight, it is treated as a date only and
                        // the time of day is dropped from both sides. For example, an order at
                        // 00:00 on the 5th and an event at 15:00 on the 3rd give 2 days, not
                        // 1.375.
                        if (condRow.TimeOfDay == TimeSpan.Zero || orderTime.TimeOfDay == TimeSpan.Zero)
                        {
                            timeDifference = orderTime.Date - condRow.Date;
                        }
                        else
                        {
                            // The order date minus the event time is positive when the event came
                            // before the case date. The sign is reversed from what the attribute
                            // name suggests.
                            timeDifference = orderTime - condRow;
                        }

                        switch (DurationType)
                        {
                            case TimeSpanDurationTypeEnum.Seconds:
                                eRow.SetValue(NewAttributeName, (float)timeDifference.TotalSeconds);
                                break;
                            case TimeSpanDurationTypeEnum.Minutes:
                                eRow.SetValue(NewAttributeName, (float)timeDifference.TotalMinutes);
                                break;
                            case TimeSpanDurationTypeEnum.Hours:
                                eRow.SetValue(NewAttributeName, (float)timeDifference.TotalHours);
                                break;
                            case TimeSpanDurationTypeEnum.Days:
                                eRow.SetValue(NewAttributeName, (float)timeDifference.TotalDays);
                                break;
                            case TimeSpanDurationTypeEnum.Weeks:
                                // Weeks are rounded to whole numbers. For example, 10 days gives
                                // 10/7 ≈ 1.43, which becomes 1. Math.Round uses banker's rounding,
                                // so 3.5 weeks becomes 4 and 2.5 becomes 2.
                                eRow.SetValue(NewAttributeName, (float)Math.Round(timeDifference.TotalDays / 7, 0));
                                break;
                            case TimeSpanDurationTypeEnum.TimeDays:
                                eRow.SetValue(NewAttributeName, timeDifference);
                                break;
                            default:
                                eRow.SetValue(NewAttributeName, null);
                                break;
                        }
                    }
                    else
                    {
                        // Every event that does not match gets an explicit null, so every row in
                        // the event column has a value set.
                        eRow.SetValue(NewAttributeName, null);
                    }
                }
            }
            return log;
        }

        /// <summary>
        /// Determines if the operator has already been calculated, and if so, returns true and does not perform the calculation
        /// </summary>
        /// <param name="log">The Super Log dataset to run the operator against</param>
        /// <returns>Returns a boolean if the operator has already been calculated</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // This operator writes to the event table, so the check looks there and not in the
            // case table.
            return log.EventTable.HasColumn(NewAttributeName);
        } // IsAlreadyCalculated

        /// <summary>
        /// Loads settings for the operator from a text string
        /// </summary>
        /// <param name="text">Is the settings string to be loaded</param>
        public void LoadSettingsFromText(string text)
        {
            // Set settings for the operator 
            OperatorTimeDifferenceActivityToCaseAttribute settings = JsonConvert.DeserializeObject<OperatorTimeDifferenceActivityToCaseAttribute>(text);
            this.ActivityName = settings.ActivityName;
            // The saved settings use the property name AttributeName, but this class saves its own
            // property as CaseAttributeName. Both names are read, with CaseAttributeName preferred.
            var ownSettings = JsonConvert.DeserializeObject<OperatorEventAttributeTimeDifferenceActivityToCaseAttribute>(text);
            this.CaseAttributeName = ownSettings?.CaseAttributeName ?? settings.AttributeName;
            this.DurationType = settings.DurationType;
            this.NewAttributeName = settings.NewAttributeName;
        }

        /// <summary>
        /// Saves the operator settings to a string
        /// </summary>
        /// <returns>Returns the JSON string with the settings saved in it</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
