/*
 * Adds an Int32 case column counting how many events in each case have an activity listed in
 * ActivityNames. Execute validates settings, optionally narrows the cases through FilterList,
 * registers the column, and then writes a count into each case row. Settings round-trip as JSON,
 * with the filter list carried as text in FilterListSettings.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.Types;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Adds a Case Attribute which contains the number of times an activity occurs during a Case.
    /// </summary>
    public class OperatorCountActivities : IEnrichmentOperator
    {
        #region IEnrichmentOperator Members

        public string[] ActivityNames { get; set; }

        public string NewAttributeName { get; set; }

        [JsonIgnore]
        public string OperatorName { get => this.GetType().Name; }

        /// <summary>
        /// The List of Filters to be applied to the Cases before running this operator
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        public string? FilterListSettings { get; set; }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName == null");
            if (ActivityNames == null)
                throw new EnrichmentErrorException("ActivityNames == null");

            var caseView = log.CaseView;

            // Only cases in the filtered view are written; rows outside it get no value from this
            // loop.
            if (FilterList.List.Count > 0)
                caseView = FilterList.Execute(log.CaseView);

            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Data, null, ActivityNames, NewAttributeName, DisplayFormatEnum.Unknown);

            foreach (var superCaseRow in caseView.Rows)
            {
                // Every matching event counts, repeats included: events A, B, A with ActivityNames
                // {A} give 2.
                var count = from events in superCaseRow.Events where ActivityNames.Contains(events.Activity) select events;
                superCaseRow.SetValue(NewAttributeName, count.Count());
            }

            return log;
        }

        /// <summary>
        /// Only the column name is checked, so any existing column with this name counts as
        /// calculated.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log) =>  log.CaseTable.HasColumn(NewAttributeName);

        public void LoadSettingsFromText(string text)
        {
            // If deserialization returns null, the current settings are left unchanged.
            var result = JsonConvert.DeserializeObject<OperatorCountActivities>(text);
            if (result != null)
            {
                ActivityNames = result.ActivityNames;
                NewAttributeName = result.NewAttributeName;
                if (result.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(result.FilterListSettings);
            }
        }

        public string SaveSettingsToString()
        {
            // FilterList is ignored by JSON, so its settings must be copied into
            // FilterListSettings before serializing, or they would be lost.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
        #endregion
    }
}
