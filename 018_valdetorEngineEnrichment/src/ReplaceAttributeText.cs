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
    /// Replaces every occurrence of OriginalText with NewText in the string values of one
    /// attribute, optionally ignoring case.
    /// </summary>
    public class ReplaceAttributeText : IEnrichmentOperator
    {
        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public string AttributeName { get; set; } = "";

        public string OriginalText { get; set; } = "";

        public string NewText { get; set; } = "";

        /// <summary>
        /// When true, matching uses invariant-culture case-insensitive comparison. For example,
        /// OriginalText "abc" also matches "ABC".
        /// </summary>
        public bool IgnoreCase { get; set; }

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

                // String columns that are not event-sourced are read and written through the case rows, and
                // every other column is read and written through all events of the case view.
                if ( column.Source != SourceEnum.Event && column.DataType == TypeEnum.String )
                {
                    foreach ( var supercCaseRow in log.CaseView.Rows )
                    {
                        // Only string values are touched, and nulls are skipped. Every string
                        // value is written back even when nothing in it matched.
                        if ( supercCaseRow.GetValue( AttributeName ) is string s)
                        {
                            if (IgnoreCase)
                            {
                                // string.Replace throws when OriginalText is empty, which includes
                                // the default "". A NewText of null removes the matched text.
                                supercCaseRow.SetValue(AttributeName, s.Replace(OriginalText, NewText, StringComparison.InvariantCultureIgnoreCase));
                            }
                            else
                            {
                                supercCaseRow.SetValue(AttributeName, s.Replace(OriginalText, NewText));
                            }
                            
                        }
                    }
                }
                else
                {
                    foreach ( var supercEventRow in log.CaseView.GetAllEvents() )
                    {
                        if ( supercEventRow.GetValue( AttributeName ) is string s)
                        {
                            if (IgnoreCase)
                            {
                                supercEventRow.SetValue(AttributeName, s.Replace(OriginalText, NewText, StringComparison.InvariantCultureIgnoreCase));
                            }
                            else
                            {
                                supercEventRow.SetValue(AttributeName, s.Replace(OriginalText, NewText));
                            }
                            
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
            // All four settings are taken from the JSON together. A JSON null keeps the current
            // settings.
            var replace = JsonConvert.DeserializeObject<ReplaceAttributeText>( text );

            if ( replace != null )
            {
                AttributeName = replace.AttributeName;
                OriginalText = replace.OriginalText;
                NewText = replace.NewText;
                IgnoreCase = replace.IgnoreCase;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject( this );
        }
    }
}
