/*
 * Registers the process-map panel type with the dashboard: it names the Blazor component that
 * renders it, gives its display name and a default size of 6 by 6, and accepts data only when it
 * is a SuperCaseView.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using System;

namespace valdetor.Studio.Dashboard.Panels.ProcessMap
{
    public class DashboardPanelProcessMap : DashboardPanelBase
    {
        public override Type GetDisplayComponentType()
        {
            return typeof(ProcessMapDashboardComponent);
        }

        public override string GetPanelTypeDisplayName()
        {
            return "Process Map";
        }

        public override bool IsDataTypeValid(Type dataType)
        {
            // Compares the types exactly, so a subclass of SuperCaseView is rejected.
            return dataType == typeof(SuperCaseView);
        }

        public override bool IsDataValid(object data)
        {
            if (data == null)
                return false;

            if (!IsDataTypeValid(data.GetType()))
                return false;

            return true;
        }

        public override int DefaultSizeX { get; set; } = 6;
        public override int DefaultSizeY { get; set; } = 6;
    }
}
