/*
 * Holds one parsed CSV row as an object array aligned with the detected columns, so values can be
 * read or written by position or by column name. The constructor builds a name-to-index dictionary
 * once, so a name lookup need not scan the column array. The dictionary and the value array both
 * follow the column order given at construction. Every value starts null until SetValue fills it.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Engine.IO.Csv
{
    internal class SuperCsvRowData
    {
        /// <summary>
        /// One slot per detected column, at the same index as that column in the array.
        /// </summary>
        readonly object[] _data;
        private readonly Dictionary<string, int> _columnDictionary = null;
        private readonly ColumnInfo[] _csvDetectedColumns = null;


        /// <summary>
        /// Throws on a null column or null name, and Dictionary.Add throws on a repeated column
        /// name, so every name must be unique and present.
        /// </summary>
        public SuperCsvRowData(ColumnInfo[] csvDetectedColumns)
        {
            int arraySize = csvDetectedColumns.Length;
            _data = new object[arraySize];

            _csvDetectedColumns = csvDetectedColumns;

            // Build the dictionary of objects to be able to lookup CSV values easier
            _columnDictionary = new Dictionary<string, int>();

            for (int i = 0; i < _csvDetectedColumns.Length; i++)
            {
                var column = _csvDetectedColumns[i];
                System.ArgumentNullException.ThrowIfNull(column, nameof(column));
                System.ArgumentNullException.ThrowIfNull(column.ColumnName);
                
                _columnDictionary.Add(column.ColumnName, i);
            }
        }


        public void SetValue(int index, object value)
            {
                // Only the upper bound is checked here; a negative index reaches the array, which
                // throws IndexOutOfRangeException instead.
                if (index >= _csvDetectedColumns.Length)
                {
                    throw new ArgumentException($"Index is out of range: {index}, Max allowed: {_csvDetectedColumns.Length - 1}");
                }

                _data[index] = value;
            }

        public object GetValue(int index)
        {
            if (index >= _csvDetectedColumns.Length)
            {
                throw new ArgumentException($"Index is out of range: {index}, Max allowed: {_csvDetectedColumns.Length - 1}");
            }

            return _data[index];
        }

        public object GetValue(string columnName)
        {
            int index = GetColumnIndex(columnName);

            if (index >= _csvDetectedColumns.Length)
            {
                throw new ArgumentException($"Index is out of range: {index}, Max allowed: {_csvDetectedColumns.Length - 1}");
            }

            return _data[index];
        }

        /// <summary>
        /// Returns the Column Name. This is faster than initializing an extra column of object[] that references column name instead of a bunch of classes
        /// </summary>
        public string GetColumnName(int index)
        {
            if (index >= _csvDetectedColumns.Length)
            {
                throw new ArgumentException($"Index is out of range: {index}, Max allowed: {_csvDetectedColumns.Length - 1}");
            }

            var column = _csvDetectedColumns[index];
            System.ArgumentNullException.ThrowIfNull(column, nameof(column));
            System.ArgumentNullException.ThrowIfNull(column.ColumnName);
            
            return column.ColumnName;
        }

        public int GetColumnIndex(string columnName)
        {
            // The dictionary uses the default string comparer, so "CaseId" and "caseid" count as
            // different columns.
            if (_columnDictionary.TryGetValue(columnName, out int index))
            {
                return index;
            }

            throw new ArgumentException("Can't find columnName");
        }
        /// <summary>
        /// True when the named column holds a non-null value; an unknown name throws rather than
        /// returning false.
        /// </summary>
        public bool HasValueFor(string caseIdColumnName)
        {
            return (GetValue(caseIdColumnName) != null);
        }
    }
}
