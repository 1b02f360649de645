using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Durations.MultiStep
{
	/// <summary>
	/// Helpers the multi-step duration calculators share.
	/// </summary>
	public static class CalculatorMultiStepDuration
	{
		/// <summary>
		/// The value of a column as text: the case attribute when the case table has the column,
		/// else the first event of the case that has a value in it. Null when the column is
		/// unknown or empty.
		/// </summary>
		public static string GetCaseOrEventAttribute(SuperCaseRow caseRow, string columnName)
		{
			if (caseRow == null || string.IsNullOrEmpty(columnName))
				return null;

			if (caseRow.Table.HasColumn(columnName))
			{
				object caseValue = caseRow.GetValue(columnName);
				return caseValue?.ToString();
			}

			foreach (var eventRow in caseRow.Events)
			{
				if (!eventRow.Table.HasColumn(columnName))
					return null;

				object eventValue = eventRow.GetValue(columnName);
				if (eventValue != null)
					return eventValue.ToString();
			}

			return null;
		}
	}
}
