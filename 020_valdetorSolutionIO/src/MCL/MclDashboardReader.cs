namespace valdetor.SolutionIO.MCL;

using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using System;


/// <summary>
/// Reads and imports MCL dashboard configurations into the database.
/// This is a pure factory class that maintains GUID consistency within a single operation.
/// </summary>
public class MclDashboardReader
{
    /// <summary>
    /// Shared with the block reader of the same import so that InputblockId values on panels map to
    /// the same new block IDs.
    /// </summary>
    private ReplaceGuidsList _replaceGuidsList;
    private ValdetorDatabase _database;
    /// <summary>
    /// Not nullable, unlike the block and dataset readers, so dashboards and panels always carry a
    /// creator.
    /// </summary>
    private Guid _createdByUserId;
    private Guid _projectId;

    /// <summary>
    /// Initializes a new instance of the MclDashboardReader class.
    /// </summary>
    /// <param name="replaceGuidsList">Guid replacement list for maintaining GUID consistency</param>
    /// <param name="database">Database instance for importing dashboards</param>
    /// <param name="projectId">Project ID</param>
    /// <param name="createdByUserId">User ID for audit trails</param>
    public MclDashboardReader(ReplaceGuidsList replaceGuidsList, ValdetorDatabase database, Guid projectId, Guid createdByUserId)
    {
        _replaceGuidsList = replaceGuidsList;
        _database = database;
        _projectId = projectId;
        _createdByUserId = createdByUserId;
    }

    /// <summary>
    /// Creates a TblDashboard from MCL configuration (if you want this class to import it into the database)
    /// </summary>
    /// <param name="mclConfiguration">MCL configuration containing dashboard data</param>
    /// <returns>Created TblDashboard</returns>
    public TblDashboard CreateDashboardFromConfig(MclConfiguration mclConfiguration)
    {
        // Rejects configurations of any other content type before any records are staged.
        if (mclConfiguration.ContentType != MclContentType.Dashboard)
        {
            throw new Exception("MCL configuration is not a dashboard");
        }

        if (mclConfiguration.Dashboards == null || mclConfiguration.Dashboards.Count == 0)
        {
            throw new Exception("No dashboards found in MCL configuration");
        }

        // Get the first (and only) dashboard configuration
        var dashboardConfig = mclConfiguration.Dashboards[0];
        // Only the first dashboard in the list is imported.
        return CreateDashboardFromConfig(dashboardConfig);
    }

    /// <summary>
    /// Creates a TblDashboard from dashboard configuration
    /// </summary>
    /// <param name="dashboardConfiguration">Dashboard configuration</param>
    /// <returns>Created TblDashboard</returns>
    public TblDashboard CreateDashboardFromConfig(DashboardConfiguration dashboardConfiguration)
    {
        ArgumentNullException.ThrowIfNull(dashboardConfiguration.Id, nameof(dashboardConfiguration.Id));
        // The new dashboard ID is looked up through the shared list. Panels below therefore
        // receive the same ID that any other reference to this dashboard in the import receives.
        var dashboardId = this._replaceGuidsList.GetReplaceGuid(dashboardConfiguration.Id!.Value);

        ArgumentNullException.ThrowIfNull(dashboardConfiguration.Name, nameof(dashboardConfiguration.Name));

        // Create the dashboard
        var tblDashboard = new TblDashboard()
        {
            CreatedBy = _createdByUserId,
            DashboardId = dashboardId,
            Name = dashboardConfiguration.Name!,
            Description = dashboardConfiguration.Description,
            ProjectId = this._projectId,
            DashboardOrder = dashboardConfiguration.DashboardOrder,
            IsNotebookDashboard = dashboardConfiguration.IsNotebookDashboard,
            ThumbnailUrl = dashboardConfiguration.ThumbnailUrl,
            CopilotInitialStatus = dashboardConfiguration.CopilotInitialStatus
        };

        // The dashboard is staged before its panels so that, within the same save, the panels
        // reference a dashboard in the same unit of work.
        this._database.Dashboards.Add(tblDashboard);


        // Create panels
        if (dashboardConfiguration.Panels != null && dashboardConfiguration.Panels.Count > 0)
        {
            foreach (var panelConfig in dashboardConfiguration.Panels)
            {
                var tblPanel = CreatePanelFromConfig(panelConfig, dashboardId);
                this._database.DashboardPanels.Add(tblPanel);
            }
        }

        return tblDashboard;
    }

