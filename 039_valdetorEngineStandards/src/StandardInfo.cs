/*
 * Collects the result of checking data against a standard: each failed check appends a message to
 * Issues and clears StandardCheckOk. The class never sets StandardCheckOk to true, so a caller
 * must set it before running checks for a clean pass to read true.
 */
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Engine.Standards
{
    public class StandardInfo
    {
        public StandardInfo()
        {
            // Issues starts empty, but SupportedCalculators is given no list and stays null until
            // assigned.
            Issues = new List<string>();
        }

        public string StandardName { get; set; }

        public int Version { get; set; }

        public bool StandardCheckOk { get; set; }

        public List<string> Issues { get; set; }

        public List<string> SupportedCalculators { get; set; }

        /// <summary>
        /// Adds an issue, also sets the StandardCheckOk to false
        /// </summary>
        /// <param name="issue"></param>
        /// <returns></returns>
        public int AddIssue(string issue)
        {
            StandardCheckOk = false;
            Issues.Add(issue);
            // Returns the count after adding, so the first issue returns 1.
            return Issues.Count;
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            // Each issue is followed by a newline, including the last; with no issues the result
            // is an empty string.
            foreach (string issue in Issues)
            {
                result.Append(issue);
                result.Append(Environment.NewLine);
            }
            return result.ToString();
        }

        internal void CheckForMandatoryActivity(string activity, SuperCaseView caseView)
        {
            if (!caseView.DoesActivityExist(activity))
            {
                AddIssue("Doesn't contain activity: " + activity);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the supplied names; a null array makes
        /// Enumerable.Contains throw.
        /// </summary>
        public void CheckColumnName(string[] columnNames, string columnName)
        {
            if (!columnNames.Contains(columnName))
            {
                AddIssue("Doesn't contain " + columnName);
            }
        }

        public void CheckActivityName(SuperCaseView caseView, string activity)
        {
            if (!caseView.DoesActivityExist(activity))
            {
                AddIssue("Doesn't contain activity " + activity);
            }
        }
    }
}
