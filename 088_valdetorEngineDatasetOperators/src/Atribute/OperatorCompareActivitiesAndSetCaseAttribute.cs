/*
 * Adds a calculated Boolean case attribute. For each case it sums a numeric event attribute over
 * the events of two named activities, and sets the flag to true when the first sum is positive and
 * the second sum is at least as large. Execute first checks that the attribute exists on the event
 * table and is numeric, then registers the new column, then visits every case in CaseView.
 * Settings are read from JSON text and written back through ValdetorJson.
 */
using valdetor.Engine.DatasetOperators;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Atribute
{
    public class OperatorCompareActivitiesAndSetCaseAttribute : IEnrichmentOperator
    {
        public string AttributeName { get; set; }
        public string ActivityOne { get; set; }
        public string ActivityTwo { get; set; }

        public string NewAttributeName { get; set; }
        public string NewAttributeDescription { get; internal set; }

        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Both checks throw ArgumentException before the new column is registered, so a bad
            // configuration fails without adding anything to the log.
            if (!log.EventTable.HasColumn(AttributeName))
            {
                throw new ArgumentException($"{AttributeName} is not a valid Activity attribute");
            }

            var attCol = log.GetColumn(AttributeName);
            if (!TypeHelper.IsNumber(attCol.DataType))
            {
                throw new ArgumentException($"{AttributeName} is not a valid number DataType: {attCol.DataType}");
            }

            // The column is registered as a calculated Boolean that depends on AttributeName,
            // before any case row writes to it.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Calculated, new string[] { AttributeName }, null, NewAttributeName, DisplayFormatEnum.Unknown);

            foreach (var caseRow in log.CaseView.Rows)
            {

                var activityList = caseRow.Events.Select(e => new { e, value = e.GetValue(AttributeName) })
                    .Where(c => c.e.Activity == ActivityOne
                        && c.value != null)
                    .Select(c => Convert.ToDouble((object)c.value));

                var activityList2 = caseRow.Events.Select(e => new { e, value = e.GetValue(AttributeName) })
                    .Where(c => c.e.Activity == ActivityTwo
                        && c.value != null)
                    .Select(c => Convert.ToDouble((object)c.value));

                if (activityList.Any() && activityList2.Any())
                {
                    double val1 = activityList.Sum();
                    double val2 = activityList2.Sum();

                    // Example: ActivityOne values 5 and 3 give val1 = 8, and an ActivityTwo value
                    // of 10 gives val2 = 10, so 10 >= 8 sets true. If val1 is 0 or negative, the
                    // result is false whatever val2 is.
                    if (val1 > 0 && val2 >= val1)
                    {
                        caseRow.SetValue(NewAttributeName, true);
                    }
                    else
                    {
                        caseRow.SetValue(NewAttributeName, false);
                    }
                }
                else
                {
                    // A case with no non-null value for either activity is set to false.
                    caseRow.SetValue(NewAttributeName, false);
                }

            }

            return log;
        }

        public void LoadSettingsFromText(string text)
        {
            // Only the five settings properties are copied from the deserialized instance into
            // this one.
            var conversionClass = JsonConvert.DeserializeObject<OperatorCompareActivitiesAndSetCaseAttribute>(text);
            AttributeName = conversionClass.AttributeName;
            ActivityOne = conversionClass.ActivityOne;
            ActivityTwo = conversionClass.ActivityTwo;
            NewAttributeName = conversionClass.NewAttributeName;
            NewAttributeDescription = conversionClass.NewAttributeDescription;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }
    }
}
