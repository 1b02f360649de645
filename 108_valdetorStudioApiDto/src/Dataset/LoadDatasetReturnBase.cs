/*
 * Base record for JSON results of loading datasets. Success and HasRowIssues are computed from the
 * Errors and RowIssues lists rather than stored, alongside status code, counts and skip tallies.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Dataset
{
    public abstract record LoadDatasetReturnBase
    {
        public LoadDatasetReturnBase()
        {
        }

        /// <summary>
        /// Copies errors into Errors, so any non-empty sequence makes Success false. rowIssues is
        /// optional and left empty when null: new UpdateDatasetFromCsvReturn(new[] {"bad"}) gives
        /// Success false and HasRowIssues false.
        /// </summary>
        public LoadDatasetReturnBase(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null!)
        {
            Errors.AddRange(errors);
            if (rowIssues != null)
                RowIssues.AddRange(rowIssues);
        }

        /// <summary>
        /// A true result, which comes only from an empty Errors list, lets callers read DatasetId,
        /// CaseCount and EventCount without null checks under nullable analysis.
        /// </summary>
        [JsonPropertyName("success")]
        [MemberNotNullWhen(true, nameof(DatasetId), nameof(CaseCount), nameof(EventCount))]
        public bool Success => !Errors.Any();

        [JsonPropertyName("statusCode")]
        public HttpStatusCode StatusCode { get; set; }

        [JsonPropertyName("datasetId")]
        public Guid? DatasetId { get; set; }

        [JsonPropertyName("caseCount")]
        public int? CaseCount { get; set; }

        [JsonPropertyName("eventCount")]
        public int? EventCount { get; set; }

        [JsonPropertyName("errors")]
        public List<string> Errors { get; set; } = new List<string>();

        /// <summary>
        /// Indicates whether there are any row issues (parsing, validation failures)
        /// </summary>
        [JsonPropertyName("hasRowIssues")]
        public bool HasRowIssues => RowIssues.Any();

        /// <summary>
        /// List of specific row/column issues encountered during processing
        /// </summary>
        [JsonPropertyName("rowIssues")]
        public List<RowIssue> RowIssues { get; set; } = new List<RowIssue>();

        [JsonPropertyName("skippedRowsCount")]
        public int? SkippedRowsCount { get; set; }

        [JsonPropertyName("invalidValueCount")]
        public int? InvalidValueCount { get; set; }
    }
}
