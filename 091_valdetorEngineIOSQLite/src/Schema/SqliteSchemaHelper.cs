using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace valdetor.Engine.IO.SQLite.Schema
{
    public class SqliteSchemaHelper
    {
        public DatabaseSchema ListTableWithRowCounts(string dbPath)
        {
            DatabaseSchema schema = new DatabaseSchema();
            using (var conn = new SQLiteConnection(SqLiteDatabaseHelper.CreateConnectionString(dbPath)))
            {
                conn.Open();
                // Only entries of type 'table' are listed, so views and indexes are left out;
                // ORDER BY name gives alphabetical output.
                using (var tableCmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' ORDER BY name;", conn))
                using (var reader = tableCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string tableName = $"{reader["name"]}";
                        // Doubling ] lets the name sit inside [ ] quoting: table a]b becomes
                        // [a]]b].
                        string escapedTableName = tableName.Replace("]", "]]");

                        // Count rows
                        long rowCount;
                        using (var countCmd = new SQLiteCommand($"SELECT COUNT(*) FROM [{escapedTableName}];", conn))
                        {
                            // COUNT(*) comes back as a 64-bit integer, hence the long cast.
                            rowCount = (long)countCmd.ExecuteScalar();
                        }

                        // Get columns
                        var columns = new List<ColumnInfo>();
                        using (var pragmaCmd = new SQLiteCommand($"PRAGMA table_info([{escapedTableName}]);", conn))
                        using (var colReader = pragmaCmd.ExecuteReader())
                        {
                            while (colReader.Read())
                            {
                                columns.Add(new ColumnInfo
                                {
                                    ColumnName = colReader["name"].ToString(),
                                    DataType = colReader["type"].ToString(),
                                    IsNullable = Convert.ToInt32(colReader["notnull"]) == 0
                                });
                            }
                        }

                        schema.Tables.Add(new TableInfo
                        {
                            TableName = tableName,
                            RowCount = rowCount,
                            Columns = columns
                        });
                    }
                }

                conn.Close();
            }
            return schema;
        }
    }
}
