namespace valdetor.Engine.FilterAndCalculator.Calculator.Discovery
{
	/// <summary>
	/// Output format a Discovery calculator should target.
	/// </summary>
	public enum DiscoveryOutputFormat
	{
		/// <summary>
		/// Let the discovery service decide (existing default behavior).
		/// </summary>
		Auto = 0,

		/// <summary>
		/// Process tree output.
		/// </summary>
		ProcessTree = 1,

		/// <summary>
		/// BPMN 2.0 model output.
		/// </summary>
		BPMN = 2,

		/// <summary>
		/// Petri net output.
		/// </summary>
		PetriNet = 3,

		/// <summary>
		/// Heuristics net output.
		/// </summary>
		HeuristicsNet = 4,

		/// <summary>
		/// Process tree together with its BPMN 2.0 model.
		/// </summary>
		Both = 5
	}
}
