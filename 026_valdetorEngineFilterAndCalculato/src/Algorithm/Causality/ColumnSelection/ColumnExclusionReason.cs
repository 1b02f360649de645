namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection;

/// <summary>
/// Reasons a column was excluded from the candidate-column list during pre-filtering.
/// </summary>
public enum ColumnExclusionReason
{
	/// <summary>
	/// All non-null values are identical (single distinct value).
	/// </summary>
	Constant = 0,

	/// <summary>
	/// All values are null.
	/// </summary>
	AllNull = 1,

	/// <summary>
	/// Name suggests a row-level identifier (Id, Guid, Reference, etc.) — single-use values that overfit.
	/// </summary>
	IdShapedName = 2,

	/// <summary>
	/// Distinct values exceed the OpenDimension threshold and the column passed name + suffix exemptions.
	/// </summary>
	HighCardinality = 3,

	/// <summary>
	/// DateTime column not exempted by name or type.
	/// </summary>
	RawTimestamp = 4,

	/// <summary>
	/// Column name semantically matches the outcome expression.
	/// </summary>
	DefinitionalMatch = 5,

	/// <summary>
	/// Column is the case-id / outcome-case identity column.
	/// </summary>
	CaseIdColumn = 6,

	/// <summary>
	/// Host supplied ModelHidden = true for this column. Hidden columns are off-limits on both the LHS and RHS of hypothesis literals; the column behaves as if it were invisible to the algorithm. Service-generated derived columns (Source = DerivedBySchema) bypass this exclusion only when their name is in ExplicitAllowList.
	/// </summary>
	Hidden = 7,

	/// <summary>
	/// Column type is outside the supported set (Text, Decimal, Boolean, CategoricalString). Timestamp is supported only via service-generated derived columns in the ExplicitAllowList. Any other type (currently not produced by valdetor.Types.Table but reserved by contract) is excluded with this reason.
	/// </summary>
	UnsupportedType = 8
}
