/*
 * Holds two case rows and the per-column comparison results between them. CalculateScore sums each
 * result's CompareScore into Score, so Score only reflects the list after it has been called.
 * GetValue1 and GetValue2 read a named column from the first or second row.
 */
using System.Collections.Generic;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
	public class CompareTwoRows
	{
		public CompareTwoRows(SuperCaseRow row1, SuperCaseRow row2)
		{
			Row1 = row1;
			Row2 = row2;
			CompareColumnList = new List<CompareColumnWithResult>();
		}

		public SuperCaseRow Row1 { get; set; }

		public SuperCaseRow Row2 { get; set; }

		public double Score { get; set; }

		public List<CompareColumnWithResult> CompareColumnList { get; set; }

		public void CalculateScore()
		{
			// Reset first so calling again does not add onto an earlier total; an empty list
			// leaves 0.
			Score = 0.0;
			foreach (CompareColumnWithResult column in CompareColumnList)
			{
				Score += column.CompareScore;
			}
		}

		public object GetValue1(string columnName)
		{
			return Row1.GetValue(columnName);
		}

		public object GetValue2(string columnName)
		{
			return Row2.GetValue(columnName);
		}
	}
}
