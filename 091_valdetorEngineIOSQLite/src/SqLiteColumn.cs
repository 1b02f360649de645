/*
 * Maps a source column to a SQLite column. It keeps the original name and .NET type, the chosen
 * SQLite type, and a sanitized lowercase name computed once at construction. The constants are
 * type names a caller can assign to DataType.
 */
using System;
using System.Text.RegularExpressions;

namespace valdetor.Engine.IO.SQLite
{
    public class SqLiteColumn
    {
        public const string TEXT = "TEXT";
        public const string INTEGER = "INTEGER";
        public const string REAL = "REAL";
        public const string BLOB = "BLOB";
        public const string NUMERIC = "NUMERIC";
        public const string DATETIME = "DATETIME";

        /// <summary>
        /// Fixed in the constructor; later changes to OriginalColumnName do not update ColumnName.
        /// </summary>
        private readonly string _validColumnName;
        private readonly Type _originalDataType;

        public SqLiteColumn(string originalColumnName, Type originalDataType, string dataType)
        {
            DataType = dataType;
            OriginalColumnName = originalColumnName;
            _originalDataType = originalDataType;
            _validColumnName = ConvertToValidSQLiteColumnName(originalColumnName);
        }

        /// <summary>
        /// Example: "1st Name!" becomes "1st_Name_", gains a leading underscore because it starts
        /// with a digit, and ends as "_1st_name_". Non-ASCII letters also turn into underscores.
        /// </summary>
        public static string ConvertToValidSQLiteColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                throw new ArgumentException("Column name cannot be null or empty.");

            // Replace invalid characters with underscores
            string validName = Regex.Replace(columnName, @"[^A-Za-z0-9_]", "_");

            // Ensure it doesn't start with a digit
            if (char.IsDigit(validName[0]))
                validName = "_" + validName;

            return validName.ToLowerInvariant();  // Convert to lowercase for consistency
        }

        /// <summary>
        /// Wraps the name as given in square-bracket quoting.
        /// </summary>
        public static string SurroundBy(string columnName)
        {
            return "[" + columnName + "]";
        }
        public string OriginalColumnName { get; set; }

        public Type OriginalDataType { get { return _originalDataType; } }

        public string DataType { get; set; }

        public string ColumnName { get { return _validColumnName; } }

        public object ColumnNameWithBrackets { get { return SurroundBy(_validColumnName); } }
    }
}
