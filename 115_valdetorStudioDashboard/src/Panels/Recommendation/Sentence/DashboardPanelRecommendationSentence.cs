/*
 * Describes the recommendation sentence panel type for the dashboard. It is shown by
 * RecommendationSentenceDashboardComponent, accepts only DataTable data, and starts at a 6 by 4
 * grid size.
 */
using System;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Dashboard.Panels.Recommendation.Sentence
{
    public class DashboardPanelRecommendationSentence : DashboardPanelBase
    {
        public override Type GetDisplayComponentType() => typeof(RecommendationSentenceDashboardComponent);

        public override string GetPanelTypeDisplayName() => "Recommendation Sentence";

        public override bool IsDataTypeValid(Type dataType)
        {
            return dataType == typeof(System.Data.DataTable);
        }

        /// <summary>
        /// Null fails first so GetType is never called on it; any non-null DataTable then passes
        /// without its rows or columns being checked.
        /// </summary>
        public override bool IsDataValid(dynamic data)
        {
            if (data == null)
                return false;

            if (!IsDataTypeValid(data.GetType()))
                return false;

            return true;
        }

        public override int DefaultSizeX { get; set; } = 6;

        public override int DefaultSizeY { get; set; } = 4;
    }
}
