using System;

namespace valdetor.Engine.ProcessMap
{
	/// <summary>
	/// Object used to store information structutes for node connection.
	/// </summary>
	internal class NodeConnectionInfo
	{
		/// <summary>
		/// THe process map node that this connection information relates to.
		/// </summary>
		public ProcessMapNode Node { get; set; } = null;

		/// <summary>
		/// Is this node connected to the start node
		/// </summary>
		public bool IsConnectedToStart { get; set; } = false;

		/// <summary>
		/// Is this node connected to the End node
		/// </summary>
		public bool IsConnectedToEnd { get; set; } = false;

		/// <summary>
		/// The Edg Id that connects this node to the start node.
		/// </summary>
		public int StartConnectionEdgId { get; set; }

		/// <summary>
		/// THe edge Id that connects this node to the end node.
		/// </summary>
		public int EndConnectionEdgId { get; set; }

		/// <summary>
		/// Contrcutor of the node connection edg
		/// </summary>
		/// <param name="node"></param>
		public NodeConnectionInfo(ProcessMapNode node)
		{
			// Only Node is set here. Both flags start false and both edge ids start at 0, so the
			// flags, not the ids, show whether a link to start or end exists.
			this.Node = node;
		}
	}
}
