using System.Globalization;
using System.Text;

namespace valdetor.Engine.IO.Csv
{
    /// <summary>
    /// This contains culture information and encoding information for a given csv file.
    /// </summary>
    public class CsvFileEncodingEtc
    {
        /// <summary>
        /// Is this user allowed to adjust the file encoding?
        /// </summary>
        public bool AllowUserToChangeEncoding { get; set; }

        /// <summary>
        /// The encoding our intelligent discovery routine found in this file.
        /// </summary>
        public Encoding DetectedEncoding { get; set; }

        /// <summary>
        /// If this is set, it replaces the DetectedEncoding, and is the actual encoding we use to read the file.
        /// </summary>
        public Encoding DesiredEncoding { get; set; }

        /// <summary>
        /// This is the encoding we will use to read the file. This value is selected from some other properties (DetectedEncoding, DesiredEncoding) and returns the
        /// operating value.
        /// </summary>
        public Encoding FinalEncoding
        {
            // Resolution order is Desired, then Detected, then UTF-8, so this never returns null.
            get
            {
                if (DesiredEncoding != null)
                    return DesiredEncoding;
                if (DetectedEncoding != null)
                    return DetectedEncoding;
                return Encoding.UTF8;
            }
        }
        
        public CultureInfo DetectedCulture { get; set; }

        /// <summary>
        /// If this is set, it replaces the DetectedCulture, and is the actual culture we use to parse dates.
        /// </summary>
        public CultureInfo DesiredCulture { get; set; }

        /// <summary>
        /// This is the culture we will actually use to parse this file, it is constructed from the DesiredCulture and DetectedCulture
        /// </summary>
        public CultureInfo FinalCulture
        {
            // When neither culture is set, this falls back to the invariant culture, which uses
            // month-first dates and a dot decimal separator.
            get
            {
                if (DesiredCulture != null)
                    return DesiredCulture;
                if (DetectedCulture != null)
                    return DetectedCulture;
                return CultureInfo.InvariantCulture;
            }
        }

        public string DetectedDelimiter { get; set; }

        public string DesiredDelimiter { get; set; }

        /// <summary>
        /// These separators are not used by FinalDelimiter or FinalCulture; they default to the US
        /// style regardless of the detected culture.
        /// </summary>
        public string DetectedThousandSeperator { get; set; } = ",";
        public string DesiredThousandSeperator { get; set; } = ",";
        public string DetectedDecimalSeperator { get; set; } = ".";
        public string DesiredDecimalSeperator { get; set; } = ".";

        /// <summary>
        /// This is the final desired delimiter.
        /// </summary>
        public string FinalDelimiter
        {
            // An empty Desired string is not null and takes priority, giving an empty delimiter.
            // The comma is the final fallback.
            get
            {
                if (DesiredDelimiter != null)
                    return DesiredDelimiter;
                if (DetectedDelimiter != null)
                    return DetectedDelimiter;
                return ",";
            }
        }
    }
}
