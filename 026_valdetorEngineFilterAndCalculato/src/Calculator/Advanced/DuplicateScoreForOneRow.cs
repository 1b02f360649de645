/*
 * Keeps the best-scoring row pairs for one row, at most MaxRows of them, sorted by Score from high
 * to low so the first entry is the maximum and the last the minimum. AddTwoRowCompareAsNeeded
 * scores a pair, drops it below MinimumScore or with no column results, and once full admits it
 * only if it beats the current lowest. MaxRows and MinimumScore are static and shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
	public class DuplicateScoreForOneRow
	{
		public DuplicateScoreForOneRow()
		{
			CompareRows = new List<CompareTwoRows>();
		}

		public static int MaxRows { get; set; } = 100;

		public static int MinimumScore { get; set; } = 20;

		public double MaxScore
		{
			get
			{
				if (CompareRows.Count == 0)
				{
					return 0.0;
				}

				return CompareRows.First().Score;
			}
		}

		public List<CompareTwoRows> CompareRows { get; set; }

		public void AddTwoRowCompareAsNeeded(CompareTwoRows twoRowCompare)
		{
			twoRowCompare.CalculateScore();

			if (twoRowCompare.Score < MinimumScore)
			{
				return;
			}

			if (twoRowCompare.CompareColumnList.Count == 0)
			{
				return;
			}

			bool addRow = false;

			if (CompareRows.Count < MaxRows)
			{
				addRow = true;
			}
			else
			{
				// Strictly greater: once the list is full, a pair that only ties the lowest score
				// is not added.
				if (twoRowCompare.Score > GetMinimumScore())
				{
					addRow = true;
				}
			}

			if (addRow)
			{
				AddToRowAndSortDescending(twoRowCompare);
			}
		}

		private double GetMinimumScore()
		{
			return CompareRows.Last().Score;
		}

		private void AddToRowAndSortDescending(CompareTwoRows twoRowCompare)
		{
			CompareRows.Add(twoRowCompare);

			// The list is re-sorted after every add and trimmed back to MaxRows, so a new pair
			// entering a full list pushes out the lowest one; equal scores keep their insertion
			// order.
			var rowList = new List<CompareTwoRows>(CompareRows.OrderByDescending(p => p.Score).ToList());

			var listToKeep = rowList.Take(MaxRows);
			CompareRows.Clear();
			CompareRows.AddRange(listToKeep);
		}
	}
}
