using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// An enricment operator that converts all of the columns of data in an imported "valdetor" data file to the proper data type.
    /// The imported dataset default to all columns being converted to text strings as the input format is not ensured to be correct.
    /// </summary>
    public class OperatorConvertColumnsToProperDataTypeIfPossible : IEnrichmentOperator
    {
        /// <summary>
        /// ProcessName selects the standard attribute list; StandardAttributes only guards against
        /// null and is not used for the conversion.
        /// </summary>
        public string ProcessName { get; set; }

        public StandardAttributesBase StandardAttributes { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (this.StandardAttributes == null)
            {
                throw new ArgumentException("OperatorSetExpectedOrder - standardAttributes is null");
            }

            // Only columns named in the standard list are converted, and columns absent from the
            // log are ignored.
            var standardAttributeList = StandardAttributesHelper.GetAllAttributes(this.ProcessName);
            foreach (var standardAttribute in standardAttributeList)
            {
                if (log.HasColumn(standardAttribute.Name))
                {
                    var column = log.GetColumn(standardAttribute.Name);
                    if (column.DataType != standardAttribute.DataType)
                    {
                        log.ConvertColumnDataType(column.ColumnName, standardAttribute.DataType);
                    }
                }
            }

            // FinishTables runs once after all conversions, so changed column types take effect
            // together.
            log.FinishTables();


            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Always false, so the conversion reruns every time; columns already of the right type
            // are skipped.
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            var operatorData = JsonConvert.DeserializeObject<OperatorConvertColumnsToProperDataTypeIfPossible>(text);
            this.ProcessName = operatorData!.ProcessName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
