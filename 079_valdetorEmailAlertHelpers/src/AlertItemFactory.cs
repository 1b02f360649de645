/*
 * Turns alert blocks into AlertItem objects and counts items by priority band.
 * CreateFromAlertBlock fills in the title, the link, the case count and the score, then
 * SetScoreLevel maps the score to a label and a level. GetAlertCounts tallies items using the same
 * thresholds as SetScoreLevel.
 */
using valdetor.Studio.Helpers.TinyUrl;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Email.Alert.Dto;
using valdetor.Engine.Blocks;

namespace valdetor.Email.Alert.Helpers
{
    public static class AlertItemFactory
    {
        public static AlertItem CreateFromAlertBlock(AlertBlock alertBlock, ValdetorNotebook notebook, string baseUrl, Guid TenantId)
        {
            var analysisData = new Dictionary<string, string> {
                        { "analysisId", $"{notebook.NotebookId}" },
                        { "tenantId", $"{TenantId}" }
                    };

            var item = new AlertItem()
            {
                Title = alertBlock.Title,
                AlertUrl = string.IsNullOrWhiteSpace(baseUrl) ? null : TinyUrlGenerator.GenerateInternalLink(baseUrl, "analysis", ETinyUrlSourceType.DashboardLink, analysisData),
                CaseCount = AlertBlockHelper.GetAlertOutputCount(notebook, alertBlock),
                PriorityScore = alertBlock.ImportanceScore.GetValueOrDefault()
            };

            // A null ImportanceScore throws here, so no item is returned and callers never see the
            // 0 set as the default above.
            ArgumentNullException.ThrowIfNull(alertBlock.ImportanceScore, nameof(alertBlock.ImportanceScore));

            SetScoreLevel(item, alertBlock.ImportanceScore.Value);

            return item;
        }

        /// <summary>
        /// Each band is a separate pass over the list, and null items are skipped. Scores of 30 or
        /// less, the Low and Disabled bands, are counted in no output. For example, 101 counts as
        /// critical, 100 and 71 as high, 70 as normal, and 30 as none.
        /// </summary>
        public static void GetAlertCounts(List<AlertItem> alertItems, out int criticalCount, out int highCount, out int normalCount)
        {
            var query = alertItems.Where(alertItem => alertItem != null && alertItem.PriorityScore > 100);
            criticalCount = query.Count();

            query = alertItems.Where(alertItem => alertItem != null && alertItem.PriorityScore <= 100 && alertItem.PriorityScore > 70);
            highCount = query.Count();

            query = alertItems.Where(alertItem => alertItem != null && alertItem.PriorityScore <= 70 && alertItem.PriorityScore > 30);
            normalCount = query.Count();
        }

        /// <summary>
        /// The branches cover every int, so Priority and PriorityLevel are always set together: 0
        /// or -5 gives Disabled, 30 Low, 31 Normal, 100 High and 101 Critical.
        /// </summary>
        public static void SetScoreLevel(AlertItem alertItem, int score)
        {
            if (score <= 0)
            {
                alertItem.Priority = "Disabled";
                alertItem.PriorityLevel = (int)EAlertPriority.Disabled;
            }
            else if (score > 0 && score <= 30)
            {
                alertItem.Priority = "Low";
                alertItem.PriorityLevel = (int)EAlertPriority.Low;
            }
            else if (score > 30 && score <= 70)
            {
                alertItem.Priority = "Normal";
                alertItem.PriorityLevel = (int)EAlertPriority.Normal;
            }
            else if (score > 70 && score <= 100)
            {
                alertItem.Priority = "High";
                alertItem.PriorityLevel = (int)EAlertPriority.High;
            }
            else if (score > 100)
            {
                alertItem.Priority = "Critical";
                alertItem.PriorityLevel = (int)EAlertPriority.Critical;
            }
        }
    }
}
