/*
 * Scans a database schema for design anomalies and returns them as one flat list. DetectAnomalies
 * runs four independent passes over schema.Tables, each appending to the same list, so results
 * come grouped by kind: orphan, single-column, wide, then implied relationship. The
 * implied-relationship pass derives a candidate table name from each column name via
 * FindImpliedTable. It reports a candidate only when no foreign key already starts from that table
 * and column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.DataDesigner.Common.Services.SchemaReport.Models;

namespace valdetor.DataDesigner.Common.Services.SchemaReport;

/// <summary>
/// Detects schema anomalies such as orphan tables, single-column tables, and implied relationships.
/// </summary>
public static class AnomalyDetector
{
	/// <summary>
	/// Analyzes the schema and returns a list of detected anomalies.
	/// </summary>
	public static List<SchemaAnomaly> DetectAnomalies(DatabaseSchema schema)
	{
		ArgumentNullException.ThrowIfNull(schema);

		var anomalies = new List<SchemaAnomaly>();

		DetectOrphanTables(schema, anomalies);
		DetectSingleColumnTables(schema, anomalies);
		DetectWideTables(schema, anomalies);
		DetectImpliedRelationships(schema, anomalies);

		return anomalies;
	}

	private static void DetectOrphanTables(DatabaseSchema schema, List<SchemaAnomaly> anomalies)
	{
		foreach (var table in schema.Tables)
		{
			// IsOrphan is read from the table model as given; no foreign keys are counted here.
			if (table.IsOrphan)
			{
				anomalies.Add(new SchemaAnomaly
				{
					Type = AnomalyType.OrphanTable,
					Severity = AnomalySeverity.Info,
					Description = $"Table '{table.Name}' has no foreign key relationships (neither references nor is referenced by other tables).",
					AffectedTable = table.Name
				});
			}
		}
	}

	private static void DetectSingleColumnTables(DatabaseSchema schema, List<SchemaAnomaly> anomalies)
	{
		foreach (var table in schema.Tables)
		{
			if (table.Columns.Count == 1)
			{
				anomalies.Add(new SchemaAnomaly
				{
					Type = AnomalyType.SingleColumnTable,
					Severity = AnomalySeverity.Warning,
					Description = $"Table '{table.Name}' has only 1 column ('{table.Columns[0].Name}'). This may indicate an incomplete or poorly designed table.",
					AffectedTable = table.Name
				});
			}
		}
	}

	private static void DetectWideTables(DatabaseSchema schema, List<SchemaAnomaly> anomalies)
	{
		foreach (var table in schema.Tables)
		{
			// The threshold is inclusive, so a 50-column table is reported and a 49-column one is
			// not.
			if (table.Columns.Count >= 50)
			{
				anomalies.Add(new SchemaAnomaly
				{
					Type = AnomalyType.WideTable,
					Severity = AnomalySeverity.Warning,
					Description = $"Table '{table.Name}' has {table.Columns.Count} columns. Wide tables may indicate a need for normalization.",
					AffectedTable = table.Name
				});
			}
		}
	}

	private static void DetectImpliedRelationships(DatabaseSchema schema, List<SchemaAnomaly> anomalies)
	{
		// Keys are "Table.Column" strings compared ignoring case, so a foreign key recorded as
		// orders.customerid suppresses the hint for Orders.CustomerId. Only the parent side is
		// checked, regardless of which table the key points at.
		var tableNames = new HashSet<string>(schema.Tables.Select(t => t.Name), StringComparer.OrdinalIgnoreCase);
		var existingFkPairs = new HashSet<string>(
			schema.ForeignKeys.Select(fk => fk.ParentTable + "." + fk.ParentColumn),
			StringComparer.OrdinalIgnoreCase);

		foreach (var table in schema.Tables)
		{
			foreach (var column in table.Columns)
			{
				var implied = FindImpliedTable(column.Name, tableNames, table.Name);
				if (implied != null)
				{
					var pairKey = table.Name + "." + column.Name;
					if (!existingFkPairs.Contains(pairKey))
					{
						anomalies.Add(new SchemaAnomaly
						{
							Type = AnomalyType.ImpliedRelationship,
							Severity = AnomalySeverity.Info,
							Description = $"Column '{table.Name}.{column.Name}' may reference table '{implied}' but has no foreign key constraint defined.",
							AffectedTable = table.Name,
							RelatedTable = implied
						});
					}
				}
			}
		}
	}

	private static string? FindImpliedTable(string columnName, HashSet<string> tableNames, string currentTable)
	{
		// Pattern: ColumnName ends with "Id" => try "ColumnNameWithoutId"
		string? candidateBase = null;

		// The ordinal match on "Id" turns CustomerId into Customer. A lowercase customer_id fails
		// this check and falls to the "_id" branch, giving customer. The length guards stop a
		// column named just Id or _id from producing an empty base.
		if (columnName.EndsWith("Id", StringComparison.Ordinal) && columnName.Length > 2)
		{
			candidateBase = columnName[..^2];
		}
		else if (columnName.EndsWith("_id", StringComparison.OrdinalIgnoreCase) && columnName.Length > 3)
		{
			candidateBase = columnName[..^3];
		}

		if (candidateBase == null)
			return null;

		// Check exact match
		if (tableNames.Contains(candidateBase) && !candidateBase.Equals(currentTable, StringComparison.OrdinalIgnoreCase))
		{
			return candidateBase;
		}

		// Check with common prefixes
		string[] prefixes = ["tbl_", "dbo_", "Tbl", ""];

		// When the bare name is absent, prefixed forms such as tbl_Customer are tried in order.
		// The first one that names an existing table other than the current one wins.
		foreach (var prefix in prefixes)
		{
			var candidate = prefix + candidateBase;
			if (tableNames.Contains(candidate) && !candidate.Equals(currentTable, StringComparison.OrdinalIgnoreCase))
			{
				return candidate;
			}
		}

		return null;
	}
}
