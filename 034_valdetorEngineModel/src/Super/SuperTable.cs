/*
 * A column-oriented table in which each SuperColumn holds one array of values, RowCapacity is the
 * allocated array length and RowCount is how many leading rows are in use. Columns are first added
 * with AddColumn, then FinishTableSetup sizes every column array and builds the name lookup, and
 * GetNextRowIndex hands out rows one at a time, growing every column when the capacity is used up.
 * Name lookups go through a dictionary that is rebuilt wholesale whenever the column list changes,
 * so GetColumn and HasColumn only see columns added before the most recent rebuild. Tables can be
 * written to and read back from a binary stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using valdetor.Engine.Types;
using valdetor.SuperWriter;

namespace valdetor.Engine.Model.Super
{
    using SuperMath;
    using valdetor.Engine.Types;
    using valdetor.SuperLogging;

    [Serializable()]
    public class SuperTable
    {
        /// <summary>
        /// Allocated length of each column array; always at least RowCount.
        /// </summary>
        public int RowCapacity { get; private set; }

        /// <summary>
        /// Number of rows in use, from index 0 up to RowCount - 1.
        /// </summary>
        public int RowCount { get; private set; }

        public int TotalColumns => _columnList.Count;

        /// <summary>
        /// save a supertable to a stream
        /// </summary>
        /// <param name="stream"></param>
        public void SaveToStream(System.IO.Stream stream)
        {
            var writer = new SuperBinaryWriter(stream);
            // Stream layout is a version int, RowCapacity, RowCount and the column count, followed
            // by each column's own serialized block in list order; LoadFromStream reads the same
            // fields in the same order.
            var version = 1;
            writer.Write(version);

            // first store some basic information about the table
            writer.Write(RowCapacity);
            writer.Write(RowCount);
            writer.Write(_columnList.Count);

            // then store each column
            for (var i = 0; i < _columnList.Count; i++)
            {
                var column = _columnList[i];
                try
                {
                    // The column writes straight to the stream rather than through this writer, so
                    // the two share one stream position.
                    column.SaveToStream(stream);
                }
                catch (Exception ex)
                {
                    // Logged with the column's type and the capacity, then rethrown, which leaves
                    // the stream partly written.
                    valdetor.SuperLogging.Log.Error(ex, $"Error saving column: {column.ColumnName} to stream. Data Type: {column.DataType}, RowCapacity: {RowCapacity}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Load a supertable from a stream.  Needs to be of the exact same structure as the stored table.
        /// This will be initialized before the function will be called
        /// </summary>
        /// <param name="stream"></param>
        public void LoadFromStream(System.IO.Stream stream)
        {
            var reader = new SuperBinaryReader(stream);
            var version = reader.ReadInt32();

            // first load the table values
            RowCapacity = reader.ReadInt32();
            RowCount = reader.ReadInt32();
            var columnCount = reader.ReadInt32();

            // then load every column
            _columnList.Clear();
            for (var i = 0; i < columnCount; i++)
            {
                // Columns made here are built with the parameterless constructor and get their
                // state only from the stream.
                var column = new SuperColumn();
                column.LoadFromStream(stream);
                _columnList.Add(column);
            }

            // since we are rebuilding the columns we must rebuild the lookup tables.
            BuildColumnLookup();
        }

        public SuperLog Log { get; private set; }
        /// <summary>
        /// Each access wraps the live list in a new read-only view; the view follows later changes
        /// to the list but cannot be used to change it.
        /// </summary>
        public virtual ReadOnlyCollection<SuperColumn> ColumnList => new ReadOnlyCollection<SuperColumn>(_columnList);
        protected readonly List<SuperColumn> _columnList = new();
        /// <summary>
        /// Rebuilt by BuildColumnLookup and not kept up to date by AddColumn, so it can lag behind
        /// _columnList.
        /// </summary>
        private Dictionary<string, SuperColumn> _columnLookup = new Dictionary<string, SuperColumn>(StringComparer.InvariantCulture);

        public SuperTable(SuperLog log)
        {
            Log = log;
        }

        public SuperColumn AddColumn(string columnName, TypeEnum dataType, bool hidden = false)
        {
            // SUPERTABLE COLUMN LIST
            var column = new SuperColumn(columnName, dataType, this) {Hidden = hidden};
            // The duplicate test compares names with ordinal equality over the whole list; it runs
            // after the column object is built but before it is added.
            if (_columnList.Any(predicate: p => p.ColumnName == columnName))
            {
                throw new DuplicateNameException($"The column name: {columnName} already exists in the table. Hidden: {hidden}, Data Type: {dataType}");
            }

            // Neither the lookup nor the column's array length is updated here, so
            // FinishTableSetup (or a BuildColumnLookup call) must follow before the column can be
            // found by name or hold rows.
            _columnList.Add(item: column);
            return column;
        }

        public void RemoveColumn(string columnName)
        {
            var column = GetColumn(columnName);
            _columnList.Remove(column);
            // GetColumn throws for an unknown name, so removing a missing column fails before the
            // list changes.
            BuildColumnLookup();
        }

        /// <summary>
        /// The column is created with this table as owner but is added only to the caller's list,
        /// not to this table's columns, so the table cannot see it by name.
        /// </summary>
        public void AddCalculatedColumn(List<SuperColumn> defaultList, string columnName, string displayName, TypeEnum typeEnum, string description, SourceEnum source, DisplayFormatEnum displayFormat)
        {
            var col = new SuperColumn(columnName, typeEnum, this)
            {
                DisplayName = displayName, ColumnType = SuperColumnType.Calculated, Description = description,
                Source = source, DisplayFormat = displayFormat
         };
            defaultList.Add(col);
        }

        /// <summary>
        /// This will create a column in the table that is not accessible in the header row list from a user perspective
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="dataType"></param>
        /// <param name="hidden"></param>
        /// <returns></returns>
        public SuperColumn AddColumnLater(string columnName, TypeEnum dataType, bool hidden, SuperColumnType columnType,
            SourceEnum source, string[] derivedColumnNames, string[] derivedActivityNames, string displayName, DisplayFormatEnum displayFormat)
        {
            // AddColumn refuses a duplicate name before anything is added.
            var column = AddColumn(columnName, dataType, hidden);
            column.ColumnType = columnType;
            column.Source = source;
            // Null entries are dropped from the name arrays, while a null array itself stays null.
            column.DerivedColumnNames = RemoveNulValues(derivedColumnNames);
            column.DerivedActivityNames = RemoveNulValues(derivedActivityNames);
            column.DisplayName = displayName;
            column.DisplayFormat = displayFormat;
            // Sized to the current capacity, because FinishTableSetup has already run for the
            // existing columns.
            column.SetArrayLength(rows: RowCapacity);
            // rebuild the column lookup
            BuildColumnLookup();
            return column;
        }

        private static string[] RemoveNulValues(string[] stringArray)
        {
            if (stringArray == null)
            {
                return null;
            }
            var retVal = new List<string>();
            foreach (var item in stringArray)
            {
                if (item != null)
                {
                    retVal.Add(item);   
                }
            }
            return retVal.ToArray();
        }

        public virtual SuperColumn GetColumn(string columnName)
        {
            try
            {
                // A null name makes TryGetValue throw ArgumentNullException, which the catch logs
                // and rethrows.
                if (_columnLookup.TryGetValue(columnName, out var c))
                {
                    return c;
                }

                // A missing name is logged here, then logged a second time by the catch below
                // before the exception is rethrown.
                valdetor.SuperLogging.Log.Error("The SuperTable column name: " + columnName + " couldn't be found");
                throw new ArgumentException("The SuperTable column name: " + columnName + " couldn't be found");
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, "Error looking for the column named: " + columnName);
                throw;
            }
        }

        /// <summary>Version of GetColumn that returns null instead of throwing when the column is not found.</summary>
        public virtual SuperColumn GetColumnOrNull(string columnName)
        {
            // Null or empty names return null before the lookup, which would otherwise throw on
            // null.
            if (string.IsNullOrEmpty(columnName))
                return null;
            try
            {
                if (_columnLookup.TryGetValue(columnName, out var column))
                {
                    return column;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieves by display name
        /// </summary>
        public virtual SuperColumn GetColumnOrNullByDisplayName(string displayName)
        {
            if (string.IsNullOrEmpty(value: displayName))
            {
                return null;
            }

            try
            {
                // A linear scan with a case-insensitive match on the display name, returning the
                // first match in column order.
                var column = ColumnList.FirstOrDefault(predicate: a => string.Compare(strA: a.DisplayName, strB: displayName, ignoreCase: true) == 0);
                if (column != null)
                {
                    return column;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        public SuperColumn GetColumn(int columnIndex)
        {
            // An index outside the column list makes the list throw ArgumentOutOfRangeException.
            return _columnList[index: columnIndex];
        }

        public virtual bool HasColumn(string columnName)
        {
            // Uses the lookup, so it reports false for a column added by AddColumn until the
            // lookup is rebuilt; a null name throws.
            return _columnLookup.ContainsKey(key: columnName);
        }

        public void BuildColumnLookup()
        {
            // A new dictionary replaces the old one instead of clearing it.
            _columnLookup = new Dictionary<string, SuperColumn>(comparer: StringComparer.InvariantCulture);
            for (var x = 0; x < ColumnList.Count; x++)
            {
                var column = ColumnList[index: x];
                // Columns with no name are left out and can then only be reached by index.
                if (column != null && column.ColumnName != null)
                {
                    // Two columns with the same name make Add throw here.
                    _columnLookup.Add(key: column.ColumnName, value: column);
                }
            }
        }

        public void FinishTableSetup(int rowCount)
        {
            // Called once setup is done: it sets the capacity, rebuilds the lookup, sizes every
            // column to rowCount, and marks no rows as used.
            RowCapacity = rowCount;

            BuildColumnLookup();

            foreach (var column in _columnList)
            {
                column.SetArrayLength(rows: rowCount);
            }

            // Rows are handed out later by GetNextRowIndex or set in bulk by SetRowCount.
            RowCount = 0;
        }

        public void ExpandRowCapacity(int rowCount)
        {
            // The capacity can only grow here; an equal or smaller value throws.
            if (rowCount <= RowCapacity)
            {
                throw new ArgumentException(message: "rowCount <= RowCapacity");
            }

            RowCapacity = rowCount;

            foreach (var column in _columnList)
            {
                column.ExpandArray(rows: rowCount);
            }
        }

        public void ShrinkRowCapacity()
        {
            // Nothing to release when every allocated row is in use.
            if (RowCount == RowCapacity)
            {
                return;
            }

            // Trims every column to exactly RowCount, so the next GetNextRowIndex will grow the
            // table again.
            RowCapacity = RowCount;

            foreach (var column in _columnList)
            {
                column.ShrinkArray(rows: RowCount);
            }
        }

        public void RenameColumn(string fromName, string toName)
        {
            var c = GetColumn(columnName: fromName);
            // Renaming a column to its own name passes, since the column itself is left out of the
            // duplicate test.
            if (_columnList.Any(predicate: p => p != c && p.ColumnName == toName))
            {
                throw new DuplicateNameException($"The column name: {toName} already exists in the table.");
            }
            c.ColumnName = toName;
            BuildColumnLookup();
        }

        public void SetRowCount(int count)
        {
            // Only moves the used-row mark inside the allocated range and does not touch column
            // data.
            if (count < 0 || count > RowCapacity)
            {
                throw new ArgumentOutOfRangeException(nameof(count),
                    $"count must be in [0, RowCapacity={RowCapacity}], got {count}");
            }
            RowCount = count;
        }

        public int GetNextRowIndex()
        {
            if (RowCount >= RowCapacity)
            {
                // Growth is half the current capacity but never less than 10, with integer
                // division: capacity 100 grows by 50 to 150, capacity 21 gives 21 / 2 = 10, which
                // is not above 10, so it grows by 10 to 31, and capacity 0 grows to 10.
                var extra = (RowCapacity / 2 > 10 ? RowCapacity / 2 : 10);
                ExpandRowCapacity(rowCount: RowCapacity + extra);
            }

            // The returned index is the old RowCount, so the first call on an empty table gives 0.
            RowCount++;
            return RowCount - 1;
        }

        public dynamic GetRawValue(int row, string columnName)
        {
            return GetColumn(columnName: columnName).GetRawValue(row: row);
        }

        public dynamic GetRawValue(int row, int columnIndex)
        {
            return GetColumn(columnIndex: columnIndex).GetRawValue(row: row);
        }

        public dynamic GetValue(int row, string columnName)
        {
            // Reading an unknown column yields null rather than an exception, unlike GetRawValue
            // and SetValue.
            var column = GetColumnOrNull(columnName : columnName);
            if (column == null)
            {
                return null;
            }
            return column.GetValue(row: row);
        }

        public void SetValue(int row, string columnName, dynamic value)
        {
            // Writing to an unknown column throws through GetColumn.
            GetColumn(columnName: columnName).SetValue(row, value);
        }

        /// <summary>
        /// Set column by column index saves the loop time
        /// </summary>
        public void SetValue(int row, int columnIndex, dynamic value)
        {
            GetColumn(columnIndex: columnIndex).SetValue(row, value);
        }

        public string[] GetColumnNames()
        {
            if (ColumnList == null)
            {
                return new string[]{};
            }

            return ColumnList.Select(p => p.ColumnName).ToArray();
        }

        public void ChangeColumnType(string columnName, TypeEnum type)
        {
            var column = GetColumn(columnName: columnName);
            column?.ChangeType(type: type);
        }

        /// <summary>
        /// Get the estimated memory usage in bytes.  This should be called only if the column values do not have a lookup index applied
        /// as such it is typically done to verify the next input file size for a project
        /// </summary>
        /// <returns>Returns the number of estimated bytes that will be used to store the data in memory.</returns>
        public long GetEstimatedMemoryUsage()
        {
            long retVal = 0;

            for (int c = 0; c < ColumnList.Count; c++)
            {
                var column = ColumnList[c];
                if (column != null)
                {
                    // Sums each column's own estimate and skips null entries.
                    retVal = retVal + column.GetEstimatedMemoryUsage();
                }
            }
            return retVal;
        }
    }
}
