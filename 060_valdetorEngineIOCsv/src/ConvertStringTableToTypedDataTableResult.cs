using System;
using System.Data;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;

namespace valdetor.Engine.IO.Csv
{
    /// <summary>
    /// This class holds the ConvertStringTableToTypedDataTable result.
    /// </summary>
    public class ConvertStringTableToTypedDataTableResult
    {
        /// <summary>
        /// The raw table before typing; only code in the assembly can set it.
        /// </summary>
        public DataTable CsvDataTable { get; internal set; }

        /// <summary>
        /// This is the converted output table. This transforms the CsvDataTable based upon the column Type (enum TypeEnum)
        /// information in the column definitions that have been determined during the conversion.
        /// </summary>
        public SuperTable TypedLogTable { get; set; }

        /// <summary>
        /// Counted separately from the column ErrorCount values; a row with several bad cells may
        /// count once here.
        /// </summary>
        public int ErrorRowCount { get; set; }

        /// <summary>
        /// This is the column information that was found on the initial import of the file.
        /// </summary>
        public ColumnInfoList ColumnInfoList { get; internal set; }

        /// <summary>
        /// The encoding, culture and delimiter settings that were in effect for this conversion.
        /// </summary>
        public CsvFileEncodingEtc EncodingEtc { get; set; }

    }
}
