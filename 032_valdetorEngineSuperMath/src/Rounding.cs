using System;

namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// Rounding as people expect it from a calculator: halves go away from zero, on the decimal value
	/// that is shown (2.345 to 2 decimals gives 2.35, although the double holds 2.34499...).
	/// </summary>
	public static class Rounding
	{
		public static double Round(double value, int decimals)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				return value;
			}

			// Beyond the range of decimal the value is rounded as a double.
			if (Math.Abs(value) >= 7.9e27)
			{
				return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
			}

			return (double)Math.Round((decimal)value, decimals, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// True when the value is a whole number.
		/// </summary>
		public static bool IsInt(double value)
		{
			return !double.IsNaN(value) && !double.IsInfinity(value) && Math.Floor(value) == value;
		}
	}
}
