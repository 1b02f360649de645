/*
 * A column name paired with an untyped value and its data type.
 */
using valdetor.Engine.Model;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
	public class NamedValue
	{
		public string ColumnName { get; set; }

		public object Value { get; set; }

		public TypeEnum DataType { get; set; }
	}
}
