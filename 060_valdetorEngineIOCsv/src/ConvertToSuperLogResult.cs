using System.Collections.Generic;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.IO.Csv
{
    /// <summary>
    /// This is the result of converting a standard CSV file into a SuperLog file.
    /// <para></para>
    /// There are multiple steps in the process of parsing a CSV file into the SuperLog object. This file will return all possible error messages, and more details about the invalid rows it
    /// encountered during this processing.
    /// </summary>
    public class ConvertToSuperLogResult
    {
        /// <summary>
        /// The result of the parsing of a CSV file into a SuperLog object. 
        /// </summary>
        public SuperLog Log { get; internal set; }

        // |---------- Error Messages (how did this happen or why did it fail) -----------|

        public List<string> ErrorMessageList { get; }

        /// <summary>
        /// Warnings do not affect HasError; only error messages do.
        /// </summary>
        public List<string> WarningMessageList { get; }

        /// <summary>
        /// Computed from the list on every read, so it cannot drift from the messages and cannot be
        /// set directly.
        /// </summary>
        public bool HasError
        {
            get => ErrorMessageList.Count > 0;
            
        }

        /// <summary>
        /// Only code in the assembly can add messages; callers outside it read the lists but cannot
        /// add to them through this class.
        /// </summary>
        internal ConvertToSuperLogResult AddErrorMessage(string message)
        {
            ErrorMessageList.Add(message);

            // It is pretty simple to call AddErrorMessage("message...).AddErrorMessage("another error)
            return this;
        }

        internal ConvertToSuperLogResult AddWarningMessage(string message)
        {
            WarningMessageList.Add(message);

            return this;
        }

        
        // |---------- Invalid Row Data, shows us broken rows (maybe they were empty) and such -----------|

        /// <summary>
        /// This is a list of all the rows parsed from the file during the import process that contain invalid data based upon
        /// their column settings. This property will return the full raw rows from the original file, you may use these rows to
        /// create an error report.
        /// </summary>
        public SuperRow[] InvalidRows { get; set; } = System.Array.Empty<SuperRow>();

        /// <summary>
        /// Both lists are created here and the properties have no setters, so they are never null.
        /// InvalidRows starts empty, not null.
        /// </summary>
        public ConvertToSuperLogResult()
        {
            ErrorMessageList = new List<string>();
            WarningMessageList = new List<string>();
        }
    }
}
