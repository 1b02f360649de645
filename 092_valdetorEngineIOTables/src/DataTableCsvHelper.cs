/*
 * Writes a DataTable to a comma-separated file. WriteToCsvFile opens the file and turns any
 * failure into a DataTableIOResult. WriteToCsvStream writes one header record, then one record per
 * row, with columns in the table's order.
 */
using NReco.Csv;
using System;
using System.Data;
using System.IO;
using System.Security;

namespace valdetor.Engine.IO.Tables
{
	public class DataTableCsvHelper
	{
		public string DateTimeFormat { get; set; }

		public bool TryToUseCaptionAsHeaders { get; set; }

		public DataTableCsvHelper(bool tryToUseCaptionAsHeaders = true,
									string dateTimeFormat = null)
		{
			DateTimeFormat = dateTimeFormat;
			TryToUseCaptionAsHeaders = tryToUseCaptionAsHeaders;
		}

		/// <summary>
		/// The result starts as successful and only SetException clears that; the input table is
		/// returned either way. File.Create truncates an existing file.
		/// </summary>
		public DataTableIOResult WriteToCsvFile(DataTable table, string filename)
		{
			var result = new DataTableIOResult { Table = table, Success = true };

			try
			{
				using (var fs = File.Create(filename))
				{
					WriteToCsvStream(table, fs);
				}
			}
			catch (ArgumentException ex)
			{
				result.SetException("Invalid argument: " + ex.Message, ex);
			}
			catch (DirectoryNotFoundException ex)
			{
				// DirectoryNotFoundException derives from IOException, so this clause must come
				// before that one.
				result.SetException("Directory not found: " + filename, ex);
			}
			catch (IOException ex)
			{
				result.SetException("I/O error: " + ex.Message, ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				result.SetException("Unauthorized Access: " + ex.Message, ex);
			}
			catch (SecurityException ex)
			{
				result.SetException("Security error: " + ex.Message, ex);
			}
			catch (Exception ex)
			{
				result.SetException("Unexpected error: " + ex.Message, ex);
			}

			return result;

		}

		internal void WriteToCsvStream(DataTable table, FileStream fs)
		{
			// Disposing the StreamWriter also closes fs, so the caller's using block disposes a
			// stream that is already closed.
			using (var stream = new StreamWriter(fs))
			{
				var csvWriter = new CsvWriter(stream, ",");

				var columns = table.Columns;

				foreach (DataColumn column in columns)
				{
					var columnName = column.ColumnName;

					// DataColumn.Caption falls back to ColumnName when unset, so in practice only
					// columns with an explicit caption get a different header.
					if (TryToUseCaptionAsHeaders 
						&& !string.IsNullOrEmpty(column.Caption))
					{
						columnName = column.Caption;
					}

					csvWriter.WriteField(columnName);
				}

				csvWriter.NextRecord();

				foreach (DataRow row in table.Rows)
				{
					foreach (DataColumn column in columns)
					{
						// Interpolation formats values with the current culture, and a DBNull cell
						// becomes an empty field.
						csvWriter.WriteField($"{row[column.ColumnName]}");
					}

					csvWriter.NextRecord();
				}
			}
		}
	}
}
