/*
 * Reports whether a test cost-report send to one recipient succeeded, with an optional error
 * message.
 */
namespace valdetor.Api.Dto.CostReport
{
    public sealed class CostReportTestResponse
    {
        public bool Success { get; set; }

        public string Recipient { get; set; } = string.Empty;

        public string? ErrorMessage { get; set; }
    }
}
