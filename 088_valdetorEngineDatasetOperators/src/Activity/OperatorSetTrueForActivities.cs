/*
 * Marks individual events rather than cases: it adds a Boolean column to the event table and sets
 * it on every event reached through the case view. Execute needs both settings non-null,
 * LoadSettingsFromText fills them from JSON, and IsAlreadyCalculated checks the event table, where
 * the column is created.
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
	public class OperatorSetTrueForActivities : IEnrichmentOperator
	{
		public String[] ActivityNames { get; set; }

		public String NewAttributeName { get; set; }

		public string OperatorName { get { return GetType().Name; } }

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			ArgumentNullException.ThrowIfNull(NewAttributeName, nameof(NewAttributeName));
			ArgumentNullException.ThrowIfNull(ActivityNames, nameof(ActivityNames));

			log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, ActivityNames, NewAttributeName, DisplayFormatEnum.YesNo);
			foreach (var logCase in log.CaseView.Rows)
			{
				// Every event gets an explicit true or false, so none is left without a value;
				// events A, B with ActivityNames [B] get false, true.
				foreach (var row in logCase.Events)
				{
					if (ActivityNames.Contains(row.Activity))
					{
						row.SetValue(NewAttributeName, true);
					}
					else
					{
						row.SetValue(NewAttributeName, false);
					}
				}
			}

			return log;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
			return log.EventTable.HasColumn(NewAttributeName);
		}

		public void LoadSettingsFromText(string text)
		{
			// A JSON null leaves the current settings unchanged.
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
