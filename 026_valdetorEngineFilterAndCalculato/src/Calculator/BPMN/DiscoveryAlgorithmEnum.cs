namespace valdetor.Engine.FilterAndCalculator.Calculator.BPMN
{
	/// <summary>
	/// Algorithm the BPMN discovery calculator runs against the event log.
	/// </summary>
	public enum DiscoveryAlgorithmEnum
	{
		/// <summary>
		/// Use the existing GenericBpmnDiscoveryCalculator (split miner).
		/// </summary>
		SplitMiner = 1,

		/// <summary>
		/// Use InductiveBpmnCalculator with the classic inductive miner (block-structured, may add
		/// silent/SkipBefore nodes for non-block-structured processes).
		/// </summary>
		InductiveMiner = 2,

		/// <summary>
		/// Use InductiveBpmnCalculator with the inductive miner V2 (richer block-structured cuts,
		/// fewer SkipBefore nodes on messy logs).
		/// </summary>
		InductiveMinerV2 = 3,

		/// <summary>
		/// Use AlphaBpmnCalculator (classic alpha miner). Petri-net-based, requires sound logs.
		/// </summary>
		AlphaMiner = 4,

		/// <summary>
		/// Use HeuristicsBpmnCalculator (Weijters/van der Aalst heuristics miner). Frequency-aware,
		/// tolerant of noise via dependency/relative-to-best thresholds.
		/// </summary>
		HeuristicsMiner = 5
	}
}
