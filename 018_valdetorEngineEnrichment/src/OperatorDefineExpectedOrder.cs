/*
 * Writes an Int32 expected-order number on every event, taken from the position of its activity in
 * ExpectedActivityOrder, and registers that column as the event table's expected-order column.
 * When the source data already supplies the column as a data column, the operator only registers
 * it. An empty order list is first replaced by one that ExpectedOrderCalculator computes from the
 * case view. Activities missing from the list get numbers after it, and the list itself is
 * extended with them, so a later SaveSettingsToString stores the computed or extended order.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model.ProcessMining;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
	public class OperatorDefineExpectedOrder : IEnrichmentOperator
	{
		private const string DefaultExpectedOrderColumnName = "ExpectedOrder";

		public string[] ExpectedActivityOrder { get; set; } = null;

		public string OperatorName => GetType().Name;

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			// An ExpectedOrder column of data type takes precedence over any configured order;
			// only the column name is registered, nothing is recalculated, and FinishTables is not
			// called.
			if (HasExpectedOrderFromSourceData(log))
			{
				Log.Information("OperatorDefineExpectedOrder - Skipping: ExpectedOrder column already exists in source data");
				log.EventTable.ExpectedOrderColumnName = DefaultExpectedOrderColumnName;
				return log;
			}

			// A null list is an error, while an empty array means the order is computed from the
			// log.
			if (ExpectedActivityOrder == null)
			{
				throw new ArgumentException("OperatorDefineExpectedOrder - ExpectedActivityOrder is null");
			}

			if (ExpectedActivityOrder.Length == 0)
			{
				Log.Information("OperatorDefineExpectedOrder - ExpectedActivityOrder is empty, computing from ProcessGraph");
				ExpectedActivityOrder = ComputeExpectedOrder(log.CaseView);
				Log.Information($"OperatorDefineExpectedOrder - Computed order for {ExpectedActivityOrder.Length} activities");
			}

			// A calculated column left by an earlier run is reused, and its values are overwritten
			// below.
			if (!log.EventTable.HasColumn(DefaultExpectedOrderColumnName))
			{
				log.EventTable.AddColumnLater(DefaultExpectedOrderColumnName, TypeEnum.Int32, false, SuperColumnType.Calculated, null, null, DefaultExpectedOrderColumnName, Types.DisplayFormatEnum.Number);
			}

			log.EventTable.ExpectedOrderColumnName = DefaultExpectedOrderColumnName;

			var activityOrders = new Dictionary<string, int>();

			var activityList = log.CaseView.GetAllActivities(false);

			Log.Information("OperatorDefineExpectedOrder - Setup activityOrders dictionary");

			// Numbers 1 to Length belong to listed activities; unlisted ones are numbered from
			// Length+1 upward, in the order GetAllActivities returns them. For example, with the
			// order [A, B] and activities A, C, B, D, the map becomes A=1, C=3, B=2, D=4.
			int currentTrueExpectedActivityOrder = ExpectedActivityOrder.Length + 1;

			foreach (var activity in activityList)
			{
				var order = GetOrderFromActivityName(activity);
				if (order == -1)
				{
					order = currentTrueExpectedActivityOrder;
					currentTrueExpectedActivityOrder++;
				}
				activityOrders.Add(activity, order);
			}

			Log.Information($"Running OperatorDefineExpectedOrder - ExpectedActivityOrder.Length {ExpectedActivityOrder.Length}");

			foreach (var caseRow in log.CaseView.Rows)
			{
				foreach (var eventRow in caseRow.Events)
				{
					if (activityOrders.TryGetValue(eventRow.Activity, out var order))
					{
						eventRow.SetValue(log.EventTable.ExpectedOrderColumnName, order);
					}
					else
					{
						// An event whose activity is not in the map gets the activity count plus
						// one, for example 5 when there are four activities.
						eventRow.SetValue(log.EventTable.ExpectedOrderColumnName, activityList.Length + 1);
					}
				}
			}

			// This runs after all events are written, so it changes only the stored settings and
			// not the numbers already set.
			var updatedExpectedOrder = UpdateExpectedOrderWithNewActivities(log, activityOrders);
			if (updatedExpectedOrder.Length > ExpectedActivityOrder.Length)
			{
				Log.Information($"OperatorDefineExpectedOrder - Auto-added {updatedExpectedOrder.Length - ExpectedActivityOrder.Length} new activities");
				ExpectedActivityOrder = updatedExpectedOrder;
				Log.Information($"OperatorDefineExpectedOrder - Updated expected order: [{string.Join(", ", ExpectedActivityOrder)}]");
			}

			Log.Information("OperatorDefineExpectedOrder - FinishTables");
			log.FinishTables(false);

			Log.Information("OperatorDefineExpectedOrder - Done");

			return log;
		}

		/// <summary>
		/// Maps a listed activity to its one-based position and an unlisted one to -1.
		/// Array.IndexOf finds the first match, so a duplicated name takes its earliest position. A
		/// null list yields 0, though Execute has already rejected null before any call.
		/// </summary>
		private int GetOrderFromActivityName(string activityName)
		{
			if (ExpectedActivityOrder == null)
			{
				return 0;
			}
			var index = Array.IndexOf(ExpectedActivityOrder, activityName);
			if (index == -1)
			{
				return -1;
			}
			var output = index + 1;
			return output;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
            return HasExpectedOrderFromSourceData(log);
		}

		/// <summary>
		/// Only a column of SuperColumnType.Data counts, so a calculated ExpectedOrder column from
		/// an earlier run leaves IsAlreadyCalculated false, and Execute recalculates.
		/// </summary>
		public static bool HasExpectedOrderFromSourceData(SuperLog log)
		{
			if (!log.EventTable.HasColumn(DefaultExpectedOrderColumnName))
			{
				return false;
			}

			var column = log.EventTable.GetColumn(DefaultExpectedOrderColumnName);
			return column != null && column.ColumnType == SuperColumnType.Data;
		}

		public void LoadSettingsFromText(string text)
		{
			var newSettings = JsonConvert.DeserializeObject<OperatorDefineExpectedOrder>(text);
			if (newSettings != null)
			{
				// Only ExpectedActivityOrder is copied; a null result keeps the current value.
				this.ExpectedActivityOrder = newSettings.ExpectedActivityOrder;
			}
		}

		private string[] UpdateExpectedOrderWithNewActivities(SuperLog log, Dictionary<string, int> activityOrders)
		{
			if (ExpectedActivityOrder == null)
			{
				throw new ArgumentNullException(nameof(ExpectedActivityOrder));
			}

			var allActivitiesInLog = activityOrders.Keys.ToList();
			// Keeps every activity that has an order but is absent from the list. When there are
			// none, the same array instance is returned, so the length check in Execute sees no
			// growth.
			var newActivities = allActivitiesInLog
				.Where(activity => !ExpectedActivityOrder.Contains(activity))
				.ToList();

			if (newActivities.Count == 0)
			{
				return ExpectedActivityOrder;
			}

			Log.Information($"OperatorDefineExpectedOrder - Found {newActivities.Count} new activities to add");

			var updatedList = ExpectedActivityOrder.ToList();

			foreach (var newActivity in newActivities)
			{
				updatedList.Add(newActivity);
				Log.Debug($"OperatorDefineExpectedOrder - Appended '{newActivity}' at position {updatedList.Count}");
			}

			return updatedList.ToArray();
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		/// <summary>
		/// Computes the expected activity order from the process graph.
		/// </summary>
		/// <param name="caseView">The case view containing the event log</param>
		/// <returns>Array of activity names in expected order</returns>
		public static string[] ComputeExpectedOrder(SuperCaseView caseView)
		{
			// A null case view yields an empty order rather than reaching the calculator.
			if (caseView == null)
			{
				return Array.Empty<string>();
			}

			return ExpectedOrderCalculator.ComputeExpectedOrder(caseView);
		}
	}
}
