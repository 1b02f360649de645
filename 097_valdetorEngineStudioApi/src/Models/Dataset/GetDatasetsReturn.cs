using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
#pragma warning disable CS8618

namespace valdetor.Engine.StudioApi.Models.Dataset;

/// <summary>
/// Count has no setter and is computed from Items, so it always equals Items.Length.
/// </summary>
public record GetDatasetsReturn
{
    #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public GetDatasetsReturn ()
        {

        }

        /// <summary>
        /// Create a new <see cref="GetDatasetsReturn"/> with the given items.
        /// </summary>
        /// <param name="items">The items to be bundled in the response.</param>
        [SetsRequiredMembers]
        public GetDatasetsReturn(IEnumerable<GetDatasetsItemReturn> items)
        {
            // Copies the sequence into a new array once, so three items give Count 3. A null
            // sequence throws here.
            Items = items.ToArray();
        }
        #endregion
    /// <summary>
    /// The number of items in the response.
    /// </summary>
    [JsonPropertyName("Count")]
    public int Count => Items.Length;

    /// <summary>
    /// The typed items.
    /// </summary>
    [JsonPropertyName("Items")]
    public required GetDatasetsItemReturn[] Items { get; set; }
}
