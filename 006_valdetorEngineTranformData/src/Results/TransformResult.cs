/*
 * Transform run result that adds schema text, the produced event log, its file name and the actual
 * schema.
 */
namespace valdetor.Engine.TranformData.Results
{
	public class TransformResult : TransformResultBase
    {
		public string SchemaAsText { get; set; }

		public valdetor.Engine.Model.Super.SuperLog EventLog { get; set; } = null;
		public string EventLogFilename { get; set; }

		public EventLogSchema ActualEventLogSchema { get; set; } = null;

    }
}
