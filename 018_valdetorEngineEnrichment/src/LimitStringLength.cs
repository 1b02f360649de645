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
    /// Cuts string values of one attribute down to MaxLength characters. For example, with
    /// MaxLength 100, a 250-character value keeps its first 100 characters.
    /// </summary>
    public class LimitStringLength : IEnrichmentOperator
    {
        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public string AttributeName { get; set; } = "";

        /// <summary>
        /// Used directly as the Substring length, so a value of zero empties every non-empty
        /// string.
        /// </summary>
        public int MaxLength { get; set; } = 100;

        /// <summary>
        ///     Execute the specific calculation on a given (hydrated) log. We return the updated Log
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public SuperLog Execute( SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings )
        {
            // An unknown attribute name leaves the log unchanged.
            if ( log.HasColumn( AttributeName ) )
            {
                var column = log.GetColumn( AttributeName );
                ArgumentNullException.ThrowIfNull( column, nameof( column ) );

                // Columns not sourced from events are read and written through the case rows, and
                // event-sourced columns are read and written through all events of the case view.
                if ( column.Source != SourceEnum.Event )
                {
                    foreach ( var supercCaseRow in log.CaseView.Rows )
                    {
                        // Null and non-string values are left as they are, and strings already
                        // within the limit are not rewritten.
                        if ( supercCaseRow.GetValue( AttributeName ) is string s && s.Length > MaxLength )
                        {
                            supercCaseRow.SetValue( AttributeName, s.Substring( 0, MaxLength ) );
                        }
                    }
                }
                else
                {
                    foreach ( var supercEventRow in log.CaseView.GetAllEvents() )
                    {
                        if ( supercEventRow.GetValue( AttributeName ) is string s && s.Length > MaxLength )
                        {
                            supercEventRow.SetValue( AttributeName, s.Substring( 0, MaxLength ) );
                        }
                    }
                }
            }

            return log;
        }

        /// <summary>
        ///     Gets all string attributes
        /// </summary>
        /// <returns></returns>
        public static SuperColumn[] GetValidColumns( SuperCaseView caseView )
        {
            return caseView.Log
                .GetAllColumns()
                .Where( column => column.DataType == TypeEnum.String && !column.Hidden && !column.IsCalculated ).ToArray();
        }

        /// <summary>
        ///     If this Enrichment Operator is able to be cached then IsAlreadyCalculated should not just return false as in this
        ///     default implementation
        ///     In that case (when you implement this function) you need to determine if the operation has been calculated and
        ///     return true if it is not needed to re-calculate
        ///     In your code you can then return the log as it is or you can reload the required parts of the log from the cached
        ///     data in either super storage of the
        ///     data in case and event storage.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated( SuperLog log )
        {
            return false;
        }

        public void LoadSettingsFromText( string text )
        {
            // MaxLength comes back from the JSON as saved. A JSON null keeps the current settings.
            var replace = JsonConvert.DeserializeObject<LimitStringLength>( text );

            if ( replace != null )
            {
                AttributeName = replace.AttributeName;
                MaxLength = replace.MaxLength;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject( this );
        }
    }
}
