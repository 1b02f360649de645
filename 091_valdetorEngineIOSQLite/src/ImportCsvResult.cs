/*
 * Holds the outcome of a CSV import into SQLite: a success flag, error text and exception, both
 * column lists, the generated CREATE TABLE text and an output log. The error setters return this,
 * so a caller can set the error and return the result in one statement.
 */
using valdetor.Engine.IO.Csv;
using System;
using System.Text;

namespace valdetor.Engine.IO.SQLite
{
    public class ImportCsvResult
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Ex { get; set; }

        public SqLiteColumn[] LiteColumns { get; set; }

        public ColumnInfo[] CsvDetectedColumns { get; set; }

        public string CreateTableSql { get; set; }

        /// <summary>
        /// Log buffer; GetOutputText returns every line added so far, each followed by a line
        /// break.
        /// </summary>
        private readonly StringBuilder _outputText = new StringBuilder();

        internal void AddOutputTextLine(string lineText)
        {
            _outputText.AppendLine(lineText);
        }
        public string GetOutputText()
        {
            return _outputText.ToString();
        }
        internal ImportCsvResult SetError(string errorMessage)
        {
            ErrorMessage = errorMessage;
            return this;
        }
        internal ImportCsvResult SetException(Exception ex, string errorMessage)
        {
            ErrorMessage = errorMessage;
            Ex = ex;
            return this;
        }
    }

}
