/*
 * Saves a DataTable to disk and loads it back with its column types. One writer produces a CSV
 * file plus a JSON ".schema" file next to it, holding the table name and each column's name and
 * type name. The reader requires that schema file, rebuilds typed columns from it, then streams
 * the CSV rows into them through LoadCsvData and ConvertToTableValue. Another writer puts the
 * column types and the serialized table into a single JSON file. A CSV file and its schema are
 * paired only by sharing a directory and base name.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.IO.Csv;
using valdetor.Types;
using  Newtonsoft.Json;
using NReco.Csv;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;


namespace valdetor.Engine.Python

{
    public class TableIOHelper
    {

        /// <summary>
        /// Derives the schema path by swapping the extension for ".schema", so data/out.csv pairs
        /// with data/out.schema. Both files are deleted before writing so an older schema is never
        /// left beside a new CSV.
        /// </summary>
        public static void WriteToCsvWithSchema(DataTable table, string csvFilename)
        {
            string dName = Path.GetDirectoryName(csvFilename);
            // GetDirectoryName returns null for a root path, which is rejected here. A bare file
            // name gives an empty string, which passes, so both files resolve against the current
            // directory.
            ArgumentNullException.ThrowIfNull(dName, "No directory specified");

            string name = Path.GetFileNameWithoutExtension(csvFilename);
            string schemaFilename = Path.Combine(dName, name + ".schema");

            // we remove the files if they are present
            if (File.Exists(csvFilename))
            {
                File.Delete(csvFilename);
            }

            if (File.Exists(schemaFilename))
            {
                File.Delete(schemaFilename);
            }

            // write the csv file
            CsvHelper.WriteTableToCsvFile(table, csvFilename);

            // write the json schema file
            TableSchemaInfo schemaInfo = new TableSchemaInfo(table.TableName);
            // Columns are recorded in table order, and the reader adds them back in that order.
            foreach (DataColumn column in table.Columns)
            {
                schemaInfo.Columns.Add(new TableColumnInfo()
                {
                    ColumnName = column.ColumnName,
                    DataType = column.DataType.ToString(),
                });
            }
            String jsonString = ValdetorJson.SerializeObject(schemaInfo);
            File.WriteAllText(schemaFilename, jsonString);
        }


        /// <summary>
        /// Writes one JSON object holding a map from column name to type name under "_dataTypes"
        /// and the table under "data", so a reader can recover the column types.
        /// </summary>
        public static void WriteToPythonCompatibleFormatWithTypes2(DataTable table, string filename)
        {            
            var jsonString = ValdetorJson.SerializeObjectNoFormatting(table);
            var jsonLength = jsonString.Length;


            var dict = new Dictionary<string, string>();
            foreach (DataColumn c in table.Columns)
            {
                dict[c.ColumnName] = c.DataType.ToString();
            }

            // Parsing the serialized table back into a JSON tree makes it nest as an object under
            // "data" rather than as an escaped string, e.g.
            // {"_dataTypes":{"Age":"System.Int32"},"data":...}.
            var combined = new { _dataTypes = dict, data = JsonConvert.DeserializeObject(jsonString) };
            String jsonString2 = ValdetorJson.SerializeObjectNoFormatting(combined);

            File.WriteAllText(filename, jsonString2);
            
        }


        /// <summary>
        /// This method reads a DataTable loaded from a CSV file
        /// The CSV file has a schema file with the column name and data types specified
        /// These get converted to the column types of the returned table
        /// </summary>
        /// <param name="csvFilename"></param>
        /// <returns></returns>
        /// <exception cref="ValdetorEngineException"></exception>
        public static DataTable ReadFromCsvFileWithSchema(String csvFilename)
        {
            // first we need to load the schema file
            var dName = Path.GetDirectoryName(csvFilename);
            ArgumentNullException.ThrowIfNull(dName, "No directory specified");

            String name = Path.GetFileNameWithoutExtension(csvFilename);
            String schemaFilenameExpected = Path.Combine(dName, name + ".schema");

            // Unlike the writer, reading cannot go on without the schema, because it supplies
            // every column type.
            if (!File.Exists(schemaFilenameExpected))
                throw new ValdetorEngineException("Schema file doesn't exist");
            

            // load the json into the schema info
            TableSchemaInfo? tableSchemaInfo = JsonConvert.DeserializeObject<TableSchemaInfo>(File.ReadAllText(schemaFilenameExpected));
            // An empty schema file deserializes to null and stops the load here.
            ArgumentNullException.ThrowIfNull(tableSchemaInfo, "Couldn't load table schema");

            DataTable result = new DataTable(tableSchemaInfo.TableName);

            // "System.String"
            foreach (var tableColumnInfo in tableSchemaInfo.Columns)
            {
                Type? dataType = null;
                
                // if the column has a data type
                if (tableColumnInfo.DataType != null)
                {
                    // convert it back into the C# data type by name
                    dataType = System.Type.GetType(tableColumnInfo.DataType);

                }
                // A missing DataType, or a name Type.GetType cannot resolve, leaves null and
                // aborts before any CSV row is read.
                ArgumentNullException.ThrowIfNull(dataType, $"Datatype {tableColumnInfo.DataType} couldn't be converted.");

                // and add the columns
                result.Columns.Add(new DataColumn(tableColumnInfo.ColumnName, dataType));

            }

            // LoadCsvData matches CSV fields to these columns by position, so the schema order and
            // the CSV header order must agree.
            LoadCsvData(result, csvFilename);
            

            return result;
        }


        /// <summary>
        /// Treats the first CSV record as a header that must match the table's columns exactly,
        /// then converts each later record into a typed row. Returns dataTable.Rows.Count, which
        /// also counts rows the table held before the call.
        /// </summary>
        public static int LoadCsvData(DataTable dataTable, string filename, CsvFileEncodingEtc? encodingEtc = null)
        {
            // goal is to create a table loads as fast as possible.

            using (StreamReader sr = CsvHelper.GetStreamReader(filename, encodingEtc))
            {
                int saveProgress = -1;

                int numberOfRowsLoaded = 0;

                // track progress
                Stream progressStream = sr.BaseStream;
                double filesize = progressStream.Length;

                
                CsvReader csvOutput;
                if (encodingEtc?.DesiredDelimiter != null)
                {
                    csvOutput = new CsvReader(sr, encodingEtc.DesiredDelimiter);
                }
                else
                {
                    csvOutput = new CsvReader(sr);
                }

                csvOutput.BufferSize = 10000000;

                int progress = 0;
                
                while (csvOutput.Read())
                {                    
                    // attempt to report progress
                    progress = (int)(0.5 + (100.0 * (progressStream.Position / filesize)));
                    
                    if ( progress >= saveProgress + 1)
                    {
                        saveProgress = progress;
                    }


                    // numberOfRowsLoaded counts records read, header included, so it is zero only
                    // for the header record.
                    if (numberOfRowsLoaded == 0)
                    {


                        // The header may not add or drop columns. The message lists both column
                        // sets, e.g. "Original columns: A, B, New columns: A,B,C".
                        if (csvOutput.FieldsCount != dataTable.Columns.Count)
                        {
                           

                            var originalColumnNames = string.Join(", ", dataTable.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
                            StringBuilder newColumnNames = new StringBuilder();

                            for (int i = 0; i < csvOutput.FieldsCount; i++)
                            {
                                if (newColumnNames.Length > 0)
                                {
                                    newColumnNames.Append(",");
                                }
                                newColumnNames.Append(csvOutput[i]);
                            }
                            throw new ValdetorEngineException($"\r\nThe number of columns have changed. \r\nPlease make sure to use the correctly cased column names and don't change the number of columns in the table. \r\n\r\nOriginal columns: {originalColumnNames}, New columns: {string.Join(", ", [newColumnNames.ToString()])}\r\n");
                        }

                        for (int i = 0; i < csvOutput.FieldsCount; i++ )
                        {
                            // Ordinal, case-sensitive comparison by position, so "name" does not
                            // match a column "Name". It is safe to index here because the counts
                            // already agree.
                            if ( csvOutput[i] != dataTable.Columns[i].ColumnName)
                            {
                                throw new ValdetorEngineException("Column name: " + dataTable.Columns[i].ColumnName + " was expected, but instead csv file had " + csvOutput[i]);
                            }
                        }
                        
                    }
                    else
                    {
                        // Data rows may be shorter than the header. Columns past the last field
                        // keep the new row's default values, but a longer row is rejected.
                        if (csvOutput.FieldsCount > dataTable.Columns.Count)
                        {
                            throw new ApplicationException($"The number of columns in the CSV file is not consistent. Column Count[{csvOutput.FieldsCount}] > Header Count[{dataTable.Columns.Count}]");
                        }

                        DataRow row = dataTable.NewRow();
                        for (int i = 0; i < csvOutput.FieldsCount; i++)
                        {
                            // Fields are trimmed, so a field of only spaces counts as blank and
                            // becomes DBNull.
                            string val = csvOutput[i].Trim();

                            // blank values in Table must be specified as DBNull (they are not blank, they are null)
                            if (val == "")
                            {
                                row[i] = DBNull.Value;
                            }
                            else
                            {
                                DataColumn col = dataTable.Columns[i];
                                row[i] = ConvertToTableValue(val, col.DataType);                                                             
                            }
                        }

                        // rows with only null values are skipped
                        if (row.ItemArray.ToList().TrueForAll(x => x == DBNull.Value) == false)
                        {
                            // Only rows with at least one non-null field are kept. A line of
                            // commas such as ",," adds nothing, yet it is still counted in
                            // numberOfRowsLoaded.
                            dataTable.Rows.Add(row);
                        }
                    }


                    numberOfRowsLoaded++;
                }

                // The count comes from the table, not from numberOfRowsLoaded, so skipped blank
                // rows and the header are excluded.
                return dataTable.Rows.Count;
            }
        }


        /// <summary>
        /// Converts a trimmed string value read from a CSV file into an object of the specified column type.
        /// </summary>
        /// <param name="trimmedText"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private static object ConvertToTableValue(string trimmedText, Type dataType)
        {
            // Values already start with DBNull handling for blanks in LoadCsvData. This check
            // covers any other caller that passes an empty string.
            if (String.IsNullOrEmpty(trimmedText))
            {
                return DBNull.Value;
            }

            // Strings are returned unchanged without a converter lookup.
            if (dataType == typeof(string))
            {
                return trimmedText;
            }

            TypeConverter converter = TypeDescriptor.GetConverter(dataType);

            try
            {

                if (converter != null && converter.CanConvertFrom(typeof(string)))
                {
                    // Invariant culture makes parsing independent of the machine's locale, so
                    // "3.5" becomes the double 3.5 even where the comma is the decimal separator.
                    object value = converter.ConvertFromInvariantString(trimmedText);
                    if ( value == null)
                    {
                        return DBNull.Value;
                    }

                    return value;
                }
            }
            catch (NotSupportedException ex)
            {
                // Only NotSupportedException is rewrapped. Other exceptions thrown by the
                // converter, such as for "abc" into an Int32 column, propagate unchanged.
                throw new InvalidOperationException($"Conversion not supported for '{trimmedText}' to {dataType.Name}");
            }

            // Fallback when no conversion is available
            return DBNull.Value;
        }


    }



    /// <summary>
    /// Schema file model, serialized by WriteToCsvWithSchema and deserialized by
    /// ReadFromCsvFileWithSchema.
    /// </summary>
    public class TableSchemaInfo
    {
        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing, matching the tableName
        /// parameter to the TableName value in the JSON by name.
        /// </summary>
        public TableSchemaInfo(String tableName)
        {
            TableName = tableName;
        }

        public String TableName { get; set; }

        /// <summary>
        /// Initialized to an empty list so the writer can add columns right after construction.
        /// </summary>
        public List<TableColumnInfo> Columns { get; set; } = new List<TableColumnInfo> () ;
    }
}
