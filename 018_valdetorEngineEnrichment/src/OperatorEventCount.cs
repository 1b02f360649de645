/*
 * Writes each case's event count into a new integer case column named by NewAttributeName. If the
 * filter list has entries, only the cases it passes are given a value, though the column is added
 * to the whole case table. The filter list is excluded from JSON and is persisted through its
 * string form in FilterListSettings.
 */
using valdetor.Engine;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment
{
    public class OperatorEventCount : IEnrichmentOperator
    {
        public string NewAttributeName { get; set; }

        [JsonIgnore]
        public string OperatorName { get { return this.GetType().Name; } }

        public string FilterListSettings { get; set; }

        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();


        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId,
            EnrichmentExecutionSettings executionSettings)
        {
            // Fails before any column is added when no target name is set.
            if (NewAttributeName == null)
            {
                throw new EnrichmentErrorException("NewAttributeName == null");
            }

            SuperCaseView cases = log.CaseView;

            if (FilterList.List.Count > 0)
            {
                cases = FilterList.Execute(log.CaseView);
            }

            // The column is added for all cases, but values are set below only for cases in the
            // view, which may be filtered.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false,
                SuperColumnType.Data, null, null,
                NewAttributeName, DisplayFormatEnum.Number);

            foreach (SuperCaseRow caseRow in cases.Rows)
            {
                caseRow.SetValue(NewAttributeName, caseRow.Events.Length);
            }

            return log;
        }

        public bool IsAlreadyCalculated(valdetor.Engine.Model.Super.SuperLog log)
        {
            // Reports the operator as done once the target column exists, whatever its contents.
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            var settings = (OperatorEventCount)JsonConvert.DeserializeObject(text, typeof(OperatorEventCount));

            if (settings != null)
            {
                this.NewAttributeName = settings.NewAttributeName;
                // When the saved text holds no filter settings, the current filter list is left as
                // it is.
                if (settings.FilterListSettings != null)
                {
                    this.FilterList.LoadSettingsFromText(settings.FilterListSettings);
                }
            }
        }

        public string SaveSettingsToString()
        {
            // FilterList is not serialized directly, so its settings are copied into
            // FilterListSettings first. Without this step, the saved text would hold an outdated
            // or null filter.
            this.FilterListSettings = this.FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
