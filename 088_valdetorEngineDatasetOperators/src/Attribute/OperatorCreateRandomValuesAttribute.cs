/*
 * Adds a new case or event attribute and fills it with random values of the attribute's data type,
 * mainly to produce test data. The column goes to the case table for case attributes, and to the
 * event table otherwise. Each row gets its own random draw, and about one draw in twenty is null.
 * The settings methods store nothing, so NewAttribute has to be set on the object directly.
 */
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCreateRandomValuesAttribute : IEnrichmentOperator
    {
        public ValdetorAttribute NewAttribute { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Any attribute type other than CaseAttribute takes the event branch.
            if (NewAttribute.Type == AttributeType.CaseAttribute)
            {
                log.CaseTable.AddColumnLater(NewAttribute.Name, NewAttribute.DataType, false, SuperColumnType.Derived,
                    null, null, NewAttribute.DisplayName, NewAttribute.DisplayFormat);
                foreach (var c in log.CaseView.Rows)
                {

                    var randomValue = GetRandomValue(NewAttribute.DataType,10000);
                    c.SetValue(NewAttribute.Name, randomValue);
                }
            }
            else // Event Attribute
            {
                log.EventTable.AddColumnLater(NewAttribute.Name, NewAttribute.DataType, false, SuperColumnType.Derived,
                    null, null, NewAttribute.DisplayName, NewAttribute.DisplayFormat);
                // Events are reached through the case view, so every event of every case gets a
                // value.
                foreach (var c in log.CaseView.GetAllEvents())
                {
                    var randomValue = GetRandomValue(NewAttribute.DataType, 10000);
                    c.SetValue(NewAttribute.Name, randomValue);
                }
            }

            return log;
        }


        /// <summary>
        /// Returns dynamic so that one method can hand SetValue a string, number, date, Guid or
        /// TimeSpan; values are drawn from 1 to maxInt - 1, or from 0 up to but not including
        /// maxInt for the floating types.
        /// </summary>
        private static dynamic GetRandomValue(TypeEnum dataType, int maxInt)
        {
            var generator = new Random();

            // This null share applies to every data type, so the new column always allows missing
            // values.
            if (generator.NextDouble() < 0.05)
            {
                return null;
            }
            
            switch (dataType)
            {
                case TypeEnum.String:
                    // The number is zero-padded to five digits, so a draw of 42 gives "String
                    // 00042".
                    return $"String {generator.Next(1, maxInt):00000}";
                case TypeEnum.Int32:
                    return generator.Next(1, maxInt);
                case TypeEnum.DateTime:
                    // Random.Next's upper bound is exclusive, so the time lies 1 to 2399 hours
                    // before now, about 100 days at most.
                    return DateTime.Now - TimeSpan.FromHours(generator.Next(1, 2400));
                case TypeEnum.Boolean:
                    return generator.NextDouble() > 0.5;
                case TypeEnum.Single:
                    return (float) (maxInt * generator.NextDouble());
                case TypeEnum.Int64:
                    return generator.Next(1, maxInt);
                case TypeEnum.Double:
                    return maxInt * generator.NextDouble();
                case TypeEnum.Guid:
                    return Guid.NewGuid();
                case TypeEnum.TimeSpan:
                    // With maxInt 10000 this is 1 to 9999 seconds, under about 2.8 hours.
                    return TimeSpan.FromSeconds(generator.Next(1, maxInt));
                default:
                    return null;
            }
        }

        /// <summary>
        /// The text is ignored, and SaveSettingsToString returns an empty string.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            return;
        }

        public string SaveSettingsToString()
        {
            return "";
        }

        /// <summary>
        /// Looks only in the case table, whichever attribute type is configured.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttribute.Name);
        }
    }
}
