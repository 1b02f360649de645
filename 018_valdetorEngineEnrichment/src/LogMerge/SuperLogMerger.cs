/*
 * Builds one SuperLog out of several. It first checks each input and adds up their case and event
 * counts. It then clones the first log's schema and settings, sized to those totals, and adds a
 * Prefix case column. Next it copies each case in every log's case view, with its events,
 * rewriting the case id as prefix, underscore and original id. Calculated columns are skipped, and
 * FinishTables runs once all rows are in.
 */
using System;
using System.Linq;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.Enrichment.LogMerge;

/// <summary>
/// Merges several logs into one, prefixing each case id with its log's prefix.
/// </summary>
public class SuperLogMerger
{
	public static SuperLog MergeLogsWithCaseIdPrefix(LogWithPrefix[] logList)
	{
		int caseCount = 0;
		int eventCount = 0;

		foreach (LogWithPrefix item in logList)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}
			if (item.Log is null)
			{
				throw new ArgumentNullException("item.Log == null");
			}
			// Each item counts itself, so any count other than one means another log shares this
			// prefix; two null prefixes also collide.
			if (logList.Count(p => p.PreFix == item.PreFix) != 1)
			{
				throw new ArgumentNullException("Logs must have different prefixes");
			}
			caseCount += item.Log.CaseTable.RowCount;
			eventCount += item.Log.EventTable.RowCount;
		}

		// With an empty array the loop above does nothing and this indexing throws.
		SuperLog firstLog = logList[0].Log;
		if (firstLog is null)
		{
			throw new ArgumentNullException(nameof(firstLog));
		}

		// The summed totals are passed here; for example, logs with 10 and 5 cases give 15.
		SuperLog mergedLog = firstLog.CloneLogSchema(caseCount, eventCount);
		mergedLog.BaseCurrency = firstLog.BaseCurrency;
		mergedLog.FreezeCurrentDateTime = firstLog.FreezeCurrentDateTime;
		mergedLog.IsLocalTime = firstLog.IsLocalTime;
		mergedLog.ProcessName = firstLog.ProcessName;
		mergedLog.ProcessDisplayName = firstLog.ProcessDisplayName;
		mergedLog.TimeZoneName = firstLog.TimeZoneName;
		mergedLog.UseDateOnlySorting = firstLog.UseDateOnlySorting;

		ArgumentNullException.ThrowIfNull(firstLog.CaseTable.CaseIdColumnName);
		ArgumentNullException.ThrowIfNull(firstLog.EventTable.TimeColumnName);
		ArgumentNullException.ThrowIfNull(firstLog.EventTable.ActivityColumnName);
		mergedLog.SetSpecialColumnNames(
			firstLog.CaseTable.CaseIdColumnName,
			firstLog.EventTable.TimeColumnName,
			firstLog.EventTable.ActivityColumnName,
			firstLog.EventTable.ResourceColumnName,
			firstLog.EventTable.StartTimeColumnName,
			firstLog.EventTable.ExpectedOrderColumnName);

		// This column records which input log each merged case came from.
		mergedLog.CaseTable.AddColumnLater("Prefix", TypeEnum.String, false, SuperColumnType.Data, null, null, "Company Prefix", DisplayFormatEnum.Text);

		foreach (LogWithPrefix logWithPrefix in logList)
		{
			SuperLog log = logWithPrefix.Log;
			if (log is not null)
			{
				foreach (SuperCaseRow caseRow in log.CaseView.Rows)
				{
					SuperCaseRow newCase = mergedLog.GetNextCase();
					newCase.SetValue("Prefix", logWithPrefix.PreFix);

					foreach (SuperColumn column in log.CaseTable.ColumnList)
					{
						if (column.ColumnName == log.CaseTable.CaseIdColumnName)
						{
							string caseId = caseRow.GetValue(log.CaseTable.CaseIdColumnName) as string;
							ArgumentNullException.ThrowIfNull(log.CaseTable.CaseIdColumnName);
							// With prefix "A" and case id "17" the merged id becomes "A_17",
							// keeping ids from different logs apart.
							newCase.SetValue(log.CaseTable.CaseIdColumnName, logWithPrefix.PreFix + "_" + caseId);
						}
						else if (!column.IsCalculated)
						{
							// Calculated columns are not copied from the source rows.
							newCase.SetValue(column.ColumnName, caseRow.GetValue(column.ColumnName));
						}
					}

					foreach (SuperEventRow eventRow in caseRow.Events)
					{
						SuperEventRow newEvent = mergedLog.GetNextEventRowForACase(newCase);
						foreach (SuperColumn column in log.EventTable.ColumnList)
						{
							// Events are linked to newCase through GetNextEventRowForACase, and
							// the source's InternalCaseId value is not copied onto them.
							if (!column.IsCalculated && column.ColumnName != "InternalCaseId")
							{
								newEvent.SetValue(column.ColumnName, eventRow.GetValue(column.ColumnName));
							}
						}
					}
				}
			}
		}

		// This runs only after all cases and events from every log have been added.
		mergedLog.FinishTables(false);
		return mergedLog;
	}
}
