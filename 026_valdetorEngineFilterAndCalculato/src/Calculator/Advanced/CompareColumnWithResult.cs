/*
 * Pairs a column with its measured similarity and turns that into a weighted score: zero below the
 * column's minimum, full weight on an exact match, otherwise half of similarity times weight.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
	public class CompareColumnWithResult
	{
		public CompareColumnWithResult(CompareColumn column, double similarity)
		{
			Column = column;
			Similarity = similarity;
		}

		public CompareColumn Column { get; set; }
		public double Similarity { get; internal set; }

		public double CompareScore
		{
			get
			{
				if (Similarity < Column.MinSimilarity)
				{
					return 0;
				}

				if (Similarity == 1)
				{
					return Column.Weight;
				}
				// Weight 10 with similarity 0.8 gives 4.
				return (Similarity * Column.Weight) / 2;
			}
		}
	}
}
