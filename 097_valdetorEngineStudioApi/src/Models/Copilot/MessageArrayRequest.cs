/*
 * Request carrying several message strings, optionally tied to a session id.
 */
using System;
namespace valdetor.Engine.StudioApi.Models.Copilot
{
	public class MessageArrayRequest
	{
		public Guid? session_id { get; set; } = null;

		public string[] Messages { get; set; }
	}
}
