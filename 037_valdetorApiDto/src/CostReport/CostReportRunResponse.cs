/*
 * Reports the outcome of one cost-report run: its status, the week covered, the recipients and
 * where that list came from.
 */
using System.Collections.Generic;

namespace valdetor.Api.Dto.CostReport
{
    public sealed class CostReportRunResponse
    {
        public string Status { get; set; } = string.Empty;

        public System.DateOnly WeekStart { get; set; }

        public List<string> Recipients { get; set; } = new List<string>();

        public string RecipientSource { get; set; } = string.Empty;

        public string? ErrorMessage { get; set; }
    }
}
