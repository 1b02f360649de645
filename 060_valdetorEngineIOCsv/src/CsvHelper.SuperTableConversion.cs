using System.ComponentModel;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using NReco.Csv;


namespace valdetor.Engine.IO.Csv
{
  public partial class CsvHelper
  {
    public SuperLog ConvertLogDataToSuperLog(SuperTable typedLogTable, string caseIdColumnName, string timestampColumnName, string activityColumnName, string resourceColumnName, string startTimeColumnName, string expectedOrderColumnName, bool useDateOnlySorting)
    {
      // We have made an initial check and believe this may be a log, now we need to turn it into a log.
      SuperLog superLog = new SuperLog { UseDateOnlySorting = useDateOnlySorting };

      var caseCount = GetCaseRowCount(typedLogTable, caseIdColumnName);

      var logTableView = new SuperTableView(typedLogTable);

      int progress = 0;

      // First we need to figure out which are the columns that are Event Columns and the columns that are Case columns
      System.Diagnostics.Stopwatch stopwatch1 = System.Diagnostics.Stopwatch.StartNew();
      // Splits the columns into case columns and event columns. caseCount is passed in and may
      // drive that split, so it must be computed first.
      this.GetColumnsForLogByDetectingCaseOrEventColumns(typedLogTable, caseIdColumnName, timestampColumnName, activityColumnName, resourceColumnName, startTimeColumnName, expectedOrderColumnName, caseCount, out var caseColumns, out var eventColumns);
      stopwatch1.Stop();
      System.Console.WriteLine("GetColumnsForLogByDetectingCaseOrEventColumns: " + stopwatch1.ElapsedMilliseconds.ToString() + " ms");

      // Now we need to add these columns to the new log
      foreach (var column in caseColumns)
      {
        System.ArgumentNullException.ThrowIfNull(column.ColumnName, "col.ColumnName");
        superLog.CaseTable.AddColumn((string)column.ColumnName, (TypeEnum)column.DataType, false);
      }
      // The case table is sized by the number of cases and the event table by the total row count,
      // an upper bound since filtered rows add no events.
      superLog.CaseTable.FinishTableSetup(caseCount);

      foreach (var column in eventColumns)
      {
        System.ArgumentNullException.ThrowIfNull(column.ColumnName, "col.ColumnName");
        superLog.EventTable.AddColumn((string)column.ColumnName, (TypeEnum)column.DataType, false);
      }
      superLog.EventTable.FinishTableSetup(typedLogTable.RowCount);

      // Check to make sure the timestamp column is a date time column.
      SuperColumn timestampColumn = superLog.EventTable.GetColumn(timestampColumnName);

      // The timestamp column must end up as an event column of type DateTime, because the sort and
      // the date-only cast depend on it.
      if (timestampColumn == null)
      {
        throw new System.ArgumentException("The column named: " + timestampColumnName + " is not an event column");
      }
      if (timestampColumn.DataType != valdetor.Engine.Model.TypeEnum.DateTime )
      {
        throw new System.ArgumentException("The column named: " + timestampColumnName + " is not a datetime column");
      }

      // Now we need to create the case and event rows necessary for the new log
      int rowIndex = 0;
      foreach (SuperRow row in logTableView.Rows)
      {
        rowIndex++;
        if (row[caseIdColumnName] == null)
        {
          System.Console.WriteLine("Row #" + rowIndex.ToString() + " has an empty case column");
        }
        if (row[activityColumnName] == null)
        {
          System.Console.WriteLine("Row #" + rowIndex.ToString() + " has an empty activity time column");
        }
        if (row[timestampColumnName] == null)
        {
          System.Console.WriteLine("Row #" + rowIndex.ToString() + " has an empty activity time column");
        }
      }

      // Now we are going to sort the input log by the Case and then timestamp
      IOrderedEnumerable<SuperRow> sortedRows;
      if (string.IsNullOrEmpty(expectedOrderColumnName))
      {
        // With no expected-order column, rows that share a case and a timestamp keep no tie-break
        // beyond their original order, since OrderBy is stable.
        sortedRows = logTableView.Rows.OrderBy(p => p[caseIdColumnName])
          .ThenBy(p => p[timestampColumnName]);
      }
      else
      {
        if (useDateOnlySorting)
        {
          // With date-only sorting, events of one case on the same day are ordered by the
          // expected-order column instead of their time of day. Null time and null case rows are
          // removed before sorting because the cast to DateTime would throw on a null time.
          sortedRows = logTableView.Rows.Where(p => p[timestampColumnName] != null && p[caseIdColumnName] != null)
                                                    .OrderBy(p => p[caseIdColumnName])
                                                    .ThenBy(p => ((DateTime)p[timestampColumnName]).Date)
                                                    .ThenBy(p => p[expectedOrderColumnName]);
        }
        else
        {
          sortedRows = logTableView.Rows.Where(p => p[timestampColumnName] != null)
            .OrderBy(p => p[caseIdColumnName])
            .ThenBy(p => p[timestampColumnName])
            .ThenBy(p => p[expectedOrderColumnName]);
        }
      }
      // Remove all rows with a null case, activity or time.
      var sortedFilteredRows = sortedRows.ToArray().Where(p => p[caseIdColumnName] != null && p[activityColumnName] != null && p[timestampColumnName] != null ).ToArray();



      // Now we will walk through the rows in sequence and populate the log
      int currentRow = 0;
      // Progress is divided by the count of sortedRows, not sortedFilteredRows, so rows dropped
      // for a missing case, activity or time still count. Progress can then end below 100, and the
      // final event raised after the loop is what makes 100 always reported.
      int totalRows = sortedRows.Count();
      SuperCaseRow? currentCaseRow = null;
      foreach (SuperRow row in sortedFilteredRows)
      {
        // Either this row is to be added as a new case, or it is an event in the current case.

        string caseId = row[caseIdColumnName]?.ToString();
        // The current case id is read back from the case row, so it is only as good as the value
        // stored for that case's id column.
        string currentCaseId = (currentCaseRow == null) ? "" : (string)(currentCaseRow.GetValue(caseIdColumnName));

        // Rows are sorted by case id first, so all rows of one case arrive together. A new case
        // row is started only when the id differs from the previous row's, and no id is ever
        // looked up again.
        if ((currentCaseRow == null) || (caseId != currentCaseId))
        {
          // This is a new case row
          int caseRowId = superLog.CaseTable.GetNextRowIndex();
          currentCaseRow = new SuperCaseRow(superLog.CaseTable, caseRowId);
          // Transfer all the case columns to the new case
          foreach (var caseColumn in caseColumns)
          {
            if ( caseColumn.ColumnName != null)
            {
              if (caseColumn.ColumnName == caseIdColumnName)
              {
                if (row[caseColumn.ColumnName] != null)
                {
                  caseId = row[caseColumn.ColumnName]?.ToString();

                  if (caseId != null)
                  {
                    currentCaseRow.SetValue(caseColumn.ColumnName, caseId);
                  }
                }
              }
              else
              {
                if (row[caseColumn.ColumnName] != null)
                {
                  currentCaseRow.SetValue(caseColumn.ColumnName, row[caseColumn.ColumnName]);
                }
                else
                {
                  currentCaseRow.SetValue(caseColumn.ColumnName, (string?)null);
                }
              }
            }
          }
          // Add this new case to the Log
          superLog.CaseView.Rows.Add(currentCaseRow);
        }

        // This is a new event row
        SuperEventRow eventRow = new SuperEventRow(superLog.EventTable, superLog.EventTable.GetNextRowIndex());
        // Trasfer all the event columns to the new event

        foreach (var eventColumn in eventColumns)
        {
          if (eventColumn.ColumnName != null)
          {
            // Activity and resource values are stored as strings whatever their source type, and a
            // null leaves the field unset.
            if ((eventColumn.ColumnName == activityColumnName) || (eventColumn.ColumnName == resourceColumnName))
            {
              if (row[eventColumn.ColumnName] != null)
              {
                eventRow.SetValue(eventColumn.ColumnName, row[eventColumn.ColumnName]?.ToString());
              }
            }
            else
            {
              if (row[eventColumn.ColumnName] != null)
              {
                eventRow.SetValue(eventColumn.ColumnName, row[eventColumn.ColumnName]);
              }
              else
              {
                eventRow.SetValue(eventColumn.ColumnName, (string?)null);
              }
            }
          }
          int internalCaseId;
          // The internal case id is read from the raw stored value of the case id column and cast
          // to int, so that raw value must be an int or this cast throws.
          internalCaseId = (int)currentCaseRow.GetRawValue(caseIdColumnName);
          eventRow.SetInternalCaseId(internalCaseId);
        }
        // Add this new event to the current case
        eventRow.Case = currentCaseRow;
        currentCaseRow.AddEvent(eventRow);

        currentRow++;
        // Rounded percentage of rows converted, for example 37 of 200 rows gives (int)(0.5 + 18.5)
        // = 19. An event is raised only when this rises by at least one point, so a large log
        // raises at most about 100 events.
        int newProgress = (int)(0.5 + (100.0 * ((double)currentRow / (double)totalRows)));
        if (newProgress >= progress + 1)
        {
          progress = newProgress;
          ConvertToLogProgressChanged?.Invoke(new ProgressChangedEventArgs(newProgress, null));
        }
      }
      ConvertToLogProgressChanged?.Invoke(new ProgressChangedEventArgs(100, null));
      // The special names must be set before the checks below, which read them back from the case
      // and event tables.
      superLog.SetSpecialColumnNames(caseIdColumnName, timestampColumnName, activityColumnName, resourceColumnName, startTimeColumnName, expectedOrderColumnName);

      // Now we need to do some final checks on the Column Data Types in the log
    System.ArgumentNullException.ThrowIfNull(superLog.CaseTable.CaseIdColumnName, "superLog.CaseTable.CaseIdColumnName");
      // The final type checks run after every row is converted, so a wrong column type throws only
      // once the whole conversion has finished.
      if (superLog.CaseTable.GetColumn(superLog.CaseTable.CaseIdColumnName).DataType != TypeEnum.String)
      {
        throw new System.SystemException("The " + superLog.CaseTable.CaseIdColumnName + " column should be type String");
      }

      System.ArgumentNullException.ThrowIfNull(superLog.EventTable.TimeColumnName, "superLog.EventTable.TimeColumnName");
      if (superLog.EventTable.GetColumn(superLog.EventTable.TimeColumnName).DataType != TypeEnum.DateTime)
      {
        throw new System.SystemException("The " + superLog.EventTable.TimeColumnName + " column should be type DateTime");
      }

      System.ArgumentNullException.ThrowIfNull(superLog.EventTable.ActivityColumnName, "superLog.EventTable.ActivityColumnName");
      if (superLog.EventTable.GetColumn(superLog.EventTable.ActivityColumnName).DataType != TypeEnum.String)
      {
        throw new System.SystemException("The " + superLog.EventTable.ActivityColumnName + " column should be type String");
      }
      else
      {
        if (!string.IsNullOrEmpty(superLog.EventTable.ResourceColumnName))
        {
          if (superLog.EventTable.GetColumn(superLog.EventTable.ResourceColumnName).DataType != TypeEnum.String)
          {
            throw new System.SystemException("The " + superLog.EventTable.ResourceColumnName + " column should be type String");
          }
        }
      }

      if (!string.IsNullOrEmpty(superLog.EventTable.StartTimeColumnName))
      {
        if (superLog.EventTable.GetColumn(superLog.EventTable.StartTimeColumnName).DataType != TypeEnum.DateTime)
        {
          throw new System.SystemException("The " + superLog.EventTable.StartTimeColumnName + " column should be type DateTime");
        }
      }

      // Now rename the four special event columns to their new names
      superLog.RenameSpecialColumns();

      // Finalize the log
      superLog.FinishTables(false);
      return superLog;
    }
  }
}
