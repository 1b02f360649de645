/*
 * Describes the alert panel type: a default size of 2 by 2, the display name "Alerts", and
 * AlertDashboardComponent as the component that renders it.
 */
using valdetor.Engine.Blocks;
using System;
using System.Collections.Generic;

namespace valdetor.Studio.Dashboard.Panels.Alert
{
    public class DashboardPanelAlert : DashboardPanelBase
    {
        public override int DefaultSizeX { get; set; } = 2;

        public override int DefaultSizeY { get; set; } = 2;
        
		public override Type GetDisplayComponentType()
        {
            return typeof(AlertDashboardComponent);
        }

        public override string GetPanelTypeDisplayName()
        {
			return "Alerts";
        }

        /// <summary>
        /// The match is exact, so a type derived from Dictionary&lt;string, object&gt; is rejected.
        /// </summary>
        public override bool IsDataTypeValid(Type dataType)
        {
			return (dataType == typeof(Dictionary<string, object>));
        }

        /// <summary>
        /// Null data and data of any other runtime type are both invalid.
        /// </summary>
        public override bool IsDataValid(object data)
        {
            if (data == null || !IsDataTypeValid(data.GetType()))
            {
                return false;
            }

            return true;
        }
    }
}
