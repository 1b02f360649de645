namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// The kind of regression LinearRegression.CalculateRegression fits.
	/// </summary>
	public enum RegressionMethod
	{
		SimpleLinearRegression = 0,
		PolynomialRegression = 1,
		PolynomialLeastSquares = 2,
		OrdinaryLeastSquares = 3,
	}
}