    /// <summary>
    /// Creates a TblDashboardPanel from panel configuration
    /// </summary>
    /// <param name="panelConfiguration">Panel configuration</param>
    /// <param name="dashboardId">Dashboard ID</param>
    /// <returns>Created TblDashboardPanel</returns>
    public TblDashboardPanel CreatePanelFromConfig(DashboardPanelConfiguration panelConfiguration, Guid dashboardId)
    {
        ArgumentNullException.ThrowIfNull(panelConfiguration.Id, nameof(panelConfiguration.Id));
        // Each panel gets its own remapped ID from the shared list, so repeated imports of the
        // same file produce fresh panel IDs only if the list is new each time.
        var panelId = this._replaceGuidsList.GetReplaceGuid(panelConfiguration.Id!.Value);

        ArgumentNullException.ThrowIfNull(panelConfiguration.Title, nameof(panelConfiguration.Title));
        ArgumentNullException.ThrowIfNull(panelConfiguration.DashboardPanelClassname, nameof(panelConfiguration.DashboardPanelClassname));
        // InputblockId must be present, but Guid.Empty is allowed and means the panel has no input
        // block.
        ArgumentNullException.ThrowIfNull(panelConfiguration.InputblockId, nameof(panelConfiguration.InputblockId));

        var blockId = Guid.Empty;
        // Guid.Empty is kept as is rather than remapped, so "no block" stays "no block" instead of
        // becoming a fresh random ID.
        if (panelConfiguration.InputblockId!.Value != Guid.Empty)
        {
             // This is only correct if the referenced block is imported with the same replacement
             // list. Otherwise the panel points to an ID with no block behind it.
             blockId = this._replaceGuidsList.GetReplaceGuid(panelConfiguration.InputblockId!.Value);
        }

        var tblPanel = new TblDashboardPanel()
        {
            DashboardId = dashboardId,
            DashboardPanelId = panelId,
            BlockId = blockId,
            CreatedBy = _createdByUserId,
            Title = panelConfiguration.Title!,
            Descrition = panelConfiguration.Description,
            DashboardPanelClassname = panelConfiguration.DashboardPanelClassname!,
            SpecialSettings = panelConfiguration.ExtraOptions,
            Row = panelConfiguration.Row,
            Column = panelConfiguration.Column,
            SizeX = panelConfiguration.SizeX,
            SizeY = panelConfiguration.SizeY
        };


        // The panel is returned, not staged. Callers must add it to DashboardPanels themselves, as
        // both dashboard methods do.
        return tblPanel;
    }

    /// <summary>
    /// Creates a notebook dashboard with new ID
    /// </summary>
    /// <param name="dashboardConfiguration">Dashboard configuration</param>
    /// <param name="newNotebookId">New notebook dashboard ID</param>
    /// <param name="projectId">Project ID</param>
    /// <returns>Created TblDashboard</returns>
    public TblDashboard CreateNotebookDashboardFromConfig(
        DashboardConfiguration dashboardConfiguration,
        Guid newNotebookId,
        Guid projectId)
    {
        ArgumentNullException.ThrowIfNull(dashboardConfiguration.Id, nameof(dashboardConfiguration.Id));
        var dashboardId = this._replaceGuidsList.GetReplaceGuid(dashboardConfiguration.Id!.Value);

        ArgumentNullException.ThrowIfNull(dashboardConfiguration.Name, nameof(dashboardConfiguration.Name));
        ArgumentNullException.ThrowIfNull(this._createdByUserId, nameof(this._createdByUserId));

        // The caller's newNotebookId becomes both the dashboard key and its name. The configured
        // name, order, thumbnail and copilot status are not used, and IsNotebookDashboard is
        // forced to true.
        var tblDashboard = new TblDashboard()
        {
            CreatedBy = _createdByUserId,
            DashboardId = newNotebookId,
            Name = newNotebookId.ToString(),
            Description = dashboardConfiguration.Description,
            ProjectId = projectId,
            IsNotebookDashboard = true
        };

        // Uses the projectId argument, not the project given to the constructor.
        this._database.Dashboards.Add(tblDashboard);

        // Create panels
        if (dashboardConfiguration.Panels != null && dashboardConfiguration.Panels.Count > 0)
        {
            foreach (var panelConfig in dashboardConfiguration.Panels)
            {
                // Panels are created with newNotebookId, the key of the staged dashboard.
                var tblPanel = CreatePanelFromConfig(panelConfig, newNotebookId);
                this._database.DashboardPanels.Add(tblPanel);
            }
        }

        return tblDashboard;
    }
}
