/*
 * Holds one column of a table as a single typed array chosen by DataType. String values are kept
 * as int indexes into the owning log's string cache, reached through the parent table. GetValue,
 * SetValue and GetRawValue each switch on DataType to reach the one array in use. SetArrayLength,
 * ExpandArray, ShrinkArray and ChangeType size or replace that array, and ConvertColumnDataType
 * rewrites the values into Single or String storage and drops the old array. SaveToStream and
 * LoadFromStream move the column through a versioned binary layout. The string paths need the
 * table to be supplied first, by the three-argument constructor or SetTable.
 */
using valdetor.Engine.Types;
using valdetor.SuperWriter;
using valdetor.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// Only the array that DataType names is meant to hold data, and the row accessors switch on
    /// DataType and touch only that array. Neither constructor allocates storage, so
    /// SetArrayLength, LoadFromStream or a conversion must run before values can be read or
    /// written; until then the accessors throw.
    /// </summary>
    [System.Serializable]
    public sealed class SuperColumn
    {
        /// <summary>
        /// This is an array of indexes into the StringLog
        /// Use Log.StringLog.GetText(stringArray[row]) to get the string
        /// </summary>
        int[] StringArray;

        /// <summary>
        /// An array of integers.
        /// used if the column is a Int array value
        /// </summary>
        int?[] Int32Array;

        /// <summary>
        /// An array of DateTime values.
        /// used if the column is a DateTime value
        /// </summary>
        DateTime?[] DateTimeArray;

        /// <summary>
        /// An array of Boolean values.
        /// used if the column is a Boolean value
        /// </summary>
        bool?[] BooleanArray;

        /// <summary>
        /// An array of single precision values.
        /// used if the column is a Single value
        /// </summary>
        float?[] SingleArray;

        /// <summary>
        /// An array of 64 bit long values.
        /// used if the column is a Int64 value
        /// </summary>
        long?[] Int64Array;

        /// <summary>
        /// An array of double precision values.
        /// used if the column is a Double value
        /// </summary>
        double?[] DoubleArray;

        /// <summary>
        /// An array of GUID values.
        /// used if the column is a Guid value
        /// </summary>
        Guid?[] GuidArray;

        /// <summary>
        /// An array of TimeSpan values.
        /// used if the column is a TimeSpan value
        /// </summary>
        TimeSpan?[] TimeSpanArray;

        /// <summary>
        /// Parent table. Text is turned into cache indexes and back only through
        /// _table.Log.StringCache, so String reads and writes, ConvertToSingle from String and
        /// ConvertToString all throw when this is null. It is set by the three-argument constructor
        /// or SetTable, and it is neither written by SaveToStream nor read by LoadFromStream.
        /// </summary>
        SuperTable _table;

        /// <summary>
        /// Backing value for DisplayName, where null means fall back to ColumnName. SaveToStream
        /// writes this field rather than DisplayName, so the fallback is never stored as an
        /// explicit display name and a reloaded column still follows ColumnName.
        /// </summary>
        private string _displayName = null;

        /// <summary>
        /// Column name from the original data import.
        /// This is used in the tables
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Type of the data included in this column
        /// </summary>
        public TypeEnum DataType { get; set; }

        /// <summary>
        /// Int32, Int64, Double and Single count as numeric. Int32 and Int64 are also categorical
        /// by IsCategorical, and DateTime, Guid, TimeSpan, String and Boolean are not numeric.
        /// </summary>
        public bool IsNumeric()
        {
            return (DataType == TypeEnum.Int32 ||
                DataType == TypeEnum.Int64 ||
                DataType == TypeEnum.Double ||
                DataType == TypeEnum.Single);
        }

        /// <summary>
        /// Where this column came from
        /// </summary>
        public SourceEnum Source { get; set; }

        /// <summary>
        /// Saved by SaveToStream and restored by LoadFromStream from stream version 2 on. An older
        /// stream leaves the current value as it was.
        /// </summary>
        public bool Hidden
        {
            get; set;
        }

        /// <summary>
        /// Column name for display purposes
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Only null triggers the fallback; an empty display name is returned as it is.
                // Setting the property back to null is the way to return to ColumnName.
                if (_displayName == null)
                    return ColumnName;
                return _displayName;
            }

            set
            {
                _displayName = value;
            }
        }

        public string GetColumnName()
        {
            // Throws ArgumentNullException naming ColumnName when no name is set, for callers that
            // need a non-null name. Reading the ColumnName property directly returns null instead.
            System.ArgumentNullException.ThrowIfNull(ColumnName, nameof(ColumnName));
            return ColumnName;
        }

        public string GetDisplayName()
        {
            // DisplayName already falls back to ColumnName, so this throws only when both the
            // display name and the column name are null.
            System.ArgumentNullException.ThrowIfNull(DisplayName, nameof(DisplayName));
            return DisplayName;
        }

        /// <summary>
        /// The calculated, derived and conformance flags all read ColumnType, so at most one of
        /// them is true at a time. Only the log's own "~calc~" columns are worked out on read and
        /// hold no values; a Calculated column an operator adds with AddColumnLater stores its values.
        /// </summary>
        public bool IsCalculated => ColumnType == SuperColumnType.Calculated && ColumnName != null && ColumnName.StartsWith("~calc~", StringComparison.Ordinal);

        /// <summary>
        /// Derived, like ConformanceIssue, is read straight from ColumnType with no check on the
        /// name, unlike IsCalculated.
        /// </summary>
        public bool IsDerived => ColumnType == SuperColumnType.Derived;

        public string? Description { get; set; }

        /// <summary>
        /// Names of other columns this column is built from. GetDerivedColumnsExpanded requires
        /// this to be non-null, and LoadFromStream restores it only from stream version 5 on.
        /// </summary>
        public string [] DerivedColumnNames { get; set; }

        /// <summary>
        /// Saved and loaded alongside DerivedColumnNames; no other member of this class reads it.
        /// </summary>
        public string [] DerivedActivityNames { get; set; }

        /// <summary>
        /// Saved as an int and restored only from stream version 6 on.
        /// </summary>
        public DisplayFormatEnum DisplayFormat { get; set; }

        public bool ConformanceIssue => ColumnType == SuperColumnType.ConformanceIssue;

        /// <summary>
        /// Can be set directly. From stream version 8 on, LoadFromStream reads this as an int after
        /// the older boolean flags, so the stored value wins over them.
        /// </summary>
        public SuperColumnType ColumnType { get; set; }

        public bool IsCategorical
        {
            get
            {
                // String, Int64, Int32 and Boolean are categorical, while DateTime, Guid,
                // TimeSpan, Single and Double are not. An Int32 or Int64 column is therefore both
                // categorical and numeric.
                if (DataType == TypeEnum.String || DataType == TypeEnum.Int64 || DataType == TypeEnum.Int32 ||
                    DataType == TypeEnum.Boolean)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Default constructor for a Super Column
        /// </summary>
        public SuperColumn()
        {
        }

        /// <summary>
        /// Creates a new Super Column to hold an array of data. This is a generic super column to hold an array of data.
        /// The type of data is specified in the dataType field
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="dataType"></param>
        /// <param name="table"></param>
        public SuperColumn(string columnName, TypeEnum dataType, SuperTable table)
        {
            // No array is allocated here. Call SetArrayLength with the row count first; until then
            // SetValue and GetValue throw IndexOutOfRangeException on the null array.
            ColumnName = columnName;
            DataType = dataType;
            // Needed by String columns, whose values pass through the table's log string cache.
            _table = table;
        }

        public Type GetLanguageType()
        {
            // Reports the non-nullable element type even though every array stores nullable
            // values. A String column reports string, although its array holds int cache indexes.
            Type returnType = null;
            switch (DataType)
            {
                case TypeEnum.String:
                    returnType = typeof(string);
                    break;
                case TypeEnum.Int32:
                    returnType = typeof(Int32);
                    break;
                case TypeEnum.DateTime:
                    returnType = typeof(DateTime);
                    break;
                case TypeEnum.Boolean:
                    returnType = typeof(Boolean);
                    break;
                case TypeEnum.Single:
                    returnType = typeof(Single);
                    break;
                case TypeEnum.Int64:
                    returnType = typeof(Int64);
                    break;
                case TypeEnum.Double:
                    returnType = typeof(Double);
                    break;
                case TypeEnum.Guid:
                    returnType = typeof(Guid);
                    break;
                case TypeEnum.TimeSpan:
                    returnType = typeof(TimeSpan);
                    break;
                default:
                    // A DataType outside the nine stored kinds throws instead of returning null.
                    throw new ArgumentException($"Unknown type: {DataType}");
            }
            return returnType;
        }

        /// <summary>
        /// Convert the data type of a column to a new type *IF* the conversion is required. The data is copied and converted.
        /// </summary>
        /// <param name="newDataType"></param>
        /// <returns>false - IF there is no processing required and nothing was done. true if a new data type was created</returns>
        internal bool ConvertColumnDataType(TypeEnum newDataType)
        {
            // Only Single and String are conversion targets; any other newDataType returns false
            // without touching the column. The private converters replace the data array and
            // DataType together and null the old array, so afterwards only the new array holds
            // values.
            switch (newDataType)
            {
                case TypeEnum.Single:
                    return ConvertToSingle();

                case TypeEnum.String:
                    return ConvertToString();
            }
            return false;
        }

        private bool ConvertToSingle()
        {
            // DateTime, Guid and TimeSpan source types match no case, so they fall through to
            // return false and stay unchanged.
            switch (DataType)
            {
                case TypeEnum.String:
                    {
                        // Each source case first checks that its array exists. A column of that
                        // type that was never sized throws ArgumentNullException before anything
                        // changes.
                        if (StringArray == null)
                            throw new ArgumentNullException("StringArray");
                        if (_table == null)
                            throw new ArgumentNullException("_table");
                        SingleArray = new float?[StringArray.Length];
                        for (int i = 0; i < StringArray.Length; i++)
                        {
                            // Text is read through the log's string cache and parsed with the
                            // invariant culture. Empty text or text that is not a number stays null.
                            string x = _table.Log.StringCache.GetText(StringArray[i]);
                            // Float plus AllowThousands accepts a sign, a decimal point, an
                            // exponent and comma group separators. For example, "1,234.5" parses
                            // to 1234.5 and "2e3" parses to 2000.
                            if (float.TryParse(x, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float value))
                            {
                                SingleArray[i] = value;
                            }
                        }
                        // DataType switches only after every row is parsed. An exception from the
                        // cache lookup therefore leaves DataType as String with StringArray still
                        // in place.
                        DataType = TypeEnum.Single;
                        StringArray = null;
                        return true;
                    }
                case TypeEnum.Int32:
                    {
                        if (Int32Array == null)
                            throw new ArgumentNullException("Int32");
                        SingleArray = new float?[Int32Array.Length];
                        for (int i = 0; i < Int32Array.Length; i++)
                        {
                            // Casting int? to float? keeps null as null. Magnitudes above 16777216
                            // can round; for example, 16777217 becomes 16777216.
                            SingleArray[i] = (float?)Int32Array[i];
                        }
                        DataType = TypeEnum.Single;
                        Int32Array = null;
                        return true;
                    }
                case TypeEnum.Int64:
                    {
                        if (Int64Array == null)
                            throw new ArgumentNullException("Int64Array");
                        SingleArray = new float?[Int64Array.Length];
                        for (int i = 0; i < Int64Array.Length; i++)
                        {
                            // Uses the same nullable cast as the Int32 case. Large longs round to
                            // the nearest float, so nearby large values can map to the same
                            // result.
                            SingleArray[i] = (float?)Int64Array[i];
                        }
                        DataType = TypeEnum.Single;
                        Int64Array = null;
                        return true;
                    }
                case TypeEnum.Boolean:
                    {
                        if (BooleanArray == null)
                            throw new ArgumentNullException("BooleanArray");
                        SingleArray = new float?[BooleanArray.Length];
                        for (int i = 0; i < BooleanArray.Length; i++)
                        {
                            // true becomes 1.0f and false becomes 0.0f, while null skips both
                            // branches and stays null in the new array.
                            bool? x = BooleanArray[i];
                            if (x != null)
                            {
                                if (x.Value)
                                {
                                    SingleArray[i] = 1.0f;
                                }
                                else
                                {
                                    SingleArray[i] = 0.0f;
                                }
                            }
                        }
                        DataType = TypeEnum.Single;
                        BooleanArray = null;
                        return true;
                    }
                // Already Single, so this returns true and leaves SingleArray as it is, without
                // the null check the other cases make.
                case TypeEnum.Single:
                    return true;
                case TypeEnum.Double:
                    {
                        if (DoubleArray == null)
                            throw new ArgumentNullException("DoubleArray");
                        SingleArray = new float?[DoubleArray.Length];
                        for (int i = 0; i < DoubleArray.Length; i++)
                        {
                            double? x = DoubleArray[i];
                            if (x != null)
                            {
                                // Narrowing to float keeps about seven significant digits.
                                // Magnitudes beyond float's range become positive or negative
                                // infinity.
                                SingleArray[i] = (float?)x.Value;
                            }
                        }
                        DataType = TypeEnum.Single;
                        DoubleArray = null;
                        return true;
                    }
            }
            return false;
        }

        private bool ConvertToString()
        {
            // Only Int32 and Int64 sources are converted. A column that is already String, or of
            // any other type, returns false unchanged.
            switch (DataType)
            {
                case TypeEnum.Int32:
                    {
                        if (Int32Array == null)
                            throw new ArgumentNullException("Int32Array");
                        if (_table == null)
                            throw new ArgumentNullException("_table");
                        StringArray = new int[Int32Array.Length];
                        // String interpolation formats with the current culture. The text is built
                        // even for null rows but is passed to the cache only when the value is not
                        // null; for example, 42 becomes "42" and is stored as its cache index.
                        for (int i = 0; i < Int32Array.Length; i++)
                        {
                            // A null value is stored as -1, the no-value index. Other values are
                            // formatted and looked up in the cache like any other text.
                            string x = $"{Int32Array[i]}";
                            StringArray[i] = Int32Array[i] == null ? -1 : _table.Log.StringCache.FindIndexOrAdd(x);
                        }
                        // DataType switches only after every row has an index, so a failed cache
                        // lookup leaves the column typed as Int32.
                        DataType = TypeEnum.String;
                        Int32Array = null;
                        return true;
                    }
                case TypeEnum.Int64:
                    {
                        if (Int64Array == null)
                            throw new ArgumentNullException("Int32Array");
                        if (_table == null)
                            throw new ArgumentNullException("_table");
                        StringArray = new int[Int64Array.Length];
                        for (int i = 0; i < Int64Array.Length; i++)
                        {
                            // Handles rows the same way as the Int32 case: null becomes -1, and
                            // any other value is formatted and stored as its cache index.
                            string x = $"{Int64Array[i]}";
                            StringArray[i] = Int64Array[i] == null ? -1 : _table.Log.StringCache.FindIndexOrAdd(x);
                        }
                        DataType = TypeEnum.String;
                        Int64Array = null;
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Writes this column to a stream in a binary format.
        /// </summary>
        /// <param name="stream"></param>
        public void SaveToStream(System.IO.Stream stream)
        {
            // The layout, in order, is the version, the name, DataType as an int, the one array
            // DataType selects, then the attribute fields. LoadFromStream reads in this exact
            // order and gates later fields on the version. A new field must therefore go at the
            // end with a higher version, and both methods must change together.
            SuperBinaryWriter binaryWriter = new SuperBinaryWriter(stream);
            // Version 8 tells LoadFromStream that every field it knows about is present, including
            // the final ColumnType int.
            int Version = 8;
            binaryWriter.Write(Version);

            // Save column attributes
            binaryWriter.Write(ColumnName);
            // Enums are written as their int values, so their members must keep their numbers for
            // saved streams to load back as the same values.
            binaryWriter.Write((int)DataType);

            // A DataType outside these cases writes no array, and LoadFromStream reads no array
            // for that value either.
            switch (DataType)
            {
                case TypeEnum.String:
                    binaryWriter.Write(StringArray);
                    break;
                case TypeEnum.Int32:
                    binaryWriter.Write(Int32Array);
                    break;
                case TypeEnum.DateTime:
                    binaryWriter.Write(DateTimeArray);
                    break;
                case TypeEnum.Boolean:
                    binaryWriter.Write(BooleanArray);
                    break;
                case TypeEnum.Single:
                    binaryWriter.Write(SingleArray);
                    break;
                case TypeEnum.Int64:
                    binaryWriter.Write(Int64Array);
                    break;
                case TypeEnum.Double:
                    binaryWriter.Write(DoubleArray);
                    break;

                case TypeEnum.Guid:
                    binaryWriter.Write(GuidArray);
                    break;
                case TypeEnum.TimeSpan:
                    binaryWriter.Write(TimeSpanArray);
                    break;
            }

            binaryWriter.Write(Hidden);
            binaryWriter.Write((int)Source);
            // WriteUsingNull pairs with ReadUsingNull on load, so a null display name or
            // description comes back as null.
            binaryWriter.WriteUsingNull(_displayName, typeof(string));
            // The three boolean flags are still written even though ColumnType follows at the end.
            // Their positions keep the layout readable by the version checks in LoadFromStream,
            // and the final ColumnType int then overrides what the flags set.
            binaryWriter.Write(IsCalculated);
            binaryWriter.WriteUsingNull(Description, typeof(string));
            binaryWriter.Write(IsDerived);
            binaryWriter.Write(DerivedColumnNames);
            binaryWriter.Write(DerivedActivityNames);
            binaryWriter.Write((int)DisplayFormat);
            binaryWriter.Write(ConformanceIssue);
            binaryWriter.Write((int)ColumnType);
        }

        /// <summary>
        /// Method allows the app to report back on the amount of space it thinks it is using for the column.
        /// </summary>
        /// <returns>Returns the estimated memory usage</returns>
        internal long GetEstimatedMemoryUsage()
        {
            // Each per-row figure is the element's value size plus one byte: 4 + 1 for int?, 16 +
            // 1 for Guid?, and 4 for the plain int indexes of a String column. A Guid column of
            // 1,000 rows reports 17,000. Text held in the string cache and array overhead are not
            // counted, and a null array gives 0.
            long value = 0;

            switch (DataType)
            {
                case TypeEnum.String:
                    if (StringArray != null)
                        value = StringArray.Length * 4;
                    break;

                case TypeEnum.Int32:
                    if (Int32Array != null)
                        value = Int32Array.Length * 5;
                    break;

                case TypeEnum.DateTime:
                    if (DateTimeArray != null)
                        value = DateTimeArray.Length * 9;
                    break;

                case TypeEnum.Boolean:
                    if (BooleanArray != null)
                        value = BooleanArray.Length * 2;
                    break;

                case TypeEnum.Single:
                    if (SingleArray != null)
                        value = SingleArray.Length * 5;
                    break;

                case TypeEnum.Int64:
                    if (Int64Array != null)
                        value = Int64Array.Length * 9;
                    break;

                case TypeEnum.Double:
                    if (DoubleArray != null)
                        value = DoubleArray.Length * 9;
                    break;

                case TypeEnum.Guid:
                    if (GuidArray != null)
                        value = GuidArray.Length * 17;
                    break;

                case TypeEnum.TimeSpan:
                    if (TimeSpanArray != null)
                        value = TimeSpanArray.Length * 9;
                    break;
            }

            return value;
        }

        /// <summary>
        /// Return a list of all the derived column names for this column. If this column has any derived column names then this column is expanded to include those column names.
        /// </summary>
        /// <returns></returns>
        public string [] GetDerivedColumnsExpanded(SuperLog log)
        {
            // Expands one level only. Each listed name the log has is added, followed by that
            // column's own DerivedColumnNames, which are added without a HasColumn check; names
            // the log lacks are dropped. For example, with [A, B], only A in the log and A listing
            // [C], the result is [A, C]. Duplicates are kept.
            List<string> output = new List<string>();
            System.ArgumentNullException.ThrowIfNull(DerivedColumnNames, nameof(DerivedColumnNames));
            foreach (string columnName in DerivedColumnNames)
            {
                if (log.HasColumn(columnName))
                {
                    output.Add(columnName);
                    SuperColumn column = log.GetColumn(columnName);
                    // HasColumn has already returned true here, so a null from GetColumn throws
                    // rather than being skipped.
                    System.ArgumentNullException.ThrowIfNull(column, nameof(column));
                    if (column.DerivedColumnNames != null)
                        output.AddRange(column.DerivedColumnNames);
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Loads this column from a Stream.
        /// </summary>
        /// <param name="stream"></param>
        public void LoadFromStream(System.IO.Stream stream)
        {
            // Only the array named by the stored DataType is assigned. The other arrays, and any
            // field the stored version does not carry, keep their values from before the call, so
            // loading into a new instance gives defaults for them.
            SuperBinaryReader binaryReader = new SuperBinaryReader(stream);
            // Each later block reads only when the stored version is high enough. For example, a
            // version 3 stream supplies Hidden, Source, the display name, the calculated flag and
            // Description, but leaves the derived names, DisplayFormat and later fields untouched.
            int Version = binaryReader.ReadInt32();

            ColumnName = binaryReader.ReadString();
            DataType = (TypeEnum)binaryReader.ReadInt32();

            switch (DataType)
            {
                case TypeEnum.String:
                    // String columns hold plain int indexes, so a non-nullable array is read here;
                    // the other types use the nullable readers.
                    StringArray = binaryReader.ReadInt32Array();
                    break;
                case TypeEnum.Int32:
                    Int32Array = binaryReader.ReadNullableInt32Array();
                    break;
                case TypeEnum.DateTime:
                    DateTimeArray = binaryReader.ReadNullableDateTimeArray();
                    break;
                case TypeEnum.Boolean:
                    BooleanArray = binaryReader.ReadNullableBoolArray();
                    break;
                case TypeEnum.Single:
                    SingleArray = binaryReader.ReadNullableSingleArray();
                    break;
                case TypeEnum.Int64:
                    Int64Array = binaryReader.ReadNullableInt64Array();
                    break;
                case TypeEnum.Double:
                    DoubleArray = binaryReader.ReadNullableDoubleArray();
                    break;

                case TypeEnum.Guid:
                    GuidArray = binaryReader.ReadNullableGuidArray();
                    break;

                case TypeEnum.TimeSpan:
                    TimeSpanArray = binaryReader.ReadNullableTimeSpanArray();
                    break;
            }

            if (Version >= 2)
            {
                Hidden = binaryReader.ReadBoolean();
                Source = (SourceEnum)binaryReader.ReadInt32();
            }

            if (Version >= 3)
            {
                _displayName = (string)binaryReader.ReadUsingNull(typeof(string));
                // The flags from versions 3, 4 and 7 each set ColumnType only when true, and they
                // are applied in that order. A later true flag replaces an earlier one, and a
                // false flag leaves ColumnType as it was.
                var isCalculated = binaryReader.ReadBoolean();
                if (isCalculated == true)
                    ColumnType = SuperColumnType.Calculated;
                Description = (string)binaryReader.ReadUsingNull(typeof(string));
            }

            if (Version >= 4)
            {
                var isDerived = binaryReader.ReadBoolean();
                if (isDerived == true)
                    ColumnType = SuperColumnType.Derived;
            }

            if (Version >= 5)
            {
                DerivedColumnNames = binaryReader.ReadStringArray();
                DerivedActivityNames = binaryReader.ReadStringArray();
            }

            if (Version >= 6)
            {
                DisplayFormat = (DisplayFormatEnum)binaryReader.ReadInt32();
            }

            if (Version >= 7)
            {
                var isConformanceIssue = binaryReader.ReadBoolean();
                if (isConformanceIssue == true)
                    ColumnType = SuperColumnType.ConformanceIssue;
            }

            if (Version >= 8)
            {
                // From version 8 on, the stored ColumnType overwrites whatever the boolean flags
                // set, so it is the value that counts for streams written by SaveToStream.
                ColumnType = (SuperColumnType)binaryReader.ReadInt32();
            }
        }

        /// <summary>
        /// Method is used to set a value in the column at a specific row. The type of data stored in the column must match the type of the value.
        /// Also the column must NOT be a calculated column.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="value"></param>
        public void SetValue(int row, dynamic value)
        {
            // IsCalculated needs both the Calculated type and the "~calc~" name prefix. A
            // Calculated column without the prefix is written like any other column.
            if (IsCalculated)
                throw new ArgumentException("SetValue cannot be called on a calculated column");

            switch (DataType)
            {
                case TypeEnum.String:
                    {
                        // Only the upper bound is checked here. A negative row still throws
                        // IndexOutOfRangeException from the array access itself.
                        if (StringArray == null || row >= StringArray.Length)
                        {
                            throw new IndexOutOfRangeException("StringArray is null or index is out of range.");
                        }
                        // value is dynamic, so string.IsNullOrEmpty binds at run time and expects
                        // a string. Null and empty text both store -1, so writing "" and then
                        // calling GetValue returns null, not an empty string.
                        if (string.IsNullOrEmpty(value))
                        {
                            StringArray[row] = -1; // Assuming -1 is the null representation in StringArray
                        }
                        else
                        {
                            if (_table == null)
                                throw new IndexOutOfRangeException("_table is null");
                            // Any other text is stored as the index FindIndexOrAdd returns from
                            // the log's string cache.
                            StringArray[row] = _table.Log.StringCache.FindIndexOrAdd(value);
                        }
                        break;
                    }

                case TypeEnum.Int32:
                    {
                        if (Int32Array == null || row >= Int32Array.Length)
                        {
                            throw new IndexOutOfRangeException("Int32Array is null or index is out of range.");
                        }
                        // The dynamic value converts to int? at run time. A value whose runtime
                        // type has no implicit conversion, such as a long or a string, fails with
                        // a runtime binder exception instead of being coerced.
                        Int32Array[row] = value;
                        break;
                    }

                case TypeEnum.DateTime:
                    {
                        if (DateTimeArray == null || row >= DateTimeArray.Length)
                        {
                            throw new IndexOutOfRangeException("DateTimeArray is null or index is out of range.");
                        }
                        // At run time this slot accepts only a DateTime or null.
                        DateTimeArray[row] = value;
                        break;
                    }

                case TypeEnum.Boolean:
                    {
                        if (BooleanArray == null || row >= BooleanArray.Length)
                        {
                            throw new IndexOutOfRangeException("BooleanArray is null or index is out of range.");
                        }
                        BooleanArray[row] = value;
                        break;
                    }

                case TypeEnum.Single:
                    {
                        if (SingleArray == null || row >= SingleArray.Length)
                        {
                            throw new IndexOutOfRangeException("SingleArray is null or index is out of range.");
                        }
                        // An int or a long converts implicitly to float?, so SetValue(row, 3)
                        // stores 3.0f. A double has no implicit conversion to float and fails.
                        SingleArray[row] = value;
                        break;
                    }

                case TypeEnum.Int64:
                    {
                        if (Int64Array == null || row >= Int64Array.Length)
                        {
                            throw new IndexOutOfRangeException("Int64Array is null or index is out of range.");
                        }
                        Int64Array[row] = value;
                        break;
                    }

                case TypeEnum.Double:
                    {
                        if (DoubleArray == null || row >= DoubleArray.Length)
                        {
                            throw new IndexOutOfRangeException("DoubleArray is null or index is out of range.");
                        }
                        // Ints, longs and floats convert implicitly to double?, but a decimal or a
                        // string does not.
                        DoubleArray[row] = value;
                        break;
                    }

                case TypeEnum.Guid:
                    {
                        if (GuidArray == null || row >= GuidArray.Length)
                        {
                            throw new IndexOutOfRangeException("GuidArray is null or index is out of range.");
                        }
                        GuidArray[row] = value;
                        break;
                    }

                case TypeEnum.TimeSpan:
                    {
                        if (TimeSpanArray == null || row >= TimeSpanArray.Length)
                        {
                            throw new IndexOutOfRangeException("TimeSpanArray is null or index is out of range.");
                        }
                        TimeSpanArray[row] = value;
                        break;
                    }

                default:
                    throw new ArgumentException($"Unknown type: {DataType}");
            }
        }

        /// <summary>
        /// Get a value from this column
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="IndexOutOfRangeException"></exception>
        public Object GetValue(int row)
        {
            // The log's calculated columns hold no stored values, so reading one here throws
            // instead of returning null.
            if (IsCalculated)
                throw new ArgumentException("GetValue cannot be called on a calculated column");

            switch (DataType)
            {
                case TypeEnum.String:
                    {
                        if (StringArray == null || row >= StringArray.Length)
                        {
                            throw new IndexOutOfRangeException("StringArray is null or index is out of range.");
                        }
                        var x = StringArray[row];
                        // -1 is the no-value index written by SetArrayLength, ExpandArray and
                        // SetValue. It returns null without touching the cache and without needing
                        // the table.
                        if (x == -1)
                            return null;
                        if (_table == null)
                            throw new IndexOutOfRangeException("_table is null");
                        return _table.Log.StringCache.GetText(x);
                    }

                case TypeEnum.Int32:
                    {
                        if (Int32Array == null || row >= Int32Array.Length)
                        {
                            throw new IndexOutOfRangeException("Int32Array is null or index is out of range.");
                        }
                        // The nullable value is boxed, so a null slot returns null and a set slot
                        // returns a boxed int that callers can cast straight to int.
                        return Int32Array[row];
                    }

                case TypeEnum.DateTime:
                    {
                        if (DateTimeArray == null || row >= DateTimeArray.Length)
                        {
                            throw new IndexOutOfRangeException("DateTimeArray is null or index is out of range.");
                        }
                        return DateTimeArray[row];
                    }

                case TypeEnum.Boolean:
                    {
                        if (BooleanArray == null || row >= BooleanArray.Length)
                        {
                            throw new IndexOutOfRangeException("BooleanArray is null or index is out of range.");
                        }
                        return BooleanArray[row];
                    }

                case TypeEnum.Single:
                    {
                        if (SingleArray == null || row >= SingleArray.Length)
                        {
                            throw new IndexOutOfRangeException("SingleArray is null or index is out of range.");
                        }
                        return SingleArray[row];
                    }

                case TypeEnum.Int64:
                    {
                        if (Int64Array == null || row >= Int64Array.Length)
                        {
                            throw new IndexOutOfRangeException("Int64Array is null or index is out of range.");
                        }
                        return Int64Array[row];
                    }

                case TypeEnum.Double:
                    {
                        if (DoubleArray == null || row >= DoubleArray.Length)
                        {
                            throw new IndexOutOfRangeException("DoubleArray is null or index is out of range.");
                        }
                        return DoubleArray[row];
                    }

                case TypeEnum.Guid:
                    {
                        if (GuidArray == null || row >= GuidArray.Length)
                        {
                            throw new IndexOutOfRangeException("GuidArray is null or index is out of range.");
                        }
                        return GuidArray[row];
                    }

                case TypeEnum.TimeSpan:
                    {
                        if (TimeSpanArray == null || row >= TimeSpanArray.Length)
                        {
                            throw new IndexOutOfRangeException("TimeSpanArray is null or index is out of range.");
                        }
                        return TimeSpanArray[row];
                    }

                default:
                    throw new ArgumentException($"Unknown type: {DataType}");
            }
        }

        /// <summary>
        /// Return the number of rows in the this column's data array.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public int GetRowCount()
        {
            // Reports the length of the array DataType selects. A column that was never sized
            // throws ValdetorEngineException instead of returning 0.
            switch (DataType)
            {
                case TypeEnum.String:
                    return (StringArray ?? throw new ValdetorEngineException("StringArray is null")).Length;

                case TypeEnum.Int32:
                    return (Int32Array ?? throw new ValdetorEngineException("Int32Array is null")).Length;

                case TypeEnum.DateTime:
                    return (DateTimeArray ?? throw new ValdetorEngineException("DateTimeArray is null")).Length;

                case TypeEnum.Boolean:
                    return (BooleanArray ?? throw new ValdetorEngineException("BooleanArray is null")).Length;

                case TypeEnum.Single:
                    return (SingleArray ?? throw new ValdetorEngineException("SingleArray is null")).Length;

                case TypeEnum.Int64:
                    return (Int64Array ?? throw new ValdetorEngineException("Int64Array is null")).Length;

                case TypeEnum.Double:
                    return (DoubleArray ?? throw new ValdetorEngineException("DoubleArray is null")).Length;

                case TypeEnum.Guid:
                    return (GuidArray ?? throw new ValdetorEngineException("GuidArray is null")).Length;

                case TypeEnum.TimeSpan:
                    return (TimeSpanArray ?? throw new ValdetorEngineException("TimeSpanArray is null")).Length;

                default:
                    throw new ArgumentException($"Unknown type: {DataType}");
            }
        }

        /// <summary>
        /// Method returns the raw value in this column. The raw value is the index ID for String columns.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="IndexOutOfRangeException"></exception>
        public Object GetRawValue(int row)
        {
            // Unlike GetValue, this neither rejects calculated columns nor resolves String
            // indexes. A String row returns its int index, or -1 for no value, and needs no table.
            switch (DataType)
            {
                case TypeEnum.String:
                    {
                        if (StringArray == null || row >= StringArray.Length)
                        {
                            throw new IndexOutOfRangeException("StringArray is null or index is out of range.");
                        }
                        return StringArray[row];
                    }

                case TypeEnum.Int32:
                    {
                        if (Int32Array == null || row >= Int32Array.Length)
                        {
                            throw new IndexOutOfRangeException("Int32Array is null or index is out of range.");
                        }
                        return Int32Array[row];
                    }

                case TypeEnum.DateTime:
                    {
                        if (DateTimeArray == null || row >= DateTimeArray.Length)
                        {
                            throw new IndexOutOfRangeException("DateTimeArray is null or index is out of range.");
                        }
                        return DateTimeArray[row];
                    }

                case TypeEnum.Boolean:
                    {
                        if (BooleanArray == null || row >= BooleanArray.Length)
                        {
                            throw new IndexOutOfRangeException("BooleanArray is null or index is out of range.");
                        }
                        return BooleanArray[row];
                    }

                case TypeEnum.Single:
                    {
                        if (SingleArray == null || row >= SingleArray.Length)
                        {
                            throw new IndexOutOfRangeException("SingleArray is null or index is out of range.");
                        }
                        return SingleArray[row];
                    }

                case TypeEnum.Int64:
                    {
                        if (Int64Array == null || row >= Int64Array.Length)
                        {
                            throw new IndexOutOfRangeException("Int64Array is null or index is out of range.");
                        }
                        return Int64Array[row];
                    }

                case TypeEnum.Double:
                    {
                        if (DoubleArray == null || row >= DoubleArray.Length)
                        {
                            throw new IndexOutOfRangeException("DoubleArray is null or index is out of range.");
                        }
                        return DoubleArray[row];
                    }

                case TypeEnum.Guid:
                    {
                        if (GuidArray == null || row >= GuidArray.Length)
                        {
                            throw new IndexOutOfRangeException("GuidArray is null or index is out of range.");
                        }
                        return GuidArray[row];
                    }

                case TypeEnum.TimeSpan:
                    {
                        if (TimeSpanArray == null || row >= TimeSpanArray.Length)
                        {
                            throw new IndexOutOfRangeException("TimeSpanArray is null or index is out of range.");
                        }
                        return TimeSpanArray[row];
                    }

                default:
                    throw new ArgumentException($"Unknown type: {DataType}");
            }
        }

        /// <summary>
        /// Gets the raw string array associated with this column.
        /// </summary>
        /// <returns></returns>
        public int[] GetStringArray()
        {
            // Each of these getters returns the live array, not a copy, so writes through it
            // change the column directly and skip the checks in SetValue. The result is null when
            // the column holds another type.
            return StringArray;
        }

        /// <summary>
        /// Gets the raw integer array associated with this column.
        /// </summary>
        /// <returns></returns>
        public int?[] GetIntArray()
        {
            // Null unless DataType is Int32, including after a conversion to Single or String has
            // dropped this array.
            return Int32Array;
        }

        /// <summary>
        /// Gets the raw long integer array associated with this column.
        /// </summary>
        /// <returns></returns>
        public long?[] GetLongArray()
        {
            return Int64Array;
        }

        /// <summary>
        /// Gets the raw single precision array associated with this column.
        /// </summary>
        /// <returns></returns>
        public float?[] GetSingleArray()
        {
            return SingleArray;
        }

        /// <summary>
        /// Gets the raw double precision array associated with this column.
        /// </summary>
        /// <returns></returns>
        public double?[] GetDoubleArray()
        {
            return DoubleArray;
        }

        /// <summary>
        /// Gets the raw Boolean array associated with this column.
        /// </summary>
        /// <returns></returns>
        public bool?[] GetBooleanArray()
        {
            return BooleanArray;
        }

        /// <summary>
        /// Gets the raw date time array associated with this column.
        /// </summary>
        /// <returns></returns>
        public DateTime?[] GetDateTimeArray()
        {
            return DateTimeArray;
        }

        /// <summary>
        /// Sets the length of the raw value array. This is called to initialize a column with no data values.
        /// </summary>
        /// <param name="rows"></param>
        /// <exception cref="ArgumentException"></exception>
        public void SetArrayLength(int rows)
        {
            // Replaces the array for DataType with a new one of the given length and discards any
            // existing values; nullable arrays start out all null.
            switch (DataType)
            {
                case TypeEnum.String:
                    StringArray = new int[rows];
                    for (int i = 0; i < rows; i++)
                    {
                        // String slots are filled with -1 because the default 0 would read as a
                        // cache index rather than as no value.
                        StringArray[i] = -1;
                    }
                    break;

                case TypeEnum.Int32:
                    Int32Array = new int?[rows];
                    break;

                case TypeEnum.DateTime:
                    DateTimeArray = new DateTime?[rows];
                    break;

                case TypeEnum.Boolean:
                    BooleanArray = new bool?[rows];
                    break;

                case TypeEnum.Single:
                    SingleArray = new float?[rows];
                    break;

                case TypeEnum.Int64:
                    Int64Array = new long?[rows];
                    break;

                case TypeEnum.Double:
                    DoubleArray = new double?[rows];
                    break;

                case TypeEnum.Guid:
                    GuidArray = new Guid?[rows];
                    break;

                case TypeEnum.TimeSpan:
                    TimeSpanArray = new TimeSpan?[rows];
                    break;

                default:
                    throw new ArgumentException($"Unknown type: {DataType}");
            }
        }

        /// <summary>
        /// Expands this column's raw value array to a new length. The new raw data values are set based on the type of the raw data column. See code.
        /// </summary>
        /// <param name="rows"></param>
        /// <exception cref="ArgumentException"></exception>
        public void ExpandArray(int rows)
        {
            // Requires an existing array. For String, rows must be at least the current length,
            // because the copy loop writes newArray at every old index; the added slots get -1, so
            // expanding [a, b, c] to 5 gives [a, b, c, -1, -1]. The other types go through
            // OverWriteArray.
            switch (DataType)
            {
                case TypeEnum.String:
                    {
                        int[] newArray = new int[rows];

                        // Copy existing values
                        System.ArgumentNullException.ThrowIfNull(StringArray, nameof(StringArray));

                        for (int i = 0; i < StringArray.Length; i++)
                        {
                            newArray[i] = StringArray[i];
                        }

                        // Set new values to -1
                        for (int i = StringArray.Length; i < newArray.Length; i++)
                        {
                            newArray[i] = -1;
                        }

                        StringArray = newArray;
                        break;
                    }
                case TypeEnum.Int32:
                    // Nullable arrays need no fill, because new slots default to null and GetValue
                    // returns that as no value.
                    Int32Array = OverWriteArray(Int32Array, new int?[rows]);
                    break;

                case TypeEnum.DateTime:
                    DateTimeArray = OverWriteArray(DateTimeArray, new DateTime?[rows]);
                    break;

                case TypeEnum.Boolean:
                    BooleanArray = OverWriteArray(BooleanArray, new bool?[rows]);
                    break;

                case TypeEnum.Single:
                    SingleArray = OverWriteArray(SingleArray, new float?[rows]);
                    break;

                case TypeEnum.Int64:
                    Int64Array = OverWriteArray(Int64Array, new long?[rows]);
                    break;

                case TypeEnum.Double:
                    DoubleArray = OverWriteArray(DoubleArray, new double?[rows]);
                    break;

                case TypeEnum.Guid:
                    GuidArray = OverWriteArray(GuidArray, new Guid?[rows]);
                    break;

                case TypeEnum.TimeSpan:
                    TimeSpanArray = OverWriteArray(TimeSpanArray, new TimeSpan?[rows]);
                    break;

                default:
                    throw new ArgumentException($"Unknown type: {DataType}");
            }
        }

        /// <summary>
        /// Both parameters are dynamic so one helper serves every array type, with Array.Copy bound
        /// at run time. It copies min(old, new) elements: old length 5 and new length 3 keeps the
        /// first 3, and old 3 with new 5 keeps 3 and leaves the rest at their defaults. A null
        /// existing array throws, so the column must already be sized.
        /// </summary>
        private static dynamic OverWriteArray(dynamic existingArray, dynamic newArray)
        {
            if (existingArray == null)
                throw new ArgumentNullException(nameof(existingArray));
            if (newArray == null)
                throw new ArgumentNullException(nameof(newArray));
            int size = Math.Min(existingArray.Length, newArray.Length);
            Array.Copy(existingArray, newArray, size);
            return newArray;
        }

        /// <summary>
        /// Reduce the size of this column's raw value array to a new array length. Raw values are copied up to the length of the old array.
        /// </summary>
        /// <param name="rows"></param>
        /// <exception cref="ArgumentException"></exception>
        public void ShrinkArray(int rows)
        {
            // Currently no real difference between expand and shrink
            switch (DataType)
            {
                // Each type keeps its leading rows through OverWriteArray; for example, reducing a
                // String column from 5 rows to 2 keeps the first 2 indexes.
                case TypeEnum.String:
                    StringArray = OverWriteArray(StringArray, new int[rows]);
                    break;

                case TypeEnum.Int32:
                    Int32Array = OverWriteArray(Int32Array, new int?[rows]);
                    break;

                case TypeEnum.DateTime:
                    DateTimeArray = OverWriteArray(DateTimeArray, new DateTime?[rows]);
                    break;

                case TypeEnum.Boolean:
                    BooleanArray = OverWriteArray(BooleanArray, new bool?[rows]);
                    break;

                case TypeEnum.Single:
                    SingleArray = OverWriteArray(SingleArray, new float?[rows]);
                    break;

                case TypeEnum.Int64:
                    Int64Array = OverWriteArray(Int64Array, new long?[rows]);
                    break;

                case TypeEnum.Double:
                    DoubleArray = OverWriteArray(DoubleArray, new double?[rows]);
                    break;

                case TypeEnum.Guid:
                    GuidArray = OverWriteArray(GuidArray, new Guid?[rows]);
                    break;

                case TypeEnum.TimeSpan:
                    TimeSpanArray = OverWriteArray(TimeSpanArray, new TimeSpan?[rows]);
                    break;

                default:
                    throw new ArgumentException($"Unknown type: {DataType}");
            }
        }

        /// <summary>
        /// Every Super Column needs to know about the parent table it is a part of. This method is used to set the parent table.
        /// </summary>
        /// <param name="table"></param>
        public void SetTable(SuperTable table)
        {
            // Needed after the parameterless constructor or LoadFromStream, since neither sets the
            // table and the String paths throw without it.
            _table = table;
        }

        /// <summary>
        /// Method will change the underlying data type of this column to the new type. The existing data will be lost.
        /// A new empty values array of the new data type will be created with no data values.
        /// </summary>
        /// <param name="type"></param>
        public void ChangeType (TypeEnum type)
        {
            // The row count is read before anything is cleared. If the current type's array was
            // never sized, this throws ValdetorEngineException and leaves the column unchanged.
            int length = GetRowCount();

            // Every array is cleared, not just the current one, so afterwards only the array for
            // the new type exists.
            StringArray = null;
            Int32Array = null;
            DateTimeArray = null;
            BooleanArray = null;
            SingleArray = null;
            Int64Array = null;
            DoubleArray = null;
            GuidArray = null;
            TimeSpanArray = null;

            DataType = type;

            // Recreates storage at the same length with no values carried across, unlike
            // ConvertColumnDataType. For example, a 10-row Int32 column changed to String becomes
            // 10 rows of -1.
            SetArrayLength(length);
        }
    }
}
