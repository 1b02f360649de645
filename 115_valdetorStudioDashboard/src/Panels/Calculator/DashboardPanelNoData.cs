/*
 * Declares a "No Data" panel type that defaults to 2 by 3, is displayed by
 * NoDataDashboardComponent, and accepts any data type and value.
 */
using valdetor.Engine.Blocks;
using valdetor.Studio.Dashboard.Panels.NoData;
using System;

namespace valdetor.Studio.Dashboard.Panels.Calculator
{
	public class DashboardPanelNoData : DashboardPanelBase
	{
		public override int DefaultSizeX { get; set; } = 2;

		public override int DefaultSizeY { get; set; } = 3;




		public override Type GetDisplayComponentType()
		{
			return typeof(NoDataDashboardComponent);
		}

		public override string GetPanelTypeDisplayName()
		{
			return "No Data Panel";
		}

		public override bool IsDataTypeValid(Type dataType)
		{
			return true;
		}

		/// <summary>
		/// Returns true for every input, including null.
		/// </summary>
		public override bool IsDataValid(object data)
		{
			return true;
		}
	}
}
