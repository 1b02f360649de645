/*
 * Copies one event attribute onto each case as a case attribute. The event that supplies the value
 * is chosen by activity names and a selection rule, with an optional fallback to the latest
 * non-null event value. Execute checks the settings, finds or creates the target case column, and
 * can narrow the cases with FilterList. It then writes one value per case, converting through text
 * when the value's type differs from the column's. Settings are stored as JSON, with the filter
 * list kept as its own serialized string in FilterListSettings.
 */
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
	public class CaseRepresentativeAttribute : IEnrichmentOperator
	{
		/// <summary>
		/// Not serialized directly; its settings travel in FilterListSettings instead.
		/// </summary>
		[JsonIgnore]
		public SuperFilterList FilterList { get; set; } = new SuperFilterList();

		/// <summary>
		/// When true the new case column is created as Derived, otherwise as Data.
		/// </summary>
		public bool DerivedAttribute { get; set; } = true;

		public string EventColumnName { get; set; }

		public string NewAttributeName { get; set; }

		public string[] CaseRepresentativeActivityNames { get; set; }

		public EventSelectionType CaseRepresentativeEventSelection { get; set; }

		public bool SelectLatestEventIfSpecificsAreNull { get; set; }
		public string FilterListSettings { get; set; }

		[JsonIgnore]
		public string OperatorName => GetType().Name;

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			if (string.IsNullOrEmpty(EventColumnName))
			{
				throw new EnrichmentErrorException("EventColumnName is empty");
			}
			// A log without the source event column is returned unchanged rather than raising an
			// error.
			if (!log.EventTable.HasColumn(EventColumnName))
			{
				return log;
			}
			if (string.IsNullOrEmpty(NewAttributeName))
			{
				throw new EnrichmentErrorException("NewAttributeName is empty");
			}
			SuperColumn eventColumn = log.EventTable.GetColumn(EventColumnName);
			if (eventColumn == null)
			{
				throw new ArgumentException("Column: " + EventColumnName + " is not a valid event column");
			}
			SuperColumnType type = SuperColumnType.Data;
			if (DerivedAttribute)
			{
				type = SuperColumnType.Derived;
			}
			SuperColumn caseColumn;
			// An existing case column is reused as is, so its type may differ from the event
			// column's, which is why each row's value is type-checked below.
			if (!log.CaseTable.HasColumn(NewAttributeName))
			{
				caseColumn = log.CaseTable.AddColumnLater(NewAttributeName, eventColumn.DataType, false, type, new string[1] { EventColumnName }, CaseRepresentativeActivityNames, NewAttributeName, eventColumn.DisplayFormat);
				if (caseColumn != null)
				{
					caseColumn.DisplayFormat = eventColumn.DisplayFormat;
				}
			}
			else
			{
				caseColumn = log.CaseTable.GetColumn(NewAttributeName);
			}
			if (caseColumn == null)
			{
				return log;
			}
			SuperCaseView superCaseView = log.CaseView;
			// With an empty filter list every case row is processed; otherwise only the rows the
			// filter returns, and other cases keep whatever value they had.
			if (FilterList.List.Count > 0)
			{
				superCaseView = FilterList.Execute(log.CaseView);
			}
			foreach (SuperCaseRow row in superCaseView.Rows)
			{
				dynamic eventValue = row.GetEventValueAsCaseValue(EventColumnName, CaseRepresentativeActivityNames, CaseRepresentativeEventSelection);
				// The fallback is tried only when the specific lookup yields null and the flag is
				// set.
				if (eventValue == null && SelectLatestEventIfSpecificsAreNull)
				{
					eventValue = row.GetLatestEventValueNotNull(EventColumnName);
				}
				// Cases with no value stay unset in the new column.
				if (eventValue == null)
				{
					continue;
				}
				var valueType = eventValue.GetType();
				var typeEnum = TypeHelper.GetTypeEnum(valueType);
				if (typeEnum != caseColumn.DataType)
				{
					dynamic newValue = ConvertValue(eventValue, caseColumn.DataType);
					// A failed conversion leaves the case unset rather than storing a mismatched
					// value.
					if (newValue != null)
					{
						row.SetValue(NewAttributeName, newValue);
					}
				}
				else
				{
					row.SetValue(NewAttributeName, eventValue);
				}
			}
			return log;
		}

		/// <summary>
		/// Formats the value as text and parses it with the target type's TryParse, which uses the
		/// current culture. For example, Int32 42 for an Int64 column becomes "42" and then 42L,
		/// while "abc" for an Int32 column gives null. Any value becomes its text for a String
		/// column, and types not listed give null.
		/// </summary>
		private object ConvertValue(object newValue, TypeEnum dataType)
		{
			switch (dataType)
			{
				case TypeEnum.String:
					return $"{newValue}";
				case TypeEnum.Int64:
					if (long.TryParse($"{newValue}", out var longValue))
					{
						return longValue;
					}
					break;
				case TypeEnum.Int32:
					if (int.TryParse($"{newValue}", out var intValue))
					{
						return intValue;
					}
					break;
				case TypeEnum.DateTime:
					if (DateTime.TryParse($"{newValue}", out var dateValue))
					{
						return dateValue;
					}
					break;
				case TypeEnum.Boolean:
					if (bool.TryParse($"{newValue}", out var boolValue))
					{
						return boolValue;
					}
					break;
				case TypeEnum.Single:
					if (float.TryParse($"{newValue}", out var floatValue))
					{
						return floatValue;
					}
					break;
				case TypeEnum.Double:
					if (double.TryParse($"{newValue}", out var doubleValue))
					{
						return doubleValue;
					}
					break;
			}
			return null;
		}

		/// <summary>
		/// Always false, so the operator runs every time.
		/// </summary>
		public bool IsAlreadyCalculated(SuperLog log)
		{
			return false;
		}

		/// <summary>
		/// A null deserialization result leaves every setting unchanged; filters are only reloaded
		/// when FilterListSettings is present, otherwise the current ones stay.
		/// </summary>
		public void LoadSettingsFromText(string text)
		{
			CaseRepresentativeAttribute caseRepresentativeAttribute = JsonConvert.DeserializeObject<CaseRepresentativeAttribute>(text);
			if (caseRepresentativeAttribute != null)
			{
				NewAttributeName = caseRepresentativeAttribute.NewAttributeName;
				EventColumnName = caseRepresentativeAttribute.EventColumnName;
				CaseRepresentativeActivityNames = caseRepresentativeAttribute.CaseRepresentativeActivityNames;
				CaseRepresentativeEventSelection = caseRepresentativeAttribute.CaseRepresentativeEventSelection;
				SelectLatestEventIfSpecificsAreNull = caseRepresentativeAttribute.SelectLatestEventIfSpecificsAreNull;
				DerivedAttribute = caseRepresentativeAttribute.DerivedAttribute;
				if (caseRepresentativeAttribute.FilterListSettings != null)
				{
					FilterList.LoadSettingsFromText(caseRepresentativeAttribute.FilterListSettings);
				}
			}
		}

		public string SaveSettingsToString()
		{
			// Must be filled before serializing because FilterList itself is excluded from the
			// JSON.
			FilterListSettings = FilterList.SaveSettingsToString();
			return ValdetorJson.SerializeObject(this);
		}
	}
}
