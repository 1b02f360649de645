// Stand-in for the Accord.Statistics package (Accord.NET), which no registry serves.
// Only what valdetor calls: a straight line fitted by ordinary least squares (FromData) and its
// Slope and Intercept.
using System;

namespace Accord.Statistics.Models.Regression.Linear
{
    public class SimpleLinearRegression
    {
        public double Slope { get; set; }

        public double Intercept { get; set; }

        /// <summary>
        /// Fits y = Slope * x + Intercept by least squares. Null when the line is not defined: fewer
        /// than two points, or all x the same.
        /// </summary>
        public static SimpleLinearRegression? FromData(double[] x, double[] y)
        {
            if (x.Length != y.Length)
            {
                throw new ArgumentException("x and y must have the same length");
            }

            var n = x.Length;
            if (n < 2)
            {
                return null;
            }

            double meanX = 0, meanY = 0;
            for (int i = 0; i < n; i++)
            {
                meanX += x[i];
                meanY += y[i];
            }
            meanX /= n;
            meanY /= n;

            double sxy = 0, sxx = 0;
            for (int i = 0; i < n; i++)
            {
                sxy += (x[i] - meanX) * (y[i] - meanY);
                sxx += (x[i] - meanX) * (x[i] - meanX);
            }

            if (sxx == 0)
            {
                return null;
            }

            var slope = sxy / sxx;
            return new SimpleLinearRegression { Slope = slope, Intercept = meanY - (slope * meanX) };
        }
    }
}
