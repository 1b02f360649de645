/*
 * For each group of cases that share one value of a chosen attribute, records the time since the
 * previous case in the group started, along with that case's id, on every case except the
 * earliest. Execute creates two output columns and optionally narrows the case view with a filter.
 * It then groups the rows, orders each group by start time and writes the difference between
 * neighbouring cases. FilterList is not serialized directly, so its settings pass through
 * FilterListSettings in LoadSettingsFromText and SaveSettingsToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment.Operators.Case.Lookup
{
    public class EnrichmentTimeToPreviousCaseInGroup : IEnrichmentOperator
    {
        /// <summary>
        /// The name of the attribute that will be used to group the cases
        /// </summary>
        public string GroupByAttributeName { get; set; }

        /// <summary>
        /// The name of the attribute that will contain the calculated time in the group.
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// The filter that can be applied to the case attribute data
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

  
        /// <summary>
        /// Serialialized Json filter data
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Should the operator use the working calendar when calculating the time difference
        /// </summary>
        public bool? UseWorkingCalendar { get; set; }
  
        [JsonIgnore]
        public string OperatorName
        {
            get { return GetType().Name; }
        }
   
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (this.GroupByAttributeName == null)
                throw new EnrichmentErrorException("GroupByAttributeName is null");

            if (this.NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName is null");

            // Name of the companion column that holds the previous case id, derived from the new
            // name: "WaitTime" becomes "WaitTime_CaseId".
            var CaseIdAttribute = $"{NewAttributeName}_CaseId";

            // The id column is added only together with the time column, so when the time column
            // already exists the id column is not added here.
            if (!log.CaseTable.HasColumn(this.NewAttributeName))
            {
                log.CaseTable.AddColumnLater (NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated, null, null, NewAttributeName, DisplayFormatEnum.TimeSpan);
                log.CaseTable.AddColumnLater(CaseIdAttribute, TypeEnum.String, false, SuperColumnType.Calculated, null, null, CaseIdAttribute, DisplayFormatEnum.Text);
            }

            var viewToUse = log.CaseView;
            // With no filter entries the whole case view is used.
            if (FilterList.List.Count > 0)
                viewToUse = FilterList.Execute(log.CaseView);

            // Cases with a null group value form a group of their own, because GroupBy accepts a
            // null key.
            var orderedCaseSequences = viewToUse.Rows.GroupBy(caseRow => caseRow.GetValue(GroupByAttributeName)).Select(g => g).ToList();

            foreach (var group in orderedCaseSequences)
            {
                // A case alone in its group has no predecessor and gets no value.
                if (group.Count() > 1)
                {
                    // Sorting by start time makes each case's predecessor the one that started
                    // just before it; because OrderBy is stable, ties keep their order from the
                    // view.
                    var caseList = group.OrderBy(p => p.CalcCaseStartTime()).ToList();

                    for (int i = 1; i < caseList.Count; i++)
                    {
                        var prevCase = caseList[i - 1];
                        var currentCase = caseList[i];

                        // For example, starts at 08:00, 09:30 and 12:00 give the second case 1:30
                        // and the third 2:30, each measured from its immediate predecessor, and
                        // the first case is left empty. UseWorkingCalendar is passed on unchanged,
                        // null included.
                        var timeDifference = WorkingCalendarCalculator.CalculateDuration(prevCase.CalcCaseStartTime(), currentCase.CalcCaseStartTime(), log, this.UseWorkingCalendar);

                        currentCase.SetValue(NewAttributeName, timeDifference);
                        currentCase.SetValue(CaseIdAttribute, prevCase.CaseIdString);
                    }
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            var loadedOperator = JsonConvert.DeserializeObject<EnrichmentTimeToPreviousCaseInGroup>(text);
            if (loadedOperator != null)
            {
                if (loadedOperator.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(loadedOperator.FilterListSettings);
                }

                this.GroupByAttributeName = loadedOperator.GroupByAttributeName;
                this.NewAttributeName = loadedOperator.NewAttributeName;
                this.UseWorkingCalendar = loadedOperator.UseWorkingCalendar;
            }
        }

        public string SaveSettingsToString()
        {
            // FilterListSettings must be refreshed before serializing, because FilterList itself
            // is excluded from the JSON.
            this.FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
