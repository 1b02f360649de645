/*
 * Splits the columns of a raw DataTable or SuperTable into case-level and event-level columns,
 * checks the types and required fields of an imported log, and writes case views to CSV bytes or
 * files. Columns are classified in table order. The named case id, time, start-time, activity,
 * resource and expected-order columns get fixed roles, and every other column is tested by
 * IsCaseColumn against a caller-supplied case count. ForceColumnsToBeEventColumns can then move
 * chosen columns from the case list to the event list. VerifyColumnTypes and FindInvalidRows add
 * their findings to a shared ConvertToSuperLogResult as errors and warnings instead of throwing.
 * The writers hand off to stream writers: the byte-array variants buffer in memory, and the async
 * variant runs the synchronous writer on the thread pool.
 */
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using NReco.Csv;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using valdetor.Engine.IO;

namespace valdetor.Engine.IO.Csv
{
	public partial class CsvHelper
	{
        /// <summary>
        /// Case id and activity must be String and time must be DateTime; resource and start time
        /// are checked only when their names are non-empty. Each mismatch adds an error message and
        /// checking continues, so one call can report several errors. Only a null required column
        /// name throws.
        /// </summary>
        private static void VerifyColumnTypes(ConvertToSuperLogResult convertToSuperLogResult, valdetor.Engine.Model.Super.SuperLog superLog)
        {
            // Throws ArgumentNullException for a null name before GetColumn is called with it; an
            // empty name is not caught by this check.
            ArgumentNullException.ThrowIfNull(superLog.CaseTable.CaseIdColumnName, "superLog.CaseTable.CaseIdColumnName");
            if (superLog.CaseTable.GetColumn(superLog.CaseTable.CaseIdColumnName).DataType != TypeEnum.String)
            {
                convertToSuperLogResult.AddErrorMessage("The " + superLog.CaseTable.CaseIdColumnName + " column should be type String");
            }

            ArgumentNullException.ThrowIfNull(superLog.EventTable.TimeColumnName, "superLog.EventTable.TimeColumnName");
            if (superLog.EventTable.GetColumn(superLog.EventTable.TimeColumnName).DataType != TypeEnum.DateTime)
            {
                convertToSuperLogResult.AddErrorMessage("The " + superLog.EventTable.TimeColumnName + " column should be type DateTime");
            }

            ArgumentNullException.ThrowIfNull(superLog.EventTable.ActivityColumnName, "superLog.EventTable.ActivityColumnName");
            if (superLog.EventTable.GetColumn(superLog.EventTable.ActivityColumnName).DataType != TypeEnum.String)
            {
                convertToSuperLogResult.AddErrorMessage("The " + superLog.EventTable.ActivityColumnName + " column should be type String");
            }

            // Resource and start time are optional roles, so a null or empty name skips the check
            // instead of throwing.
            if (!string.IsNullOrEmpty(superLog.EventTable.ResourceColumnName) && superLog.EventTable.GetColumn(superLog.EventTable.ResourceColumnName).DataType != TypeEnum.String)
            {
                convertToSuperLogResult.AddErrorMessage("The " + superLog.EventTable.ResourceColumnName + " column should be type String");
            }

            if (!string.IsNullOrEmpty(superLog.EventTable.StartTimeColumnName) && superLog.EventTable.GetColumn(superLog.EventTable.StartTimeColumnName).DataType != TypeEnum.DateTime)
            {
                convertToSuperLogResult.AddErrorMessage("The " + superLog.EventTable.StartTimeColumnName + " column should be type DateTime");
            }
        }

        /// <summary>
        /// Changes both lists in place, moving each named column to the end of eventColumns. Blank
        /// names and names not found in caseColumns are skipped. Each occurrence of a name in
        /// forceEventColumnNames moves at most one matching case column.
        /// </summary>
        private void ForceColumnsToBeEventColumns(List<SuperColumn> caseColumns, List<SuperColumn> eventColumns, string[] forceEventColumnNames)
        {
            foreach (string columnName in forceEventColumnNames)
            {
                if (!string.IsNullOrWhiteSpace(columnName))
                {
                    // Names are compared exactly, so the match is case-sensitive.
                    SuperColumn column = caseColumns.Where(p => p.ColumnName == columnName).FirstOrDefault();
                    if (column != null)
                    {
                        caseColumns.Remove(column);
                        eventColumns.Add(column);
                    }
                }
            }
        }

