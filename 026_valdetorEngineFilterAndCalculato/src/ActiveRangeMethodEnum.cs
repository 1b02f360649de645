/// <summary>
/// Two active range methods in the global namespace; an unset value means Threshold.
/// </summary>
public enum ActiveRangeMethodEnum
{
	Threshold = 0,
	Percentile = 1
}
