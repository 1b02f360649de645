using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
    /// <summary>
    /// Status and messages of one calculator run; the status only moves from Success toward Warning
    /// or Error through the Add methods.
    /// </summary>
    public class CalculatorResult
    {
        /// <summary>
        /// Bool value that is false if the result type is 'error' or 'warning'
        /// </summary>
        /// <value></value>
        public bool IsOk
        {
            get
            {
                // Warning counts as not ok, so callers that need to tell a warning apart from an
                // error must read ResultType.
                if (ResultType == BlockResultTypeEnum.Error)
                    return false;

                if (ResultType == BlockResultTypeEnum.Warning)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// A list of string messages that are additional information about the error or type of error.
        /// </summary>
        /// <value></value>
		public List<string> MessageList { get; set; }

        public Exception? Exception { get; set; }

        /// <summary>
        /// Indicates the type of block output of this block
        /// </summary>
        /// <value></value>
        public BlockResultTypeEnum ResultType { get; set; }

        /// <summary>
        /// Creates an instance of the CalculatorResult with the isOk flag set to value passed in
        /// </summary>
        /// <param name="isOk"></param>
		public CalculatorResult(bool isOk)
        {
            MessageList = new List<string>();
            if (isOk)
            {
                this.ResultType = BlockResultTypeEnum.Success;
            }
            else
            {
                this.ResultType = BlockResultTypeEnum.Error;
            }
        }

        public CalculatorResult(BlockResultTypeEnum resultType)
        {
            MessageList = new List<string>();
            this.ResultType = resultType;
        }

        /// <summary>
        /// Returns the contents of the message list as a complete string broken by line feeds
        /// </summary>
        /// <returns></returns>
        public string GetFullMessage()
        {
            var message = new StringBuilder();

            foreach (var line in MessageList)
            {
                message.Append(line);
                // Each message ends with a newline, including the last; an empty list gives an
                // empty string.
                message.Append(Environment.NewLine);
            }

            return message.ToString();
        }


        /// <summary>
        /// Adds an error message to the current Calculator Result block and sets this block to fail
        /// </summary>
        /// <param name="message">String message that describes the error</param>
        /// <returns></returns>
        public CalculatorResult AddErrorMessage(string message)
        {
            this.MessageList.Add(message);
            // An error always overrides any earlier status, including Warning.
            this.ResultType = BlockResultTypeEnum.Error;
            return this;
        }

        /// <summary>
        /// Adds a message to the calculator result object
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public CalculatorResult AddMessage(string message)
        {
            // Adds text without touching ResultType, so an informational message never changes
            // IsOk.
            this.MessageList.Add(message);
            return this;
        }

        /// <summary>
        /// Adds a warning message to the current calculator result
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
		public CalculatorResult AddWarningMessage(string message)
        {
            this.MessageList.Add(message);
            // Only Success is lowered to Warning; an existing Error is never downgraded.
            if (ResultType == BlockResultTypeEnum.Success)
            {
                ResultType = BlockResultTypeEnum.Warning;
            }

            return this;
        }

        /// <summary>
        /// Checks to see if an event column exists in the log and adds a warning message if it does not exist
        /// </summary>
        /// <param name="log"></param>
        /// <param name="columnName"></param>
        public void CheckForEventColumn(SuperLog log, string columnName)
        {
            if (!log.EventTable.HasColumn(columnName))
                this.AddWarningMessage("No activity attribute called: " + columnName);
        }

        /// <summary>
        /// Checks to see if an case column exists in the log and adds a warning message if it does not exist
        /// </summary>
        /// <param name="log"></param>
        /// <param name="columnName"></param>
        public void CheckForCaseColumn(SuperLog log, string columnName)
        {
            if (!log.CaseTable.HasColumn(columnName))
                this.AddWarningMessage("No case attribute called: " + columnName);
        }

        /// <summary>
        /// Checks to see if an column exists in the log and adds a warning message if it does not exist
        /// </summary>
        /// <param name="log"></param>
        /// <param name="columnName"></param>
        public bool CheckForColumn(SuperLog log, string columnName)
        {
            // Returns false as well as warning so callers can stop before reading the missing
            // column.
            if (!log.HasColumn(columnName))
            {
                this.AddWarningMessage("No attribute called: " + columnName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check to see if an activity is contained within the case view.  Adds a warning message to the result if the activity doesn't exist.
        /// </summary>
        /// <param name="caseView"></param>
        /// <param name="activityName"></param>
        public void CheckForActivity(SuperCaseView caseView, string activityName)
        {
            // Scans every event of every case until the first match, so on a large view with a
            // missing activity this costs a full pass.
            if (!caseView.Rows.Where(c => c.Events.Where(p => p.Activity == activityName).Any()).Any())
                this.AddWarningMessage("No activity called: " + activityName);
        }

        internal void CheckColumnType(SuperLog log, string columnName, Model.TypeEnum[] validTypeEnums)
        {
            // Each failed check warns and returns, so at most one warning is added per call.
            if (!log.HasColumn(columnName))
            {
                this.AddWarningMessage("No attribute called: " + columnName);
                return;
            }

            var column = log.GetColumn(columnName);

            if (column == null)
            {
                this.AddWarningMessage("No attribute called: " + columnName);
                return;
            }

            if (!validTypeEnums.Contains(column.DataType))
            {
                this.AddWarningMessage("Attribute " + columnName + " is the wrong type");
                return;
            }
        }
    }
}
