using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Enrichment.LogMerge;

/// <summary>
/// A log together with the prefix its case ids get when merged.
/// </summary>
public class LogWithPrefix
{
	/// <summary>
	/// Becomes the case-id prefix, for example "A" plus case "17" gives "A_17". It must be unique
	/// among the logs being merged.
	/// </summary>
	public string PreFix { get; set; }

	public SuperLog Log { get; set; }
}
