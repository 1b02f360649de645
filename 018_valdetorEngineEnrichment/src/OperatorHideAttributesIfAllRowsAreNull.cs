using System;
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.Types;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Hides every case and event attribute that holds no value in any row, so that the columns
    /// a standard creates but the data never fills do not show. Only the visibility changes.
    /// </summary>
    public class OperatorHideAttributesIfAllRowsAreNull : IEnrichmentOperator
    {
        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            foreach (var column in log.GetAllColumns())
            {
                if (column.Hidden)
                    continue;

                var allNull = true;
                var rowCount = column.GetRowCount();
                for (var row = 0; row < rowCount; row++)
                {
                    if (column.GetValue(row) != null)
                    {
                        allNull = false;
                        break;
                    }
                }

                if (allNull)
                    column.Hidden = true;
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            // The operator has no settings.
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
