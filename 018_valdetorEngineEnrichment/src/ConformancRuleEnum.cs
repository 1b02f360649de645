namespace valdetor.Engine.Enrichment;

/// <summary>
/// The kinds of conformance rule a process can be checked against.
/// </summary>
public enum ConformancRuleEnum
{
	/// <summary>
	/// The values are explicit and start at 1, so the number stored for each rule stays fixed if
	/// entries are reordered.
	/// </summary>
	EventuallyFollows = 1,
	DirectlyFollows = 2,
	Exist = 3,
	DoesNotExist = 4,
	MoreThanOnce = 5,
	FirstExistSecondNot = 6,
	ShouldStartWith = 7,
	ShouldEndWith = 8,
	Unknown = 0
}
