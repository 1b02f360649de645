using System;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.IO.Csv
{
    /// <summary>
    /// This class retains the result of a SuperTable to SuperLog conversion.
    /// <para></para>
    /// This has the output SuperLog, and a property HasError, if this is true, the conversion was not successful. 
    /// </summary>
    public class ConvertToLogResult
    {
        /// <summary>
        /// When HasError is true, Log may be null and the cause is in ErrorMessage or Exception.
        /// </summary>
        public SuperLog Log { get; set; }

        public string ErrorMessage { get; set; }

        public bool HasError { get; set; }
        /// <summary>
        /// Holds the typed table stage, so a failed log conversion still exposes the column
        /// statistics.
        /// </summary>
        public ConvertStringTableToTypedDataTableResult TypedDataResult { get; set; }
        public Exception Exception { get; set; }
    }
}
