/*
 * Reports an insert's outcome with per-column warnings; both error setters clear Success and
 * return the instance.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace valdetor.Engine.IO.SQLite
{
    public class InsertResult
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Ex { get; set; }

        public Dictionary<string, string> WarningList { get; set; } = new Dictionary<string, string>();

        public InsertResult SetErrorMessage(string errorMessage)
        {
            ErrorMessage = errorMessage;
            Success = false;
            return this;
        }

        public InsertResult SetException(string errorMessage, Exception ex)
        {
            Success = false;
            Ex = ex;
            // The error text is the message followed directly by ex.ToString() and a line break;
            // with a null ex it is the message alone.
            StringBuilder sb = new StringBuilder(errorMessage);
            if(ex != null)
                sb.AppendLine(ex.ToString());
            ErrorMessage = sb.ToString();
            return this;
        }

        internal void SetWarningMessage(string columnName, string message)
        {
            // Add throws ArgumentException when that column already has a warning, so each column
            // can hold only one.
            WarningList.Add(columnName, message);
        }
    }

}
