using valdetor.Engine.Model.Super;

namespace valdetor.BlockViews.CommonViews
{
    public class CaseUtil
    {
        /// <summary>
        /// Fixed texts for callers to show when navigation reaches either end of the list.
        /// </summary>
        public static readonly string FIRST_CASE_WARNING_MESSAGE = "This is the first available case";
        public static readonly string LAST_CASE_WARNING_MESSAGE = "This is the last available case";

        // Returns true if the given case is the first in the case view
        public static bool IsFirstCase(SuperCaseRow currentCase, SuperCaseView caseView)
        {
            if (currentCase == null || caseView == null)
                return false;

            // Cases are found by InternalCaseId, not by reference, so an equal-id row from another
            // view still matches. If the id is absent, the index is -1 and the result is false.
            int index = caseView.Rows.FindIndex(r => r.InternalCaseId == currentCase.InternalCaseId);
            return index == 0;
        }

        // Returns true if the given case is the last in the case view
        public static bool IsLastCase(SuperCaseRow currentCase, SuperCaseView caseView)
        {
            if (currentCase == null || caseView == null)
                return false;

            int index = caseView.Rows.FindIndex(r => r.InternalCaseId == currentCase.InternalCaseId);
            // An empty list gives -1 on both sides of this comparison.
            return index == caseView.Rows.Count - 1;
        }

        // Returns the previous case in the collection
        public static SuperCaseRow GetPreviousCase(SuperCaseRow currentCase, SuperCaseView caseView)
        {
            if (currentCase == null || caseView == null)
                return null;

            int index = caseView.Rows.FindIndex(r => r.InternalCaseId == currentCase.InternalCaseId);
            // The first row, or a case not found in the view, gives null.
            if (index > 0)
                return caseView.Rows[index - 1];

            return null;
        }

        // Returns the next case in the collection
        public static SuperCaseRow GetNextCase(SuperCaseRow currentCase, SuperCaseView caseView)
        {
            if (currentCase == null || caseView == null)
                return null;

            int index = caseView.Rows.FindIndex(r => r.InternalCaseId == currentCase.InternalCaseId);
            // The last row gives null. An empty list also gives null, since -1 equals Count - 1.
            if (index != caseView.Rows.Count - 1)
                return caseView.Rows[index + 1];

            return null;
        }
    }
}
