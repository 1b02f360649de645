/*
 * Holds the metadata for one imported CSV column: its name and first-assigned name, detected and
 * desired type, format, position, and null and error counts with their ratios. Setting
 * DetectedColumnType also overwrites DesiredColumnType, so any user override of the type must be
 * applied after detection. GetDataType turns the desired type into a .NET Type through
 * ConvertToType.
 */
using System;
using valdetor.Engine.Model;

namespace valdetor.Engine.IO.Csv
{
    public class ColumnInfo
    {
        private string _columnName;

        public string ColumnName
        {
            get => _columnName;
            set
            {
                _columnName = value;
                // Only the first assignment is kept as the original. Setting "amt" and then
                // "Amount" leaves OriginalColumnName as "amt". If the first value assigned is
                // null, the next assignment is captured instead.
                if (_originalColumnName == null)
                    _originalColumnName = value;
            }
        }

        private string _originalColumnName;

        public string OriginalColumnName
        {
            get => _originalColumnName;
        }

        private TypeEnum _detectedColumnType;

        public TypeEnum DetectedColumnType
        {
            get => _detectedColumnType;
            set
            {
                _detectedColumnType = value;
                // This replaces any earlier DesiredColumnType choice, so re-running detection
                // discards a user's override.
                DesiredColumnType = value;
            }
        }

        public TypeEnum DesiredColumnType { get; set; } 

        public string ColumnFormat { get; set; }
        public int ColumnIndex { get; set; }
        public int NullCount { get; set; }
        public int ErrorCount { get; set; }
        public int RowCount { get; internal set; }

        public float NullPercent
        {
            get
            {
                // The zero-row guard avoids a division by zero. The float casts avoid integer
                // division, which would yield 0 for any count below RowCount.
                if (RowCount == 0)
                    return 0;
                // The result is a fraction, not a percentage: 5 nulls in 200 rows gives 0.025.
                return (float) NullCount / (float) RowCount;
            }
        }

        public float ErrorPercent
        {
            get
            {
                if (RowCount == 0)
                    return 0;
                return (float)ErrorCount / (float)RowCount;
            }
        }

        public bool Anonymized { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// Get the Type of the data that this column can store.
        /// </summary>
        public Type GetDataType()
        {
            return ConvertToType(DesiredColumnType);
        }
        
        /// <summary>
        /// Converts a TypeEnum to the actual .NET Type
        /// </summary>
        /// <param name="csvType">The CSV type enum value</param>
        /// <returns>The corresponding .NET Type</returns>

        public static Type ConvertToType(TypeEnum csvType)
        {
            // Any other value maps to string, so a new enum member falls back to
            // string until it is added here.
            switch (csvType)
            {
                case TypeEnum.Boolean:
                    return typeof(bool);

                case TypeEnum.DateTime:
                    return typeof(DateTime);

                case TypeEnum.Single:
                    return typeof(float);

                case TypeEnum.Double:
                    return typeof(double);

                case TypeEnum.Int64:
                    return typeof(long);

                case TypeEnum.Int32:
                    return typeof(int);

                case TypeEnum.String:
                default:
                    return typeof(string);
            }
        }
    }
}
