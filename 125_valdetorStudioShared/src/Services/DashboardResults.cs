/*
 * Result types that dashboard and panel operations return instead of throwing. Each one carries
 * IsSuccess, an ErrorMessage, an optional ErrorCode and, for create and update, the entity
 * involved. Instances come from the static Success and Failure factories, which set IsSuccess to
 * match.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.SuperLogging;
using Serilog;

namespace valdetor.Studio.Shared.Services
{
    #region Result Classes

    /// <summary>
    /// Result of dashboard creation operation
    /// </summary>
    public class DashboardCreationResult
    {
        /// <summary>
        /// Whether the operation succeeded
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// The created dashboard (if successful)
        /// </summary>
        public TblDashboard? Dashboard { get; set; }

        /// <summary>
        /// Error message (if failed)
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Error code for programmatic handling (if failed)
        /// </summary>
        public string? ErrorCode { get; set; }

        /// <summary>
        /// Success leaves ErrorMessage and ErrorCode null, so callers should test IsSuccess rather
        /// than the message.
        /// </summary>
        public static DashboardCreationResult Success(TblDashboard dashboard) =>
            new() { IsSuccess = true, Dashboard = dashboard };

        /// <summary>
        /// The code is optional: in DashboardService, not-found cases pass "NOT_FOUND", while
        /// caught exceptions pass no code.
        /// </summary>
        public static DashboardCreationResult Failure(string error, string? code = null) =>
            new() { IsSuccess = false, ErrorMessage = error, ErrorCode = code };
    }

    /// <summary>
    /// Result of dashboard update operation
    /// </summary>
    public class DashboardUpdateResult
    {
        /// <summary>
        /// Same shape as DashboardCreationResult; in UpdateDashboard, Dashboard is the same object
        /// the service changed and passed to Update.
        /// </summary>
        public bool IsSuccess { get; set; }
        public TblDashboard? Dashboard { get; set; }
        public string? ErrorMessage { get; set; }
        public string? ErrorCode { get; set; }

        public static DashboardUpdateResult Success(TblDashboard dashboard) =>
            new() { IsSuccess = true, Dashboard = dashboard };

        public static DashboardUpdateResult Failure(string error, string? code = null) =>
            new() { IsSuccess = false, ErrorMessage = error, ErrorCode = code };
    }

    /// <summary>
    /// Result of dashboard deletion operation
    /// </summary>
    public class DashboardDeletionResult
    {
        /// <summary>
        /// Carries no entity; in DeleteDashboard, success means the panels and then the dashboard
        /// were deleted.
        /// </summary>
        public bool IsSuccess { get; set; }
        public string? ErrorMessage { get; set; }
        public string? ErrorCode { get; set; }

        public static DashboardDeletionResult Success() =>
            new() { IsSuccess = true };

        public static DashboardDeletionResult Failure(string error, string? code = null) =>
            new() { IsSuccess = false, ErrorMessage = error, ErrorCode = code };
    }

    /// <summary>
    /// Result of panel creation operation
    /// </summary>
    public class PanelCreationResult
    {
        /// <summary>
        /// In CreatePanel, Panel is the entity returned by the panel repository's Add, with default
        /// SpecialSettings filled in when none were given.
        /// </summary>
        public bool IsSuccess { get; set; }
        public TblDashboardPanel? Panel { get; set; }
        public string? ErrorMessage { get; set; }
        public string? ErrorCode { get; set; }

        public static PanelCreationResult Success(TblDashboardPanel panel) =>
            new() { IsSuccess = true, Panel = panel };

        public static PanelCreationResult Failure(string error, string? code = null) =>
            new() { IsSuccess = false, ErrorMessage = error, ErrorCode = code };
    }

    #endregion
}
