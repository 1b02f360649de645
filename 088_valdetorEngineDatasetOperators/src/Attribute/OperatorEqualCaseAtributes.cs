using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Types;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using valdetor.Engine.Standards;
using valdetor.SuperLogging;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Represents an Enrichment operator that adds a new case attribute column that determines if two case attributes are equal.
    /// </summary>
    public class OperatorEqualCaseAtributes : IEnrichmentOperator
    {
        /// <summary>
        /// Is the first attribute name
        /// </summary>
        public string ColumnName1 { get; set; }

        /// <summary>
        /// Is the second attribute name
        /// </summary>
        public string ColumnName2 { get; set; }

        /// <summary>
        /// Is the name of the new attribute that will show if the two attributes are equal
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// Is a human readable name for the operator
        /// </summary>
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Executes the operator
        /// </summary>
        /// <param name="log">The Super Log dataset to run the operator against</param>
        /// <param name="enrichmentBlockId">Is the enrichment block identifier that called this operator.</param>
        /// <param name="executionSettings">Are the dataset calculation settings</param>
        /// <returns>Returns the Super Log after the operator has been applied</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            var column1 = log.CaseTable.GetColumn(ColumnName1);
            var column2 = log.CaseTable.GetColumn(ColumnName2);

            // If either source column is calculated, the log is returned unchanged and no new
            // column is added. In that case IsAlreadyCalculated stays false.
            if (column1.Source == SourceEnum.Calculated || column2.Source == SourceEnum.Calculated)
            {
                return log;
            }
            // The column is added only after the calculated-source check, so a skipped run never
            // leaves behind an empty Bool column.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Data, new string[] {ColumnName1, ColumnName2 }, null, NewAttributeName, DisplayFormatEnum.Unknown);

            // The type check is done once for each column pair rather than once for each case.
            // When the types differ, every case with two non-null values gets false.
            bool sameTypes;
            if (column1.DataType == column2.DataType)
            {
                sameTypes = true;
            }
            else
            {
                sameTypes = false;
            }

            // Loop thru the cases to compare attributes
            foreach (var sCase in log.CaseView.Rows)
            {
                // Values are read again for every case, and each case gets exactly one of true,
                // false or null.
                var toCompare = sCase.GetValue(ColumnName1);
                var with = sCase.GetValue(ColumnName2);

                if ((toCompare != null) && (with != null))
                {
                    if (sameTypes == true)
                    {
                        // The dynamic equality uses the operator of the run-time type, so strings
                        // are compared by value. Boxed values that have no == overload are
                        // compared by reference.
                        sCase.SetValue(NewAttributeName, (dynamic)toCompare == (dynamic)with);
                    }
                    else
                    {
                        sCase.SetValue(NewAttributeName, false);
                    }
                }
                else
                {
                    // If either value is null the result is null rather than false, so a missing
                    // value is not counted as a mismatch.
                    sCase.SetValue(NewAttributeName, null);
                }
            }
            return log;
        }

        /// <summary>
        /// Determines if the operator has already been calculated, and if so, returns true and does not perform the calculation
        /// </summary>
        /// <param name="log">The Super Log dataset to run the operator against</param>
        /// <returns>Returns a boolean if the operator has already been calculated</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        } // IsAlreadyCalculated


        /// <summary>
        /// Loads settings for the operator from a text string
        /// </summary>
        /// <param name="text">Is the settings string to be loaded</param>
        public void LoadSettingsFromText(string text)
        {
            // Set settings for the operator 
            OperatorEqualCaseAtributes settings = JsonConvert.DeserializeObject<OperatorEqualCaseAtributes>(text);
            this.ColumnName1 = settings.ColumnName1;
            this.ColumnName2 = settings.ColumnName2;
            this.NewAttributeName = settings.NewAttributeName;
        }

        /// <summary>
        /// Saves the operator settings to a string
        /// </summary>
        /// <returns>Returns the JSON string with the settings saved in it</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
