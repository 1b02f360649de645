using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Replaces whole values of one text attribute: every value equal to OriginalValue becomes
    /// NewValue. Unlike ReplaceAttributeText, values that only contain OriginalValue stay as they are.
    /// </summary>
    public class ReplaceAttributeValue : IEnrichmentOperator
    {
        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public string AttributeName { get; set; } = "";

        public string OriginalValue { get; set; } = "";

        public string NewValue { get; set; } = "";

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (string.IsNullOrEmpty(AttributeName))
                throw new EnrichmentErrorException($"{nameof(AttributeName)} is empty");
            if (!log.HasColumn(AttributeName))
                throw new EnrichmentWarningException("!log.HasColumn(" + AttributeName + ")");

            var column = log.GetColumn(AttributeName);
            if (column.DataType != TypeEnum.String)
                throw new EnrichmentErrorException($"{AttributeName} is not a text attribute");

            if (log.IsCaseColumn(AttributeName))
            {
                foreach (var caseRow in log.CaseView.Rows)
                {
                    if (caseRow.GetValue(AttributeName) is string s && s == OriginalValue)
                    {
                        caseRow.SetValue(AttributeName, NewValue);
                    }
                }
            }
            else
            {
                foreach (var eventRow in log.CaseView.GetAllEvents())
                {
                    if (eventRow.GetValue(AttributeName) is string s && s == OriginalValue)
                    {
                        eventRow.SetValue(AttributeName, NewValue);
                    }
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log) => false;

        public void LoadSettingsFromText(string text)
        {
            var replace = JsonConvert.DeserializeObject<ReplaceAttributeValue>(text);
            if (replace != null)
            {
                AttributeName = replace.AttributeName;
                OriginalValue = replace.OriginalValue;
                NewValue = replace.NewValue;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
