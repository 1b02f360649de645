/*
 * Holds one dashboard panel entry: an Id with its dashboard block, investigation and notebook.
 */
using System;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Shared.Pages.Dashboards
{
	public class DashbaordPanelItems
	{
        public Guid Id { get; set; }

        public DashboardBlock Block { get; set; }

        public ValdetorInvestigation Investigation { get; set; }

        public ValdetorNotebook Notebook { get; set; }

    }
}
