/*
 * Wraps the JavaScript module for the BPMN editor. The module is imported once, lazily, and all
 * methods share it. Each method calls one function in the module and passes the container id with
 * "#" in front, so the JavaScript side gets a CSS selector. EditorOptions is turned into a plain
 * object with lower-case property names before it is passed to the module. DisposeInstanceAsync
 * tears down the editor in one container. DisposeAsync releases the module reference itself, so
 * call it last: once the reference is disposed, later calls through it fail.
 */
using Microsoft.JSInterop;

namespace valdetor.Studio.Bpmn;

/// <summary>
/// JS interop wrapper for the BPMN editor V2 module
/// (wwwroot/js/valdetorBpmnEditorV2.js).
/// </summary>
public class ValdetorBpmnEditorV2Interop(IJSRuntime jsRuntime) : IAsyncDisposable {

	private readonly Lazy<Task<IJSObjectReference>> _moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>(
		"import", "./_content/valdetor/Studio.Bpmn/js/valdetorBpmnEditorV2.js?version=20260428a").AsTask());

	/// <summary>Editor configuration passed to the JS module.</summary>
	public sealed record EditorOptions(
		bool Palette = true,
		bool Readonly = false,
		bool Controls = false,
		double? MaxAutoFitZoom = null);

	/// <summary>
	/// The anonymous object's property names are the names the module receives. The "@" lets the C#
	/// keyword readonly be used as a property name.
	/// </summary>
	private static object ToJsOptions(EditorOptions options) => new {
		palette = options.Palette,
		@readonly = options.Readonly,
		controls = options.Controls,
		maxAutoFitZoom = options.MaxAutoFitZoom
	};

	public async ValueTask LoadDiagramAsync(string bpmnXML, string containerId, EditorOptions options = null) {
		// When the XML is null or empty, the method returns without importing the module or
		// calling it. The container keeps whatever diagram it already shows.
		if (string.IsNullOrEmpty(bpmnXML)) {
			return;
		}

		var module = await _moduleTask.Value;
		// When options is null, the defaults apply: palette on, editable, no controls and no zoom
		// cap.
		await module.InvokeVoidAsync("loadDiagram", bpmnXML, "#" + containerId, ToJsOptions(options ?? new EditorOptions()));
	}

	public async ValueTask CreateNewDiagramAsync(string containerId, EditorOptions options = null) {
		var module = await _moduleTask.Value;
		await module.InvokeVoidAsync("createNewDiagram", "#" + containerId, ToJsOptions(options ?? new EditorOptions()));
	}

	public async ValueTask SaveDiagramAsync(string containerId, string fileName = "diagram.bpmn") {
		var module = await _moduleTask.Value;
		await module.InvokeVoidAsync("saveDiagram", "#" + containerId, fileName);
	}

	public async ValueTask ZoomInAsync(string containerId) {
		var module = await _moduleTask.Value;
		await module.InvokeVoidAsync("zoomIn", "#" + containerId);
	}

	public async ValueTask ZoomOutAsync(string containerId) {
		var module = await _moduleTask.Value;
		await module.InvokeVoidAsync("zoomOut", "#" + containerId);
	}

	public async ValueTask ZoomResetAsync(string containerId) {
		var module = await _moduleTask.Value;
		await module.InvokeVoidAsync("zoomReset", "#" + containerId);
	}

	/// <summary>Runs the auto-layout; returns true when it applied.</summary>
	public async ValueTask<bool> AutoLayoutAsync(string containerId) {
		var module = await _moduleTask.Value;
		// The bool comes straight from the module's autoLayout result.
		return await module.InvokeAsync<bool>("autoLayout", "#" + containerId);
	}

	/// <summary>Current diagram as BPMN XML.</summary>
	public async ValueTask<string> GetXmlAsync(string containerId) {
		var module = await _moduleTask.Value;
		return await module.InvokeAsync<string>("getXml", "#" + containerId);
	}

	public async ValueTask DisposeInstanceAsync(string containerId) {
		// When the module was never imported, the method returns at once, so tearing down an
		// editor does not start an import.
		if (!_moduleTask.IsValueCreated) {
			return;
		}

		var module = await _moduleTask.Value;
		await module.InvokeVoidAsync("dispose", "#" + containerId);
	}

	public async ValueTask DisposeAsync() {
		if (_moduleTask.IsValueCreated) {
			var module = await _moduleTask.Value;
			await module.DisposeAsync();
		}
	}

} // class
