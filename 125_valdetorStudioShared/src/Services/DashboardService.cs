using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Result of a panel update operation.
    /// </summary>
    public class PanelUpdateResult
    {
        /// <summary>
        /// Whether the update was successful
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// The updated panel if successful
        /// </summary>
        public TblDashboardPanel? Panel { get; set; }

        /// <summary>
        /// Error message if update failed
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Error code if update failed (e.g., "NOT_FOUND")
        /// </summary>
        public string? ErrorCode { get; set; }

        /// <summary>
        /// Builds a successful result. Panel is set here and left null by Failure, so callers
        /// should test IsSuccess before reading Panel.
        /// </summary>
        public static PanelUpdateResult Success(TblDashboardPanel panel) => new PanelUpdateResult
        {
            IsSuccess = true,
            Panel = panel
        };

        /// <summary>
        /// Builds a failed result. ErrorCode is optional, and callers that branch on a code such as
        /// "NOT_FOUND" get null for exceptions caught in the service.
        /// </summary>
        public static PanelUpdateResult Failure(string error, string? code = null) => new PanelUpdateResult
        {
            IsSuccess = false,
            ErrorMessage = error,
            ErrorCode = code
        };
    }

    /// <summary>
    /// Result of a panel deletion operation.
    /// </summary>
    public class PanelDeletionResult
    {
        /// <summary>
        /// Whether the deletion was successful
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message if deletion failed
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Error code if deletion failed (e.g., "NOT_FOUND")
        /// </summary>
        public string? ErrorCode { get; set; }

        /// <summary>
        /// A successful deletion carries no payload. Only IsSuccess is set.
        /// </summary>
        public static PanelDeletionResult Success() => new PanelDeletionResult
        {
            IsSuccess = true
        };

        /// <summary>
        /// Builds a failed deletion. ErrorCode stays null unless the caller passes one.
        /// </summary>
        public static PanelDeletionResult Failure(string error, string? code = null) => new PanelDeletionResult
        {
            IsSuccess = false,
            ErrorMessage = error,
            ErrorCode = code
        };
    }

    /// <summary>
    /// Service for dashboard management in valdetor Studio.
    /// Provides operations for dashboard and panel CRUD operations.
    /// </summary>
    public class DashboardService
    {
        private readonly ValdetorDbService _dbService;

        /// <summary>
        /// This resolves through the db service on every access, so each call uses whatever
        /// Database instance the service currently exposes.
        /// </summary>
        private ValdetorDatabase _database => _dbService.Database;

        public DashboardService(ValdetorDbService dbService)
        {
            _dbService = dbService;
        }

        /// <summary>
        /// Get all dashboards for a project.
        /// </summary>
        /// <param name="projectId">The project ID.</param>
        /// <returns>Array of dashboards for the project.</returns>
        public TblDashboard[] GetDashboardsForProject(Guid projectId)
        {
            return _database.Dashboards.GetDashboardsWithPanels(projectId);
        }

        /// <summary>
        /// Get a dashboard by ID.
        /// </summary>
        /// <param name="dashboardId">The dashboard ID.</param>
        /// <returns>The dashboard or null if not found.</returns>
        public TblDashboard? GetDashboardById(Guid dashboardId)
        {
            return _database.Dashboards.Find(dashboardId);
        }

        /// <summary>
        /// Create a new dashboard.
        /// </summary>
        /// <param name="projectId">The project ID.</param>
        /// <param name="name">Dashboard name.</param>
        /// <param name="description">Dashboard description.</param>
        /// <param name="order">Display order (optional, defaults to end).</param>
        /// <param name="isOperationCenter">Whether this is an operation center dashboard.</param>
        /// <param name="createdBy">User ID creating the dashboard.</param>
        /// <param name="dashboardType">Dashboard type discriminator (optional).</param>
        /// <param name="dashboardPackage">Dashboard package bytes (optional).</param>
        /// <returns>Creation result.</returns>
        public DashboardCreationResult CreateDashboard(
            Guid projectId,
            string name,
            string description,
            decimal? order,
            bool isOperationCenter,
            Guid createdBy,
            int? dashboardType = null,
            byte[]? dashboardPackage = null)
        {
            // Any exception is logged and turned into a failure result, so callers never see an
            // exception thrown from this method.
            try
            {
                var existingDashboards = _database.Dashboards.GetDashboardsWithPanels(projectId);
                // When no order is given, the new dashboard goes after the highest existing order.
                // With orders 1, 2.5 and 4 it gets 5; an empty project starts at 1. Two concurrent
                // creates can read the same maximum and get the same order.
                decimal displayOrder = order ??
                    (existingDashboards.Length > 0
                        ? existingDashboards.Max(d => d.DashboardOrder) + 1
                        : 1);

                // The creation and view times are both set to the same UTC moment. Notebook
                // dashboards are never created through this path.
                var dashboard = new TblDashboard
                {
                    DashboardId = Guid.NewGuid(),
                    ProjectId = projectId,
                    Name = name,
                    Description = description,
                    DashboardOrder = displayOrder,
                    IsOperationCenter = isOperationCenter,
                    IsNotebookDashboard = false,
                    CreatedBy = createdBy,
                    DateCreated = DateTime.UtcNow,
                    LastViewTime = DateTime.UtcNow,
                    CopilotInitialStatus = 0,
                    DashboardType = dashboardType,
                    DashboardPackage = dashboardPackage
                };

                var result = _database.Dashboards.Add(dashboard);
                return DashboardCreationResult.Success(result);
            }
            catch (Exception ex)
            {
                // The log records only the package length, not its bytes. This keeps log entries
                // small whatever the package size.
                Serilog.Log.Error(ex,
                    "DashboardService.CreateDashboard failed. ProjectId={ProjectId} Name={Name} DashboardType={DashboardType} PackageBytes={PackageBytes}",
                    projectId, name, dashboardType, dashboardPackage?.Length ?? 0);
                // The inner exception's message is preferred because database errors usually carry
                // the useful detail in the inner exception. Only one level is unwrapped.
                var innerMessage = ex.InnerException?.Message ?? ex.Message;
                return DashboardCreationResult.Failure($"Failed to create dashboard: {innerMessage}");
            }
        }

        /// <summary>
        /// Update an existing dashboard.
        /// </summary>
        /// <param name="dashboardId">The dashboard ID.</param>
        /// <param name="name">Dashboard name (null to skip update).</param>
        /// <param name="description">Dashboard description (null to skip update).</param>
        /// <param name="order">Display order (null to skip update).</param>
        /// <param name="isOperationCenter">Whether this is an operation center dashboard (null to skip update).</param>
        /// <param name="modifiedBy">User ID modifying the dashboard.</param>
        /// <param name="dashboardPackage">Dashboard package bytes. Pass null to leave unchanged.</param>
        /// <returns>Update result.</returns>
        public DashboardUpdateResult UpdateDashboard(
            Guid dashboardId,
            string? name,
            string? description,
            decimal? order,
            bool? isOperationCenter,
            Guid modifiedBy,
            byte[]? dashboardPackage = null)
        {
            try
            {
                // The lookup is by ID alone, so no project scoping is applied here, unlike
                // DeleteDashboard.
                var dashboard = _database.Dashboards.Find(dashboardId);
                if (dashboard == null)
                {
                    return DashboardUpdateResult.Failure("Dashboard not found", "NOT_FOUND");
                }

                // A null argument leaves the field unchanged, so a caller cannot clear a name or
                // description this way. An empty string does overwrite it.
                if (name != null) dashboard.Name = name;
                if (description != null) dashboard.Description = description;
                if (order.HasValue) dashboard.DashboardOrder = order.Value;
                if (isOperationCenter.HasValue) dashboard.IsOperationCenter = isOperationCenter.Value;
                // A null package leaves the stored package unchanged, so this method cannot remove
                // an existing package.
                if (dashboardPackage != null) dashboard.DashboardPackage = dashboardPackage;

                // ModifiedBy and DateModified are stamped on every update, even when no other
                // field changed.
                dashboard.ModifiedBy = modifiedBy;
                dashboard.DateModified = DateTime.UtcNow;

                _database.Dashboards.Update(dashboard);
                return DashboardUpdateResult.Success(dashboard);
            }
            catch (Exception ex)
            {
                // Unlike CreateDashboard, this reports only the outer exception message and logs
                // nothing.
                return DashboardUpdateResult.Failure($"Failed to update dashboard: {ex.Message}");
            }
        }

        /// <summary>
        /// Delete a dashboard and all its panels.
        /// </summary>
        /// <param name="projectId">The project ID.</param>
        /// <param name="dashboardId">The dashboard ID to delete.</param>
        /// <returns>Deletion result.</returns>
        public DashboardDeletionResult DeleteDashboard(Guid projectId, Guid dashboardId)
        {
            try
            {
                // The lookup uses both project and dashboard ID, so a dashboard from another
                // project reports NOT_FOUND instead of being deleted.
                var dashboard = _database.Dashboards.Find(projectId, dashboardId);
                if (dashboard == null)
                {
                    return DashboardDeletionResult.Failure("Dashboard not found", "NOT_FOUND");
                }

                // Delete all panels first
                _database.DashboardPanels.DeleteDashboardPanels(dashboardId);

                // Delete the dashboard
                _database.Dashboards.Delete(projectId, dashboardId);

                // The panel and dashboard deletes run one after the other with no shared
                // transaction visible here. If the second one throws, the panels are already gone.
                return DashboardDeletionResult.Success();
            }
            catch (Exception ex)
            {
                return DashboardDeletionResult.Failure($"Failed to delete dashboard: {ex.Message}");
            }
        }

        /// <summary>
        /// Copy a dashboard to another project.
        /// </summary>
        /// <param name="sourceDashboardId">Source dashboard ID.</param>
        /// <param name="targetProjectId">Target project ID.</param>
        /// <param name="createdBy">User ID creating the copy.</param>
        /// <returns>The copied dashboard, or null if copy failed.</returns>
        public TblDashboard? CopyDashboard(Guid sourceDashboardId, Guid targetProjectId, Guid createdBy)
        {
            try
            {
                // The mapping dictionary and the list of blocks to copy start empty. The
                // repository copy receives them and may fill them.
                var blockMappings = new Dictionary<Guid, Guid>();
                var blocksToCopy = new GuidMapList();

                var result = _database.Dashboards.CopyDashboard(
                    sourceDashboardId,
                    blockMappings,
                    createdBy,
                    targetProjectId,
                    blocksToCopy
                );

                return result;
            }
            catch
            {
                // Every exception is swallowed without logging. A null result cannot be told apart
                // from a missing source dashboard.
                return null;
            }
        }

        public int GetPanelCount(Guid dashboardId)
        {
            // The repository may return null here. It is treated as zero panels.
            var panels = _database.DashboardPanels.GetDashBoardsPanels(dashboardId);
            return panels?.Length ?? 0;
        }

        /// <summary>
        /// Get all panels for a specific dashboard.
        /// </summary>
        /// <param name="dashboardId">The dashboard ID.</param>
        /// <returns>Array of panels for the dashboard.</returns>
        public TblDashboardPanel[] GetPanels(Guid dashboardId)
        {
            var panels = _database.DashboardPanels.GetDashBoardsPanels(dashboardId);
            // A null from the repository is turned into an empty array, so callers can enumerate
            // the result without a null check.
            return panels ?? Array.Empty<TblDashboardPanel>();
        }

        /// <summary>
        /// Get a panel by ID.
        /// </summary>
        /// <param name="panelId">The panel ID.</param>
        /// <returns>The panel or null if not found.</returns>
        public TblDashboardPanel? GetPanelById(Guid panelId)
        {
            return _database.DashboardPanels.Find(panelId);
        }

        /// <summary>
        /// Create a new panel on a dashboard.
        /// </summary>
        /// <param name="dashboardId">The dashboard ID.</param>
        /// <param name="title">Panel title.</param>
        /// <param name="description">Panel description.</param>
        /// <param name="panelType">Panel class name (e.g., DashboardPanelHistogram).</param>
        /// <param name="blockId">Associated block ID (can be Guid.Empty).</param>
        /// <param name="row">Grid row position.</param>
        /// <param name="column">Grid column position.</param>
        /// <param name="width">Panel width in grid cells.</param>
        /// <param name="height">Panel height in grid cells.</param>
        /// <param name="settings">Panel-specific settings as JSON.</param>
        /// <param name="createdBy">User ID creating the panel.</param>
        /// <returns>Creation result.</returns>
        public PanelCreationResult CreatePanel(
            Guid dashboardId,
            string title,
            string description,
            string panelType,
            Guid? blockId,
            int row,
            int column,
            int width,
            int height,
            string? settings,
            Guid? createdBy)
        {
            try
            {
                // Validate dashboard exists
                var dashboard = _database.Dashboards.Find(dashboardId);
                // The dashboard's existence is checked so that no panel is added under an unknown
                // dashboard. This still returns NOT_FOUND rather than a foreign-key error.
                if (dashboard == null)
                {
                    return PanelCreationResult.Failure("Dashboard not found", "NOT_FOUND");
                }

                // Generate default settings if not provided or empty
                var finalSettings = settings;
                // Null, empty and whitespace-only settings all get type defaults. Any other text
                // is stored as given, without JSON validation.
                if (string.IsNullOrWhiteSpace(finalSettings))
                {
                    finalSettings = GenerateDefaultPanelSettings(panelType);
                }

                // Create panel entity
                var panel = new TblDashboardPanel
                {
                    DashboardPanelId = Guid.NewGuid(),
                    DashboardId = dashboardId,
                    Title = title,
                    Descrition = description,
                    DashboardPanelClassname = panelType,
                    BlockId = blockId ?? Guid.Empty,
                    Row = row,
                    Column = column,
                    SizeX = width,
                    SizeY = height,
                    SpecialSettings = finalSettings,
                    CreatedBy = createdBy,
                    DateCreated = DateTime.UtcNow
                };

                // Add panel to database
                var result = _database.DashboardPanels.Add(panel);
                // A missing blockId is stored as Guid.Empty, so the stored BlockId is never null.
                return PanelCreationResult.Success(result);
            }
            catch (Exception ex)
            {
                // Failures here carry no ErrorCode. Only the not-found path sets one.
                return PanelCreationResult.Failure($"Failed to create panel: {ex.Message}");
            }
        }

        /// <summary>
        /// Generate default panel settings JSON based on panel type.
        /// </summary>
        /// <param name="panelType">Panel class name.</param>
        /// <returns>JSON string with default settings.</returns>
        private static string GenerateDefaultPanelSettings(string panelType)
        {
            // Every default settings object records the panel type under "DefaultPanelType". For
            // example, a single-value panel serializes to
            // {"DefaultPanelType":"DashboardPanelSingleValue","FormatText":"N0"}.
            var settings = new Dictionary<string, object>
            {
                ["DefaultPanelType"] = panelType
            };

            // Add type-specific defaults
            switch (panelType)
            {
                // Case labels must match the panel class name exactly, including case. A mismatch
                // falls through to the default branch.
                case "DashboardPanelSingleValue":
                    // "N0" is the .NET numeric format for a thousands-grouped number with no
                    // decimals. For example, 1234567 is shown as 1,234,567.
                    settings["FormatText"] = "N0";
                    break;

                case "DashboardPanelCalculator":
                    settings["FormatText"] = "";
                    break;

                case "DashboardPanelDataTable":
                    settings["FormatText"] = "";
                    settings["Reversed"] = false;
                    break;

                case "DashboardPanelDashboardNote":
                    settings["PanelBackgroundColor"] = "#FFFFFF";
                    settings["PanelTextColor"] = "#000000";
                    settings["PanelTitleColor"] = "#000000";
                    break;

                // The process map gets only the DefaultPanelType key, with no FormatText.
                case "DashboardPanelProcessMap":
                    // Process Map has no special settings
                    break;

                // Unknown panel types still get an empty FormatText, so any type produces a
                // settings object.
                default:
                    settings["FormatText"] = "";
                    break;
            }

            // A Dictionary<string, object> serializes as a flat JSON object using the runtime
            // value types. The false value stays a JSON boolean, not a string.
            return System.Text.Json.JsonSerializer.Serialize(settings);
        }

        /// <summary>
        /// Update an existing panel.
        /// </summary>
        /// <param name="panelId">The panel ID.</param>
        /// <param name="title">Panel title (null to skip update).</param>
        /// <param name="description">Panel description (null to skip update).</param>
        /// <param name="panelType">Panel class name (null to skip update).</param>
        /// <param name="blockId">Associated block ID (null to skip update).</param>
        /// <param name="row">Grid row position (null to skip update).</param>
        /// <param name="column">Grid column position (null to skip update).</param>
        /// <param name="width">Panel width (null to skip update).</param>
        /// <param name="height">Panel height (null to skip update).</param>
        /// <param name="settings">Panel settings JSON (null to skip update).</param>
        /// <param name="modifiedBy">User ID modifying the panel.</param>
        /// <returns>Update result.</returns>
        public PanelUpdateResult UpdatePanel(
            Guid panelId,
            string? title,
            string? description,
            string? panelType,
            Guid? blockId,
            int? row,
            int? column,
            int? width,
            int? height,
            string? settings,
            Guid? modifiedBy)
        {
            try
            {
                // Unlike CreatePanel, no default settings are generated here. A null settings
                // value keeps the stored settings, and an empty string overwrites them.
                var panel = _database.DashboardPanels.Find(panelId);
                if (panel == null)
                {
                    return PanelUpdateResult.Failure("Panel not found", "NOT_FOUND");
                }

                // Update only provided fields
                if (title != null) panel.Title = title;
                // The panel entity's property is spelled Descrition, and it is assigned under that
                // name.
                if (description != null) panel.Descrition = description;
                // Changing the panel type does not regenerate SpecialSettings, so the old settings
                // stay with the new type.
                if (panelType != null) panel.DashboardPanelClassname = panelType;
                if (blockId.HasValue) panel.BlockId = blockId.Value;
                if (row.HasValue) panel.Row = row.Value;
                if (column.HasValue) panel.Column = column.Value;
                if (width.HasValue) panel.SizeX = width.Value;
                if (height.HasValue) panel.SizeY = height.Value;
                if (settings != null) panel.SpecialSettings = settings;

                // ModifiedBy is always overwritten, including with null when no user is passed.
                panel.ModifiedBy = modifiedBy;
                panel.DateModified = DateTime.UtcNow;

                // Update panel in database
                _database.DashboardPanels.Update(panel);
                return PanelUpdateResult.Success(panel);
            }
            catch (Exception ex)
            {
                // Failures here carry no ErrorCode; only the not-found path sets one.
                return PanelUpdateResult.Failure($"Failed to update panel: {ex.Message}");
            }
        }

        /// <summary>
        /// Delete a panel.
        /// </summary>
        /// <param name="panelId">The panel ID to delete.</param>
        /// <returns>Deletion result.</returns>
        public async Task<PanelDeletionResult> DeletePanelAsync(Guid panelId)
        {
            try
            {
                // The panel is looked up first so that a missing panel returns NOT_FOUND instead
                // of depending on how the repository delete behaves.
                var panel = _database.DashboardPanels.Find(panelId);
                if (panel == null)
                {
                    return PanelDeletionResult.Failure("Panel not found", "NOT_FOUND");
                }

                // Delete the panel from database
                await _database.DashboardPanels.Delete(panelId);
                // Success is reported only after the awaited delete finishes without throwing.
                return PanelDeletionResult.Success();
            }
            catch (Exception ex)
            {
                return PanelDeletionResult.Failure($"Failed to delete panel: {ex.Message}");
            }
        }

        /// <summary>
        /// Only the tenant and dashboard IDs go into the link; projectId is accepted but not used.
        /// baseUrl is concatenated as given, so a trailing slash produces "//navigate".
        /// </summary>
        public string GenerateDashboardUrl(
            Guid tenantId,
            Guid projectId,
            Guid dashboardId,
            string baseUrl)
        {
            // The GUIDs format with the default "D" pattern, for example
            // 00000000-0000-0000-0000-000000000000, and need no URL escaping.
            return $"{baseUrl}/navigate?type=dashboard&sourcetag=studiogenerated&tenantid={tenantId}&dashboardid={dashboardId}";
        }
    }
}
