/*
 * Defines a dashboard panel type named Recommendation, displayed by
 * RecommendationDashboardComponent, that accepts only data whose runtime type is exactly
 * Dictionary<string, object>.
 */
using valdetor.Engine.Blocks;
using valdetor.Studio.Dashboard.Panels.Recommendation;
using valdetor.Studio.DashboardComponents;
using System;
using System.Collections.Generic;

namespace valdetor.Studio.Dashboard.Panels.Recommendation
{
    public class DashboardPanelRecommendation : DashboardPanelBase
    {
        public override Type GetDisplayComponentType()
        {
            return typeof(RecommendationDashboardComponent);
        }

        public override string GetPanelTypeDisplayName()
        {
            return "Recommendation";
        }

        public override bool IsDataTypeValid(Type dataType)
        {
            // This is an exact type comparison, so subclasses of Dictionary<string, object> and
            // other dictionary implementations are rejected.
            return dataType == typeof(Dictionary<string, object>);
        }

        public override bool IsDataValid(object data)
        {
            // Null is rejected here because the GetType call below would throw on it.
            if (data == null)
            {
                return false;
            }

            if (!IsDataTypeValid(data.GetType()))
            {
                return false;
            }
            return true;
        }

        public override int DefaultSizeX { get; set; } = 2;

        public override int DefaultSizeY { get; set; } = 1;
    }
}
