using System;
using System.Globalization;
using System.Text;

namespace valdetor.Engine.IO.Csv
{
    public class CsvFileSettings
    {
        public string ColumnDelimiter { get; set; }

        public CultureInfo CultureInfo { get; set; }

        public Encoding FileEncoding { get; set; }

        public string CaseIdColumnName { get; set; }

        public string ActivityColumnName { get; set; }

        public string ActivityTimeColumnName { get; set; }

        public string ResourceColumnName { get; set; }

        public string StartTimeColumnName { get; set; }


        /// <summary>
        /// These are summary results directly taken from the file (in most cases three rows, header, type and count), but
        /// it can also contain more rows. this is NOT intended for graphical representation of a large number of rows, it is intended for summary
        /// information for our use.
        /// </summary>
        public ColumnInfo[] CsvColumns { get; set; } = System.Array.Empty<ColumnInfo>();

        /// <summary>
        /// Takes a snapshot of the Final values; later changes to the EncodingEtc object are not
        /// reflected here. The argument must not be null.
        /// </summary>
        public CsvFileSettings(CsvFileEncodingEtc detectEncodingEtc)
        {
            FileEncoding = detectEncodingEtc.FinalEncoding;
            CultureInfo = detectEncodingEtc.FinalCulture;
            ColumnDelimiter = detectEncodingEtc.FinalDelimiter;
        }

        /// <summary>
        /// Values are stored as given, with no fallbacks, so nulls stay null unlike the Final
        /// properties.
        /// </summary>
        public CsvFileSettings(string columnDelimiter, Encoding fileEncoding, CultureInfo cultureInfo)
        {
            ColumnDelimiter = columnDelimiter;
            FileEncoding = fileEncoding;
            CultureInfo = cultureInfo;
        }
    }
}
