/*
 * Adds a Boolean case attribute that is true when any event of a case has exactly the configured
 * activity name. Settings travel as JSON: LoadSettingsFromText fills ActivityName and
 * NewAttributeName, Execute requires both to be set before it writes a value on every case row,
 * and IsAlreadyCalculated reports whether the case table already has the column.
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
	public class OperatorContainsActivity : IEnrichmentOperator
	{
		public String ActivityName { get; set; }

		public String NewAttributeName { get; set; }

		public string OperatorName { get { return GetType().Name; } }

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			// Both checks run before the column is registered, so a missing setting throws without
			// touching the log.
			ArgumentNullException.ThrowIfNull(NewAttributeName, nameof(NewAttributeName));
			ArgumentNullException.ThrowIfNull(ActivityName, nameof(ActivityName));

			log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, new string[] { ActivityName }, NewAttributeName, DisplayFormatEnum.YesNo);
			foreach (var row in log.CaseView.Rows)
			{
				// A case with no events yields false; events A, B, C with ActivityName B yield
				// true.
				var contains = row.Events.Where(p => p.Activity == ActivityName).Any();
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
			var operatorContainsActivity = JsonConvert.DeserializeObject<OperatorContainsActivity>(text);
			if (operatorContainsActivity != null)
			{
				ActivityName = operatorContainsActivity.ActivityName;
				NewAttributeName = operatorContainsActivity.NewAttributeName;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
