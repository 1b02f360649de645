using System.ComponentModel.DataAnnotations;

namespace valdetor.Api.Dto.CostReport
{
    /// <summary>
    /// EmailAddress lets a null value through, so Required is what rejects a missing To. Like the
    /// run request, AsOf is only checked for shape, not for being a real calendar date.
    /// </summary>
    public sealed class CostReportTestRequest
    {
        /// <summary>
        /// Test recipient. Required. Admin can use this for ad-hoc verification
        /// without touching the configured recipient list.
        /// </summary>
        [Required]
        [EmailAddress]
        public string? To { get; set; }

        /// <summary>
        /// Optional ISO date — render this week's report instead of "currently ended week".
        /// </summary>
        [RegularExpression(@"^\d{4}-\d{2}-\d{2}$", ErrorMessage = "AsOf must be in yyyy-MM-dd format.")]
        public string? AsOf { get; set; }
    }
}
