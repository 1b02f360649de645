using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Hides the named event attribute when, in every case, each non-null event value matches the
    /// named case attribute, so the event column adds nothing beyond the case column.
    /// </summary>
    public class OperatorHideEventAttributeIfBehavesLikeCaseAttribute : IEnrichmentOperator
    {
        public string EventAttributeName { get; set; } = string.Empty;

        public string CaseAttributeName { get; set; } = string.Empty;


        public string OperatorName
        {
            get
            {
                var type = this.GetType();
                return type.Name;
            }
        }

        /// <summary>
        /// Execute the specific calculation on a given (hydrated) log. We return the updated Log
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // A missing case or event column leaves the log unchanged rather than throwing, so a
            // stale attribute name in saved settings has no effect.
            if (!log.CaseTable.HasColumn(CaseAttributeName))
                return log;
            if (!log.EventTable.HasColumn(EventAttributeName))
                return log;

            var caseColumn = log.CaseTable.GetColumn(CaseAttributeName);
            var eventColumn = log.EventTable.GetColumn(EventAttributeName);

            // Columns of different data types are never treated as duplicates, and the event
            // column stays visible.
            if (caseColumn.DataType != eventColumn.DataType)
                return log;


            // A single case with a differing event value is enough to keep the column visible, so
            // the loop returns at the first such case.
            foreach (var supercCaseRow in log.CaseView.Rows)
            {
                var caseValue = supercCaseRow.GetValue(CaseAttributeName);
                // Null event values are skipped, so a case whose events are all null, or which has
                // no events, never blocks hiding.
                var events = supercCaseRow.Events.Select(e => new { e, value = e.GetValue(EventAttributeName) })
                    .Where(a => a.value != null && a.value != caseValue).Select(a => a.e).ToArray();

                if (events.Any())
                    return log;

            }

            // Only the column's visibility changes; no event values are removed.
            eventColumn.Hidden = true;

            return log;
        }

        /// <summary>
        /// If this Enrichment Operator is able to be cached then IsAlreadyCalculated should not just return false as in this default implementation
        /// In that case (when you implement this function) you need to determine if the operation has been calculated and return true if it is not needed to re-calculate
        /// In your code you can then return the log as it is or you can reload the required parts of the log from the cached data in either super storage of the 
        ///     data in case and event storage.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }


        /// <summary>
        /// Unparseable settings text throws from the deserializer, while a JSON null leaves the
        /// current names untouched.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var replace = JsonConvert.DeserializeObject<OperatorHideEventAttributeIfBehavesLikeCaseAttribute>(text);

            if (replace != null)
            {
                EventAttributeName = replace.EventAttributeName;
                CaseAttributeName = replace.CaseAttributeName;

            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
