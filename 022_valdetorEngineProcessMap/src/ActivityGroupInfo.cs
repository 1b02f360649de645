using valdetor.Engine.Model.Super;
using System.Collections.Generic;

namespace valdetor.Engine.ProcessMap
{
	/// <summary>
	/// Class used for counting how many events with different activities are in a bundled node
	/// </summary>
	public class ActivityGroupInfo
	{
		/// <summary>
		/// The name of the activity that this group counts
		/// </summary>
		public string ActivityName { get; set; } = "";

		/// <summary>
		/// create an instance of group info.
		/// </summary>
		/// <param name="activityName"></param>
		/// <param name="count"></param>
		/// <param name="eventRows"></param>
		public ActivityGroupInfo(string activityName, int count, List<SuperEventRow> eventRows)
		{
			// Count is stored as passed and is not derived from eventRows, so callers keep it in
			// step with EventRows. The list reference is kept as given, not copied.
			this.ActivityName = activityName;
			this.Count = count;
			this.EventRows = eventRows;
		}

		/// <summary>
		/// The number of events in this bundle with this activity.  Used for counting duplicate activities
		/// </summary>
		public int Count { get; set; } = 0;

		/// <summary>
		/// A list of event rows that have the same activity as is specified by ActivityName
		/// </summary>
		public List<SuperEventRow> EventRows { get; set; } = null;
	}
}
