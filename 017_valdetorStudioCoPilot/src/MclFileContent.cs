namespace valdetor.Studio.CoPilot
{
	/// <summary>
	/// Represents an embedded MCL file resource with its content.
	/// </summary>
	/// <param name="ResourceName">The full resource name from the assembly manifest</param>
	/// <param name="Content">The actual content of the MCL file as a string</param>
	public record MclFileContent(string ResourceName, string Content);
}
