using System;

namespace valdetor.Engine.Enrichment;

/// <summary>
/// Where a conformance model came from.
/// </summary>
public enum ModelSourceEnum
{
	None = 0,
	BuiltFromVariants = 1,

	/// <summary>
	/// Kept so that models stored with value 2 still load.
	/// </summary>
	[Obsolete("BPMN upload has been removed from the Conformance page UI.")]
	Uploaded = 2
}