        /// <summary>
        /// Separates rows whose case id, activity and timestamp are all non-null from rows missing
        /// any of them. Each missing field adds its own console line and warning, so a row missing
        /// all three produces three warnings. The valid rows are returned in view order, and the
        /// invalid ones are stored on the result.
        /// </summary>
        private static List<SuperRow> FindInvalidRows(string caseIdColumnName, string timestampColumnName, string activityColumnName, ConvertToSuperLogResult convertToSuperLogResult, SuperTableView typedLogCaseView)
        {
            List<SuperRow> resultRows = new List<SuperRow>();
            List<SuperRow> invalidRows = new List<SuperRow>();

            int rowCount = 0;
            foreach (SuperRow row in typedLogCaseView.Rows)
            {
                // Set when any required field is null; a set flag sends the row to invalidRows.
                bool isValidLog = false;
                // Incremented before the checks, so the first row is reported as Row #1.
                rowCount++;

                if (row[caseIdColumnName] == null)
                {
                    string errorMessage = $"Row #{rowCount} has an empty case column";
                    Console.WriteLine(errorMessage);
                    isValidLog = true;
                    convertToSuperLogResult.AddWarningMessage(errorMessage);
                }

                if (row[activityColumnName] == null)
                {
                    string errorMessage = $"Row #{rowCount} has an empty activity name column";
                    Console.WriteLine(errorMessage);
                    isValidLog = true;
                    convertToSuperLogResult.AddWarningMessage(errorMessage);
                }

                if (row[timestampColumnName] == null)
                {
                    string errorMessage = $"Row #{rowCount} has an empty activity time column";
                    Console.WriteLine(errorMessage);
                    isValidLog = true;
                    convertToSuperLogResult.AddWarningMessage(errorMessage);
                }

                if (isValidLog)
                    invalidRows.Add(row);
                else
                    resultRows.Add(row);
            }

            // Replaces any earlier array on the result; it is empty when every row passed.
            convertToSuperLogResult.InvalidRows = invalidRows.ToArray();

            return resultRows;
        }

