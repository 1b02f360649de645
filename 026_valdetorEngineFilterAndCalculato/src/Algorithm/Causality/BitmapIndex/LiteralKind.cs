namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;

/// <summary>
/// Whether a literal is an exact categorical value match or a numeric bin range.
/// </summary>
public enum LiteralKind
{
	/// <summary>
	/// Text or boolean column. CompareMethod=Equal.
	/// </summary>
	Categorical = 0,

	/// <summary>
	/// Numeric column bin. CompareMethod=GreaterThanOrEqual or LessThan.
	/// </summary>
	BinRange = 1
}
