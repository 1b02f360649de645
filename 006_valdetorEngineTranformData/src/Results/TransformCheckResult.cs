/*
 * Transform check result that adds the desired and actual event log schemas and a to-do list, all
 * null until set.
 */
using System.Collections.Generic;

namespace valdetor.Engine.TranformData.Results
{
	public class TransformCheckResult : TransformResultBase
	{
		public DesiredEventLogSchema DesiredEventLogSchema { get; set; } = null;

		public EventLogSchema ActualEventLogSchema { get; set; } = null;

		public List<string> TodoList { get; set; } = null;
    }
}
