/*
 * One node of a pivot tree: a category and its value, each with a type tag, the node's group
 * percentage and its child layers.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Pivot
{
	public class PivotLayer
	{
		public object Category { get; set; }
		public TypeEnum CategoryType { get; set; }
		public object Value { get; set; }
		public TypeEnum ValueType { get; set; }
		public double GroupPercentage { get; set; }
		public PivotLayer[] SubLayers { get; set; }
	}
}
