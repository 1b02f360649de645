using valdetor.Studio.Helpers.TinyUrl;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Email.Alert.Dto;
using valdetor.Engine.Blocks;
using valdetor.Execution;
using valdetor.SuperLogging;

namespace valdetor.Email.Alert.Helpers
{
    public static class AlertsGenerator
    {
        /// <summary>
        /// Creates AlertBody for an executionResult containing Critical alerts.
        /// </summary>
        /// <param name="executionResult">ExecutionResult for which AlertBody should be created.</param>
        /// <param name="baseUrl">The base URL for the Alert hyperlink.</param>
        /// <param name="tenantId">Tenant ID used for generating URL.</param>
        /// <returns>ValdetorAlerts instance or null if not triggered.</returns>
        public static ValdetorAlerts CreateCriticalAlertsBody(ExecuteResultTenant executionResult, string baseUrl, Guid tenantId)
        {
            // Only alerts with an importance score of at least 100 get through; the other overload
            // passes 30 for normal and higher.
            return CreateAlertBody(executionResult, 100, baseUrl, tenantId);
        }

        /// <summary>
        /// Creates AlertBody for an executionResult containing normal and higher priority alerts.
        /// </summary>
        /// <param name="executionResult">ExecutionResult for which AlertBody should be created.</param>
        /// <param name="baseUrl">The base URL for the Alert hyperlink.</param>
        /// <param name="tenantId">Tenant ID used for generating URL.</param>
        /// <returns>ValdetorAlerts instance or null if not triggered.</returns>
        public static ValdetorAlerts CreateAlertBodyFromLevelNormalAndHigher(ExecuteResultTenant executionResult, string baseUrl, Guid tenantId)
        {
            return CreateAlertBody(executionResult, 30, baseUrl, tenantId);
        }

        private static ValdetorAlerts CreateAlertBody(ExecuteResultTenant executionResult, int importanceScore, string baseUrl, Guid tenantId)
        {
            var alertItems = new List<AlertItem>();

            foreach (var investigationResult in executionResult.InvestigationExecutionResults)
            {
                foreach (var notebookResult in investigationResult.NotebookExecutionResults)
                {
                    // Errors are caught per notebook so that one bad result does not lose the
                    // alerts of the others.
                    try
                    {
                        // Only the first AlertBlock among the executed blocks counts; any later
                        // alert blocks in the same notebook are ignored. When there is none,
                        // alertBlock is null and goes to the helper as it is.
                        var alertBlock = notebookResult.ExecutedBlocks.FirstOrDefault(p => p as AlertBlock != null) as AlertBlock;
                        if (AlertBlockHelper.IsTriggeredWithImportanceScore(alertBlock, importanceScore, null))
                        {
                            // A triggered alert needs its notebook to build the item. A missing
                            // one throws here and lands in the catch below, so only this notebook
                            // is skipped and logged.
                            ArgumentNullException.ThrowIfNull(notebookResult.Notebook, "notebookResult.Notebook");
                            var alert = AlertItemFactory.CreateFromAlertBlock(alertBlock, notebookResult.Notebook, baseUrl, tenantId);
                            alertItems.Add(alert);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The null-conditional access keeps this log call from throwing again when
                        // the notebook is missing.
                        Log.Error(ex, $"Exception while creating Critical Alert body for notebook id: '{notebookResult?.Notebook?.NotebookId}'");
                    }
                }
            }

            if (alertItems.Count > 0)
            {
                // Highest priority comes first, and the case count breaks ties. With priorities 3,
                // 3 and 1 and case counts 2 and 9 on the two priority-3 items, the order is (3,9),
                // (3,2), (1).
                var orderedAlertItems = alertItems.OrderByDescending(p => p.PriorityLevel).ThenByDescending(p => p.CaseCount).ToList();

                // The title stays "Critical Alerts" at every threshold, including 30. Unlike the
                // notebook overload, no link is set here.
                return new ValdetorAlerts { Title = "Critical Alerts", Data = new AlertSection { AlertItems = orderedAlertItems }, MaxDisplayCount = 5, TenantName = executionResult.TenantName };
            }

            // Null rather than an empty section means no alert passed the threshold or all of them
            // failed, so callers must check for null.
            return null;
        }

        /// <summary>
        /// Creates AlertBody for collection of ValdetorNotebooks containing Critical alerts.
        /// </summary>
        /// <param name="notebooks">Collection of notebooks with alerts.</param>
        /// <param name="baseUrl">The base URL for the Alert hyperlink.</param>
        /// <param name="tenantId">Tenant ID used for generating URL.</param>
        /// <returns>ValdetorAlerts instance or null if not triggered.</returns>
        public static ValdetorAlerts CreateCriticalAlertsBody(IEnumerable<ValdetorNotebook> notebooks, string baseUrl, Guid tenantId, string tenantName)
        {
            return CreateAlertBody(notebooks, 100, baseUrl, tenantId, tenantName);
        }

        /// <summary>
        /// Creates AlertBody for collection of ValdetorNotebooks containing alert.
        /// </summary>
        /// <param name="notebooks">Collection of notebooks with alerts.</param>
        /// <param name="importanceScore">Importance score below which alert is hidden.</param>
        /// <param name="baseUrl">The base URL for the Alert hyperlink.</param>
        /// <param name="tenantId">Tenant ID used for generating URL.</param>
        /// <returns>Returns ValdetorAlerts instance or null if not triggered.</returns>
        public static ValdetorAlerts CreateAlertBody(IEnumerable<ValdetorNotebook> notebooks, int importanceScore, string baseUrl, Guid tenantId, string tenantName)
        {
            // Built once, before the loop, because only the short link to the alerts page uses it;
            // the item links come from AlertItemFactory.
            var queryParameters = new Dictionary<string, string> { { "tenantId", $"{tenantId}" } };
            var alertItems = new List<AlertItem>();
            foreach (var notebook in notebooks)
            {
                try
                {
                    // This follows the same rule as the execution-result overload: the first
                    // AlertBlock found decides whether the notebook is included.
                    var alertBlock = notebook.Blocks.FirstOrDefault(p => p as AlertBlock != null) as AlertBlock;
                    if (AlertBlockHelper.IsTriggeredWithImportanceScore(alertBlock, importanceScore, null))
                    {
                        var alert = AlertItemFactory.CreateFromAlertBlock(alertBlock, notebook, baseUrl, tenantId);
                        alertItems.Add(alert);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Exception while creating Critical Alert body for notebook id: '{notebook.NotebookId}'");
                }
            }

            if (alertItems.Count > 0)
            {
                var orderedAlertItems = alertItems.OrderByDescending(p => p.PriorityLevel).ThenByDescending(p => p.CaseCount).ToList();
                return new ValdetorAlerts
                {
                    Title = "Critical Alerts",
                    Data = new AlertSection { AlertItems = orderedAlertItems },
                    TenantName = tenantName,
                    MaxDisplayCount = 5,
                    Link = string.IsNullOrWhiteSpace(baseUrl)
                        ? null
                        : TinyUrlGenerator.GenerateInternalLink(baseUrl, "alerts", ETinyUrlSourceType.Alerts, queryParameters)
                };
            }

            // This returns null when nothing passed the threshold, which includes an empty
            // notebook collection.
            return null;
        }
    }
}
