using System;
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Enrichment
{
	/// <summary>
	/// Renames a case or event attribute. Where the attribute is one of the log's special columns
	/// (case id, activity, time, resource, start time, expected order) the log is pointed at the
	/// new name too. The display name becomes NewAttributeDisplayName, or the new name when none
	/// is given.
	/// </summary>
	public class OperatorRenameAtribute : IEnrichmentOperator
	{
		public OperatorRenameAtribute()
		{ }

		public OperatorRenameAtribute(string attributeName, string newAttributeName)
		{
			AttributeName = attributeName;
			NewAttributeName = newAttributeName;
		}

		/// <summary>
		/// The current name of the attribute.
		/// </summary>
		public string AttributeName { get; set; }

		public string NewAttributeName { get; set; }

		public string NewAttributeDisplayName { get; set; }

		[JsonIgnore]
		public string OperatorName => GetType().Name;

		/// <summary>
		/// A log without the attribute is returned unchanged, so the step can run again after the
		/// rename. A new name that another attribute already has is an error.
		/// </summary>
		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			if (string.IsNullOrEmpty(AttributeName))
				throw new EnrichmentErrorException("AttributeName is not set");
			if (string.IsNullOrEmpty(NewAttributeName))
				throw new EnrichmentErrorException("NewAttributeName is not set");

			if (!log.HasColumn(AttributeName) || AttributeName == NewAttributeName)
				return log;
			if (log.HasColumn(NewAttributeName))
				throw new EnrichmentErrorException($"The log already has an attribute named '{NewAttributeName}'");

			var column = log.GetColumn(AttributeName);
			if (column.Source == SourceEnum.Case)
			{
				log.CaseTable.RenameColumn(AttributeName, NewAttributeName);
				if (log.CaseTable.CaseIdColumnName == AttributeName)
					log.CaseTable.CaseIdColumnName = NewAttributeName;
			}
			else
			{
				var events = log.EventTable;
				events.RenameColumn(AttributeName, NewAttributeName);
				if (events.ActivityColumnName == AttributeName)
					events.ActivityColumnName = NewAttributeName;
				if (events.TimeColumnName == AttributeName)
					events.TimeColumnName = NewAttributeName;
				if (events.ResourceColumnName == AttributeName)
					events.ResourceColumnName = NewAttributeName;
				if (events.StartTimeColumnName == AttributeName)
					events.StartTimeColumnName = NewAttributeName;
				if (events.ExpectedOrderColumnName == AttributeName)
					events.ExpectedOrderColumnName = NewAttributeName;
			}

			column.DisplayName = string.IsNullOrEmpty(NewAttributeDisplayName) ? NewAttributeName : NewAttributeDisplayName;
			return log;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
			return !log.HasColumn(AttributeName) && log.HasColumn(NewAttributeName);
		}

		public void LoadSettingsFromText(string text)
		{
			var settings = JsonConvert.DeserializeObject<OperatorRenameAtribute>(text);
			if (settings != null)
			{
				AttributeName = settings.AttributeName;
				NewAttributeName = settings.NewAttributeName;
				NewAttributeDisplayName = settings.NewAttributeDisplayName;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
