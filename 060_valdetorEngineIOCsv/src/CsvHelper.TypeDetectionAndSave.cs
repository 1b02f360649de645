/*
 * Writes CSV files and turns CSV text into typed column values. SaveEvents flattens a case view
 * into one row per event, with the case columns first, and Save writes a DataTable and reports
 * progress and completion through events. DetectColumnTypes infers a ColumnInfo for each column in
 * parallel, then converts the string table to a typed log table. ConvertFromString and
 * VerifyColumnTypes apply a chosen column type to text and keep each ColumnInfo's NullCount and
 * ErrorCount.
 */
namespace valdetor.Engine.IO.Csv
{
  using System;
  using System.Data;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using valdetor.Engine.Model;
  using valdetor.Engine.Model.Super;
  using NReco.Csv;

  public partial class CsvHelper
  {
    /// <summary>
    /// A maxRowsCount of zero or less writes every event. Each event's case fields come first, so
    /// the row layout matches the header: case column names, then event column names.
    /// </summary>
    public static void SaveEvents(SuperCaseView caseView, System.Collections.ObjectModel.ReadOnlyCollection<Model.Super.SuperColumn> eventColumnList, string filename, int maxRowsCount = 0)
    {
      using (StreamWriter fileStream = File.CreateText(filename))
      {
        CsvWriter csvWriter = new CsvWriter(fileStream);

        foreach (var column in caseView.CaseTable.ColumnList)
        {
          csvWriter.WriteField(column.ColumnName);
        }

        foreach (var column in eventColumnList)
        {
          csvWriter.WriteField(column.ColumnName);
        }

        csvWriter.NextRecord();

        int counter = 0;
        // Events are written in Time order, not in storage order, and the row limit applies after
        // sorting, so a limit of 10 keeps the 10 earliest events.
        foreach (var currentEvent in caseView.GetAllEvents().OrderBy(p => p.Time))
        {
          foreach (var column in caseView.CaseTable.ColumnList)
          {
            // An event with no Case passes null for every case column, which leaves those fields
            // to ToCsvFileString's null handling.
            csvWriter.WriteField(ToCsvFileString(currentEvent.Case?.GetValue(column.ColumnName)));
          }

          foreach (var column in eventColumnList)
          {
            csvWriter.WriteField(ToCsvFileString(currentEvent.GetValue(column.ColumnName)));
          }

          csvWriter.NextRecord();
          counter++;
          if ((maxRowsCount > 0) && (counter >= maxRowsCount))
          {
            // Returning inside the using block still disposes the writer, so the rows written so
            // far are flushed and the file is closed.
            return;
          }
        }
        return;
      }
    }

    /// <summary>
    /// Checks "yes" and "no" case-insensitively first, then anything bool.TryParse accepts, such as
    /// "True". Any other text gives null, which callers must tell apart from a real value.
    /// </summary>
    private static bool? ConvertFromTextToBoolean(string textValue)
    {
      if (textValue == null)
        return null;
      if (0 == string.Compare(textValue, "yes", ignoreCase: true))
        return true;
      if (0 == string.Compare(textValue, "no", ignoreCase: true))
        return false;

      if (bool.TryParse(textValue, out bool result))
        return result;
      return null;
    }

    /// <summary>
    /// Text that is null or only whitespace counts as a null. Text that the desired type can't
    /// parse counts as an error. A null columnInfo returns null and counts nothing. Types without a
    /// case here return the trimmed text unchanged.
    /// </summary>
    public static object ConvertFromString(string textValue, ColumnInfo columnInfo, System.Globalization.CultureInfo cultureInfo)
    {

      if (columnInfo == null)
        return null;

      if (textValue == null)
      {
        columnInfo.NullCount++;
        return null;
      }

      textValue = textValue.Trim();

      if (string.IsNullOrEmpty(textValue))
      {
        columnInfo.NullCount++;
        return null;
      }

