/*
 * Holds one row of named values and looks up a value by column name, ignoring case. Entries with
 * null column names are dropped when the row is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.TranformData
{
    public class ConvertedRowData
    {
        private readonly Dictionary<string, NamedObject> _fastLookup;

        public NamedObject[] NamedObjects { get; private set; }

        public ConvertedRowData(NamedObject[] namedObjects)
        {
            NamedObjects = namedObjects
                .Where(p => p.ColumnName != null)
                .ToArray();

            // Keys are lowercased names, so two columns differing only in case, such as "Id" and
            // "ID", make ToDictionary throw.
            _fastLookup = NamedObjects.ToDictionary(
                namedObject => namedObject.ColumnName.ToLower(),
                namedObject => namedObject);
        }

        /// <summary>
        /// Returns null both for an unknown column and for a column whose value is null.
        /// </summary>
        public object FastFindValue(string columnName)
        {
            if (columnName == null)
                return null;

            if (_fastLookup.TryGetValue(columnName.ToLower(), out var result))
            {
                return result.Value;
            }

            return null;
        }

    }
}
