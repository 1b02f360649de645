using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using System.Linq;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Adds a Case Attribute which contains the number unique times a specific attribute is used on an event for the Case.
    /// </summary>
    public class OperatorCountUniqueAttributeValues : IEnrichmentOperator
    {
        #region IEnrichmentOperator Members

        /// <summary>
        /// This is the Event Attribute that we are counting the unique values of.
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// Should the enrichment include counting Unknown values.
        /// </summary>
        public bool AllowNull { get; set; }

        /// <summary>
        /// This is the new Case Attribute that will be added which will hold that count of that unique attribute.
        /// </summary>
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

            if (AttributeName == null)
                throw new EnrichmentErrorException("ActivityNames == null");

            var caseView = log.CaseView;

            // The column gets no value list, unlike the activity count, because the counted values
            // are not known ahead.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Data, null, null, NewAttributeName, DisplayFormatEnum.Unknown);

            // Every case in the log is counted; FilterList is not applied in this step, even when
            // it holds filters.
            foreach (var superCaseRow in log.CaseView.Rows)
            {
                int value = 0;
                // With AllowNull, an unknown value counts as one extra distinct value: events
                // valued A, A, null give 2, and 1 without it.
                if (AllowNull)
                {
                    value = (from events in superCaseRow.Events
                             select events.GetValue(AttributeName)).Distinct().Count();
                }
                else
                {
                    // GetValue is read twice per event, once for the test and once for the
                    // selection, so the null test and the counted value come from separate calls.
                    value = (from events in superCaseRow.Events
                             where events.GetValue(AttributeName) != null
                             select events.GetValue(AttributeName)).Distinct().Count();
                }

                superCaseRow.SetValue(NewAttributeName, value);
            }

            return log;
        }

        /// <summary>
        /// Only the presence of the target column is checked, so changing AttributeName or
        /// AllowNull does not trigger recalculation.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log) => log.CaseTable.HasColumn(NewAttributeName);

        /// <summary>
        /// Lists the visible event columns that can be offered as the attribute to count; hidden
        /// columns are left out.
        /// </summary>
        public static string[] GetValidAttributeName(SuperCaseView caseView)
        {
            return (from column in caseView.Log.EventTable.ColumnList where column.Hidden == false select column.ColumnName).ToArray();
        }

        public void LoadSettingsFromText(string text)
        {
            var result = JsonConvert.DeserializeObject<OperatorCountUniqueAttributeValues>(text);
            if (result != null)
            {
                // Filter settings are restored first, then the plain fields; a missing
                // FilterListSettings leaves the current filters untouched.
                if (result.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(result.FilterListSettings);

                AttributeName = result.AttributeName;
                AllowNull = result.AllowNull;
                NewAttributeName = result.NewAttributeName;
            }
        }

        public string SaveSettingsToString()
        {
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }

        #endregion
    }
}