      switch (columnInfo.DesiredColumnType)
      {
        case TypeEnum.Boolean:
          // A failed boolean parse returns null without touching either counter, so callers that
          // count errors must detect it themselves.
          return ConvertFromTextToBoolean(textValue);
        case TypeEnum.DateTime:
          var dateResult = DateTimeDetector.ConvertToDateTime(textValue, columnInfo.ColumnFormat, cultureInfo);
          if (dateResult != null)
            return dateResult;
          columnInfo.ErrorCount++;
          return null;
        case TypeEnum.Single:
          var floatResult = DataTypeDetectorV2.ConvertToFloat(textValue, cultureInfo);
          if (floatResult != null)
            return floatResult;
          columnInfo.ErrorCount++;
          return null;
        case TypeEnum.Double:
          var doubleResult = DataTypeDetectorV2.ConvertToDouble(textValue, cultureInfo);
          if (doubleResult != null)
            return doubleResult;
          columnInfo.ErrorCount++;
          return null;
        case TypeEnum.Int32:
          var intResult = DataTypeDetectorV2.ConvertToInteger(textValue, cultureInfo);
          if (intResult != null)
            return intResult;
          columnInfo.ErrorCount++;
          return null;
        case TypeEnum.Int64:
          var longResult = DataTypeDetectorV2.ConvertToLong(textValue, cultureInfo);
          if (longResult != null)
            return longResult;
          columnInfo.ErrorCount++;
          return null;
        default:
          return textValue;
      }
    }
    /// <summary>
    /// Appends _2, _3 and so on until the name is free. For example, "Name" with "Name" and
    /// "Name_2" taken becomes "Name_3". A null name gets a new GUID string instead.
    /// </summary>
    private static string GetUniqueColumnName(string columnName, System.Data.DataColumnCollection columns)
    {
      if (columnName == null)
        return Guid.NewGuid().ToString();

      string newColumnName = columnName.Trim();
      int i = 2;
      while (columns.Contains(newColumnName))
      {
        newColumnName = $"{columnName}_{i}";
        i++;
      }

      return newColumnName;
    }

    /// <summary>
    /// Same suffix scheme as the DataColumnCollection overload, but the name is not trimmed and the
    /// array is searched with plain equality. A null name or a null array gives a GUID string.
    /// </summary>
    private static string GetUniqueColumnName(string columnName, string[] existingColumnNames)
    {
      if (columnName == null)
        return Guid.NewGuid().ToString();

      if (existingColumnNames == null)
        return Guid.NewGuid().ToString();


      string newColumnName = columnName;
      int i = 2;
      while (existingColumnNames.Contains(newColumnName))
      {
        newColumnName = $"{columnName}_{i}";
        i++;
      }

      return newColumnName;
    }

    public DetectColumnsResult DetectColumnTypes(DataTable csvTable, System.Globalization.CultureInfo cultureInfo, int maxIndexes = 0, CancellationToken cancellationToken = default(CancellationToken))
    {
      return this.DetectColumnTypes(csvTable, cultureInfo, maxIndexes, cancellationToken, (CsvHelperPerformanceLogger)null);
    }

