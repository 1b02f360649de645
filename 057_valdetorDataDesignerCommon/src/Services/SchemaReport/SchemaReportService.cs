using System.Data;
using valdetor.DataDesigner.Common.Services.SchemaReport.Models;
using valdetor.Engine.TranformData;
using valdetor.Engine.Transform.Connectors;

namespace valdetor.DataDesigner.Common.Services.SchemaReport;

/// <summary>What the schema report covers.</summary>
public class SchemaReportOptions
{
    public bool IncludeRowCounts { get; set; }

    public bool IncludeViews { get; set; }

    /// <summary>When set, only these tables are reported.</summary>
    public HashSet<string>? TableFilter { get; set; }
}

public class SchemaReportResult
{
    public bool Success { get; set; }

    public string? ErrorMessage { get; set; }
}

/// <summary>
/// Reads a database's schema through its transform connector (tables, columns, primary and foreign
/// keys) and writes the HTML report (SchemaReport.html) and Schema.json into a folder.
/// </summary>
public class SchemaReportService
{
    /// <summary>Raised with each step's message.</summary>
    public event Action<string>? Progress;

    /// <summary>Raised with the message of a failure.</summary>
    public event Action<string>? Error;

    public async Task<SchemaReportResult> GenerateReportAsync(string databaseType, string connectionString, string databaseName,
        string outputDirectory, SchemaReportOptions options, CancellationToken cancellationToken)
    {
        try
        {
            await Task.Run(() =>
            {
                using var connector = ValdetorTransformConnectorFactory.GetTransformConnector(databaseType, connectionString, 600);
                var schema = ReadSchema(connector, databaseType, databaseName, options, cancellationToken);
                Progress?.Invoke($"Read {schema.TableCount} tables and {schema.TotalRelationshipCount} foreign keys.");
                var anomalies = AnomalyDetector.DetectAnomalies(schema);
                HtmlReportGenerator.GenerateReport(schema, anomalies, outputDirectory);
                JsonSchemaGenerator.GenerateJson(schema, anomalies, outputDirectory);
                Progress?.Invoke("Report written.");
            }, cancellationToken);
            return new SchemaReportResult { Success = true };
        }
        catch (Exception ex)
        {
            Error?.Invoke(ex.Message);
            return new SchemaReportResult { Success = false, ErrorMessage = ex.Message };
        }
    }

    private DatabaseSchema ReadSchema(ValdetorTransformConnectorBase connector, string databaseType, string databaseName,
        SchemaReportOptions options, CancellationToken cancellationToken)
    {
        var schema = new DatabaseSchema { DatabaseName = databaseName, DatabaseType = databaseType };
        foreach (DataRow row in connector.GetTablesSchema().Rows)
        {
            var name = Text(row, "TABLE_NAME");
            var type = Text(row, "TABLE_TYPE")?.ToUpperInvariant() ?? "TABLE";
            var isView = type.Contains("VIEW");
            if (string.IsNullOrEmpty(name) || type.Contains("SYSTEM") || (isView && !options.IncludeViews)
                || (options.TableFilter != null && !options.TableFilter.Contains(name)))
            {
                continue;
            }
            cancellationToken.ThrowIfCancellationRequested();
            Progress?.Invoke($"Reading {name}");
            var table = new TableSchema { Name = name, TableType = isView ? "VIEW" : "TABLE" };
            foreach (DataRow column in connector.GetColumnsSchema(name).Rows)
            {
                var nullable = Text(column, "IS_NULLABLE");
                table.Columns.Add(new ColumnSchema
                {
                    Name = Text(column, "COLUMN_NAME") ?? "",
                    DataType = Text(column, "DATA_TYPE") ?? "",
                    IsNullable = nullable != null && (nullable.Equals("YES", StringComparison.OrdinalIgnoreCase) || nullable.Equals("True", StringComparison.OrdinalIgnoreCase)),
                    DefaultValue = Text(column, "COLUMN_DEFAULT"),
                    OrdinalPosition = int.TryParse(Text(column, "ORDINAL_POSITION"), out var position) ? position : table.Columns.Count + 1,
                    MaxLength = int.TryParse(Text(column, "CHARACTER_MAXIMUM_LENGTH"), out var length) ? length : null,
                    IsPrimaryKey = bool.TryParse(Text(column, "PRIMARY_KEY"), out var key) && key,
                });
            }
            if (options.IncludeRowCounts)
            {
                table.RowCount = connector.GetRowCount("SELECT * FROM [" + name.Replace("]", "]]") + "]");
            }
            schema.Tables.Add(table);
        }

        ReadForeignKeys(connector, schema);
        return schema;
    }

    /// <summary>
    /// Foreign keys come from the provider's ForeignKeys collection where it names the columns
    /// (FKEY_FROM_COLUMN, FKEY_TO_TABLE, FKEY_TO_COLUMN); other providers report none.
    /// </summary>
    private void ReadForeignKeys(ValdetorTransformConnectorBase connector, DatabaseSchema schema)
    {
        DataTable keys;
        connector.OpenConnection();
        try
        {
            keys = connector.Connection.GetSchema("ForeignKeys");
        }
        catch (Exception ex)
        {
            Progress?.Invoke("Foreign keys not available: " + ex.Message);
            return;
        }
        finally
        {
            connector.CloseConnection();
        }

        if (!keys.Columns.Contains("FKEY_FROM_COLUMN") || !keys.Columns.Contains("FKEY_TO_TABLE"))
        {
            return;
        }

        var tables = schema.Tables.ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);
        foreach (DataRow row in keys.Rows)
        {
            var key = new ForeignKeySchema
            {
                Name = Text(row, "CONSTRAINT_NAME") ?? "",
                ParentTable = Text(row, "TABLE_NAME") ?? "",
                ParentColumn = Text(row, "FKEY_FROM_COLUMN") ?? "",
                ReferencedTable = Text(row, "FKEY_TO_TABLE") ?? "",
                ReferencedColumn = Text(row, "FKEY_TO_COLUMN") ?? "",
            };
            if (!tables.TryGetValue(key.ParentTable, out var parent) || !tables.TryGetValue(key.ReferencedTable, out var referenced))
            {
                continue;
            }
            schema.ForeignKeys.Add(key);
            parent.OutgoingForeignKeys.Add(key);
            referenced.IncomingForeignKeys.Add(key);
            foreach (var column in parent.Columns.Where(c => c.Name.Equals(key.ParentColumn, StringComparison.OrdinalIgnoreCase)))
            {
                column.IsForeignKey = true;
            }
        }
    }

    private static string? Text(DataRow row, string column)
    {
        return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToString(row[column]) : null;
    }
}
