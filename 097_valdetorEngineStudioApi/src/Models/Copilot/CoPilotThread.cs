/*
 * Holds a copilot thread's id with its _object and created_at values.
 */
namespace valdetor.Engine.StudioApi.Models.Copilot
{
	public class CoPilotThread
	{
        public string id { get; set; }

        public string _object { get; set; }

        public int created_at { get; set; }
    }
}
