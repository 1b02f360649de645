using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook;

/// <summary>
/// An empty body is valid: ExecuteAsync defaults to true, NotifyOnCompletion to false and
/// Parameters to null. Parameter values deserialize as JsonElement, not as CLR primitives.
/// </summary>
public record ExecuteNotebookRequest
{
	/// <summary>
	/// Gets or sets notebook parameters for dynamic configuration.
	/// </summary>
	[JsonPropertyName ("parameters")]
	public Dictionary<string, object>? Parameters { get; set; }

	/// <summary>
	/// Gets or sets whether to execute the notebook asynchronously.
	/// </summary>
	[JsonPropertyName ("executeAsync")]
	public bool ExecuteAsync { get; set; } = true;

	/// <summary>
	/// Gets or sets whether to send a notification when execution completes.
	/// </summary>
	[JsonPropertyName ("notifyOnCompletion")]
	public bool NotifyOnCompletion { get; set; }
}
