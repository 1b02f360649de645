namespace valdetor.Engine.FilterAndCalculator.Calculators.Durations.MultiStep
{
	/// <summary>
	/// One step of a multi-step duration: the time from one activity to another, with the label
	/// and colour it is shown with.
	/// </summary>
	public class StepDefinition
	{
		public string Label { get; set; } = string.Empty;

		public string FromActivityName { get; set; } = string.Empty;

		public string ToActivityName { get; set; } = string.Empty;

		public string Color { get; set; } = string.Empty;
	}
}
