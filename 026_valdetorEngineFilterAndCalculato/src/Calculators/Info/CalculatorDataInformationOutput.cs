/*
 * Wraps the data-information table and renders it as chat text with event wording.
 */
using System.Data;
using valdetor.Engine.Helpers.LLM;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Info
{
	public class CalculatorDataInformationOutput : CalculatorOutputBase
	{
		public CalculatorDataInformationOutput(string operatorName, DataTable table) : base(operatorName, null, table)
		{
		}

		public override string GenerateChatText()
		{
			// Works on a copy so relabelling "Total Activity Count" to "Total Event Count" and
			// "Activity Columns" to "Event Columns" leaves the stored table unchanged.
			var dynamicText = GetFirstTable()?.Copy();
			if (dynamicText != null)
			{
				foreach (DataRow row in dynamicText.Rows)
				{
					var valueString = $"{row[0]}";
					if (valueString == "Total Activity Count")
					{
						row[0] = "Total Event Count";
					}

					if (valueString == "Activity Columns")
					{
						row[0] = "Event Columns";
					}
				}
			}

			var sb = new System.Text.StringBuilder();
			// The single-value line, when present, comes before the table JSON.
			if (HasSingleValue())
			{
				sb.AppendLine($"Value = {SingleValue}");
			}

			if (dynamicText != null)
			{
				sb.AppendLine(LlmDataTableHelper.CreateJsonFromTable(dynamicText, dynamicText.TableName));
			}

			return sb.ToString();
		}
	}
}
