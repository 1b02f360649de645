/*
 * Plain settings holder for recommendations: a date, project id, sort direction and maximum count,
 * all freely settable with no validation and only the type defaults.
 */
using System;

namespace valdetor.Studio.Dashboard.Panels.Recommendation
{
    public class RecommendationOptions
    {
        public RecommendationOptions()
        {
        }

        public DateTime Date
        {
            get;
            set;
        }
        public Guid ProjectId
        {
            get;
            set;
        }
        public bool SortAscending
        {
            get;
            set;
        }
        public int MaxCount
        {
            get;
            set;
        }
    }
}
