/*
 * Reads delimited text from files, strings or streams into tables, infers column types, and turns
 * the result into typed tables and event logs. Each loader opens a StreamReader and feeds it to a
 * CsvReader. The first record becomes the header, with de-duplicated column names, and later
 * records become trimmed string rows. While reading, LoadProgressChanged reports a whole
 * percentage of the stream read. DetectEncodingEtc guesses encoding and delimiter from the file's
 * start and returns a settings object the loaders accept. ConvertStreamToLog chains loading, type
 * detection, typed conversion and log building, turning any exception into an error result.
 */
#region using

using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using NReco.Csv;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

#endregion using

namespace valdetor.Engine.IO.Csv
{
    public partial class CsvHelper
    {
        /// <summary>
        /// Culture name behind the default culture and number separators that DetectEncodingEtc
        /// reports; it never inspects numbers itself.
        /// </summary>
        private const string DefaultCulture = "en-US";

        /// <summary>
        /// Raised by the loaders with a 0–100 percentage, at most once per whole-percent step, and
        /// with 100 after their read loop finishes.
        /// </summary>
        public event IOProgressChangedEventHandler LoadProgressChanged;

        /// <summary>
        /// Raised by ConvertStringTableToTypedDataTable with the finished typed table.
        /// </summary>
        public event LoadCompletedEventHandler LoadCompleted;

        public event IOProgressChangedEventHandler SaveProgressChanged;

        public event SaveCompletedEventHandler SaveCompleted;

        public event IOProgressChangedEventHandler DetectProgressChanged;

        /// <summary>
        /// Raised during typed conversion with the share of string rows converted so far.
        /// </summary>
        public event IOProgressChangedEventHandler ConvertProgressChanged;

        public event IOProgressChangedEventHandler ConvertToLogProgressChanged;

        public bool AllAttributesAreEventColumns { get; set; }

        /// <summary>
        /// Loads a random sample of records as strings, keeping each one independently with
        /// probability loadPercent/100. A value of 25 keeps roughly a quarter, and the row count
        /// varies between calls. Records whose field count differs from the header are skipped
        /// rather than failing the load.
        /// </summary>
        public DataTable LoadRandomCsvLinesToStringDataTable(string filename, int loadPercent)
        {
            FileInfo fileInfo = new FileInfo(filename);
            double length = fileInfo.Length;
            int streamPos = -1;
            int cnt = 0;
            Random rnd = new Random((int)DateTime.Now.Ticks);

            DataTable csvData = new DataTable();
            using (StreamReader rdr = new StreamReader(filename))
            {
                Stream strm = rdr.BaseStream;
                long streamLength = strm.Length;
                var reader = new CsvReader(rdr, ",");

                int curStreamPos = 0;
                while (reader.Read())
                {
                    // Progress is the base stream position over the file length, rounded to a
                    // whole percent. The position is where the StreamReader's buffer has read to,
                    // so it can run ahead of the record just parsed. Example: 512 of 2048 bytes
                    // gives (int)(0.5 + 25.0) = 25.
                    curStreamPos = (int)(0.5 + 100.0 * (strm.Position / length));
                    // streamPos starts at -1, so the first record always reports; after that an
                    // event fires only when the percentage has risen by at least one.
                    if (curStreamPos >= streamPos + 1)
                    {
                        streamPos = curStreamPos;
                        LoadProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(curStreamPos, null));
                    }
                    // cnt 0 is the header record: each field becomes a string column, renamed by
                    // GetUniqueColumnName when the table already holds that name.
                    if (cnt == 0)
                    {
                        for (int i = 0; i < reader.FieldsCount; i++)
                        {
                            string colName = GetUniqueColumnName(reader[i], csvData.Columns);
                            csvData.Columns.Add(colName, typeof(string));
                        }
                    }
                    else
                    {
                        // One random draw per record against the percentage; a loadPercent of 100
                        // or more keeps every record of the header's width.
                        if (rnd.NextDouble() <= (double)loadPercent / 100.0 && reader.FieldsCount == csvData.Columns.Count)
                        {
                            var dataRow = csvData.NewRow();

                            for (int i = 0; i < reader.FieldsCount; i++)
                            {
                                string csvField = reader[i];
                                dataRow[i] = csvField.Trim();
                            }

                            //don't add empty rows
                            if (dataRow.ItemArray.ToList().TrueForAll(x => x == DBNull.Value) == false)
                            {
                                csvData.Rows.Add(dataRow);
                            }
                        }
                    }

                    ++cnt;
                }

                LoadProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(100, null));
            }

