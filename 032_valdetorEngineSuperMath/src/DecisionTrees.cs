using System;
using System.Linq;

namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// Provides decision tree and Gini impurity-related functions for measuring and comparing splits in categorical data.
	/// </summary>
	public class DecisionTrees
	{
		/// <summary>
		/// Calculates the Gini impurity of a given array of values.
		/// </summary>
		/// <typeparam name="T">The type of elements in the array.</typeparam>
		/// <param name="arrayValues">The array of values for which to calculate the Gini impurity.</param>
		/// <returns>The Gini impurity of the array of values.</returns>
		/// <exception cref="ArgumentNullException">Thrown when the array of values is null.</exception>
		public static double GiniImpurity<T>(System.Collections.Generic.IEnumerable<T> arrayValues)
		{
			// calculate the gini impurity

			ArgumentNullException.ThrowIfNull(arrayValues, "arrayValues");

			// Materialised once so the input is enumerated a single time for both the length and
			// the grouping.
			var actualValueArray = arrayValues.ToArray();

			var numberOfValues = actualValueArray.Length;
			// An empty input counts as perfectly pure and returns 0 rather than dividing by zero.
			if (numberOfValues == 0)
			{
				return 0;
			}

			// Equal values are grouped by the element type's default equality, so for reference
			// types without overridden equality each instance is its own class.
			var valueCounts = actualValueArray.GroupBy(v => v)
				.Select(grp => new { Value = grp.Key, GroupCount = grp.Count() })
				.ToArray();

			// Gini impurity is 1 minus the sum of squared class proportions. For example,
			// {a,a,b,b} gives 1 - (0.25 + 0.25) = 0.5, and a single class gives 0.
			var giniImpurity = 1.0;

			foreach(var valueCount in valueCounts)
			{
				var p_I = valueCount.GroupCount / (double)numberOfValues;
				giniImpurity -= (p_I * p_I);
			}

			return giniImpurity;
		}

		/// <summary>
		/// Calculates the mean Gini impurity of two arrays of values.
		/// </summary>
		/// <typeparam name="T">The type of elements in the arrays.</typeparam>
		/// <param name="arrayValues1">The first array of values.</param>
		/// <param name="arrayValues2">The second array of values.</param>
		/// <returns>
		/// The mean Gini impurity of the two arrays, weighted by the number of elements in each array.
		/// Returns 0.0 if both arrays are empty.
		/// </returns>
		public static double MeanGiniImpurity<T>(System.Collections.Generic.IEnumerable<T> arrayValues1, System.Collections.Generic.IEnumerable<T> arrayValues2)
		{
			// calculate the gini impurity

			var actualValueArray1 = arrayValues1.ToArray();
			// Unlike GiniImpurity, no null check is made here, so a null side throws from ToArray.
			var actualValueArray2 = arrayValues2.ToArray();

			var numberOfValues1 = actualValueArray1.Length;
			var numberOfValues2 = actualValueArray2.Length;
			var totalValues = numberOfValues1 + numberOfValues2;

			// With both sides empty the weights would be 0/0, so 0 is returned instead.
			if (totalValues == 0)
			{
				return 0;
			}

			var giniImpurity1 = GiniImpurity(actualValueArray1);
			var giniImpurity2 = GiniImpurity(actualValueArray2);

			// Each side is weighted by its share of the total. For example, sides of 3 and 1 give
			// weights 0.75 and 0.25, and an empty side contributes nothing.
			var weight1 = numberOfValues1 / (double)totalValues;
			var weight2 = numberOfValues2 / (double)totalValues;

			var meanGiniImpurity = (weight1 * giniImpurity1) + (weight2 * giniImpurity2);

			return meanGiniImpurity;
		}
	}
}
