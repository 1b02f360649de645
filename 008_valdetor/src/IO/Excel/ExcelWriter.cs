/*
 * Exports tabular data to XLSX workbooks built with NanoXLSX, delivered as a stream, a file or a
 * byte array. A plain DataTable goes to a single sheet named "data", with a caption row followed
 * by its values. A SuperCaseView is flattened to one sheet row per event, and the header writer
 * and row writer apply the same column filters separately so that their columns line up. A list of
 * export items becomes one styled sheet per item, each with a title row, a record count row, a
 * spacer row, a header row, the data, and column widths computed from the content. DataTable
 * values pass through CheckValidDateTime before being written, so dates outside the accepted range
 * become empty cells.
 */
namespace valdetor.IO.Excel
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Linq;
	using valdetor.Engine.IO.Csv;
	using valdetor.Engine.IO.Excel;
	using valdetor.Engine.Model.Super;
	using NanoXLSX;
	using NanoXLSX.Styles;

	public class ExcelWriter
	{
		/// <summary>
		/// Used by CheckValidDateTime as a lower bound. Values equal to or earlier than this bound
		/// are dropped, and because this is a public static field, assigning it changes every
		/// export that follows.
		/// </summary>
		public static DateTime ExcelMinimumValidDate = new DateTime (1900, 1, 1);

		/// <summary>
		/// Turns DBNull and null into null, and does the same for a DateTime or DateTimeOffset that
		/// is not strictly between the minimum bound and its type's MaxValue. Any other value is
		/// returned unchanged, so strings and numbers are never altered here.
		/// </summary>
		private static object? CheckValidDateTime (object? value)
		{
			if (value == DBNull.Value)
			{
				return null;
			}

			if (value == null)
			{
				return null;
			}

			if (value is DateTime)
			{
				var valueDateTime = (DateTime)value;

				// The comparison is inclusive, so a date exactly equal to ExcelMinimumValidDate is
				// returned as null, while one tick later is kept.
				if (valueDateTime <= ExcelMinimumValidDate	|| valueDateTime >= DateTime.MaxValue)
				{
					return null;
				}

				return valueDateTime;
			}

			if (value is DateTimeOffset)
			{
				var valueDateTimeOffset = (DateTimeOffset)value;
				// Casting the minimum DateTime bound to DateTimeOffset applies the local offset, so the
				// lower cut-off for offset values depends on the machine's time zone.
				if (valueDateTimeOffset <= (DateTimeOffset)ExcelMinimumValidDate || valueDateTimeOffset >= DateTimeOffset.MaxValue)
				{
					return null;
				}

				return valueDateTimeOffset;
			}

			return value;
		}

		/// <summary>
		/// Sanitizes a worksheet name to comply with Excel sheet name rules.
		/// Removes forbidden characters [ ] * ? / \ and trims to 31 chars.
		/// </summary>
		private static string MakeWorksheetNameValid (string name)
		{
			// Null, empty or whitespace names fall back to "Sheet".
			if (string.IsNullOrWhiteSpace (name))
			{
				return "Sheet";
			}

			char[] forbiddenChars = { '[', ']', '*', '?', '/', '\\' };
			var sanitized = name;
			foreach (var ch in forbiddenChars)
			{
				sanitized = sanitized.Replace (ch.ToString (), string.Empty);
			}

			// Trimming happens after the forbidden characters are removed, so "[ Sales ]" becomes
			// " Sales " and then "Sales".
			sanitized = sanitized.Trim ();

			// A name made only of forbidden characters, such as "*?", is empty at this point and
			// also falls back to "Sheet".
			if (string.IsNullOrWhiteSpace (sanitized))
			{
				return "Sheet";
			}

			if (sanitized.Length > 31)
			{
				sanitized = sanitized.Substring (0, 31);
			}

			return sanitized;
		}

		/// <summary>
		/// Creates a workbook whose current sheet is named "data", fills it from the table and
		/// saves it to the stream, passing leaveOpen through to SaveAsStream.
		/// </summary>
		public static void WriteDataTableToExcelStream (DataTable table, Stream stream, bool leaveOpen = false)
		{
			var workbook = new Workbook ("data");
			var worksheet = workbook.CurrentWorksheet;

			SaveTableToWorksheet (table, worksheet);

			workbook.SaveAsStream (stream, leaveOpen);
		}

		/// <summary>
		/// Same flow as the DataTable overload, but the sheet is filled from a case view;
		/// includeCalculated decides whether calculated columns are exported.
		/// </summary>
		public static void WriteCaseViewToExcelStream (SuperCaseView caseView, Stream stream, bool includeCalculated = false, bool leaveOpen = false)
		{
			var workbook = new Workbook ("data");
			var worksheet = workbook.CurrentWorksheet;

			SaveCaseViewToWorksheet (caseView, worksheet, includeCalculated);

			workbook.SaveAsStream (stream, leaveOpen);
		}

		/// <summary>
		/// The workbook takes the file name part of the path, and SaveAs writes it to the full
		/// path.
		/// </summary>
		public static void WriteToFile (DataTable table, string filePath)
		{
			var workbook = new Workbook (Path.GetFileName (filePath), "data");
			var worksheet = workbook.CurrentWorksheet;

			SaveTableToWorksheet (table, worksheet);

			workbook.SaveAs (filePath);
		}

		public static void WriteToFile (SuperCaseView caseView, string filename, bool includeCalculated = false)
		{
			// FileMode.Create replaces an existing file, and the using block disposes the stream
			// even when writing throws.
			using (var stream = new FileStream (filename, FileMode.Create))
			{
				WriteCaseViewToExcelStream (caseView, stream, includeCalculated, leaveOpen: false);
			}
		}

		/// <summary>
		/// Writes the case view to an Excel file represented as byte array.
		/// </summary>
		/// <param name="caseView"></param>
		/// <param name="includeCalculated">If we should include the calculated columns or not</param>
		/// <returns>The array of bytes that represent the excel file.</returns>
		public static byte[] WriteToMemoryArray (SuperCaseView caseView, bool includeCalculated = false)
		{
			using (var fileStream = new MemoryStream ())
			{
				// The stream may be closed by SaveAsStream, because leaveOpen defaults to false;
				// MemoryStream.ToArray still returns the contents of a closed stream, so reading
				// it afterwards works.
				WriteCaseViewToExcelStream (caseView, fileStream, includeCalculated);

				return fileStream.ToArray ();
			}
		}

		/// <summary>
		/// Writes the data table to an Excel file represented as byte array.
		/// </summary>
		/// <param name="table"></param>
		/// <returns>The array of bytes that represent the excel file.</returns>
		public static byte[] WriteToMemoryArray (DataTable table)
		{
			using (var fileStream = new MemoryStream ())
			{
				// Same pattern as above: the bytes are read with ToArray after the save, whether
				// or not the stream has been closed.
				WriteDataTableToExcelStream (table, fileStream);

				return fileStream.ToArray ();
			}
		}

		public static void SaveCaseViewToWorksheet (SuperCaseView caseView, Worksheet worksheet, bool includeCalculated = false)
		{
			// Headers fill row 0 and the rows start at row 1, so this call order must be kept.
			AddHeadersToWorksheet (caseView, worksheet, includeCalculated);
			AddRowsToWorksheet (caseView, worksheet, includeCalculated);
		}

		// ---- Private methods ----
		private static void AddHeadersToWorksheet (SuperCaseView caseView, Worksheet worksheet, bool includeCalculated = false)
		{
			// Header order is the case id column, then the special event columns, then visible
			// case columns other than the case id, then visible event columns that are not already
			// special.
			var log = caseView.CaseTable.Log;
			var columnCounter = 0;

			// add the case column name as the first column.
			worksheet.AddCell (log.CaseTable.CaseIdColumnName, columnCounter++, 0);

			var specialEventColumnsList = GetSpecialEventsColumns (log);

			for (var i = 0; i < specialEventColumnsList.Count; i++)
			{
				worksheet.AddCell (specialEventColumnsList[i].DisplayName, columnCounter, 0);
				columnCounter++;
			}

			foreach (var column in log.CaseTable.ColumnList)
			{
				// A column is kept when it is not hidden and either includeCalculated is true or
				// the column is not calculated. A hidden column is skipped even when
				// includeCalculated is true.
				if (!column.Hidden && (includeCalculated || (!includeCalculated && !column.IsCalculated)))
				{
					// skip the case column name as that should be the first column.
					if (column.ColumnName != log.CaseTable.CaseIdColumnName)
						worksheet.AddCell (column.DisplayName, columnCounter++, 0);
				}
			}

			foreach (var column in log.EventTable.ColumnList)
			{
				if (!column.Hidden && (includeCalculated || (!includeCalculated && !column.IsCalculated)))
				{
					// Special columns such as the activity column were already written after the
					// case id, so they are skipped here to avoid duplicates; columns with a null
					// name are skipped as well.
					if (column.ColumnName != null && !specialEventColumnsList.Contains (column))
						worksheet.AddCell (column.DisplayName, columnCounter++, 0);
				}
			}
		}

		/// <summary>
		/// Writes one sheet row per event, repeating the case values on each row; a case with three
		/// events yields three rows carrying the same case id, and a case with no events yields
		/// none. Values go to AddCell exactly as GetValue returns them, without CheckValidDateTime.
		/// </summary>
		private static void AddRowsToWorksheet (SuperCaseView caseView, Worksheet worksheet, bool includeCalculated = false)
		{
			var log = caseView.CaseTable.Log;
			var specialEventColumnsList = GetSpecialEventsColumns (log);
			int columnIndex = 0;
			// Row 0 holds the headers written by AddHeadersToWorksheet.
			int row = 1;
			for (var i = 0; i < caseView.Rows.Count; i++)
			{
				var caseRow = caseView.Rows[i];

				foreach (var eventRow in caseRow.Events)
				{
					// adding the case id column as the first one
					worksheet.AddCell (caseRow.GetValue (log.CaseTable.CaseIdColumnName), columnIndex++, row);

					// Adding the special columns after the case column Name
					foreach (var specialEventColumn in specialEventColumnsList)
						worksheet.AddCell (eventRow.GetValue (specialEventColumn.ColumnName), columnIndex++, row);

					// Adding the rest of the case columns
					foreach (var col in log.CaseTable.ColumnList)
					{
						// These filters must match the ones in AddHeadersToWorksheet exactly, or
						// values will land under the wrong header.
						if (!col.Hidden && (includeCalculated || (!includeCalculated && !col.IsCalculated)))
							if (col.ColumnName != log.CaseTable.CaseIdColumnName)
								worksheet.AddCell (caseRow.GetValue (col.ColumnName), columnIndex++, row);
					}

					foreach (var col in log.EventTable.ColumnList)
					{
						if (!col.Hidden && (includeCalculated || (!includeCalculated && !col.IsCalculated)))
							if (col.ColumnName != null && !specialEventColumnsList.Contains (col))
								worksheet.AddCell (eventRow.GetValue (col.ColumnName), columnIndex++, row);
					}

					// Each event row starts again at column 0.
					columnIndex = 0;
					row++;
				}
			}
		}

		/// <summary>
		/// Returns the activity column first, then the time, resource and start time columns in
		/// that order, each only when its name is set. First throws InvalidOperationException if a
		/// name is set but no column in ColumnList has it.
		/// </summary>
		private static List<SuperColumn> GetSpecialEventsColumns (SuperLog log)
		{
			var columns = new List<SuperColumn> () { log.EventTable.ActivityColumn };
			if (!string.IsNullOrEmpty (log.EventTable.TimeColumnName))
			{
				var column = log.EventTable.ColumnList.First (p => p.ColumnName == log.EventTable.TimeColumnName);
				columns.Add (column);
			}
			if (!string.IsNullOrEmpty (log.EventTable.ResourceColumnName))
			{
				var column = log.EventTable.ColumnList.First (p => p.ColumnName == log.EventTable.ResourceColumnName);
				columns.Add (column);
			}
			if (!string.IsNullOrEmpty (log.EventTable.StartTimeColumnName))
			{
				var column = log.EventTable.ColumnList.First (p => p.ColumnName == log.EventTable.StartTimeColumnName);
				columns.Add (column);
			}
			return columns;
		}

		/// <summary>
		/// Skips columns whose ExtendedProperties entry "Hidden" is true, writes headers in row 0
		/// and values from row 1, and keeps the table's column order.
		/// </summary>
		public static void SaveTableToWorksheet (DataTable table, Worksheet worksheet)
		{
			List<DataColumn> visibleColumns = new List<DataColumn> ();

			foreach (DataColumn column in table.Columns)
			{
				// A missing entry or a non-bool value gives null through the as cast, so such
				// columns stay visible.
				bool? hidden = column.ExtendedProperties["Hidden"] as bool?;

				if (!(hidden == true))
					visibleColumns.Add (column);
			}

			for (int col = 0; col < visibleColumns.Count; col++)
			{
				DataColumn column = visibleColumns[col];

				// DataColumn.Caption returns ColumnName when no caption has been set, so the else
				// branch is reached only when the caption is empty.
				if (!string.IsNullOrEmpty (column.Caption))
					worksheet.AddCell (column.Caption, col, 0);
				else
					worksheet.AddCell (column.ColumnName, col, 0);
			}

			for (int row = 0; row < table.Rows.Count; row++)
			{
				DataRow dataRow = table.Rows[row];

				for (int col = 0; col < visibleColumns.Count; col++)
				{
					DataColumn column = visibleColumns[col];
					object? value = dataRow[column.ColumnName];

					// DBNull cells are left unwritten, so they stay blank; other values go through
					// CheckValidDateTime.
					if (value != DBNull.Value)
						worksheet.AddCell (CheckValidDateTime (value), col, row + 1);
				}
			}
		}

		/// <summary>
		/// Each export item becomes its own sheet, and the finished workbook is returned as bytes.
		/// </summary>
		public static byte[] WriteMultipleDatatablesToExcelByteArray (List<ExcelExportDataItem> excelTableData, bool withHeader = false)
		{
			using (var fileStream = new MemoryStream ())
			{
				WriteDataTableToExcelStream (excelTableData, fileStream, withHeader);

				return fileStream.ToArray ();
			}
		}

		private static void WriteDataTableToExcelStream (List<ExcelExportDataItem> excelTableData, Stream stream, bool withHeader = false, bool leaveOpen = false)
		{
			var workbook = new Workbook ();

			foreach (ExcelExportDataItem dataItem in excelTableData)
			{
				// Null items and items without a table are skipped, so they produce no sheet; the
				// remaining items are added in list order.
				if (dataItem?.Table != null)
				{
					Worksheet worksheet = new Worksheet (MakeWorksheetNameValid (dataItem.SheetName));

					SaveTableToWorksheetWithHeader (dataItem.Table, worksheet, dataItem.SheetTitle, dataItem.DataColumnSettings);

					workbook.AddWorksheet (worksheet, true);
				}
			}

			workbook.SaveAsStream (stream, leaveOpen);
		}

		/// <summary>
		/// Saves data table to excel worksheet with header.
		/// </summary>
		/// <param name="table">Exported data table</param>
		/// <param name="worksheet">Worksheet</param>
		/// <param name="title">Sheet Title</param>
		private static void SaveTableToWorksheetWithHeader (DataTable table, Worksheet worksheet, string title, List<valdetor.Types.Formatters.DataTableColumnFormatSettings> columnFormats)
		{
			// A table with no columns leaves the sheet empty, but the sheet is still added to the
			// workbook by the caller.
			if (table.Columns.Count < 1)
			{
				return;
			}

			if (string.IsNullOrWhiteSpace (title))
			{
				// A null or blank title becomes empty, so the title cell holds only its leading
				// spaces.
				title = string.Empty;
			}

			// excelCharWidth converts a character count into a column width; minColumnLength
			// serves as both the default width and the lower limit used in CalculateColumnWidth.
			const float excelCharWidth = 1.18f;
			float minColumnLength = 15f;

			worksheet.DefaultColumnWidth = minColumnLength;

			string headerColor = "f1f1f1";

			// The title, count and spacer rows share one background colour, while the column
			// header row uses its own background, a border and a bold font.
			Style rowStyle = new Style ();
			rowStyle.Append (BasicStyles.ColorizedBackground (headerColor));

			Style titleStyle = new Style ();
			titleStyle.Append (BasicStyles.Font ("Arial Black", 20, true));
			titleStyle.Append (BasicStyles.ColorizedBackground (headerColor));
			titleStyle.CurrentCellXf.VerticalAlign = CellXf.VerticalAlignValue.center;

			Style countStyle = new Style ();
			countStyle.Append (BasicStyles.Font ("Arial Black", 12, false));
			countStyle.Append (BasicStyles.ColorizedBackground (headerColor));
			countStyle.CurrentCellXf.VerticalAlign = CellXf.VerticalAlignValue.center;

			Style headerStyle = new Style ();
			headerStyle.Append (BasicStyles.ColorizedBackground ("f4f5f7"));
			headerStyle.Append (BasicStyles.BorderFrame);
			headerStyle.Append (BasicStyles.Font ("Arial Black", 12, true));
			headerStyle.CurrentCellXf.VerticalAlign = CellXf.VerticalAlignValue.center;


			List<ExcelExportColumnInfo> columnInfoList = new List<ExcelExportColumnInfo> ();

			// putting column name headers - it will be always first
			foreach (DataColumn column in table.Columns)
			{
				// Uses the same hidden rule as SaveTableToWorksheet.
				bool? hidden = column.ExtendedProperties["Hidden"] as bool?;

				if (hidden != true)
				{
					// columnInfoList is built once, so the header row, the data cells and the
					// widths all use the same visible columns in the same order.
					string displayName = GetColumnDisplayName (columnFormats, column);

					var displayFormat = GetColumnDisplayFormat (columnFormats, column);

					columnInfoList.Add (new ExcelExportColumnInfo ()
					{
						Column = column,
						DisplayName = displayName,
						DisplayFormat = displayFormat
					});
				}
			}

			// creating sheet header
			CreateExcelSheetHeader (table, worksheet, title, rowStyle, titleStyle, countStyle, columnInfoList);



			// its time to put column names
			worksheet.AddCellRange (columnInfoList.Select (x => x.DisplayName).ToList (), new Address (0, worksheet.GetCurrentRowNumber ()),
				new Address (columnInfoList.Count - 1, worksheet.GetCurrentRowNumber ()), headerStyle);

			// moving pointer to the next empty row - where data starts
			worksheet.GoToNextRow ();

			// Writing rows
			WriteTableRowsToExcelWorksheet (table, worksheet, columnInfoList);

			// Fixing column width
			CalculateColumnWidth (table, worksheet, title, columnFormats, excelCharWidth, minColumnLength, columnInfoList);
		}

		/// <summary>
		/// Matches the settings entry by exact ColumnName, using the first match. Its Format is
		/// returned only when that entry's DisplayName is non-blank, so an entry with a format but
		/// a blank display name gives null.
		/// </summary>
		private static valdetor.Types.Formatters.DisplayFormat? GetColumnDisplayFormat (List<valdetor.Types.Formatters.DataTableColumnFormatSettings> columnFormats, DataColumn column)
		{
			if (columnFormats != null)
			{
				var columnFormat = columnFormats.FirstOrDefault (x => x.ColumnName == column.ColumnName);

				if (!string.IsNullOrWhiteSpace (columnFormat?.DisplayName))
				{
					return columnFormat.Format;
				}
			}

			return null;
		}

		/// <summary>
		/// Precedence is settings DisplayName, then Caption, then ColumnName; for column "amt" with
		/// caption "Amount" and a settings name "Total Amount", the result is "Total Amount".
		/// </summary>
		private static string GetColumnDisplayName (List<valdetor.Types.Formatters.DataTableColumnFormatSettings> columnFormats, DataColumn column)
		{
			string displayName = column.ColumnName;

			if (!string.IsNullOrWhiteSpace (column.Caption))
			{
				displayName = column.Caption;
			}

			if (columnFormats != null)
			{
				var columnFormat = columnFormats.FirstOrDefault (x => x.ColumnName == column.ColumnName);

				if (!string.IsNullOrWhiteSpace (columnFormat?.DisplayName))
				{
					displayName = columnFormat.DisplayName;
				}
			}

			return displayName;
		}

		/// <summary>
		/// Creating header
		/// </summary>
		/// <param name="table"></param>
		/// <param name="worksheet"></param>
		/// <param name="title"></param>
		/// <param name="defaultRowStyle"></param>
		/// <param name="titleStyle"></param>
		/// <param name="countStyle"></param>
		/// <param name="columnInfoList"></param>
		private static void CreateExcelSheetHeader (DataTable table, Worksheet worksheet, string title, Style defaultRowStyle, Style titleStyle, Style countStyle, List<ExcelExportColumnInfo> columnInfoList)
		{
			// Writes three rows from the current pointer: a title row of height 45, a record count
			// row of height 30, and an empty spacer row. Each is merged across the visible column
			// span, and the pointer ends on the row where the column headers go.
			worksheet.SetRowHeight (worksheet.GetCurrentRowNumber (), 45);

			worksheet.AddNextCell ("   " + title, titleStyle);

			worksheet.MergeCells (new Address (0, worksheet.GetCurrentRowNumber ()),
				new Address (columnInfoList.Count - 1, worksheet.GetCurrentRowNumber ()));

			worksheet.GoToNextRow ();

			worksheet.SetRowHeight (worksheet.GetCurrentRowNumber (), 30);
			// The count covers every row in the table, because rows are never filtered.
			worksheet.AddNextCell ("     Record Count: " + table.Rows.Count, countStyle);

			worksheet.MergeCells (new Address (0, worksheet.GetCurrentRowNumber ()),
				new Address (columnInfoList.Count - 1, worksheet.GetCurrentRowNumber ()));

			worksheet.GoToNextRow ();

			worksheet.MergeCells (new Address (0, worksheet.GetCurrentRowNumber ()),
				new Address (columnInfoList.Count - 1, worksheet.GetCurrentRowNumber ()));

			// The spacer row gets only the background style, which lets it blend with the two rows
			// above it.
			worksheet.SetStyle (new Address (0, worksheet.GetCurrentRowNumber ()),
				new Address (columnInfoList.Count - 1, worksheet.GetCurrentRowNumber ()), defaultRowStyle);

			worksheet.GoToNextRow ();
		}

		/// <summary>
		/// Writes each DataRow as one sheet row, with cells in columnInfoList order and advanced by
		/// AddNextCell.
		/// </summary>
		private static void WriteTableRowsToExcelWorksheet (DataTable table, Worksheet worksheet, List<ExcelExportColumnInfo> columnInfoList)
		{
			var rows = table.Rows.OfType<DataRow> ();
			if (rows != null && rows.Any ())
			{
				foreach (DataRow row in rows)
				{
					foreach (var columnInfo in columnInfoList)
					{
						ArgumentNullException.ThrowIfNull (columnInfo.Column);

						object? value = row[columnInfo.Column.ColumnName];

						if (value != DBNull.Value)
						{
							if (columnInfo?.DisplayFormat != null)
							{
								// MapDisplayFormatter supplies a format ID and a format code; a
								// custom number format style is built for each cell only when the
								// code is non-null.
								var format = ExcelValueFormatter.MapDisplayFormatter (columnInfo.DisplayFormat);

								if (format.formatString != null)
								{
									var style = new Style ();

									style.CurrentNumberFormat.CustomFormatID = format.formatID;
									style.CurrentNumberFormat.CustomFormatCode = format.formatString;
									style.CurrentNumberFormat.Number = NumberFormat.FormatNumber.custom;

									worksheet.AddNextCell (CheckValidDateTime (value), style);
								}
								else
								{
									worksheet.AddNextCell (CheckValidDateTime (value));
								}
							}
							else
							{
								worksheet.AddNextCell (CheckValidDateTime (value));
							}
						}
						else
						{
							// An explicit empty cell still advances the column pointer; without
							// it, the values after a DBNull would shift left under the wrong
							// headers.
							worksheet.AddNextCell (new Cell (null, NanoXLSX.Cell.CellType.EMPTY));
						}
					}

					worksheet.GoToNextRow ();
				}
			}
		}

		/// <summary>
		/// Computes the length of each column from its longest non-blank value text, raises it to
		/// the column name or settings display name if those are longer, then sets width = length *
		/// excelCharWidth, limited to the range minColumnLenght to 254.
		/// </summary>
		private static void CalculateColumnWidth (DataTable? table, Worksheet worksheet, string? sheetTitle, List<valdetor.Types.Formatters.DataTableColumnFormatSettings> columnFormats, float excelCharWidth, float minColumnLenght, List<ExcelExportColumnInfo> columnInfoList)
		{
			var columnLengthDictionary = new Dictionary<string, float?> ();

			if (table == null)
			{
				return;
			}

			if (table.Columns.Count < 2)
			{
				// With fewer than two columns, only column 0 is sized, from the title; a
				// 20-character title gives 20 * 1.5 * 1.18 = 35.4, while a short title stays at
				// 15.
				worksheet.SetColumnWidth (0, Math.Max (minColumnLenght, (sheetTitle?.Length ?? 0) * 1.5f * excelCharWidth));
				return;
			}

			foreach (DataColumn col in table.Columns.OfType<DataColumn> ())
			{
				// Lengths are measured on the raw value text produced by string interpolation, not
				// on the Excel display format.
				int? maxValueLength = table.Rows.OfType<DataRow> ()
					.Where (row => !string.IsNullOrWhiteSpace ($"{row[col.ColumnName]}"))
					.Select (row => $"{row[col.ColumnName]}")
					.MaxBy (s => s.Length)?.Length;

				if (!maxValueLength.HasValue)
				{
					// A column with no non-blank values starts at minColumnLenght characters, so
					// with the default of 15 it ends at 15 * 1.18 = 17.7 unless a name is longer.
					maxValueLength = Convert.ToInt32 (minColumnLenght);
				}

				// Checking the column name
				if (col.ColumnName.Length > maxValueLength)
				{
					maxValueLength = col.ColumnName.Length;
				}

				// Checking column display name
				string? displayName = columnFormats?.FirstOrDefault (x => x.ColumnName == col.ColumnName)?.DisplayName;

				if (!string.IsNullOrWhiteSpace (displayName))
				{
					if (displayName.Length > maxValueLength)
					{
						maxValueLength = displayName.Length;
					}
				}

				columnLengthDictionary.Add (col.ColumnName,
					maxValueLength.HasValue ? (float)maxValueLength.Value : null);
			}

			// Set column width
			for (int i = 0; i < columnInfoList.Count; i++)
			{
				// The dictionary covers all table columns, including hidden ones, but widths are
				// set by visible position i, so the lookup goes through the column name.
				var column = columnInfoList.ElementAt (i).Column;
				ArgumentNullException.ThrowIfNull(column, nameof (column));

				if (columnLengthDictionary.TryGetValue (column.ColumnName, out var columnLength))
				{
					// For example, a longest value of 40 characters gives 40 * 1.18 = 47.2.
					float width = columnLength.GetValueOrDefault (minColumnLenght) * excelCharWidth;

					if (minColumnLenght > width)
					{
						width = minColumnLenght;
					}

					// possible maximum column width in NanoXLSX Library
					if (width > 254)
					{
						width = 254;
					}

					worksheet.SetColumnWidth (i, width);
				}
				else
				{
					worksheet.SetColumnWidth (i, minColumnLenght);
				}
			}
		}
	}
}
