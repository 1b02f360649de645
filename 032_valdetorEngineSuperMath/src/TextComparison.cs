using System;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// Compares texts by their Levenshtein (edit) distance.
	/// </summary>
	public static class TextComparison
	{
		/// <summary>
		/// The number of single-character insertions, deletions and substitutions that turn one text
		/// into the other.
		/// </summary>
		public static int LevenshteinDistance(string text1, string text2)
		{
			return StringHelper.CalculateLevenshteinDistance(text1 ?? string.Empty, text2 ?? string.Empty);
		}

		/// <summary>
		/// Similarity of two texts from 0 (nothing in common) to 1 (identical): one minus the edit
		/// distance over the longer length, rounded to the given number of decimals.
		/// </summary>
		public static double SimilarityCheck(string text1, string text2, int decimals)
		{
			text1 ??= string.Empty;
			text2 ??= string.Empty;
			var maxLength = Math.Max(text1.Length, text2.Length);
			if (maxLength == 0)
			{
				return 1;
			}

			return Math.Round(1 - (double)LevenshteinDistance(text1, text2) / maxLength, decimals);
		}
	}
}
