/*
 * Declares the calculator panel type: a default size of 6 by 3, CalculatorDashboardComponent as
 * its display component, and validity checks that accept every data type and value.
 */
using valdetor.Engine.Blocks;
using System;

namespace valdetor.Studio.Dashboard.Panels.Calculator
{
	public class DashboardPanelCalculator : DashboardPanelBase
	{
		public override int DefaultSizeX { get; set; } = 6;

		public override int DefaultSizeY { get; set; } = 3;

		public override Type GetDisplayComponentType()
		{
			return typeof(CalculatorDashboardComponent);
		}

		public override string GetPanelTypeDisplayName()
		{
			return "Calculator Panel";
		}

		/// <summary>
		/// No type is filtered out, so any data source may feed this panel.
		/// </summary>
		public override bool IsDataTypeValid(Type dataType)
		{
			return true;
		}

		public override bool IsDataValid(object data)
		{
			return true;
		}
	}
}