    private DetectColumnsResult DetectColumnTypes(DataTable csvTable, System.Globalization.CultureInfo cultureInfo, int maxIndexes, CancellationToken cancellationToken, CsvHelperPerformanceLogger perfLogger)
    {
      var result = new DetectColumnsResult();

      int[] indexes;
      // A maxIndexes of zero samples every row. Otherwise only a random subset of rows is used to
      // infer types, which is faster on large tables.
      if (maxIndexes == 0)
      {
        indexes = DataTypeDetectorV2.GenerateAllIndexes(csvTable.Rows.Count);
      }
      else
      {
        indexes = DataTypeDetectorV2.GenerateRandomIndexes(csvTable.Rows.Count, maxIndexes);
      }

      perfLogger?.StartPhase("DetectColumnTypes");
      int columnCount = csvTable.Columns.Count;
      var columnTypes = new ColumnInfo[columnCount];
      int completedColumns = 0;
      var parallelOptions = new ParallelOptions
      {
        CancellationToken = cancellationToken,
        MaxDegreeOfParallelism = Environment.ProcessorCount
      };
      // Each iteration writes only its own slot columnTypes[i], so the array needs no lock. The
      // shared counter uses Interlocked. Cancelling the token stops the loop by throwing
      // OperationCanceledException out of this method.
      Parallel.For(0, columnCount, parallelOptions, i =>
      {
        var column = csvTable.Columns[i];
        var columnInfo = DataTypeDetectorV2.DetectColumnType(csvTable, column, indexes, cultureInfo);

        // Compute NullCount
        columnInfo.NullCount = 0;
        // NullCount is recounted over every row, not just the sampled indexes, so it reflects the
        // whole table even when inference used a sample.
        foreach (DataRow row in csvTable.Rows)
        {
          if (IsNullValue(i, row))
            columnInfo.NullCount++;
        }

        columnTypes[i] = columnInfo;
        int completed = Interlocked.Increment(ref completedColumns);
        // Rounds to the nearest percent. With 3 columns, the completions give 33, 67 and 100.
        // Handlers run on worker threads and may see the values out of order.
        int percent = (int)(0.5 + 100.0 * completed / columnCount);
        DetectProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(percent, null));
      });
      perfLogger?.EndPhase($"{csvTable.Columns.Count} columns, parallel");
      // A final 100 is always raised, even for a table with no columns where the loop never
      // reports.
      DetectProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(100, null));

      result.ColumnInfoList.Data = columnTypes;
      result.CsvDataTable = csvTable;

