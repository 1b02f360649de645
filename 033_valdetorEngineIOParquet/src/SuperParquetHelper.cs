/*
 * Exports a case view to two Parquet files: one row per case taken from the view's rows, and one
 * row per event taken from GetAllEvents. WriteParquetTables filters the requested column names
 * against the case and event tables. It writes the case file first and then writes the event file
 * only if a requested name is an event column. Each writer builds a schema from fixed key columns
 * plus the requested columns, then writes every field as one column array in a single row group,
 * in schema order. The event file gets an extra integer column numbering rows from zero, and the
 * returned result maps those numbers back to the event rows.
 */
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Parquet;
using Parquet.Data;
using Parquet.Schema;
using valdetor.Engine.Parquet;

namespace valdetor.Engine.IO.Parquet
{
	public class SuperParquetHelper
	{
		/// <summary>
		/// Name of the added event-table column holding each row's zero-based position;
		/// WriteEventTable matches it by name to generate values instead of looking up a log
		/// column.
		/// </summary>
		public const string EventIndexColumnName = "~~EventIndex~~";


		/// <summary>
		/// Errors from the case write propagate to the caller, so the event file is not written
		/// then; errors from the event write are caught and reported in EventResult instead.
		/// </summary>
		public static async Task<CaseViewExportedToParquetResult> WriteParquetTables(SuperCaseView caseView, string[] columnNames, string caseFilename,
			string eventFilename)
		{
			var log = caseView.Log;
			// Checked up front so a missing key name fails before either file is created.
			ArgumentNullException.ThrowIfNull(log.CaseTable.CaseIdColumnName, nameof(log.CaseTable.CaseIdColumnName));
			ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName, nameof(log.EventTable.ActivityColumnName));
			ArgumentNullException.ThrowIfNull(log.EventTable.TimeColumnName, nameof(log.EventTable.TimeColumnName));

			// The case ID column is left out here because WriteCaseTable always adds it as the
			// first field; null names and names not in the case table are skipped.
			var caseColumnNames = columnNames.Where(c => c != null && c != log.CaseTable.CaseIdColumnName &&
				log.CaseTable.HasColumn(c) == true);

			var caseTableSaveResult = await WriteCaseTable(caseView, caseFilename, log, caseColumnNames);

			var eventTableSaveResult = new ExportedEventResult();
			var eventColumnNames = columnNames.Where(c => c != null && log.EventTable.HasColumn(c) == true);
			// Example: if columnNames holds only the activity name, this check passes, the
			// filtered list below is empty, and the event file holds just the four fixed columns.
			// If no requested name is an event column, no event file is written, and the default
			// result has EventTableSaved false but Success true.
			if ( eventColumnNames.Any())
			{
				// Activity and time are removed because WriteEventTable adds them as fixed fields.
				var neededEventColumnNames = columnNames.Where(c => c != null && c != log.EventTable.ActivityColumnName &&
					c != log.EventTable.TimeColumnName && log.EventTable.HasColumn(c) == true);

				eventTableSaveResult = await WriteEventTable(caseView, eventFilename, log, neededEventColumnNames);
			}

			return new CaseViewExportedToParquetResult(caseTableSaveResult, eventTableSaveResult);
		}

		/// <summary>
		/// Has no try/catch, so any failure throws out of WriteParquetTables; on success the result
		/// is returned with no error set.
		/// </summary>
		private static async Task<ExportedCaseResult> WriteCaseTable(SuperCaseView caseView, string caseFilename,
			SuperLog log, IEnumerable<string> usedColumnNames)
		{
			var caseResult = new ExportedCaseResult();
			ArgumentNullException.ThrowIfNull(log.CaseTable.CaseIdColumnName, nameof(log.CaseTable.CaseIdColumnName));
			// The case ID goes first as a string field, followed by one nullable field per
			// requested column in the order given.
			var fieldList = new List<DataField>() { new DataField(log.CaseTable.CaseIdColumnName, typeof(string)) };
			foreach (var columnName in usedColumnNames)
			{
				var col = log.CaseTable.GetColumn(columnName);
				ArgumentNullException.ThrowIfNull(col, $"ColumnName: {columnName} isn't valid");
				ArgumentNullException.ThrowIfNull(col.ColumnName, $"ColumnName: {columnName} isn't valid");
				// Nullable types allow missing values and must agree with the nullable arrays
				// GetCaseColumnArray builds.
				var field = new DataField(col.ColumnName, TypeHelper.GetNullableType(col.DataType));
				fieldList.Add(field);
			}
			var schema = new ParquetSchema(fieldList);
			using (var fs = System.IO.File.Create(caseFilename))
			{
				await using (var writer = await ParquetWriter.CreateAsync(schema, fs))
				{
					using (ParquetRowGroupWriter groupWriter = writer.CreateRowGroup())
					{
						// Columns are written by walking fieldList, so they follow the schema's
						// order.
						foreach (var field in fieldList)
						{
							// The column is looked up again on the log by field name, so the case
							// ID column must be a case-source column or GetCaseColumnArray throws.
							var superColumn = log.GetColumn(field.Name);
							ArgumentNullException.ThrowIfNull(superColumn, nameof(superColumn));
							var asArray = GetCaseColumnArray(caseView, superColumn);
							await ParquetColumnIO.WriteColumnAsync(groupWriter, field, asArray);
						}
					}
				}
			}
			return caseResult;
		}

