using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Helpers;
using valdetor.Engine.Helpers.LLM;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
    public class RatePeriod
    {
    }

    public class CalculatorRateOverTimeOutput : CalculatorOutputBase
    {
        public EnumAggregateFunction Function { get; set; }

        /// <summary>
        /// Generates LLM-optimized text with formatted rates and no decimals
        /// </summary>
        public override string GenerateChatText()
        {
            // The source table is read by position: 0 is the period, 3 the filtered aggregate and
            // 4 the rate.
            var table = GetTable(0);
            var output = new DataTable("Rate Over Time");
            output.Columns.Add("Period", typeof(string));

            // Add function-specific columns
            switch (this.Function)
            {
                case EnumAggregateFunction.Count:
                    output.Columns.Add("Count", typeof(int));
                    break;
                case EnumAggregateFunction.Sum:
                    output.Columns.Add("Total", typeof(double));
                    break;
                case EnumAggregateFunction.Average:
                    output.Columns.Add("Average", typeof(double));
                    break;
                case EnumAggregateFunction.Max:
                    output.Columns.Add("Max", typeof(double));
                    break;
                case EnumAggregateFunction.Min:
                    output.Columns.Add("Min", typeof(double));
                    break;
                case EnumAggregateFunction.Median:
                    output.Columns.Add("Median", typeof(double));
                    break;
            }
            output.Columns.Add("Rate", typeof(double));

            // Copy data using strongly typed columns (no decimal formatting)
            foreach (DataRow sourceRow in table.Rows)
            {
                var newRow = output.NewRow();
                newRow[0] = sourceRow[0]; // Period (already string)
                // Column 3 is the filtered aggregate value
                newRow[1] = sourceRow[3]; // Copy the aggregate value
                // Column 4 is the Percent
                newRow[2] = sourceRow[4];
                output.Rows.Add(newRow);
            }

            // Output JSON for LLM - columns will be in insertion order
            return LlmDataTableHelper.CreateJsonFromTable(output);
        }
    }
}
