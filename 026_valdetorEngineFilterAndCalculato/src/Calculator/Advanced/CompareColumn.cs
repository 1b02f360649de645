/*
 * Scores how alike two values of one column are, using the compare method and data type fixed at
 * construction. CalculateSimilarity returns 0 when either value is null, then picks a
 * text-distance score or an exact-match score by CompareMethod. Each of those then switches on
 * DataType, so the same pair of values can score differently per column setup. Dates are turned
 * into year-month-day text before the text-distance check.
 */
using System;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
	public class CompareColumn
	{
		public CompareColumn(string attributeName, double weight, EnumCompareMethod compareMethod, TypeEnum dataType, double minSimilarity)
		{
			AttributeName = attributeName;
			DataType = dataType;
			Weight = weight;
			MinSimilarity = minSimilarity;
			CompareMethod = compareMethod;
		}

		public string AttributeName { get; set; }

		public TypeEnum DataType { get; set; }

		public double Weight { get; set; }

		public double MinSimilarity { get; private set; }

		public EnumCompareMethod CompareMethod { get; }

		/// <summary>
		/// The result is later weighed against MinSimilarity and Weight by CompareColumnWithResult.
		/// </summary>
		public double CalculateSimilarity(dynamic compareValue, dynamic rowValue)
		{
			if (rowValue == null || compareValue == null)
			{
				return 0.0;
			}

			double result = 0;

			switch (CompareMethod)
			{
				case EnumCompareMethod.LevenshteinSimilarity:
					result = LevenshteinSimilarity(compareValue, rowValue);
					break;

				case EnumCompareMethod.BinaryCompare:
					result = BinarySimilarity(compareValue, rowValue);
					break;

				case EnumCompareMethod.AutoSimilarity:
					break;
			}

			return result;
		}

		private double LevenshteinSimilarity(dynamic compareValue, dynamic rowValue)
		{
			double result = 0;

			switch (DataType)
			{
				case TypeEnum.String:
					result = TextComparison.SimilarityCheck(compareValue, rowValue, 3);
					break;

				case TypeEnum.DateTime:
					// Only the calendar date goes into the text check, so two values differing
					// only in time of day match fully.
					result = TextComparison.SimilarityCheck(ToStringYYYY_MM_DD(compareValue), ToStringYYYY_MM_DD(rowValue), 3);
					break;

				case TypeEnum.Double:

					// Relative gap is measured against compareValue: compare 200, row 150 gives
					// 50/200 = 0.25, so 0.75; row 500 gives 1.5, so -0.5, clamped to 0. A compare
					// value of 0 with a nonzero row divides to infinity and also ends at 0.
					double compare = (double)compareValue;
					double row = (double)rowValue;

					double different = compare - row;
					double relative = different == 0 ? 0 : Math.Abs(different / compare);

					result = 1 - relative;
					if (result < 0)
					{
						result = 0;
					}
					break;

				case TypeEnum.Int32:
					break;

				case TypeEnum.Int64:
					break;

				case TypeEnum.Boolean:
					break;
			}

			return result;
		}

		private double BinarySimilarity(dynamic compareValue, dynamic rowValue)
		{
			double result = 0;

			switch (DataType)
			{
				case TypeEnum.String:
					// Case-insensitive text match scores 1, anything else 0.
					if (string.Compare(compareValue, rowValue, true) == 0)
					{
						return 1;
					}
					return 0;

				case TypeEnum.Boolean:
				case TypeEnum.Int32:
				case TypeEnum.Int64:
				case TypeEnum.Double:
				case TypeEnum.DateTime:
					// Equality is resolved at run time on the actual value types; for dates the
					// time of day counts here, unlike the text-distance path.
					if (compareValue == rowValue)
					{
						return 1;
					}
					return 0;
			}

			return result;
		}

		public static string ToStringYYYY_MM_DD(DateTime dateValue)
		{
			return $"{dateValue.Year}-{dateValue.Month:00}-{dateValue.Day:00}";
		}
	}
}