      // Convert to a typed log table
      perfLogger?.StartPhase("ConvertToTypedTable");
      var convertResult = ConvertStringTableToTypedLogTable(result.CsvDataTable, result.ColumnInfoList, cultureInfo);
      perfLogger?.EndPhase();
      // A null TypedLogTable is turned into an error result. The inferred column infos and the raw
      // table are still returned with it.
      if (convertResult.TypedLogTable == null)
      {
        result.HasError = true;
        result.ErrorMessage = "Couldn't convert to typed data";
        return result;
      }
      result.TypedLogTable = convertResult.TypedLogTable;
      return result;
    }

    /// <summary>
    /// Only infers types. It does not count nulls, convert the table or accept a cancellation
    /// token, and it logs the index-generation time to the console.
    /// </summary>
    public ColumnInfoList DetectColumnTypesWithoutVerification(DataTable csvTable, System.Globalization.CultureInfo cultureInfo, int maxIndexes = 0)
    {
      var timer = System.Diagnostics.Stopwatch.StartNew();
      int[] indexes;
      if (maxIndexes == 0)
      {
        indexes = DataTypeDetectorV2.GenerateAllIndexes(csvTable.Rows.Count);
      }
      else
      {
        indexes = DataTypeDetectorV2.GenerateRandomIndexes(csvTable.Rows.Count, maxIndexes);
      }

      Console.WriteLine($"DataTypeDetectorV2.GenerateRandomIndexes - maxIndexes: {maxIndexes} - {timer.ElapsedMilliseconds} ms");

      int columnCount = csvTable.Columns.Count;
      var columnTypes = new ColumnInfo[columnCount];
      int completedColumns = 0;
      Parallel.For(0, columnCount, i =>
      {
        var column = csvTable.Columns[i];
        var columnInfo = DataTypeDetectorV2.DetectColumnType(csvTable, column, indexes, cultureInfo);
        columnTypes[i] = columnInfo;
        int completed = Interlocked.Increment(ref completedColumns);
        int percent = (int)(0.5 + 100.0 * completed / columnCount);
        DetectProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(percent, null));
      });
      DetectProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(100, null));

      return new ColumnInfoList { Data = columnTypes };
    }
    /// <summary>
    /// Cells are expected to be DBNull or strings, because any other value fails the string cast.
    /// </summary>
    private static bool IsNullValue(int i, DataRow row)

    {
      if (row[i] == DBNull.Value)
        return true;
      return string.IsNullOrEmpty((string)row[i]);
    }

    /// <summary>
    /// columnInfos must have at least one entry per column. Counters are reset and then rebuilt
    /// across every row, so repeated calls don't add up.
    /// </summary>
    public static void VerifyColumnTypes(DataTable testData, ColumnInfo[] columnInfos, System.Globalization.CultureInfo cultureInfo)
    {
      // clear the counters
      for (int i = 0; i < testData.Columns.Count; i++)
      {
        columnInfos[i].NullCount = 0;
        columnInfos[i].ErrorCount = 0;
      }

      foreach (DataRow row in testData.Rows)
      {
        for (int i = 0; i < testData.Columns.Count; i++)
        {
          var textValue = row[i] as string;
          if (!string.IsNullOrEmpty(textValue))
          {
            // ConvertFromString counts its own errors and nulls; a failure it did not count is
            // counted here, so each bad value adds to ErrorCount once.
            var errorsBefore = columnInfos[i].ErrorCount;
            var nullsBefore = columnInfos[i].NullCount;
            var result = ConvertFromString(textValue, columnInfos[i], cultureInfo);
            if (result == null && columnInfos[i].ErrorCount == errorsBefore && columnInfos[i].NullCount == nullsBefore)
            {
              columnInfos[i].ErrorCount++;
            }
          }
          else
          {
            columnInfos[i].NullCount++;
          }
        }
      }
    }

    private static CultureInfo GetDefaultCulture()
    {
      // Builds the culture from the DefaultCulture name each time it is called.
      return new CultureInfo(DefaultCulture);
    }

    /// <summary>
    /// Any exception while writing is caught and reported through SaveCompleted instead of being
    /// thrown. On success, RecordCount is the number of rows actually written.
    /// </summary>
    public void Save(DataTable dataTable, string outFilename, int maxRows = 0, bool saveHiddenColumns = false)
    {
      int lastPercentComplete = -1;

      using (var fileStream = File.CreateText(outFilename))
      {
        try
        {
          var csvWriter = new CsvWriter(fileStream);

          // write the header first
          foreach (DataColumn dataColumn in dataTable.Columns)
          {
            if (UseColumn(saveHiddenColumns, dataColumn))
              csvWriter.WriteField(dataColumn.ColumnName);
          }

          csvWriter.NextRecord();

          var percentComplete = -1;
          var rowToProcess = dataTable.Rows.Count;
          if (maxRows > 0)
          { // if we have a max row, this is how many rows we might process.
            rowToProcess = Math.Min(dataTable.Rows.Count, maxRows);
          }
          for (int rowIndex = 0; rowIndex < rowToProcess; rowIndex++)
          {
            // Progress is measured before each row and raised only when the rounded percent
            // changes. With 3 rows the events are 0, 33 and 67.
            percentComplete = (int)(0.5 + 100.0 * ((double)rowIndex / (double)rowToProcess));
            if (percentComplete != lastPercentComplete)
            {
              lastPercentComplete = percentComplete;
              SaveProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(percentComplete, null));
            }
            var dataRow = dataTable.Rows[rowIndex];
            for (int colIndex = 0; colIndex < dataTable.Columns.Count; colIndex++)
            {
              // The same hidden-column filter as the header keeps each row's fields lined up with
              // the header names.
              if (UseColumn(saveHiddenColumns, dataTable.Columns[colIndex]))
                csvWriter.WriteField(ToCsvFileString(dataRow[colIndex]));
            }
            csvWriter.NextRecord();
          }
          var eventArgs = new SaveCompletedEventArgs(null, false, null) { RecordCount = rowToProcess };
          SaveCompleted?.Invoke(this, eventArgs);
          return;
        }
        catch (Exception error)
        {
          var eventArgs = new SaveCompletedEventArgs(error, false, null);
          SaveCompleted?.Invoke(this, eventArgs);
          return;
        }
      }
    }

    /// <summary>
    /// Hiding depends only on whether a "Hidden" key is present, so a column whose Hidden property
    /// is false is still treated as hidden.
    /// </summary>
    private static bool UseColumn(bool saveHiddenColumns, DataColumn col)
    {
      // Only write columns that are not flagged as hidden if the saveHiddenColumns is false.
      return (!col.ExtendedProperties.ContainsKey("Hidden")) | saveHiddenColumns;
    }

  }
}
