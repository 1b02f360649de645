/*
 * Flags cases that contain any event whose activity is in ActivityNames, storing the result in a
 * Boolean case-table column. Unlike the event-level operator, it folds each case's events into one
 * local flag and writes a single value per case. Settings come from JSON and both must be non-null
 * before Execute runs.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Linq;


namespace valdetor.Engine.DatasetOperators.Activity
{
	public class OperatorSetTrueIfActivityInCase : IEnrichmentOperator
	{
		public String[] ActivityNames { get; set; }

		public String NewAttributeName { get; set; }

		public string OperatorName { get { return GetType().Name; } }

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			ArgumentNullException.ThrowIfNull(NewAttributeName, nameof(NewAttributeName));
			ArgumentNullException.ThrowIfNull(ActivityNames, nameof(ActivityNames));

			// create an attribute in the case table
			log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, ActivityNames, NewAttributeName, DisplayFormatEnum.YesNo);
			foreach (var logCase in log.CaseView.Rows)
			{
				// Reset per case so a match never carries into the next case; scanning continues
				// after a match, and a case with no events stays false.
				bool activityFoundForCase = false;
				foreach (var row in logCase.Events)
				{
					if (ActivityNames.Contains(row.Activity))
					{
						activityFoundForCase = true;
					}
				}
				logCase.SetValue(NewAttributeName, activityFoundForCase);
			}

			return log;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
			return log.CaseTable.HasColumn(NewAttributeName);
		}

		public void LoadSettingsFromText(string text)
		{
			// The text is parsed into OperatorSetTrueForActivities, whose two settings share these
			// names, and only those two are copied.
			var operatorExistsForActivities = JsonConvert.DeserializeObject<OperatorSetTrueForActivities>(text);
			if (operatorExistsForActivities != null)
			{
				ActivityNames = operatorExistsForActivities.ActivityNames;
				NewAttributeName = operatorExistsForActivities.NewAttributeName;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
