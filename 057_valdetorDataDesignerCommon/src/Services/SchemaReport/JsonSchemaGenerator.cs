/*
 * Turns a DatabaseSchema and its anomaly list into a private export model, then writes it as
 * indented, camel-cased JSON to Schema.json in the given directory. GenerateJson checks its
 * arguments, makes sure the directory exists, calls BuildExportModel, serializes with the shared
 * options and writes the text. The nested classes exist only to give the JSON its shape. Because
 * null properties are dropped from the output, BuildExportModel sets values to null on purpose so
 * that they are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using valdetor.DataDesigner.Common.Services.SchemaReport.Models;

namespace valdetor.DataDesigner.Common.Services.SchemaReport;

/// <summary>
/// Generates Schema.json from schema data.
/// </summary>
public static class JsonSchemaGenerator
{
    /// <summary>
    /// WhenWritingNull leaves any property holding null out of the JSON instead of writing null,
    /// and the camel-case policy turns names such as DatabaseName into databaseName.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Generates Schema.json to the specified directory.
    /// </summary>
    public static void GenerateJson(
        DatabaseSchema schema,
        List<SchemaAnomaly> anomalies,
        string outputDirectory)
    {
        ArgumentNullException.ThrowIfNull(schema);
        ArgumentNullException.ThrowIfNull(anomalies);
        ArgumentNullException.ThrowIfNull(outputDirectory);

        // CreateDirectory also creates any missing parent folders and does nothing if the
        // directory already exists, so repeated runs do not fail here.
        Directory.CreateDirectory(outputDirectory);

        var exportModel = BuildExportModel(schema, anomalies);
        var json = JsonSerializer.Serialize(exportModel, JsonOptions);

        var filePath = Path.Combine(outputDirectory, "Schema.json");
        // Any existing Schema.json is overwritten; Encoding.UTF8 also writes a byte order mark at
        // the start of the file.
        File.WriteAllText(filePath, json, Encoding.UTF8);
    }

    /// <summary>
    /// Tables are sorted by name and foreign keys by parent table then name, while columns and
    /// anomalies keep their input order. A total row count of 0 becomes null and is omitted, while
    /// any positive total is kept. A table RowCount of -1 is omitted, but 0 is written. False key
    /// flags become null, so only true flags appear in the JSON.
    /// </summary>
    private static SchemaExport BuildExportModel(DatabaseSchema schema, List<SchemaAnomaly> anomalies)
    {
        return new SchemaExport
        {
            DatabaseName = schema.DatabaseName,
            DatabaseType = schema.DatabaseType,
            GeneratedAt = schema.GeneratedAt,
            Summary = new SchemaSummary
            {
                TableCount = schema.TableCount,
                ColumnCount = schema.TotalColumnCount,
                ForeignKeyCount = schema.TotalRelationshipCount,
                OrphanTableCount = schema.OrphanTableCount,
                TotalRowCount = schema.TotalRowCount > 0 ? schema.TotalRowCount : null,
                AnomalyCount = anomalies.Count
            },
            Tables = schema.Tables.OrderBy(t => t.Name).Select(t => new TableExport
            {
                Name = t.Name,
                Type = t.TableType,
                RowCount = t.RowCount >= 0 ? t.RowCount : null,
                Columns = t.Columns.Select(c => new ColumnExport
                {
                    Name = c.Name,
                    DataType = c.DataType,
                    IsNullable = c.IsNullable,
                    DefaultValue = c.DefaultValue,
                    OrdinalPosition = c.OrdinalPosition,
                    MaxLength = c.MaxLength,
                    IsForeignKey = c.IsForeignKey ? true : null,
                    IsPrimaryKey = c.IsPrimaryKey ? true : null
                }).ToList()
            }).ToList(),
            ForeignKeys = schema.ForeignKeys
                .OrderBy(f => f.ParentTable)
                .ThenBy(f => f.Name)
                .Select(f => new ForeignKeyExport
                {
                    Name = f.Name,
                    ParentTable = f.ParentTable,
                    ParentColumn = f.ParentColumn,
                    ReferencedTable = f.ReferencedTable,
                    ReferencedColumn = f.ReferencedColumn
                }).ToList(),
            Anomalies = anomalies.Select(a => new AnomalyExport
            {
                Type = a.Type.ToString(),
                Severity = a.Severity.ToString(),
                AffectedTable = a.AffectedTable,
                RelatedTable = a.RelatedTable,
                Description = a.Description
            }).ToList()
        };
    }

    // Export model classes
    private sealed class SchemaExport
    {
        /// <summary>
        /// The required members force every object initializer to set all seven properties, so a
        /// new property added here must also be filled in BuildExportModel.
        /// </summary>
        public required string DatabaseName { get; init; }
        public required string DatabaseType { get; init; }
        public required DateTime GeneratedAt { get; init; }
        public required SchemaSummary Summary { get; init; }
        public required List<TableExport> Tables { get; init; }
        public required List<ForeignKeyExport> ForeignKeys { get; init; }
        public required List<AnomalyExport> Anomalies { get; init; }
    }

    private sealed class SchemaSummary
    {
        public int TableCount { get; init; }
        public int ColumnCount { get; init; }
        public int ForeignKeyCount { get; init; }
        public int OrphanTableCount { get; init; }
        /// <summary>
        /// This is nullable so that a total that is not positive is left out of the summary instead
        /// of being written as 0.
        /// </summary>
        public long? TotalRowCount { get; init; }
        public int AnomalyCount { get; init; }
    }

    private sealed class TableExport
    {
        public required string Name { get; init; }
        public required string Type { get; init; }
        /// <summary>
        /// This is null when the source count is negative, which leaves the key out for that table.
        /// </summary>
        public long? RowCount { get; init; }
        public required List<ColumnExport> Columns { get; init; }
    }

    private sealed class ColumnExport
    {
        public required string Name { get; init; }
        public required string DataType { get; init; }
        public bool IsNullable { get; init; }
        public string? DefaultValue { get; init; }
        public int OrdinalPosition { get; init; }
        public int? MaxLength { get; init; }
        /// <summary>
        /// These flags are only ever true or null, so columns that are not keys carry no
        /// isForeignKey or isPrimaryKey entry at all.
        /// </summary>
        public bool? IsForeignKey { get; init; }
        public bool? IsPrimaryKey { get; init; }
    }

    private sealed class ForeignKeyExport
    {
        public required string Name { get; init; }
        public required string ParentTable { get; init; }
        public required string ParentColumn { get; init; }
        public required string ReferencedTable { get; init; }
        public required string ReferencedColumn { get; init; }
    }

    private sealed class AnomalyExport
    {
        /// <summary>
        /// Type and Severity hold the enum member names from ToString rather than their numeric
        /// values, so renaming an enum member changes the JSON text.
        /// </summary>
        public required string Type { get; init; }
        public required string Severity { get; init; }
        public required string AffectedTable { get; init; }
        /// <summary>
        /// RelatedTable is the only optional anomaly field; when it is null it is omitted from that
        /// anomaly's entry.
        /// </summary>
        public string? RelatedTable { get; init; }
        public required string Description { get; init; }
    }
}
