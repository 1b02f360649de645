using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// <para>
    /// Add a case attribute that holds the negated value of a boolean case attribute.
    /// </para>
    /// </summary>
    public class OperatorNegateCaseAtribute : IEnrichmentOperator
    {
        /// <summary>
        /// The case attribute name which will be negated
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// The name of the calculated case attribute, that will contain negated value
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// The Operator Name, used for debugging purposes to trace the log. This is automatically specified and should not be adjusted.
        /// </summary>
        [JsonIgnore]
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// <para>
        /// Execute the log enrichment rule and return the adjusted log
        /// </para>
        /// </summary>
        /// <param name="log">The log that will be enriched</param>
        /// <param name="executionSettings">The engine execution settings that are providing additional resource references</param>
        /// <returns>The enriched log</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Unlike the time operators, a missing name here throws instead of returning the log
            // unchanged. An empty string is not caught by this check.
            if (AttributeName == null)
            {
                throw new EnrichmentErrorException("AttributeName == null");
            }

            if (NewAttributeName == null)
            {
                throw new EnrichmentErrorException("NewAttributeName == null");
            }

            // A missing source column or a non-boolean source column is skipped quietly rather
            // than treated as an error.
            if (!log.CaseTable.HasColumn(AttributeName)) 
            { 
                return log; 
            }

            var dataType = TypeEnum.Boolean;
            if (log.CaseTable.GetColumn(AttributeName).DataType != TypeEnum.Boolean)
            {
                return log;
            }

            // The column is only added when it is not there yet, so running the operator again
            // refills the existing column.
            if (!log.CaseTable.HasColumn(NewAttributeName))
            {
                log.CaseTable.AddColumnLater(NewAttributeName, dataType, false, SuperColumnType.Derived, [AttributeName], null, NewAttributeName, DisplayFormatEnum.TrueFalse);
            }

            foreach (var row in log.CaseView.Rows)
            {
                // A null source value leaves the target untouched, so a value from an earlier run
                // can remain.
                bool? value = row.GetValue(AttributeName) as bool?;
                if (value != null)
                {
                    row.SetValue(NewAttributeName, !value.Value);
                }
            }
            return log;
        }
    
        /// <summary>
        /// Check if this operator has already run on the specified log. Used by the UI to determine the state of this operator
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // This throws rather than answering false when the target name is not set.
            ArgumentNullException.ThrowIfNull(NewAttributeName, nameof(NewAttributeName));

            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Load the settings of this enrichment operator from a text value
        /// </summary>
        /// <param name="text">The text that contains the serialized inforamtion for this enrichment operator</param>
        public void LoadSettingsFromText(string text)
        {
            // On a null result from deserializing, the current names stay as they are.
            var data = JsonConvert.DeserializeObject<OperatorNegateCaseAtribute>(text);
            if (data != null)
            {
                AttributeName = data.AttributeName;
                NewAttributeName = data.NewAttributeName;
            }
        }

        /// <summary>
        /// Save the settings of this enrichment operator to a text value
        /// </summary>
        /// <returns>A text value that can be used to store the settings in the database or a file.</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
