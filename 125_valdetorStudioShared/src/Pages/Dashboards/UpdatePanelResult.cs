/*
 * Carries the outcome of a dashboard panel update: a success flag, error message, exception and a
 * panel.
 */
using System;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Shared.Pages.Dashboards
{
	public class UpdatePanelResult
	{
		public bool Success { get; set; }
		public string ErrorMessage { get; set; }
		public Exception Exception { get; set; }
		public DashboardPanelBase Panel { get; set; }
	}
}
