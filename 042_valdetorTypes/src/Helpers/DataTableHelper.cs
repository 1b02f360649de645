/*
 * Builds and prints DataTables. JoinDataTables inner-joins two tables on one key column, giving
 * the first table's columns plus the second's new ones. ConvertToDataTable flattens objects into
 * rows by reflection, recursing into nested objects so that their scalar properties become
 * prefixed columns. ConsoleWrite prints a header line and comma-separated rows.
 */
using System.Data;

namespace valdetor.Types.Helpers
{
	public static class DataTableHelper
	{
		public static DataTable JoinDataTables(DataTable dt1, DataTable dt2, string keyColumnName)
		{
			var outputTable = new DataTable();

			foreach (DataColumn column in dt1.Columns)
			{
				outputTable.Columns.Add(column.ColumnName, column.DataType);
			}

			foreach (DataColumn column in dt2.Columns)
			{
				if (!outputTable.Columns.Contains(column.ColumnName))
				{
					outputTable.Columns.Add(column.ColumnName, column.DataType);
				}
			}

			// Keys are compared as strings, so an int 5 in one table matches a string "5" in the
			// other; each matching pair yields one row, so duplicate keys multiply rows.
			var joinedRows = from table1 in dt1.AsEnumerable()
							 join table2 in dt2.AsEnumerable()
							 on table1.Field<dynamic>(keyColumnName)?.ToString() equals table2.Field<dynamic>(keyColumnName)?.ToString()
							 select new { Table1 = table1, Table2 = table2 };

			foreach (var joinedRow in joinedRows)
			{
				var newRow = outputTable.NewRow();

				foreach (DataColumn column in dt1.Columns)
				{
					newRow[column.ColumnName] = joinedRow.Table1[column.ColumnName];
				}

				// For a column name found in both tables, the second table's value is written last
				// and wins.
				foreach (DataColumn column in dt2.Columns)
				{
					if (!outputTable.Columns.Contains(column.ColumnName))
					{
						outputTable.Columns.Add(column.ColumnName, column.DataType);
					}
					newRow[column.ColumnName] = joinedRow.Table2[column.ColumnName];
				}

				outputTable.Rows.Add(newRow);
			}

			return outputTable;
		}

		public static DataTable ConvertToDataTable(IEnumerable<object> obj)
		{
			var dataTable = new DataTable();

			if (obj == null) return dataTable;

			// Columns are created as properties are first seen; rows added before a new column
			// appears hold DBNull in it.
			foreach (var item in obj)
			{
				var dataRow = dataTable.NewRow();
				ConvertToDataTableInternal(dataTable, dataRow, item);
				dataTable.Rows.Add(dataRow);
			}

			return dataTable;
		}

		private static void ConvertToDataTableInternal(DataTable dataTable, DataRow dataRow, object obj, string columnNamePrefix = null)
		{
			// Check if obj is enumerable (complex type)
			if (obj is System.Collections.IEnumerable && !(obj is string))
			{
				// A collection contributes no columns or values, so a top-level collection item
				// becomes an empty row.
				return;
			}

			var properties = obj.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

			foreach (var property in properties)
			{
				// Nested objects recurse with the property name as prefix, e.g. Address.City
				// becomes AddressCity; the prefix is only the immediate property name, not the
				// full path.
				if (property.PropertyType.IsComplexType()) // Nested complex type
				{
					var nestedObj = property.GetValue(obj);
					if (nestedObj != null)
					{
						ConvertToDataTableInternal(dataTable, dataRow, nestedObj, property.Name);
					}
				}
				else
				{
					string columnName = columnNamePrefix + property.Name;

					if (!dataTable.Columns.Contains(columnName))
					{
						// Get the Type for the column, accounting for nullable types
						var columnType = property.PropertyType.IsNullableType() ? Nullable.GetUnderlyingType(property.PropertyType) : property.PropertyType;

						// DataTable columns cannot be typed as Nullable<T>, so the underlying type
						// is used and nulls are stored as DBNull.
						dataTable.Columns.Add(columnName, columnType);
					}

					dataRow[columnName] = property.GetValue(obj) ?? DBNull.Value;
				}
			}
		}

		public static void ConsoleWrite(DataTable table)
		{
			Console.WriteLine("Table: " + table.TableName);
			var headers = table.Columns.Cast<DataColumn>().Select(p => p.ColumnName).ToArray();

			Console.WriteLine(ConvertToLine(headers));

			foreach (DataRow row in table.Rows)
			{
				if (row != null)
				{
					Console.WriteLine(ConvertToLine(row.ItemArray));
				}
			}
		}

		private static string ConvertToLine(object[] objects)
		{
			ArgumentNullException.ThrowIfNull(objects);

			var sb = new System.Text.StringBuilder();

			for (int i = 0; i < objects.Length; i++)
			{
				var item = objects[i];

				// Null and DBNull print as nothing, e.g. [1, null, "x"] gives 1,,x.
				if (item == null || item == DBNull.Value)
				{
					sb.Append("");
				}
				else
				{
					sb.Append($"{item}");
				}

				if (i < objects.Length - 1)
				{
					sb.Append(",");
				}
			}

			return sb.ToString();
		}
	}
}
