/*
 * Dashboard panel type that accepts only TimeSpan data, shows it through
 * SingleValueDashboardComponent, and defaults to a size of two by one.
 */
using System;

namespace valdetor.Studio.Dashboard.Panels.SingleValue
{
	public class DashboardPanelSingleTimeSpan : Engine.Blocks.DashboardPanelBase
	{
		public override string GetPanelTypeDisplayName()
		{
			return "Single Timespan";
		}

		public override bool IsDataTypeValid(Type dataType)
		{
			return dataType == typeof(TimeSpan);
		}

		public override bool IsDataValid(object data)
		{
			// Null is rejected before GetType is called, since that call would throw; any other
			// value passes only when its runtime type is exactly TimeSpan.
			if (data == null)
				return false;

			if (!IsDataTypeValid(data.GetType()))
				return false;
			return true;
		}

		public override Type GetDisplayComponentType()
		{
			return typeof(SingleValueDashboardComponent);
		}

		public override int DefaultSizeX { get; set; } = 2;

		public override int DefaultSizeY { get; set; } = 1;
	}
}
