/*
 * Sets a Yes/No case attribute that says whether a case holds as many Activity1 events as
 * Activity2 events. Execute checks the settings, adds the boolean column when the case table lacks
 * it, and narrows the cases through FilterList only when filters exist. It then writes the result
 * case by case. Settings travel as JSON, with the filter list nested as its own string in
 * FilterListSettings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.Enrichment.Operators.Case.Lookup
{
    public class MatchActivityCounts : IEnrichmentOperator
    {
        [JsonIgnore]
        public string OperatorName
        {
            get => GetType().Name;
        }

        /// <summary>
        /// Left out of the JSON; its state is carried through FilterListSettings instead.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();
        
        public string Activity1 { get; set; }
        public string Activity2 { get; set; }
        public string NewAttributeName { get; set; }
        
        public string FilterListSettings { get; set; }
        
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (Activity1 == null)
                throw new EnrichmentErrorException("Activity1 is null");
            if (Activity2 == null)
                throw new EnrichmentErrorException("Activity2 is null");
            
            if (NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName is null");

            // An existing column is reused, so a rerun writes into the same column instead of
            // adding a second one.
            if (!log.CaseTable.HasColumn(NewAttributeName))
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Data, null, null, NewAttributeName, DisplayFormatEnum.YesNo);
            
            var caseView = log.CaseView;
            if (FilterList.List.Count > 0)
            {
                caseView = FilterList.Execute(log.CaseView);
            }

            foreach (var caseRow in caseView.Rows)
            {
                var activity1Events = caseRow.Events.Where(eventRow => eventRow.Activity == Activity1);
                var activity2Events = caseRow.Events.Where(eventRow => eventRow.Activity == Activity2);
                // Cases with neither activity are skipped and keep whatever value the column
                // already holds; otherwise 2 and 2 events give true, and 1 and 0 give false.
                if (activity1Events.Count() == 0 && activity2Events.Count() == 0)
                    continue;
                caseRow.SetValue(NewAttributeName, activity1Events.Count() == activity2Events.Count());
            }
            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            throw new NotImplementedException();
        }

        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<MatchActivityCounts>(text);
            // A null result from the JSON leaves every current setting untouched, and a missing
            // FilterListSettings keeps the current filters.
            if (settings != null)
            {
                if (settings.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(settings.FilterListSettings);
                
                Activity1 = settings.Activity1;
                Activity2 = settings.Activity2;
                NewAttributeName = settings.NewAttributeName;
            }
        }
        
        public string SaveSettingsToString()
        {
            // Has to run before serializing, so that the JSON carries the current filters.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
