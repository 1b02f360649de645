using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Dataset;

#nullable enable

/// <summary>
/// Return result for retrieving the list of available datasets in the project.
/// 
/// This result object contains a list of datasets with information about
/// dataset names, case counts, and event activity statistics. Datasets are
/// computed in-memory from case notebook process models.
/// 
/// The primary use case is to provide clients (web or mobile) with the list
/// of datasets that can be combined for analysis, including their sizes and
/// activity counts for selection UI.
/// </summary>
public record GetDatasetsReturn
{
    /// <summary>
    /// The total count of datasets returned.
    /// </summary>
    [JsonPropertyName("count")]
    public int Count
    {
        get
        {
            // Count is derived from Items on every read, so the serialized count always matches
            // the array length. With no setter, a "count" value in incoming JSON is not applied.
            return Items.Length;
        }
    }

    /// <summary>
    /// The array of datasets with their metadata and statistics.
    /// </summary>
    [JsonPropertyName("items")]
    public required GetDatasetsItemReturn[] Items { get; set; }

    /// <summary>
    /// Return result for retrieving the list of available datasets in the project.
    /// </summary>
    public GetDatasetsReturn()
    {
    }

    /// <summary>
    /// Returns a list of datasets from an enumerable.
    /// </summary>
    /// <param name="items">The list of dataset items to return.</param>
    [SetsRequiredMembers]
    public GetDatasetsReturn(IEnumerable<GetDatasetsItemReturn> items)
    {
        // The spread copies the sequence into a new array, enumerating it once, so later changes
        // to the source do not show in Items.
        Items = [.. items];
    }
}
