/*
 * Flags cases as closed in a boolean case column. The first time it runs, it creates the column
 * and sets every case to false. On each run, it then sets true on every row of the view that the
 * configured filter list returns. The filter configuration travels as JSON text:
 * SaveSettingsToString copies the filter list's own serialized text into FilterListSettings before
 * serializing the operator, and LoadSettingsFromText reads that property back into FilterList. Two
 * static helpers list the distinct string values of a column and the candidate string columns.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCaseClosed : IEnrichmentOperator
    {
        private const string CaseClosedName = "~CaseClosed";
        private const string CaseClosedDisplayName = "Case Closed";

        /// <summary>
        /// Carries the filter list as text only for the JSON round trip. It is filled by
        /// SaveSettingsToString and is never read by Execute.
        /// </summary>
        public string FilterListSettings { get; set; }

        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        [JsonIgnore]
        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Rows are reset to false only when the column is new, so on a rerun earlier true
            // values stay and flags can only be added, never cleared.
            if( !log.CaseTable.HasColumn( CaseClosedName ) )
            {
                log.CaseTable.AddColumnLater( CaseClosedName, Model.TypeEnum.Boolean, false, Model.SuperColumnType.Data, null, null, CaseClosedDisplayName, Types.DisplayFormatEnum.Unknown ); 

                foreach( var caseRow in log.CaseView.Rows )
                {
                    caseRow.SetValue( CaseClosedName, false );
                }
            }

            // Only rows in the returned view are written, and all other rows keep their current
            // value.
            var closedCases = FilterList.Execute( log.CaseView );

            foreach( var caseRow in closedCases.Rows )
            {
                caseRow.SetValue( CaseClosedName, true );
            }

            return log;
        }

        /// <summary>
        /// Yields one key per distinct value read with "as string", so nulls and non-string values
        /// share a single null key; for example, values "A", "B", "A", 5 give ["A", "B", null].
        /// </summary>
        public static string[] GetAllGroupValues( SuperCaseView caseView, string columnName )
        {
            return
            (
                from c in caseView.Rows
                let value = c.GetValue( columnName ) as string
                group c by value into grp
                select grp.Key
            ).ToArray();
        }

        /// <summary>
        /// Keeps String-typed columns that are neither hidden nor calculated. Execute does not use
        /// this helper.
        /// </summary>
        public static SuperColumn[] GetValidColumns( SuperCaseView caseView )
        {
            return
            (
                from column in caseView.CaseTable.ColumnList
                where column.DataType == valdetor.Engine.Model.TypeEnum.String &&
                      column.Hidden == false &&
                      column.IsCalculated == false
                select column
            ).ToArray();
        }

        public bool IsAlreadyCalculated( SuperLog log )
        {
            return false;
        }

        /// <summary>
        /// Deserializes into a throwaway instance only to reach FilterListSettings; if that
        /// instance or its text is null, FilterList is left unchanged.
        /// </summary>
        public void LoadSettingsFromText( string text )
        {
            var settings = JsonConvert.DeserializeObject<OperatorCaseClosed>( text );

            if( settings != null && settings.FilterListSettings != null )
            {
                this.FilterList.LoadSettingsFromText(settings.FilterListSettings);
            }
        }

        /// <summary>
        /// FilterListSettings must be refreshed first, because FilterList itself is excluded from
        /// JSON.
        /// </summary>
        public string SaveSettingsToString()
        {
            this.FilterListSettings = this.FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