		/// <summary>
		/// Unlike WriteCaseTable, any exception here, including an unsupported data type, is caught
		/// and turned into an error result.
		/// </summary>
		private static async Task<ExportedEventResult> WriteEventTable(SuperCaseView caseView, string eventFilename,
			   SuperLog log, IEnumerable<string> usedColumnNames)
		{

			var exportedEventResult = new ExportedEventResult();
			try
			{
				ArgumentNullException.ThrowIfNull(log.CaseTable.CaseIdColumnName, nameof(log.CaseTable.CaseIdColumnName));
				ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName, nameof(log.EventTable.ActivityColumnName));
				ArgumentNullException.ThrowIfNull(log.EventTable.TimeColumnName, nameof(log.EventTable.TimeColumnName));
				// Fixed fields come first: case ID, activity, nullable time and the event index,
				// followed by the requested event columns.
				var fieldList = new List<DataField>() { new DataField(log.CaseTable.CaseIdColumnName, typeof(string)),
					new DataField(log.EventTable.ActivityColumnName, typeof(string)),
					new DataField(log.EventTable.TimeColumnName, typeof(DateTime?)),
					new DataField(EventIndexColumnName, typeof(int))};
				foreach (var columnName in usedColumnNames)
				{
					var col = log.EventTable.GetColumn(columnName);
					ArgumentNullException.ThrowIfNull(col, $"ColumnName: {columnName} isn't valid");
					ArgumentNullException.ThrowIfNull(col.ColumnName, $"ColumnName: {columnName} isn't valid");
					var field = new DataField(col.ColumnName, TypeHelper.GetNullableType(col.DataType));
					fieldList.Add(field);
				}
				var schema = new ParquetSchema(fieldList);
				// Fetched once so every column array and the index dictionary use the same row
				// order.
				var eventRows = caseView.GetAllEvents();
				using (var fs = System.IO.File.Create(eventFilename))
				{
					await using (var writer = await ParquetWriter.CreateAsync(schema, fs))
					{
						using (ParquetRowGroupWriter groupWriter = writer.CreateRowGroup())
						{
							foreach (var field in fieldList)
							{
								// The index column has no log column behind it, so its values are
								// generated: for three events it holds 0, 1, 2.
								if (field.Name == EventIndexColumnName)
								{
									var eventindexArray = Enumerable.Range(0, eventRows.Length).ToArray();
									await ParquetColumnIO.WriteColumnAsync(groupWriter, field, eventindexArray);
								}
								else
								{
									var superColumn = log.GetColumn(field.Name);
									ArgumentNullException.ThrowIfNull(superColumn, nameof(superColumn));
									var asArray = GetEventColumnArray(eventRows, superColumn);
									await ParquetColumnIO.WriteColumnAsync(groupWriter, field, asArray);
								}
							}
							// Built after all columns are written; key i is both the row's
							// position in eventRows and its value in the index column.
							exportedEventResult.EventRowDictionary = GetEventColumnIndexArray(eventRows);
						}
					}
				}
				// Set only after the writer and file are disposed, so a failure while closing
				// leaves it false even though EventRowDictionary may already be filled.
				exportedEventResult.EventTableSaved = true;
				return exportedEventResult;
			} catch (Exception e)
			{
				// Returns the same result object with Ex and ErrorMessage set, which makes Success
				// false.
				return exportedEventResult.SetException(e, "WriteEventTable error");
			}
			
		}

		/// <summary>
		/// Maps each position in eventRows to an ExportedEventRow holding that position and the
		/// row; each i is added once, so keys never collide.
		/// </summary>
		private static Dictionary<int, ExportedEventRow> GetEventColumnIndexArray(SuperEventRow[] eventRows)
		{
			var result = new Dictionary<int, ExportedEventRow>();

			for (int i = 0; i < eventRows.Length; i++)
			{
				var eventRow = eventRows[i];
				var exportedEventRow = new ExportedEventRow
				{
					EventIndex = i,
					EventRow = eventRow
				};
				result.Add(i, exportedEventRow);
			}
			return result;
		}

		/// <summary>
		/// Builds one typed nullable array per column over all events. Case-source columns read
		/// from each event's case, so a case value repeats on every event row of that case; other
		/// columns read from the event row itself. The as cast yields null when a value is missing
		/// or boxed as another type, e.g. a long stored in an Int32 column becomes null rather than
		/// being converted.
		/// </summary>
		private static Array GetEventColumnArray(SuperEventRow[] eventRows, SuperColumn superColumn)
		{
			if (superColumn.Source == SourceEnum.Case)
			{
				switch (superColumn.DataType)
				{
					case TypeEnum.String:
						return eventRows.Select(row =>
						row.Case.GetValue(superColumn.ColumnName) as string).ToArray();
					case TypeEnum.Int32:
						return eventRows.Select(row =>
						row.Case.GetValue(superColumn.ColumnName) as int?).ToArray();
					case TypeEnum.DateTime:
						return eventRows.Select(row =>
						row.Case.GetValue(superColumn.ColumnName) as DateTime?).ToArray();
					case TypeEnum.Boolean:
						return eventRows.Select(row =>
						row.Case.GetValue(superColumn.ColumnName) as bool?).ToArray();
					case TypeEnum.Single:
						return eventRows.Select(row =>
						row.Case.GetValue(superColumn.ColumnName) as float?).ToArray();
					case TypeEnum.Int64:
						return eventRows.Select(row =>
						row.Case.GetValue(superColumn.ColumnName) as long?).ToArray();
					case TypeEnum.Double:
						return eventRows.Select(row =>
						row.Case.GetValue(superColumn.ColumnName) as double?).ToArray();
					case TypeEnum.Guid:
						return eventRows.Select(row =>
						row.Case.GetValue(superColumn.ColumnName) as Guid?).ToArray();
					case TypeEnum.TimeSpan:
						return eventRows.Select(row =>
						row.Case.GetValue(superColumn.ColumnName) as TimeSpan?).ToArray();
				}
			} else
			{
				switch (superColumn.DataType)
				{
					case TypeEnum.String:
						return eventRows.Select(row =>
						row.GetValue(superColumn.ColumnName) as string).ToArray();
					case TypeEnum.Int32:
						return eventRows.Select(row =>
						row.GetValue(superColumn.ColumnName) as int?).ToArray();
					case TypeEnum.DateTime:
						return eventRows.Select(row =>
						row.GetValue(superColumn.ColumnName) as DateTime?).ToArray();
					case TypeEnum.Boolean:
						return eventRows.Select(row =>
						row.GetValue(superColumn.ColumnName) as bool?).ToArray();
					case TypeEnum.Single:
						return eventRows.Select(row =>
						row.GetValue(superColumn.ColumnName) as float?).ToArray();
					case TypeEnum.Int64:
						return eventRows.Select(row =>
						row.GetValue(superColumn.ColumnName) as long?).ToArray();
					case TypeEnum.Double:
						return eventRows.Select(row =>
						row.GetValue(superColumn.ColumnName) as double?).ToArray();
					case TypeEnum.Guid:
						return eventRows.Select(row =>
						row.GetValue(superColumn.ColumnName) as Guid?).ToArray();
					case TypeEnum.TimeSpan:
						return eventRows.Select(row =>
						row.GetValue(superColumn.ColumnName) as TimeSpan?).ToArray();
				}
			}
			// Reached only when DataType matches none of the cases above.
			throw new ArgumentException($"Unsupported column data type. Column Name: " +
				$"{superColumn.ColumnName}, Data Type: {superColumn.DataType}");
		}

		/// <summary>
		/// Same conversion as GetEventColumnArray but over caseView.Rows, one entry per case, so
		/// every case column array has the same length and order.
		/// </summary>
		private static Array GetCaseColumnArray(SuperCaseView  caseView, SuperColumn superColumn)
		{
			// Rejects non-case columns; from WriteCaseTable this surfaces as an exception to the
			// caller.
			if (superColumn.Source != SourceEnum.Case)
				throw new ArgumentException("Only works for case columns");
			switch (superColumn.DataType)
			{
				case TypeEnum.String:
					return caseView.Rows.Select(row =>
					row.GetValue(superColumn.ColumnName) as string).ToArray();
				case TypeEnum.Int32:
					return caseView.Rows.Select(row =>
					row.GetValue(superColumn.ColumnName) as int?).ToArray();
				case TypeEnum.DateTime:
					return caseView.Rows.Select(row =>
					row.GetValue(superColumn.ColumnName) as DateTime?).ToArray();
				case TypeEnum.Boolean:
					return caseView.Rows.Select(row =>
					row.GetValue(superColumn.ColumnName) as bool?).ToArray();
				case TypeEnum.Single:
					return caseView.Rows.Select(row =>
					row.GetValue(superColumn.ColumnName) as float?).ToArray();
				case TypeEnum.Int64:
					return caseView.Rows.Select(row =>
					row.GetValue(superColumn.ColumnName) as long?).ToArray();
				case TypeEnum.Double:
					return caseView.Rows.Select(row =>
					row.GetValue(superColumn.ColumnName) as double?).ToArray();
				case TypeEnum.Guid:
					return caseView.Rows.Select(row =>
					row.GetValue(superColumn.ColumnName) as Guid?).ToArray();
				case TypeEnum.TimeSpan:
					return caseView.Rows.Select(row =>
					row.GetValue(superColumn.ColumnName) as TimeSpan?).ToArray();
			}
			throw new ArgumentException($"Unsupported column data type. Column Name: " +
				$"{superColumn.ColumnName}, Data Type: {superColumn.DataType}");
		}
	}
}