        /// <summary>
        /// Columns are visited in table order, so both lists keep that order, and the first
        /// matching check wins. The case id becomes a String case column, time and start time
        /// become DateTime event columns, and activity and resource become String event columns.
        /// The expected-order column becomes an event column typed from its DataColumn. Any other
        /// column is a case column when IsCaseColumn finds one value per case, otherwise an event
        /// column.
        /// </summary>
        public void GetColumnsForLogByDetectingCaseOrEventColumns(DataTable csvData, string caseIdColumnName, string timestampColumnName, string activityColumnName, string resourceColumnName, 
            string startTimeColumnName, string expectedOrderColumnName, int caseRowCount, out List<SuperColumn> caseColumns, out List<SuperColumn> eventColumns)
        {

            // New lists on every call; a table with no columns yields two empty lists.
            caseColumns = new List<SuperColumn>();
            eventColumns = new List<SuperColumn>();

            int index = 0;
            foreach (DataColumn p in csvData.Columns)
            {
                if (p.ColumnName == caseIdColumnName)
                {
                    caseColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = TypeEnum.String,
                        Hidden = false,
                        Source = SourceEnum.Case
                    });
                }
                else if (p.ColumnName == timestampColumnName || p.ColumnName == startTimeColumnName)
                {
                    eventColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = TypeEnum.DateTime,
                        Hidden = false,
                        Source = SourceEnum.Event
                    });
                }
                else if (p.ColumnName == activityColumnName || p.ColumnName == resourceColumnName)
                {
                    eventColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = TypeEnum.String,
                        Hidden = false,
                        Source = SourceEnum.Event
                    });
                }
                else if (p.ColumnName == expectedOrderColumnName)
                {
                    eventColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = TypeHelper.GetTypeEnum(p.DataType),
                        Hidden = false,
                        Source = SourceEnum.Event
                    });
                }
                else if (IsCaseColumn(csvData, p.ColumnName, caseIdColumnName, caseRowCount))
                {
                    if (p.ColumnName == caseIdColumnName)
                    {
                        caseColumns.Add(new SuperColumn()
                        {
                            ColumnName = p.ColumnName,
                            DataType = TypeEnum.String,
                            Hidden = false,
                            Source = SourceEnum.Case
                        });
                    }
                    else
                    {
                        // Detected case columns map the DataColumn's .NET type to a TypeEnum
                        // through TypeHelper.GetTypeEnum.
                        caseColumns.Add(new SuperColumn()
                        {
                            ColumnName = p.ColumnName,
                            DataType = TypeHelper.GetTypeEnum(p.DataType),
                            Hidden = false,
                            Source = SourceEnum.Case
                        });
                    }
                }
                else
                {
                    eventColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = TypeHelper.GetTypeEnum(p.DataType),
                        Hidden = false,
                        Source = SourceEnum.Event
                    });
                }

                index++;
            }
        }

        /// <summary>
        /// Same classification as the DataTable overload, but expected-order columns, detected case
        /// columns and remaining event columns keep the SuperColumn's existing DataType. One
        /// SuperTableView is built once and reused for every IsCaseColumn scan. The new SuperColumn
        /// objects set Hidden to false and take their Source from the list they join.
        /// </summary>
        public void GetColumnsForLogByDetectingCaseOrEventColumns(SuperTable table, string caseIdColumnName, string timestampColumnName, string activityColumnName, string resourceColumnName,
            string startTimeColumnName, string expectedOrderColumnName, int caseRowCount, out List<SuperColumn> caseColumns, out List<SuperColumn> eventColumns)
        {

            caseColumns = new List<SuperColumn>();
            eventColumns = new List<SuperColumn>();
            SuperTableView view = new SuperTableView(table);

            int index = 0;
            foreach (SuperColumn p in table.ColumnList)
            {
                // Without this, a null column name would equal any null role name, such as an
                // unset resource column, and be given that role.
                if (p.ColumnName == null)
                {
                    throw new ApplicationException("Column Name is null");
                }
                if (p.ColumnName == caseIdColumnName)
                {
                    caseColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = TypeEnum.String,
                        Hidden = false,
                        Source = SourceEnum.Case
                    });
                }
                else if (p.ColumnName == timestampColumnName || p.ColumnName == startTimeColumnName)
                {
                    eventColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = TypeEnum.DateTime,
                        Hidden = false,
                        Source = SourceEnum.Event
                    });
                }
                else if (p.ColumnName == activityColumnName || p.ColumnName == resourceColumnName)
                {
                    eventColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = TypeEnum.String,
                        Hidden = false,
                        Source = SourceEnum.Event
                    });
                }
                else if (p.ColumnName == expectedOrderColumnName)
                {
                    eventColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = p.DataType,
                        Hidden = false,
                        Source = SourceEnum.Event
                    });
                }
                else if (IsCaseColumn(view, p.ColumnName, caseIdColumnName, caseRowCount))
                {
                    caseColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = p.DataType,
                        Hidden = false,
                        Source = SourceEnum.Case
                    });
                }
                else
                {
                    eventColumns.Add(new SuperColumn()
                    {
                        ColumnName = p.ColumnName,
                        DataType = p.DataType,
                        Hidden = false,
                        Source = SourceEnum.Event
                    });
                }

                index++;
            }
        }



        /// <summary>
        /// Counts distinct values in the column; with the case id column this is the number of
        /// cases. Rows holding DBNull form one more group, so ids A, A, B and DBNull give 3.
        /// </summary>
        private static int GetCaseRowCount(DataTable csvData, string columnName)
        {
            return csvData
                .AsEnumerable()
                .GroupBy(p => p[columnName])
                .Count();
        }

        /// <summary>
        /// Counts distinct values through a view of the table, but unlike the DataTable overload it
        /// drops null values first, so ids A, A, B and null give 2.
        /// </summary>
        private static int GetCaseRowCount(SuperTable table, string columnName)
        {
            return new SuperTableView(table)
                .Rows
                .Where(p => p[columnName] != null)
                .GroupBy(p => p[columnName])
                .Count();
        }


        /// <summary>
        /// A column is case-level when it has one value per case, tested by checking that the
        /// number of distinct "caseId-value" strings equals caseRowCount. With caseRowCount 2, rows
        /// (A,1),(A,1),(B,2) give keys A-1 and B-2, a count of 2, so it is a case column. Rows
        /// (A,1),(A,3),(B,2) give 3 keys, so it is an event column. Every row is scanned for each
        /// column tested.
        /// </summary>
        private bool IsCaseColumn(DataTable csvData, string columnName, string caseIdColumnName, int caseRowCount)
        {
            if (columnName == caseIdColumnName)
                return true; // this column is a case ID column so it is a case column

            // When AllAttributesAreEventColumns is on, every column other than the case id goes to
            // the event list and the scan is skipped.
            if (this.AllAttributesAreEventColumns)
                return false;

            // DBNull cells format as an empty string inside the key.
            return csvData.AsEnumerable()
                .Select<DataRow, string>(row => (string)$"{row[caseIdColumnName]}-{row[columnName]}")
                .GroupBy(grp => grp).Select(grp => grp).Count() == caseRowCount;
        }

        /// <summary>
        /// Same one-value-per-case test over a SuperTableView. A null cell formats as an empty
        /// string in the key, so a null value and an empty-string value count as the same value.
        /// </summary>
        private bool IsCaseColumn(SuperTableView tableView, string columnName, string caseIdColumnName, int caseRowCount)
        {
            if (columnName == caseIdColumnName)
                return true; // this column is a case ID column so it is a case column

            if (this.AllAttributesAreEventColumns)
                return false;

            return (
                tableView.Rows.Select<SuperRow, string>(row => string.Format("{0}-{1}", row[caseIdColumnName], row[columnName]))
                .GroupBy(grp => grp).Select(grp => grp).Count() == caseRowCount);
        }

        /// <summary>
        /// Reads the whole file at once and deserialises it with Newtonsoft.Json. File and JSON
        /// errors propagate to the caller, and by default JSON properties with no matching member
        /// are ignored.
        /// </summary>
        public static ImportSettings LoadCsvJsonInfoFile(string filename)
        {
            string fileContent = File.ReadAllText(filename);
            ImportSettings settings = JsonConvert.DeserializeObject<ImportSettings>(fileContent);
            return settings;
        }

        /// <summary>
        /// The async signature takes the token second, so the lambda reorders the arguments for the
        /// synchronous method, where the token follows the two flags. The token also goes to
        /// Task.Run, which skips the work if cancellation is already requested before it starts.
        /// </summary>
        public async Task<byte[]> WriteToCsvMemoryArrayAsync(SuperCaseView caseView, CancellationToken cancellationToken, bool saveDerivedAttributes = true, bool saveCalculatedAttributes = false, 
            CultureInfo dateTimeCulture = null, CultureInfo numberCulture = null)
        {
            return await Task.Run(() => {
                return this.WriteToCsvMemoryArray(caseView, saveDerivedAttributes, saveCalculatedAttributes, cancellationToken, dateTimeCulture, numberCulture); }, cancellationToken);
            
        }

        /// <summary>
        /// Null cultures are passed on unchanged to WriteToCsvStream.
        /// </summary>
        public byte[] WriteToCsvMemoryArray(SuperCaseView caseView, 
            bool saveDerivedAttributes = true, 
            bool saveCalculatedAttributes = false, 
            CancellationToken cancellationToken = default, 
            CultureInfo dateTimeCulture = null,
            CultureInfo numberCulture = null)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                WriteToCsvStream(caseView, stream, saveDerivedAttributes, saveCalculatedAttributes, cancellationToken, dateTimeCulture, numberCulture);
                
                // Copies the whole buffer into a new array; MemoryStream.ToArray still works if
                // the writer closed the stream.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// File.Create creates the file or truncates an existing one. The using block closes it
        /// even when writing throws, which can leave a partly written file.
        /// </summary>
        public void WriteToCsvFile(SuperCaseView caseView, string filename, bool saveDerivedAttributes = true, bool saveCalculatedAttributes = false, 
            CancellationToken cancellationToken = default, CultureInfo dateTimeCulture = null, CultureInfo numberCulture = null)
        {
            using (FileStream stream = System.IO.File.Create(filename))
            {
                WriteToCsvStream(caseView, stream, saveDerivedAttributes, saveCalculatedAttributes, cancellationToken, dateTimeCulture, numberCulture);
            }
        }

        /// <summary>
        /// Static case-rows-only path through WriteCaseRowsToCsvStream; it takes no cancellation
        /// token or culture options, only includeCalculated.
        /// </summary>
        public static byte[] WriteCaseRowsToCsvMemoryArray(SuperCaseView caseView, bool includeCalculated = false)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                WriteCaseRowsToCsvStream(caseView, stream, includeCalculated);

                return stream.ToArray();
            }
        }

        /// <summary>
        /// File counterpart of WriteCaseRowsToCsvMemoryArray; an existing file at filename is
        /// overwritten.
        /// </summary>
        public static void WriteCaseRowsToCsvFile(SuperCaseView caseView, string filename, bool includeCalculated = false)
        {
            using (FileStream stream = System.IO.File.Create(filename))
            {
                WriteCaseRowsToCsvStream(caseView, stream, includeCalculated);
            }
        }
    }
}
