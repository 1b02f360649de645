using valdetor.DatabaseRepository.Models;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.Shared.Pages.Actions.Components
{
	/// <summary>
	/// A data model for the action history grid.
	/// Holds the row data displayed in the grid.
	/// </summary>
	public record ActionHistoryGrid
	{
		/// <summary>
		/// Gets or sets the collection of row data to be displayed in the grid.
		/// Each object in this collection represents one row in the grid.
		/// </summary>
		public List<ActionHistoryGridRow> GridRows { get; private set; } = new List<ActionHistoryGridRow>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionHistoryGrid"/> class.
		/// Initializes the grid with an empty collection of rows, ready to be populated later.
		/// </summary>
		public ActionHistoryGrid()
		{
			GridRows = new List<ActionHistoryGridRow>();
		}

		/// <summary>
		/// Groups the logs into one row per ActionExecutionId. Passing null throws; an empty list
		/// gives no rows.
		/// </summary>
		public ActionHistoryGrid(List<TblActionExecutionLog> logs)
		{
			BuildGrid(logs);
		}

		private void BuildGrid(List<TblActionExecutionLog> logs)
		{
			// The parent is the first log in input order for each execution; the steps are that
			// execution's logs that have a step number, ordered by it. A log with no step number
			// counts only as a possible parent.
			foreach (var log in logs.GroupBy(x => x.ActionExecutionId).ToList())
			{
				var thisRow = new ActionHistoryGridRow
				{

					ParentLog = logs.FirstOrDefault(x => x.ActionExecutionId == log.Key),
					LogSteps = logs.Where(x => x.ActionExecutionId == log.Key && x.ActionStepNumber != null).OrderBy(x => x.ActionStepNumber).ToList()
				};
				// Example: logs for execution A (no step, step 2, step 1) give one row, whose
				// parent is the first log and whose steps are ordered 1, 2.
				GridRows.Add(thisRow);
			}

			// Rows are ordered by the parent log's id, not by the grouping order.
			GridRows = GridRows.OrderBy(x => x.ParentLog.ActionExecutionLogId).ToList();
		}
	}
}
