/*
 * Turns a stored dashboard and its panels into the MCL configuration objects that
 * MclDashboardReader reads back. TblDashboardToConfig builds the dashboard record and calls
 * PanelToConfig once for each panel; neither method touches the database or changes any id.
 */
namespace valdetor.SolutionIO.MCL;

using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using System.Collections.Generic;

public class MclDashboardWriter
{
    public static DashboardConfiguration TblDashboardToConfig(TblDashboard tblDashboard)
    {
        var config = new DashboardConfiguration()
        {
            ProjectId = tblDashboard.ProjectId,
            Id = tblDashboard.DashboardId,
            Name = tblDashboard.Name,
            Description = tblDashboard.Description,
            DashboardOrder = tblDashboard.DashboardOrder,
            IsNotebookDashboard = tblDashboard.IsNotebookDashboard,
            ThumbnailUrl = tblDashboard.ThumbnailUrl,
            CopilotInitialStatus = tblDashboard.CopilotInitialStatus,
            Panels = new List<DashboardPanelConfiguration>()
        };

        // Panels come only from the TblDashboardPanels collection already on the entity, and the
        // writer does no lookup of its own. With no panels, Panels stays an empty list rather than
        // null.
        foreach( var panel in tblDashboard.TblDashboardPanels)
        {
            var panelConfig = PanelToConfig(panel);
            config.Panels.Add(panelConfig);
        }

        return config;
    }

    /// <summary>
    /// Ids are copied as stored: BlockId becomes InputblockId and Descrition fills Description. On
    /// import, the reader maps Id and any non-empty InputblockId through ReplaceGuidsList.
    /// </summary>
    public static DashboardPanelConfiguration PanelToConfig(TblDashboardPanel tblPanel)
    {
        return new DashboardPanelConfiguration()
        {
            Id = tblPanel.DashboardPanelId,
            Title = tblPanel.Title,
            Description = tblPanel.Descrition,
            Dashboardid = tblPanel.DashboardId,
            DashboardPanelClassname = tblPanel.DashboardPanelClassname,
            ExtraOptions = tblPanel.SpecialSettings,
            InputblockId = tblPanel.BlockId,
            Row = tblPanel.Row,
            Column = tblPanel.Column,
            SizeX = tblPanel.SizeX,
            SizeY = tblPanel.SizeY,
        };
    }
}
