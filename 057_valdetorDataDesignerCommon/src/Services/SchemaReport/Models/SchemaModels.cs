using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.DataDesigner.Common.Services.SchemaReport.Models
{
    /// <summary>
    /// One finding of the anomaly detector.
    /// </summary>
    public class SchemaAnomaly
    {
        public AnomalyType Type { get; set; }
        public AnomalySeverity Severity { get; set; }
        public string Description { get; set; } = "";
        public string AffectedTable { get; set; } = "";
        public string? RelatedTable { get; set; }
    }

    /// <summary>
    /// The schema of one database as the report generators read it.
    /// </summary>
    public class DatabaseSchema
    {
        public string DatabaseName { get; set; } = "";
        public string DatabaseType { get; set; } = "";
        public DateTime GeneratedAt { get; set; } = DateTime.UtcNow;
        public List<TableSchema> Tables { get; set; } = new();
        public List<ForeignKeySchema> ForeignKeys { get; set; } = new();

        public int TableCount => Tables.Count;
        public int TotalColumnCount => Tables.Sum(t => t.Columns.Count);
        public int TotalRelationshipCount => ForeignKeys.Count;
        public int OrphanTableCount => Tables.Count(t => t.IsOrphan);
        /// <summary>Sum of the known row counts (an unknown count is negative and left out).</summary>
        public long TotalRowCount => Tables.Where(t => t.RowCount > 0).Sum(t => t.RowCount);
    }

    /// <summary>
    /// A table (or view) of the schema with its columns and the foreign keys on either side.
    /// </summary>
    public class TableSchema
    {
        public string Name { get; set; } = "";
        public string TableType { get; set; } = "TABLE";
        /// <summary>Negative when the count is unknown.</summary>
        public long RowCount { get; set; } = -1;
        public List<ColumnSchema> Columns { get; set; } = new();
        public List<ForeignKeySchema> OutgoingForeignKeys { get; set; } = new();
        public List<ForeignKeySchema> IncomingForeignKeys { get; set; } = new();

        public int RelationshipCount => OutgoingForeignKeys.Count + IncomingForeignKeys.Count;
        public bool IsOrphan => RelationshipCount == 0;
    }

    /// <summary>
    /// A column of a table.
    /// </summary>
    public class ColumnSchema
    {
        public string Name { get; set; } = "";
        public string DataType { get; set; } = "";
        public bool IsNullable { get; set; }
        public string? DefaultValue { get; set; }
        public int OrdinalPosition { get; set; }
        public int? MaxLength { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsForeignKey { get; set; }
    }

    /// <summary>
    /// A foreign key from ParentTable.ParentColumn to ReferencedTable.ReferencedColumn.
    /// </summary>
    public class ForeignKeySchema
    {
        public string Name { get; set; } = "";
        public string ParentTable { get; set; } = "";
        public string ParentColumn { get; set; } = "";
        public string ReferencedTable { get; set; } = "";
        public string ReferencedColumn { get; set; } = "";
    }
}
