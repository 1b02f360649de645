using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Convert the selected case attribute to upper case. 
    /// </summary>
    public class UpperCaseAttribute : IEnrichmentOperator
    {

        /// <summary>
        /// This must match a column name in the log. An empty or unknown name makes Execute return
        /// without changing anything.
        /// </summary>
        public string AttributeName { get; set; } = "";

        /// <summary>
        /// The name of the enrichment operator used to execute it.
        /// </summary>
        [JsonIgnore]
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// The business logic of the enrichment operator.  It takes a SuperLog as the open log, does enrichment, then returns the log for subsequent processor. 
        /// The architectural intent is not to modify the input SuperLog rather create a new log to return to keep immute semantics.  
        /// </summary>
        /// <param name="log"></param>
        /// <param name="enrichmentBlockId"></param>
        /// <param name="executionSettings"></param>
        /// <returns>A SuperLog - This can be the same instance as the one provided as input. </returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // The column name comes from saved settings and may not exist in this log, so that
            // case is skipped quietly rather than failing.
            if (!log.HasColumn(AttributeName))
            {
                // the log does not actually have this column. 
                return log;
            }

            var column = log.GetColumn(AttributeName);
            // Only string columns are converted. Any other data type is left alone without raising
            // an error.
            if (column != null && column.DataType == TypeEnum.String)
            {
                foreach (var row in log.CaseView.Rows)
                {
                    // Only case-level values are read here, so event attributes with this name are
                    // not changed.
                    var value = row.GetValue(column.ColumnName) as string;
                    if (value != null)
                    {
                        // ToUpper uses the current culture, so the result can depend on the
                        // machine locale. Running this twice gives the same result as running it
                        // once.
                        row.SetValue(AttributeName, value.ToUpper());
                    }
                }
            }

            return log;
        }

        /// <summary>
        /// Lists the columns a user can pick for AttributeName: visible string columns of the case
        /// table only.
        /// </summary>
        public static string[] GetValidAttributeName(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => column.DataType == Engine.Model.TypeEnum.String && column.Hidden == false).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Return true if the calculation is already performed on the log and would not have to be performed again.
        /// Some operators can't be run a second time and will need to return false all the time. If the operator can be used on a log that has already been 
        /// enriched to perform the operator on the previously enriched results, it must return true to prevent the operation from being executed twice. 
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Load the information from the enrichment configuration. 
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            // Only AttributeName is copied from the parsed settings. If the text parses to null,
            // the current name is kept.
            var operatorSettings = JsonConvert.DeserializeObject<UpperCaseAttribute>(text);
            if (operatorSettings != null)
            {
                AttributeName = operatorSettings.AttributeName;
            }
        }

        /// <summary>
        /// Save the configuration specific to the enrichment operator. 
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
