using System;
using valdetor.Engine;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services.Preview
{
    /// <summary>
    /// Provides mock SuperCaseView instances with proper case and event tables structure
    /// for use as preview data in the Block Editor and other testing scenarios.
    /// </summary>
    public class MockDataProvider
    {
        private readonly ILogger<MockDataProvider> _logger;
        private SuperCaseView? _cachedCaseView;

        public MockDataProvider(ILogger<MockDataProvider> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Creates a mock SuperCaseView with realistic case and event table structure.
        /// This mock data provides the proper schema for testing calculator and filter operations.
        /// </summary>
        /// <returns>A properly configured SuperCaseView instance</returns>
        public SuperCaseView CreateMockCaseView()
        {
            // Return cached instance if available
            if (_cachedCaseView != null)
            {
                return _cachedCaseView;
            }

            try
            {
                _logger.LogDebug("Creating mock SuperCaseView for editor preview");

                // Create the SuperLog which contains both case and event tables
                var log = new SuperLog();

                // Set up case table schema (data attributes) - use AddColumn method
                log.CaseTable.AddColumn("CaseId", TypeEnum.String, false);
                log.CaseTable.AddColumn("Amount", TypeEnum.Double, false);
                log.CaseTable.AddColumn("Status", TypeEnum.String, false);
                log.CaseTable.AddColumn("Customer", TypeEnum.String, false);
                log.CaseTable.AddColumn("Priority", TypeEnum.String, false);
                log.CaseTable.AddColumn("CreatedDate", TypeEnum.DateTime, false);
                log.CaseTable.AddColumn("DueDate", TypeEnum.DateTime, false);
                log.CaseTable.AddColumn("IsComplete", TypeEnum.Boolean, false);
                log.CaseTable.AddColumn("Quantity", TypeEnum.Int32, false);
                log.CaseTable.AddColumn("Region", TypeEnum.String, false);
                // Each table is finalised with 0 after all AddColumn calls; columns must be added
                // before this call.
                log.CaseTable.FinishTableSetup(0);

                // Set up event table schema (event attributes) - use AddColumn method
                log.EventTable.AddColumn("ActivityName", TypeEnum.String, false);
                log.EventTable.AddColumn("ActivityTime", TypeEnum.DateTime, false);
                log.EventTable.AddColumn("Resource", TypeEnum.String, false);
                log.EventTable.AddColumn("User", TypeEnum.String, false);
                log.EventTable.AddColumn("Department", TypeEnum.String, false);
                log.EventTable.AddColumn("Cost", TypeEnum.Double, false);
                log.EventTable.AddColumn("Duration", TypeEnum.TimeSpan, false);
                log.EventTable.AddColumn("Comment", TypeEnum.String, false);
                log.EventTable.FinishTableSetup(0);

                // Add some activity mocks to the ActivityInfoList for realistic activity names
                SetupActivityNames(log);

                // Return the CaseView from the SuperLog
                _cachedCaseView = log.CaseView;

                _logger.LogDebug("Mock SuperCaseView created successfully with {CaseColumns} case columns and {EventColumns} event columns",
                    log.CaseTable.TotalColumns, log.EventTable.TotalColumns);

                return _cachedCaseView;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create mock SuperCaseView");
                // Rethrown after logging, so callers get the original exception rather than a null
                // or partial view.
                throw;
            }
        }

        /// <summary>
        /// Sets up realistic activity names in the ActivityInfoList for the mock SuperLog.
        /// This provides better editor preview experience with meaningful activity data.
        /// </summary>
        /// <param name="log">The SuperLog to populate with activity information</param>
        private void SetupActivityNames(SuperLog log)
        {
            try
            {
                // Create realistic activity names that would appear in a business process
                var activities = new[]
                {
                    "Create Order",
                    "Review Order",
                    "Approve",
                    "Process Payment",
                    "Ship",
                    "Deliver",
                    "Complete",
                    "Cancel",
                    "Return",
                    "Refund"
                };

                foreach (var activityName in activities)
                {
                    // One info entry per name in array order; duplicates are not checked, so a
                    // repeated name would be added twice.
                    log.ActivityInfoList.AddInfo(new SuperActivityInfo
                    {
                        ActivityName = activityName
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not set up mock activity names");
            }
        }

        /// <summary>
        /// Clears the cached mock CaseView instance.
        /// Useful for testing or resetting the preview state.
        /// </summary>
        public void ClearCache()
        {
            // The next CreateMockCaseView call builds a new log; views already handed out keep
            // referring to the old one.
            _cachedCaseView = null;
        }
    }
}