            return csvData;
        }

        /// <summary>
        /// Picks count distinct numbers from 1 to max by ordering the whole range by random keys
        /// and taking the first count, returned sorted. It builds and orders all max values, so
        /// cost grows with max, not count. Example: count 3 and max 10 might give {2, 5, 9}; a
        /// count above max returns all of them.
        /// </summary>
        private static SortedSet<int> GenerateRandomNumbers(int count, int max)
        {
            Random rnd = new Random();
            return new SortedSet<int>(Enumerable.Range(1, max).OrderBy(x => rnd.Next()).Take(count));
        }

        /// <summary>
        /// Loads at most numberOfMaxRows records as trimmed strings, chosen uniformly by record
        /// number. The file is read twice: once to count lines, then again to collect the chosen
        /// records.
        /// </summary>
        public DataTable LoadMaxRandomCsvLinesToStringDataTable(string filename, int numberOfMaxRows)
        {
            // Counts text lines including the header, so a header plus 1000 records gives 1001.
            var rowsInFile = CountFileRows(filename);
            // When the request covers every line there is nothing to sample. The whole file then
            // goes through the normal loader with default settings: comma delimiter and
            // byte-order-mark detection.
            if (numberOfMaxRows >= rowsInFile)
            {
                return LoadCsvToStringDataTable(filename);
            }

            // The numbers are compared with cnt, where 1 is the first record after the header.
            // Example: 1001 lines and numberOfMaxRows 200 give 200 distinct numbers between 1 and
            // 1001.
            var randomLinesToKeep = GenerateRandomNumbers(numberOfMaxRows, rowsInFile);

            FileInfo fileInfo = new FileInfo(filename);
            double length = fileInfo.Length;
            int streamPos = -1;
            int cnt = 0;
            Random rnd = new Random((int)DateTime.Now.Ticks);

            DataTable csvData = new DataTable();
            using (StreamReader rdr = new StreamReader(filename))
            {
                Stream strm = rdr.BaseStream;
                long streamLength = strm.Length;
                var reader = new CsvReader(rdr, ",");

                int curStreamPos = 0;
                while (reader.Read())
                {
                    curStreamPos = (int)(0.5 + 100.0 * (strm.Position / length));
                    if (curStreamPos >= streamPos + 1)
                    {
                        streamPos = curStreamPos;
                        LoadProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(curStreamPos, null));
                    }
                    if (cnt == 0)
                    {
                        for (int i = 0; i < reader.FieldsCount; i++)
                        {
                            string colName = GetUniqueColumnName(reader[i], csvData.Columns);
                            csvData.Columns.Add(colName, typeof(string));
                        }
                    }
                    else
                    {
                        // Unlike the percentage loader, a record wider than the header fails the
                        // whole load, even when it is not among the chosen ones.
                        if (reader.FieldsCount > csvData.Columns.Count)
                        {
                            throw new ApplicationException(
                                $"The number of columns in the CSV file is not consistent. Column Count[{reader.FieldsCount}] > Header Count[{csvData.Columns.Count}]");
                        }

                        // Only chosen records are kept. A chosen record narrower than the header
                        // is dropped without a replacement, so the result can hold fewer rows than
                        // requested.
                        if (randomLinesToKeep.Contains(cnt))
                        {
                            if (reader.FieldsCount == csvData.Columns.Count)
                            {
                                var dataRow = csvData.NewRow();

                                for (int i = 0; i < reader.FieldsCount; i++)
                                {
                                    string csvField = reader[i];
                                    dataRow[i] = csvField.Trim();
                                }

                                //don't add empty rows
                                if (dataRow.ItemArray.ToList().TrueForAll(x => x == DBNull.Value) == false)
                                {
                                    csvData.Rows.Add(dataRow);
                                    if (csvData.Rows.Count >= numberOfMaxRows)
                                    {
                                        //if the table is full exit.
                                        return csvData;
                                    }
                                }
                            }
                            // Each chosen number is removed once reached, so an empty set means
                            // every chosen record has been seen and the rest of the file is
                            // skipped.
                            randomLinesToKeep.Remove(cnt);
                            if (randomLinesToKeep.Count == 0)
                            {
                                return csvData;
                            }
                        }                    
                    }

                    ++cnt;
                }

                LoadProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(100, null));
            }

            return csvData;
        }


        /// <summary>
        /// Counts text lines with ReadLine, header included, reading as UTF-8 with byte-order-mark
        /// detection.
        /// </summary>
        private static int CountFileRows(string filePath)
        {
            int count = 0;

            using (StreamReader reader = new StreamReader(filePath))
            {
                while (reader.ReadLine() != null)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Reads with the settings' DesiredEncoding; null settings fall through to byte-order-mark
        /// detection.
        /// </summary>
        public static StreamReader GetStreamReader(string filename, CsvFileEncodingEtc encodingEtc)
        {
            return GetStreamReader(filename, encodingEtc?.DesiredEncoding);
        }

        /// <summary>
        /// Only five standard encodings are applied as given. Any other encoding, or none, opens
        /// the file with byte-order-mark detection, which reads UTF-8 when no mark is present.
        /// </summary>
        public static StreamReader GetStreamReader(string filename, Encoding fileEncoding = null)
        {
            if (fileEncoding != null)
            {
                if (fileEncoding == Encoding.ASCII
                    || fileEncoding == Encoding.UTF8
                    || fileEncoding == Encoding.Latin1
                    || fileEncoding == Encoding.Unicode
                    || fileEncoding == Encoding.UTF32)
                {
                    return new StreamReader(filename, fileEncoding);
                }
            }
            return new StreamReader(filename, true);
        }

        /// <summary>
        /// Encodes the text with FinalEncoding, or UTF-8 without settings, and parses the bytes
        /// back through the shared loader using the reader's default encoding detection.
        /// </summary>
        public DataTable ConvertCsvStringToStringDataTable(string csvData, int maxRows = 0, CsvFileEncodingEtc encodingEtc = null)
        {
            Encoding fileEncoding = encodingEtc?.FinalEncoding ?? Encoding.UTF8;
            using (Stream stream = new MemoryStream(fileEncoding.GetBytes(csvData)))
            {
                using (StreamReader rdr = new StreamReader(stream))
                {
                    return LoadCsvToStringDataTable(maxRows, encodingEtc, rdr);
                }
            }
        }

        /// <summary>
        /// Disposing the StreamReader also closes the caller's stream, so it cannot be read again
        /// after this returns.
        /// </summary>
        public DataTable ConvertCsvStreamToStringDataTable(Stream stream, int maxRows = 0, CsvFileEncodingEtc encodingEtc = null)
        {
            using (StreamReader rdr = new StreamReader(stream))
            {
                return LoadCsvToStringDataTable(maxRows, encodingEtc, rdr);
            }
        }

        /// <summary>
        /// maxRows 0 means no limit; the reader's encoding comes from GetStreamReader and the
        /// settings' DesiredEncoding.
        /// </summary>
        public DataTable LoadCsvToStringDataTable(string filename, int maxRows = 0, CsvFileEncodingEtc encodingEtc = null)
        {
            using (StreamReader rdr = GetStreamReader(filename, encodingEtc))
            {
                return LoadCsvToStringDataTable(maxRows, encodingEtc, rdr);
            }
        }

        /// <summary>
        /// Shared by the file, string and stream loaders. Progress is measured against the base
        /// stream's Length, so the stream must support Length. For a MemoryStream, that length is
        /// the encoded byte count.
        /// </summary>
        private DataTable LoadCsvToStringDataTable(int maxRows, CsvFileEncodingEtc encodingEtc, StreamReader streamRdr)
        {
            int streamPos = -1;
            int cnt = 0;

            DataTable csvData = new DataTable();
            Stream strm = streamRdr.BaseStream;
            double length = strm.Length;

            CsvReader csvRdr;
            
            // DesiredDelimiter wins when set; otherwise comma is used, whatever DetectedDelimiter
            // holds.
            if (encodingEtc?.DesiredDelimiter != null)
            {
                csvRdr = new CsvReader(streamRdr, encodingEtc.DesiredDelimiter);
            }
            else
            {
                csvRdr = new CsvReader(streamRdr, ",");
            }

            
            // Buffer size handed to CsvReader before the first Read.
            csvRdr.BufferSize = 10000000;

            int curStreamPos = 0;
            while (csvRdr.Read())
            {
                curStreamPos = (int)(0.5 + 100.0 * (strm.Position / length));
                if (curStreamPos >= streamPos + 1)
                {
                    streamPos = curStreamPos;
                    LoadProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(curStreamPos, null));
                }
                if (cnt == 0)
                {
                    for (int i = 0; i < csvRdr.FieldsCount; i++)
                    {
                        string colName = GetUniqueColumnName(csvRdr[i], csvData.Columns);
                        csvData.Columns.Add(colName, typeof(string));
                    }
                }
                else
                {
                    // Records wider than the header throw and abort the load. Narrower ones are
                    // accepted, and their missing trailing columns keep the DBNull a new row
                    // starts with.
                    if (csvRdr.FieldsCount > csvData.Columns.Count)
                    {
                        throw new ApplicationException(
                            $"The number of columns in the CSV file is not consistent. Column Count[{csvRdr.FieldsCount}] > Header Count[{csvData.Columns.Count}]");
                    }
                    DataRow dataRow = csvData.NewRow();

                    for (int i = 0; i < csvRdr.FieldsCount; i++)
                    {
                        // Trimming happens before the empty test, so a field of only spaces is
                        // also treated as empty.
                        string csvField = csvRdr[i].Trim();

                        if (csvField == "")
                        {
                            dataRow[i] = null;
                        }
                        else
                        {
                            dataRow[i] = csvField;
                        }
                    }

                    //don't add empty rows
                    if (dataRow.ItemArray.ToList().TrueForAll(x => x == DBNull.Value) == false)
                    {
                        csvData.Rows.Add(dataRow);
                    }

                    // The limit is checked after a row is added and uses >, so maxRows 10 stops
                    // once the 11th row is in, returning 11 rows. The header and dropped empty
                    // rows do not count.
                    if (maxRows > 0 && csvData.Rows.Count > maxRows)
                    {
                        break;
                    }
                }
                ++cnt;
            }

            LoadProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(100, null));

            return csvData;
        }

        /// <summary>
        /// Like the file loader, except records of the wrong width are skipped and reported instead
        /// of failing the load.
        /// </summary>
        public LoadCsvReturn LoadCsvToStringDataTableAllowSkip(string filename, int maxRows = 0, CsvFileEncodingEtc encodingEtc = null)
        {
            using (StreamReader rdr = GetStreamReader(filename, encodingEtc))
            {
                return LoadCsvToStringDataTableAllowSkip(maxRows, encodingEtc, rdr);
            }
        }

        /// <summary>
        /// Differs from the shared loader only in the width test. Any record whose field count is
        /// not exactly the header's is left out and its number recorded in the result.
        /// </summary>
        private LoadCsvReturn LoadCsvToStringDataTableAllowSkip(int maxRows, CsvFileEncodingEtc encodingEtc, StreamReader streamRdr)
        {
            LoadCsvReturn result = new LoadCsvReturn();

            int streamPos = -1;
            int cnt = 0;

            DataTable csvData = new DataTable();
            Stream strm = streamRdr.BaseStream;
            double length = strm.Length;

            CsvReader rdr;

            if (encodingEtc?.DesiredDelimiter != null)
            {
                rdr = new CsvReader(streamRdr, encodingEtc.DesiredDelimiter);
            }
            else
            {
                rdr = new CsvReader(streamRdr, ",");
            }

            int curStreamPos = 0;

            rdr.BufferSize = 10000000;
            while (rdr.Read())
            {
                curStreamPos = (int)(0.5 + 100.0 * (strm.Position / length));
                if (curStreamPos >= streamPos + 1)
                {
                    streamPos = curStreamPos;
                    LoadProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(curStreamPos, null));
                }
                if (cnt == 0)
                {
                    for (int i = 0; i < rdr.FieldsCount; i++)
                    {
                        string colName = GetUniqueColumnName(rdr[i], csvData.Columns);
                        csvData.Columns.Add(colName, typeof(string));
                    }
                }
                else
                {
                    if (rdr.FieldsCount == csvData.Columns.Count)
                    {
                        DataRow dataRow = csvData.NewRow();

                        for (int i = 0; i < rdr.FieldsCount; i++)
                        {
                            string csvField = rdr[i].Trim();

                            if (csvField == "")
                            {
                                dataRow[i] = null;
                            }
                            else
                            {
                                dataRow[i] = csvField;
                            }
                        }

                        //don't add empty rows
                        if (dataRow.ItemArray.ToList().TrueForAll(x => x == DBNull.Value) == false)
                        {
                            csvData.Rows.Add(dataRow);
                        }

                        if (maxRows > 0 && csvData.Rows.Count > maxRows)
                        {
                            break;
                        }

                    }
                    else
                    {
                        // cnt + 1 is the 1-based record number with the header as record 1, so the
                        // third record read (cnt 2) is reported as 3. It counts records, not text
                        // lines.
                        result.AddErrorLine(cnt + 1);
                    }
                }
                ++cnt;
            }

            LoadProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(100, null));

            // The table holds only rows that passed; skipped record numbers stay in the result's
            // error lines.
            result.DataTable = csvData;

            return result;
        }

        /// <summary>
        /// Loads the file as strings into a SuperTable instead of a DataTable, always with a comma
        /// delimiter and byte-order-mark detection. All columns are added before FinishTableSetup;
        /// rows are then taken with GetNextRowIndex and filled with SetValue.
        /// </summary>
        public SuperTable LoadCsvToStringSuperTable(string filename, int maxRows = 0)
        {
            FileInfo fileInfo = new FileInfo(filename);
            double length = fileInfo.Length;
            int streamPos = -1;

            SuperTable csvTable = new SuperTable(new SuperLog());
            using (StreamReader rdr = new StreamReader(filename))
            {
                Stream strm = rdr.BaseStream;
                long streamLength = strm.Length;
                var reader = new CsvReader(rdr, ",");

                int curStreamPos = 0;
                while (reader.Read())
                {
                    curStreamPos = (int)(0.5 + 100.0 * (strm.Position / length));
                    if (curStreamPos >= streamPos + 1)
                    {
                        streamPos = curStreamPos;
                        LoadProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(curStreamPos, null));
                    }
                    // An empty column list marks the header record, so a header with no fields
                    // would make the next record the header.
                    if (csvTable.ColumnList.Count == 0)
                    {
                        for (var i = 0; i < reader.FieldsCount; i++)
                        {
                            // Names are fetched anew for each field, so a name added earlier in
                            // the same header is seen and a repeat gets renamed.
                            string[] columnNames = csvTable.GetColumnNames();
                            var colName = GetUniqueColumnName(reader[i], columnNames);
                            csvTable.AddColumn(colName, TypeEnum.String, false);
                        }

                        // Called once, after all header columns are added, with an initial row
                        // capacity of one million.
                        csvTable.FinishTableSetup(1000000);
                    }
                    else
                    {

                        if (reader.FieldsCount > csvTable.ColumnList.Count)
                        {
                            throw new ApplicationException(
                                $"The number of columns in the CSV file is not consistent. Column Count[{reader.FieldsCount}] > Header Count[{csvTable.ColumnList.Count}]");
                        }

                        // Capacity doubles when full: the record after the millionth row raises it
                        // from 1,000,000 to 2,000,000.
                        if (csvTable.RowCount >= csvTable.RowCapacity)
                        {
                            csvTable.ExpandRowCapacity(2 * csvTable.RowCapacity);
                        }

                        int newRowIndex = csvTable.GetNextRowIndex();

                        for (int i = 0; i < reader.FieldsCount; i++)
                        {
                            string csvField = reader[i].Trim();
                            // Blank or space-only fields are not written, leaving that cell unset.
                            if (csvField != "")
                            {
                                csvTable.SetValue(newRowIndex, i, csvField);
                            }
                        }

                        // Same > test as the DataTable loaders, so maxRows 10 stops with 11 rows.
                        // Unlike those loaders, all-blank records still take a row here.
                        if (maxRows > 0 && csvTable.RowCount > maxRows)
                        {
                            break;
                        }
                    }
                }

                // Capacity is reduced after loading, since it starts at one million rows and may
                // have doubled.
                csvTable.ShrinkRowCapacity();

                LoadProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(100, null));
            }

            return csvTable;
        }



        /// <summary>
        /// Loads every column as strings with default settings, then detects types and converts
        /// with the default culture. A missing file raises ArgumentException before any reading.
        /// </summary>
        public DataTable LoadCsvToDataTable(string filename, int maxRows = 0)
        {
            if (File.Exists(filename) == false)
            {
                throw new ArgumentException("File: " + filename + " doesn't exist.");
            }

            FileInfo fileInfo = new FileInfo(filename);

            DataTable testTable = LoadCsvToStringDataTable(filename, maxRows);
            CultureInfo cultureInfo = GetDefaultCulture();

            return ConvertStringTableToTypedDataTable(testTable, cultureInfo);
        }

        /// <summary>
        /// Guesses encoding and delimiter from the start of a file. Culture and number separators
        /// are not inspected and keep the en-US defaults. The Desired fields are copied from the
        /// Detected ones, so callers can change them before loading.
        /// </summary>
        public static CsvFileEncodingEtc DetectEncodingEtc(string filename)
        {
            var result = new CsvFileEncodingEtc
            {
                DetectedEncoding = Encoding.UTF8,
                AllowUserToChangeEncoding = false,
                DetectedCulture = new CultureInfo(DefaultCulture),
                DetectedDelimiter = ",",
                DetectedThousandSeperator = ",",
                DetectedDecimalSeperator = ".",
            };

            // UTF-8 is the fallback when the file has no byte-order mark.
            using (StreamReader rdr = new StreamReader(filename, Encoding.UTF8, true))
            {
                if (rdr != null)
                {
                    // CurrentEncoding reflects a byte-order mark only after the reader has read,
                    // so Peek forces the first read without consuming anything.
                    rdr.Peek();
                    result.DetectedEncoding = rdr.CurrentEncoding;

                    // Only the first 100 lines are sampled; shorter files stop at their end.
                    const int lines = 100;
                    var commaCount = 0;
                    var commaTabCount = 0;
                    var semiColonCount = 0;
                    var pipeCount = 0;
                    for (var i = 0; i < lines; i++)
                    {
                        string line = rdr.ReadLine();
                        if (line == null)
                        {
                            break;
                        }

                        // Every candidate character is counted, including any inside quoted
                        // fields.
                        commaCount += line.Count(p => p == ',');
                        commaTabCount += line.Count(p => p == '\t');
                        semiColonCount += line.Count(p => p == ';');
                        pipeCount += line.Count(p => p == '|');
                    }

                    // The most frequent character wins. Ties keep the earlier candidate because
                    // each test is strict, in the order comma, tab, semicolon, pipe. Example: 40
                    // commas and 40 semicolons keep comma, and a file with none of them also gets
                    // comma.
                    var max = commaCount;

                    result.DetectedDelimiter = ",";

                    if (commaTabCount > max)
                    {
                        result.DetectedDelimiter = "\t";
                        max = commaTabCount;
                    }

                    if (semiColonCount > max)
                    {
                        result.DetectedDelimiter = ";";
                        max = semiColonCount;
                    }

                    if (pipeCount > max)
                    {
                        result.DetectedDelimiter = "|";
                        max = pipeCount;
                    }
                }
            }

            result.DesiredEncoding = result.DetectedEncoding;
            result.DesiredThousandSeperator = result.DetectedThousandSeperator;
            result.DesiredDecimalSeperator = result.DetectedDecimalSeperator;
            result.DesiredDelimiter = result.DetectedDelimiter;

            return result;
        }

        /// <summary>
        /// Detects column types over the whole string table and checks them with VerifyColumnTypes.
        /// It then builds a new DataTable with those types and converts every cell with
        /// ConvertFromString under the given culture.
        /// </summary>
        public DataTable ConvertStringTableToTypedDataTable(DataTable csvTestTable, CultureInfo cultureInfo)
        {
            ConvertProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(0, null));

            // Detection runs with a sample argument of 0 and cannot be cancelled from here.
            var colList = DetectColumnTypes(csvTestTable, cultureInfo, 0, System.Threading.CancellationToken.None);
            ColumnInfo[] csvColumns = colList.ColumnInfoList.Data;

            //check all table columns are the right type....
            VerifyColumnTypes(csvTestTable, csvColumns, cultureInfo);

            DataTable dataTable = new DataTable();

            for (var i = 0; i < csvColumns.Length; i++)
            {
                // Columns keep the detected names, made unique, and the detected types, in the
                // string table's order so cell i maps to column i.
                string tableColumnName = GetUniqueColumnName(csvColumns[i]?.ColumnName, dataTable.Columns);

                dataTable.Columns.Add(tableColumnName, csvColumns[i].GetDataType());
            }

            var lineErrors = new List<int>();

            var curStreamPos = -1;
            foreach (DataRow dataRow in csvTestTable.Rows)
            {
                var dataRowToAdd = dataTable.NewRow();

                for (int i = 0; i < csvTestTable.Columns.Count; i++)
                {
                    dynamic columnValue = ConvertFromString(dataRow[i] as string, csvColumns[i], cultureInfo);
                    // Values that ConvertFromString turns into null are stored as DBNull.
                    if (columnValue == null)
                    {
                        dataRowToAdd[i] = DBNull.Value;
                    }
                    else
                    {
                        dataRowToAdd[i] = columnValue;
                    }
                }

                dataTable.Rows.Add(dataRowToAdd);

                // Progress is rows converted over rows in the string table; with 200 rows, the
                // first gives (int)(0.5 + 0.5) = 1. A string table with no rows never enters the
                // loop, so only the 0 event fires.
                var curPos = (int)(0.5 + 100.0 * (dataTable.Rows.Count / (double)csvTestTable.Rows.Count));
                if (curPos != curStreamPos)
                {
                    curStreamPos = curPos;
                    ConvertProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(curPos, null));
                }
            }

            // lineErrors gets no entries in this method, so the event's LineErrors is empty.
            var e = new LoadCompletedEventArgs(null, false, dataTable)
            {
                Table = dataTable,
                LineErrors = lineErrors.ToArray(),
            };

            LoadCompleted?.Invoke(this, e);

            return dataTable;
        }

        /// <summary>
        /// GetBytes writes no byte-order mark, so the stream holds only the encoded text.
        /// </summary>
        public static MemoryStream ConvertStringToStream(string text, Encoding fileEncoding)
        {
            return new MemoryStream(fileEncoding.GetBytes(text));
        }

        /// <summary>
        /// The text is encoded with fileEncoding and handed to ConvertStreamToLog.
        /// </summary>
        public ConvertToLogResult ConvertCsvTextToLog(string csvData, Encoding fileEncoding, string columnDelimiter, CultureInfo cultureInfo,
            string caseIdColumnName, string activityColumnName, string timestampColumnName, string resourceColumnName, string startTimeColumnName, string expectedOrderColumnName, bool useDateOnlySorting)
        {
            using (MemoryStream stream = ConvertStringToStream(csvData, fileEncoding))
            {
                return ConvertStreamToLog(stream, fileEncoding, columnDelimiter, cultureInfo, caseIdColumnName, activityColumnName, timestampColumnName, resourceColumnName, startTimeColumnName, expectedOrderColumnName, useDateOnlySorting);
            }
        }

        /// <summary>
        /// Runs the whole pipeline from delimited text to SuperLog: string table, column type
        /// detection, typed SuperTable, then log. Each failing stage, and any exception, returns a
        /// result with HasError and a message instead of throwing. On success, TypedDataResult and
        /// Log are both set.
        /// </summary>
        public ConvertToLogResult ConvertStreamToLog(Stream csvStream, Encoding fileEncoding, string columnDelimiter, CultureInfo cultureInfo,
            string caseIdColumnName, string activityColumnName, string timestampColumnName, string resourceColumnName, string startTimeColumnName, string expectedOrderColumnName, bool useDateOnlySorting)
        {
            ConvertToLogResult result = new ConvertToLogResult();

            try
            {
                // Conversion below uses FinalCulture from this object, not cultureInfo directly.
                CsvFileEncodingEtc encodingEtc = new CsvFileEncodingEtc()
                {
                    DesiredDelimiter = columnDelimiter,
                    DesiredCulture = cultureInfo,
                    DesiredEncoding = fileEncoding
                };

                // Loads every row (limit 0); the StreamReader used there closes csvStream when it
                // is disposed.
                DataTable csvTable = ConvertCsvStreamToStringDataTable(csvStream, 0, encodingEtc);

                // The sample is one percent of rows, truncated: 2500 rows give 25, and fewer than
                // 100 rows give 0.
                var detectColumnSample = (int)(1.0 * csvTable.Rows.Count / 100);

                var columnInfo = DetectColumnTypesWithoutVerification(csvTable, cultureInfo, detectColumnSample);
                if (columnInfo == null || columnInfo.Data == null)
                {
                    result.HasError = true;
                    result.ErrorMessage = "Couldn't detect csvColumns";
                    return result;
                }

                // If FinalCulture is null, the conversion falls back to the default culture.
                var csvTypedTable = ConvertStringTableToTypedLogTable(csvTable, columnInfo, encodingEtc.FinalCulture);

                if (csvTypedTable.TypedLogTable == null)
                {
                    result.HasError = true;
                    result.ErrorMessage = "Couldn't convert to typed data";
                    return result;
                }

                result.TypedDataResult = csvTypedTable;

                // Argument order differs from this method's own parameters: timestamp comes before
                // activity in this call.
                var log = ConvertLogDataToSuperLog(csvTypedTable.TypedLogTable, caseIdColumnName, timestampColumnName, activityColumnName, resourceColumnName, startTimeColumnName, expectedOrderColumnName, useDateOnlySorting);

                // A log with no case rows is reported as an error, even though TypedDataResult is
                // already set at this point.
                if (log.CaseView.Rows.Count == 0)
                {
                    result.HasError = true;
                    result.ErrorMessage = "File has no valid cases";
                    return result;
                }

                result.Log = log;
                return result;
            }
            catch (Exception ex)
            {
                result.HasError = true;
                result.ErrorMessage = ex.Message;
                result.Exception = ex;
                return result;
            }
        }

        /// <summary>
        /// Converts a string DataTable into a typed SuperTable using column info that was already
        /// detected, without running detection again. Columns are added in the string table's
        /// order, so cell i maps to column i.
        /// </summary>
        public ConvertStringTableToTypedDataTableResult ConvertStringTableToTypedLogTable(DataTable csvDataTable, ColumnInfoList columnInfoList, CultureInfo cultureInfo)
        {
            // A null culture falls back to the default culture.
            if (cultureInfo == null)
            {
                cultureInfo = GetDefaultCulture();
            }

            ConvertStringTableToTypedDataTableResult result = new ConvertStringTableToTypedDataTableResult
            {
                ErrorRowCount = 0,
                CsvDataTable = csvDataTable,
                ColumnInfoList = columnInfoList
            };

            ColumnInfo[] csvColumns = columnInfoList.Data;
            if (csvColumns == null)
            {
                throw new ArgumentNullException("columnInfoList.Data is null");
            }

            SuperTable tableToFill = new SuperTable(new SuperLog());
            for (int i = 0; i < csvColumns.Length; i++)
            {
                ColumnInfo columnInfo = csvColumns[i];
                if (columnInfo == null)
                {
                    throw new ArgumentNullException("columnInfo == null for column " + (i + 1).ToString());
                }

                // Counts on each ColumnInfo are reset and RowCount set to the row total before
                // conversion, which changes the caller's objects.
                columnInfo.NullCount = 0;
                columnInfo.ErrorCount = 0;
                columnInfo.RowCount = csvDataTable.Rows.Count;

                string tableColumnName = GetUniqueColumnName(columnInfo.ColumnName, tableToFill.GetColumnNames());

                tableToFill.AddColumn(tableColumnName, valdetor.Engine.Model.TypeHelper.GetTypeEnum(columnInfo.GetDataType()), false);
            }

            // Row capacity starts at the string table's row count, set after all columns are
            // added.
            tableToFill.FinishTableSetup(csvDataTable.Rows.Count);

            List<int> lineErrors = new List<int>();

            var curStreamPos = -1;
            foreach (DataRow dataRow in csvDataTable.Rows)
            {
                if (tableToFill.RowCount >= tableToFill.RowCapacity)
                {
                    tableToFill.ExpandRowCapacity(2 * tableToFill.RowCapacity);
                }

                int rowIndex = tableToFill.GetNextRowIndex();

                for (int i = 0; i < csvDataTable.Columns.Count; i++)
                {
                    ColumnInfo columnInfo = csvColumns[i];
                    if (columnInfo != null)
                    {
                        // Null column infos are skipped and null converted values are not written,
                        // leaving those cells unset.
                        var columnValue = ConvertFromString(dataRow[i] as string, columnInfo, cultureInfo);
                        if (columnValue != null)
                        {
                            tableToFill.SetValue(rowIndex, i, columnValue);
                        }
                    }
                }

                // Same percentage rule as the DataTable conversion: row 50 of 200 gives 25.
                var curPos = (int)(0.5 + 100.0 * ((double)tableToFill.RowCount / (double)csvDataTable.Rows.Count));
                if (curPos != curStreamPos)
                {
                    curStreamPos = curPos;
                    ConvertProgressChanged?.Invoke(new System.ComponentModel.ProgressChangedEventArgs(curPos, null));
                }
            }


            result.TypedLogTable = tableToFill;

            return result;
        }

        /// <summary>
        /// Loads the file with default settings into a typed DataTable and builds the log from it.
        /// Unlike ConvertStreamToLog, errors propagate as exceptions.
        /// </summary>
        public SuperLog LoadCsvFileAsLog(string csvFilename, string caseIdColumnName, string activityColumnName, string timeStampColumnName, string resourceColumnName,
            string startDateTimeColumnName, string expectedOrderColumnName, bool useDateOnlySorting)
        {
            DataTable csvTable = LoadCsvToDataTable(csvFilename);

            var log = ConvertLogDataToSuperLog(csvTable, caseIdColumnName, timeStampColumnName, activityColumnName, resourceColumnName, startDateTimeColumnName, expectedOrderColumnName, useDateOnlySorting);

            return log;
        }

    }
}
