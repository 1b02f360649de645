namespace valdetor.Engine.ProcessMap
{
	/// <summary>
	/// Kind of node on the process map: the start and end of the cases, an activity, a virtual node
	/// that carries a long edge through a rank, or a result node that is not drawn.
	/// </summary>
	public enum NodeTypeEnum
	{
		Activity = 0,
		Start = 1,
		End = 2,
		VirtualNode = 3,
		Result = 4
	}
}
