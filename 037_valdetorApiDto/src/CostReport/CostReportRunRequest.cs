using System.ComponentModel.DataAnnotations;

namespace valdetor.Api.Dto.CostReport
{
    /// <summary>
    /// The pattern checks shape only, so a string such as 9999-99-99 still passes and must be
    /// rejected where it is parsed.
    /// </summary>
    public sealed class CostReportRunRequest
    {
        /// <summary>
        /// Optional ISO date (yyyy-MM-dd). Overrides the default of "today".
        /// </summary>
        [RegularExpression(@"^\d{4}-\d{2}-\d{2}$", ErrorMessage = "AsOf must be in yyyy-MM-dd format.")]
        public string? AsOf { get; set; }
    }
}
