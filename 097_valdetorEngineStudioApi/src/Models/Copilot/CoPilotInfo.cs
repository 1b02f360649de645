namespace valdetor.Engine.StudioApi.Models.Copilot
{
	/// <summary>
	/// One copilot (assistant) as the copilot list of the API returns it; CoPilotClient picks one
	/// by its name.
	/// </summary>
	public class CoPilotInfo
	{
		public string name { get; set; }
	}
}
