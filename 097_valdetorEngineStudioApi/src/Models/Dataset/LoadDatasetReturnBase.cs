using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text.Json.Serialization;

namespace valdetor.Engine.StudioApi.Models.Dataset;

#pragma warning disable CS8618
/// <summary>
/// Success and HasRowIssues are computed from the lists, not stored. Any entry in Errors means
/// failure, while row issues alone never do. StatusCode is set separately and is not tied to
/// Success. The attribute on Success tells the compiler that DatasetId, CaseCount and EventCount
/// are non-null whenever Success is true, so code that builds a successful result must set all
/// three.
/// </summary>
public abstract record LoadDatasetReturnBase
{
    #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public LoadDatasetReturnBase ()
        {

        }

        /// <summary>
        /// Create a failed <see cref="LoadDatasetReturnBase"/> from a collection of errors.
        /// </summary>
        /// <param name="errors">The errors that occurred.</param>
        /// <param name="rowIssues">Optional issues that pertain to specific rows.</param>
        public LoadDatasetReturnBase(IEnumerable<string> errors, IEnumerable<RowIssue> rowIssues = null)
        {
            // Errors already holds an empty list from its initializer, so these entries are
            // appended to it. An empty sequence still leaves Success true, and a null one throws.
            this.Errors.AddRange(errors);
            // Row issues are optional. Passing null keeps RowIssues empty and HasRowIssues false.
            if (rowIssues is not null)
            {
                this.RowIssues.AddRange(rowIssues);
            }
        }
        #endregion
    /// <summary>
    /// Whether the action succeeded.
    /// </summary>
    [JsonPropertyName("Success")]
    [MemberNotNullWhen(true, nameof(DatasetId), nameof(CaseCount), nameof(EventCount))]
    public bool Success => Errors.Count == 0;

    /// <summary>
    /// The HTTP status code of the response.
    /// </summary>
    /// <remarks>We use plain HTTP status codes instead of the Studio API's non-standard ones since this is now
    /// mainly a RESTful API and so we hew more closely to REST's standards.</remarks>
    [JsonPropertyName("StatusCode")]
    public HttpStatusCode StatusCode { get; set; }

    /// <summary>
    /// Returns the ID of the dataset.
    /// </summary>
    /// <remarks>
    /// Null if the action failed or the Dataset Id param was given.
    /// </remarks>
    [JsonPropertyName("DatasetId")]
    public Guid? DatasetId { get; set; }

    /// <summary>
    /// The number of cases found in the dataset loaded from the CSV.
    /// </summary>
    [JsonPropertyName("CaseCount")]
    public int? CaseCount { get; set; }

    /// <summary>
    /// The number of events found in the dataset loaded from the CSV.
    /// </summary>
    [JsonPropertyName("EventCount")]
    public int? EventCount { get; set; }

    /// <summary>
    /// Returns the errors.
    /// </summary>
    /// <remarks>
    /// Empty if the action succeeds.
    /// </remarks>
    [JsonPropertyName("Errors")]
    public List<string> Errors { get; set; } = new();

    /// <summary>
    /// Whether there were any issues with specific rows.
    /// </summary>
    [JsonPropertyName("HasRowIssues")]
    public bool HasRowIssues => RowIssues.Count > 0;

    /// <summary>
    /// Issues that pertain to specific rows.
    /// </summary>
    [JsonPropertyName("RowIssues")]
    public List<RowIssue> RowIssues { get; set; } = new();

    /// <summary>
    /// How many rows were skipped.
    /// </summary>
    /// <seealso cref="LoadDatasetOptionsBase.DuplicateRowHandling"/>
    /// <seealso cref="LoadDatasetOptionsBase.EmptyRowHandling"/>
    /// <seealso cref="LoadDatasetOptionsBase.InvalidValueHandling"/>
    [JsonPropertyName("SkippedRowsCount")]
    public int? SkippedRowsCount { get; set; }

    /// <summary>
    /// How many values were invalid because they couldn't be parsed.
    /// </summary>
    /// <remarks>
    /// This is "nicer" to know than <see cref="SkippedRowsCount"/> because the rows are fairly arbitrary and inherently
    /// invalid, while this implies we're only dealing with columns we already determined were time columns.
    /// </remarks>
    /// <seealso cref="LoadDatasetOptionsBase.InvalidValueHandling"/>
    [JsonPropertyName("InvalidValueCount")]
    public int? InvalidValueCount { get; set; }
}
