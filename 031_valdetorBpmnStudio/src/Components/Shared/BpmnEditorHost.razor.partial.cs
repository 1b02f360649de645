using System.Text.Json;
using AntDesign;
using Microsoft.AspNetCore.Components;

namespace valdetor.BpmnStudio.Components.Shared;

public partial class BpmnEditorHost
{
	// ---- JS interop result records (camelCase JSON binding) ----

	private sealed record HostResult(bool Ok, string? Error);

	/// <summary>
	/// Shared by getXml and createShape; Value is the XML or the new element id.
	/// </summary>
	private sealed record StringResult(bool Ok, string? Value, string? Error);

	private sealed record ElementResult(bool Ok, BpmnElementInfo? Value, string? Error);

	/// <summary>
	/// Fields bind from camelCase JSON; the counts default to 0 when JS omits them.
	/// </summary>
	private sealed record LoadResult(
		bool Ok,
		string? Error,
		string? Code,
		IReadOnlyList<string>? Warnings,
		int ElementsRendered,
		int ElementsSkipped,
		IReadOnlyList<string>? UnsupportedTypes);

	// ---- Public event-callback payload types ----

	/// <summary>Surfaces host load results to the consumer's UI logger / notification handlers.</summary>
	public sealed record LoadOutcome(IReadOnlyList<string> Warnings, int ElementsRendered, int ElementsSkipped, IReadOnlyList<string> UnsupportedTypes);

	/// <summary>
	/// Payload for <see cref="BpmnEditorHost.OnSelectionChanged"/>. <see cref="Current"/> holds the
	/// bpmnjs ids of the now-selected elements (empty when the user deselected everything).
	/// </summary>
	public sealed record SelectionChangedEventArgs(IReadOnlyList<string> Current);

	/// <summary>
	/// Projection of a single bpmn-js element for the properties panel. <see cref="Supported"/> is
	/// the consumer's signal to render the element's editable property fields; when false, the
	/// consumer should surface a "not yet supported" message so users don't see blank fields
	/// they can't act on.
	/// </summary>
	public sealed record BpmnElementInfo(string Id, string? Type, string? Name, string? Tier, bool Supported);
}
