/*
 * Holds operator category labels as string constants, one shared spelling per category.
 */
namespace valdetor.DatasetOperatorViews
{
	public class OperatorCategoryNames
	{
		/// <summary>
		/// Const values are copied into callers when they compile, so changing one requires
		/// rebuilding those callers.
		/// </summary>
		public const string Attribute = "Attribute";
		public const string Text = "Text";
		public const string Statistics = "Statistics";
		public const string Grouping = "Grouping";
		public const string Time = "Time";
		public const string Logic = "Logic";
		public const string Arithmetic = "Arithmetic";
		public const string Comparison = "Comparison";
	}
}
