/*
 * Adds a Boolean case attribute that is true when at least one event of the case has an activity
 * listed in ActivityNames. Settings are loaded from JSON, both must be non-null before Execute
 * writes every case row, and IsAlreadyCalculated looks for the column in the case table.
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
	public class OperatorContainsOneOfActivities : IEnrichmentOperator
	{
		public String[] ActivityNames { get; set; }

		public String NewAttributeName { get; set; }

		public string OperatorName { get { return GetType().Name; } }

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			ArgumentNullException.ThrowIfNull(NewAttributeName, nameof(NewAttributeName));
			ArgumentNullException.ThrowIfNull(ActivityNames, nameof(ActivityNames));

			// The full activity list goes with the column definition, where the single-activity
			// operator wraps its one name in an array.
			log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, ActivityNames, NewAttributeName, DisplayFormatEnum.YesNo);
			foreach (var row in log.CaseView.Rows)
			{
				// An empty ActivityNames array makes every case false; names [A, D] against events
				// B, D give true.
				var contains = row.Events.Where(p => ActivityNames.Contains(p.Activity)).Any();
				row.SetValue(NewAttributeName, contains);
			}

			return log;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
			return log.CaseTable.HasColumn(NewAttributeName);
		}

		public void LoadSettingsFromText(string text)
		{
			var operatorContainsActivity = JsonConvert.DeserializeObject<OperatorContainsOneOfActivities>(text);
			if (operatorContainsActivity != null)
			{
				ActivityNames = operatorContainsActivity.ActivityNames;
				NewAttributeName = operatorContainsActivity.NewAttributeName;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
