using System.Collections.Generic;
using System.Linq;
using Accord.Statistics.Models.Regression.Linear;

namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// Represents a linear regression relationship between two variables as a pair of x and y coordinate values.
	/// </summary>
	public class XYPair
	{
		public double X { get; set; }
		public double Y { get; set; }
	}

	/// <summary>
	/// Provides functionality for calculating linear regression parameters and slope of datasets.
	/// </summary>
	public class LinearRegression
	{
		public static RegressionReturn CalculateRegression(double[] x, double[] y, RegressionMethod regressionMethod)
		{
			var results = new RegressionReturn();
			switch (regressionMethod)
			{
				case RegressionMethod.SimpleLinearRegression:
					// Accord fits ordinary least squares on one input.
					var simpleLinearRegression = SimpleLinearRegression.FromData(x, y);
					if (simpleLinearRegression != null)
					{
						results.Slope = simpleLinearRegression.Slope;
						results.Intercept = simpleLinearRegression.Intercept;
						results.CouldBeCalculated = true;
					}
					break;
				// These methods return CouldBeCalculated = false with zero slope and intercept.
				case RegressionMethod.PolynomialRegression:
					break;
				case RegressionMethod.PolynomialLeastSquares:
					break;
				case RegressionMethod.OrdinaryLeastSquares:
					break;
			}
			return results;
		}

		/// <summary>
		/// Each position in the array is the X value. Null entries are skipped but still advance
		/// the index, so gaps keep their spacing. For example, [1, null, 3] fits (0,1) and (2,3)
		/// with slope 1.
		/// </summary>
		public static RegressionReturn CalculateSlope(double?[] yValues)
		{
			var results = new RegressionReturn();
			if (yValues == null)
			{
				return results;
			}

			if (yValues.Length == 0)
			{
				return results;
			}

			var yValueList = new List<XYPair>();
			var index = 0;
			foreach (var yValue in yValues)
			{
				if (yValue.HasValue)
				{
					yValueList.Add(new XYPair()
					{
						X = index,
						Y = yValue.Value
					});
				}
				index++;
			}

			// Fewer than two values, such as all-null input or a single value, return an empty
			// result with CouldBeCalculated false.
			if (yValueList.Count < 2)
			{
				return results;
			}

			var xArray = yValueList.Select(p => p.X).ToArray();
			var yArray = yValueList.Select(p => p.Y).ToArray();

			return CalculateRegression(xArray, yArray, RegressionMethod.SimpleLinearRegression);
		}

	}

	/// <summary>
	/// Represents the results of a linear regression analysis, including the calculated slope, intercept,
	/// and a flag indicating whether the regression could be successfully calculated.
	/// </summary>
	public class RegressionReturn
	{
		/// <summary>
		/// Slope and Intercept are meaningful only when this is true.
		/// </summary>
		public bool CouldBeCalculated { get; set; } = false;
		public double Slope { get; set; }

		public double Intercept { get; set; }
	}
}
