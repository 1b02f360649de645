/*
 * Declares a new empty attribute column on either the case table or the event table. Execute
 * checks that a name, a source and a data type are set, then queues the column through
 * AddColumnLater with the given type. Nothing is queued if the chosen table already has a column
 * of that name. Settings round-trip through JSON.
 */
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Engine.SuperMath;
using valdetor.Types;

namespace valdetor.Engine.Enrichment
{
    public class OperatorCreateAttribute : IEnrichmentOperator
    {
        public string NewAttributeName { get; set; }

        /// <summary>
        /// Nullable so that a missing setting can be told apart from an enum default; Execute
        /// rejects null.
        /// </summary>
        public SourceEnum? Source { get; set; }

        public TypeEnum? DataType { get; set; }
 

        [Newtonsoft.Json.JsonIgnore]
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (string.IsNullOrEmpty(NewAttributeName))
                throw new EnrichmentErrorException($"NewAttributeName is empty");
            if (!Source.HasValue)
                throw new EnrichmentErrorException($"Source is empty");
            if (!DataType.HasValue)
                throw new EnrichmentErrorException($"DataType is empty");

            // Case selects the case table; every other source value goes to the event table.
            if (Source == SourceEnum.Case)
            {
                // An existing column with the same name is left as is, even if its data type
                // differs from DataType.
                if (!log.CaseTable.HasColumn(NewAttributeName))
                    log.CaseTable.AddColumnLater(NewAttributeName, DataType.Value, false, SuperColumnType.Data, null, null, NewAttributeName, DisplayFormatEnum.Unknown);
            }
            else
            {
                if (!log.EventTable.HasColumn(NewAttributeName))
                    log.EventTable.AddColumnLater(NewAttributeName, DataType.Value, false, SuperColumnType.Data, null, null, NewAttributeName, DisplayFormatEnum.Unknown);
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Always false, so the column check in Execute runs again on each run.
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            var newSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<OperatorCreateAttribute>(text);
            // A null deserialization result keeps the current settings.
            if (newSettings != null)
            {
                NewAttributeName = newSettings.NewAttributeName;
                Source = newSettings.Source;
                DataType = newSettings.DataType;
            }
        }

        public string SaveSettingsToString()
        {
            return Helpers.ValdetorJson.SerializeObject(this);
        }
    }
}
