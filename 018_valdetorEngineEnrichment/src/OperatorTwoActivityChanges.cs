/*
 * Adds, for each chosen event column, a calculated case column named after the column plus
 * "-Change" that records whether the value at a selected occurrence of Activity1 differs from the
 * value at a selected occurrence of Activity2. Execute takes its columns from EventColumnNames if
 * set, otherwise from every visible, non-calculated, non-derived event column, and it never uses
 * the activity or time columns. With CreateActivities set, each case whose two values differ also
 * gets a new event copied from its Activity2 event. That event's activity is set to the change
 * column name. Settings round-trip through JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Types;
using valdetor.SuperLogging;

namespace valdetor.Engine.Enrichment;

public class OperatorTwoActivityChanges : IEnrichmentOperator
{
	/// <summary>
	/// Kept out of the saved JSON; the name always comes from the runtime type.
	/// </summary>
	[JsonIgnore]
	public string OperatorName
	{
		get
		{
			return GetType().Name;
		}
	}

	public string[] EventColumnNames { get; set; }

	public string Activity1 { get; set; }

	public EventSelectionType Activity1Selection { get; set; } = EventSelectionType.First;


	public string Activity2 { get; set; }

	public EventSelectionType Activity2Selection { get; set; } = EventSelectionType.Last;


	public bool CreateActivities { get; set; }

	public OperatorTwoActivityChanges()
	{
	}

	public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
	{
		// Both activities are needed to compare anything, so a missing one leaves the log
		// unchanged.
		if (Activity1 == null || Activity2 == null)
		{
			return log;
		}
		_ = log.CaseView;
		IEnumerable<string> columnNames;
		if (EventColumnNames != null)
		{
			// Explicitly named columns are still filtered: activity and time columns are dropped,
			// and so are names the event table lacks.
			columnNames = Enumerable.Where(EventColumnNames, (string p) => p != log.EventTable.ActivityColumnName && p != log.EventTable.TimeColumnName && p != log.EventTable.StartTimeColumnName && log.EventTable.HasColumn(p));
		}
		else
		{
			IEnumerable<SuperColumn> eventColumns = Enumerable.Where(log.EventTable.ColumnList, (SuperColumn e) => !e.Hidden && !e.IsCalculated && !e.IsDerived && e.ColumnName != null && e.ColumnName != log.EventTable.ActivityColumnName && e.ColumnName != log.EventTable.TimeColumnName && e.ColumnName != log.EventTable.StartTimeColumnName);
			columnNames = Enumerable.Select(eventColumns, (SuperColumn p) => p.ColumnName);
		}
		if (Enumerable.Count(columnNames) == 0)
		{
			return log;
		}
		foreach (string eventColumnName in columnNames)
		{
			string changeColumnName = eventColumnName + "-Change";
			try
			{
				// An existing change column is skipped, so running again never overwrites earlier
				// results.
				if (eventColumnName == null || log.CaseTable.HasColumn(changeColumnName))
				{
					continue;
				}
				log.CaseTable.AddColumnLater(changeColumnName, TypeEnum.String, false, SuperColumnType.Calculated, null, null, changeColumnName, DisplayFormatEnum.Unknown);
				foreach (SuperCaseRow row in log.CaseView.Rows)
				{
					dynamic eventValue = row.GetEventValue(eventColumnName, Activity1, Activity1Selection);
					dynamic eventValue2 = row.GetEventValue(eventColumnName, Activity2, Activity2Selection);
					// Cases lacking either event get no value in the change column.
					if (!(eventValue != null && eventValue2 != null))
					{
						continue;
					}
					row.SetValue(changeColumnName, eventValue != eventValue2);
					if (CreateActivities && eventValue != eventValue2)
					{
						SuperEventRow firstOrLastEvent = row.GetFirstOrLastEvent(Activity2, Activity2Selection);
						System.ArgumentNullException.ThrowIfNull(firstOrLastEvent, "secondEvent");
						AddNewEventRow(log, row, firstOrLastEvent, changeColumnName);
					}
				}
			}
			catch (Exception ex)
			{
				// A failure is logged and the loop goes on to the next column, so columns already
				// filled are kept.
				Log.Error(ex, "Error creating changes for columns: " + changeColumnName);
			}
		}
		// New event rows only appear in cases after the case view is regenerated.
		if (CreateActivities)
		{
			log.EventTable.ShrinkRowCapacity();
			log.GenerateCaseView(restart: false);
		}
		return log;
	}

	private static SuperEventRow AddNewEventRow(SuperLog log, SuperCaseRow caseRow, SuperEventRow curEventRow, string newActivityName)
	{
		if (log.EventTable.RowCount >= log.EventTable.RowCapacity)
		{
			// Capacity doubles when full, e.g. 1000 used of 1000 grows to 2000.
			log.EventTable.ExpandRowCapacity(2 * log.EventTable.RowCapacity);
		}
		SuperEventRow nextAvailableRow = log.EventTable.GetNextAvailableRow(caseRow);
		foreach (SuperColumn column in log.EventTable.ColumnList)
		{
			// Every non-calculated value, timestamps included, is copied, so the new event shares
			// the Activity2 event's time.
			if (!column.IsCalculated)
			{
				nextAvailableRow.SetValue(column.ColumnName, curEventRow.GetValue(column.ColumnName));
			}
		}
		System.ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName, "log.EventTable.ActivityColumnName");
		nextAvailableRow.SetValue(log.EventTable.ActivityColumnName, newActivityName);
		return nextAvailableRow;
	}

	public bool IsAlreadyCalculated(SuperLog log)
	{
		// Always false, so this operator never reports prior results.
		return false;
	}

	public void LoadSettingsFromText(string text)
	{
		OperatorTwoActivityChanges operatorTwoActivityChanges = JsonConvert.DeserializeObject<OperatorTwoActivityChanges>(text);
		// A null deserialization result leaves the current settings as they are.
		if (operatorTwoActivityChanges != null)
		{
			EventColumnNames = operatorTwoActivityChanges.EventColumnNames;
			Activity1 = operatorTwoActivityChanges.Activity1;
			Activity1Selection = operatorTwoActivityChanges.Activity1Selection;
			Activity2 = operatorTwoActivityChanges.Activity2;
			Activity2Selection = operatorTwoActivityChanges.Activity2Selection;
			CreateActivities = operatorTwoActivityChanges.CreateActivities;
		}
	}

	public string SaveSettingsToString()
	{
		return ValdetorJson.SerializeObject(this);
	}
}
