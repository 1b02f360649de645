namespace valdetor.Engine.ProcessMap
{
	/// <summary>
	/// What the process map's nodes and edges show and are weighted by. The views name the frequency
	/// mode also Count, Layout and DURATION_FREQUENCY, and the duration mode DURATION_DURATION.
	/// </summary>
	public enum ProcessMapLayoutMode
	{
		Undefined = 0,
		Frequency = 1,
		CaseCount = 2,
		Duration = 3,
		Count = Frequency,
		Layout = Frequency,
		DURATION_FREQUENCY = Frequency,
		DURATION_DURATION = Duration
	}
}
