/*
 * Combines boolean case attributes with a logical OR into a new derived boolean case attribute.
 * Only names in AttributeNames that exist in the case table with Boolean type take part; others
 * are ignored. If none qualify, the log is returned without adding a column. Each row gets true if
 * any non-null source value is true, false if all non-null ones are false, and no value if all are
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
	public class OperatorOrCaseAtributes : IEnrichmentOperator
	{
		public string[] AttributeNames { get; set; }

		public string NewAttributeName { get; set; }

		[JsonIgnore]
		public string OperatorName => GetType().Name;

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			// Null settings raise errors; an empty name array just yields no boolean columns and
			// the log comes back unchanged.
			if (AttributeNames == null)
			{
				throw new EnrichmentErrorException("AttributeNames == null");
			}
			if (NewAttributeName == null)
			{
				throw new EnrichmentErrorException("NewAttributeName == null");
			}
			List<string> booleanColumns = new List<string>();
			TypeEnum typeEnum = TypeEnum.Boolean;
			foreach (string attributeName in AttributeNames)
			{
				if (log.CaseTable.HasColumn(attributeName) && log.CaseTable.GetColumn(attributeName).DataType == TypeEnum.Boolean)
				{
					booleanColumns.Add(attributeName);
				}
			}
			if (!booleanColumns.Any())
			{
				return log;
			}
			// The recorded source list is the full AttributeNames, including names skipped above
			// as missing or not boolean.
			log.CaseTable.AddColumnLater(NewAttributeName, typeEnum, false, SuperColumnType.Derived, AttributeNames, null, NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);
			foreach (SuperCaseRow row in log.CaseView.Rows)
			{
				// allNull stays true only while every source value on the row is null; such rows
				// keep no value in the new column.
				bool allNull = true;
				bool anyTrue = false;
				foreach (string columnName in booleanColumns)
				{
					if (row.GetValue(columnName) != null)
					{
						allNull = false;
						if ((bool)row.GetValue(columnName))
						{
							anyTrue = true;
						}
					}
				}
				// For example, null, false, true gives true; null, false gives false; null, null
				// leaves the row unset.
				if (!allNull)
				{
					row.SetValue(NewAttributeName, anyTrue);
				}
			}
			return log;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
			if (NewAttributeName == null)
				throw new ArgumentNullException("NewAttributeName");

			// This looks in the case table, where Execute adds the column.
			return log.CaseTable.HasColumn(NewAttributeName);
		}

		public void LoadSettingsFromText(string text)
		{
			// A null deserialization result leaves the current settings unchanged.
			OperatorOrCaseAtributes operatorOrCaseAtributes = JsonConvert.DeserializeObject<OperatorOrCaseAtributes>(text);
			if (operatorOrCaseAtributes != null)
			{
				AttributeNames = operatorOrCaseAtributes.AttributeNames;
				NewAttributeName = operatorOrCaseAtributes.NewAttributeName;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
