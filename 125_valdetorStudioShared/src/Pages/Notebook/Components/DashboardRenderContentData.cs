/*
 * Record bundling a dashboard block and its panel with the render fragment to show.
 */
using valdetor.Engine.Blocks;
using Microsoft.AspNetCore.Components;
using System;

namespace valdetor.Studio.Shared.Pages.Notebook.Components
{
    public record DashboardRenderContentData(DashboardBlock Block, DashboardPanelBase panelBase, RenderFragment content)
    {
        /// <summary>
        /// Given a fresh Guid per instance, and as an instance field it takes part in record
        /// equality, so two records built from the same arguments still compare unequal.
        /// </summary>
        public Guid Id = Guid.NewGuid();
    }
}
