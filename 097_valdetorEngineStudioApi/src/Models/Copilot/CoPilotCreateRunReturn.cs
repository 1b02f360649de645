namespace valdetor.Engine.StudioApi.Models.Copilot
{
	/// <summary>
	/// The run that the API started for a thread message; its id is polled for the run's response.
	/// </summary>
	public class CoPilotCreateRunReturn
	{
		public string id { get; set; }
	}
}
