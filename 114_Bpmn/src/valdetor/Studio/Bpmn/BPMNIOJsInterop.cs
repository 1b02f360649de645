/*
 * Wraps a browser JavaScript module that shows BPMN diagrams. The module is imported lazily, on
 * the first call, and all methods share that one import. Each method then calls one named function
 * in the module and turns the caller's element id into a CSS selector by adding "#" in front.
 * Callers must therefore pass a bare id, such as "canvas", not "#canvas".
 */
using Microsoft.JSInterop;

namespace valdetor.Studio.Bpmn;

public class BPMNIOJsInterop(IJSRuntime jsRuntime) : IAsyncDisposable {

	/// <summary>
	/// Lazy keeps the import task, so calls that arrive at the same time wait on a single import. A
	/// failed import stays cached as a faulted task, and every later call rethrows that same error.
	/// </summary>
	private readonly Lazy<Task<IJSObjectReference>> moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>(
	"import", "./_content/valdetor/Studio.Bpmn/js/valdetorBpmn.js?version=20241114").AsTask());

	public async ValueTask LoadModelerDiagram(string bpmnXML, string containerId, bool autoLayout = false) {
	var module = await moduleTask.Value;
	await module.InvokeVoidAsync("loadModelerDiagram", bpmnXML, "#" + containerId, autoLayout);
	}

	public async ValueTask LoadViewerDiagram(string bpmnXML, string containerId, bool autoLayout = false) {
	var module = await moduleTask.Value;
	await module.InvokeVoidAsync("loadViewerDiagram", bpmnXML, "#" + containerId, autoLayout);
	}

	public async ValueTask CreateNewDiagram(string containerId) {
	var module = await moduleTask.Value;
	await module.InvokeVoidAsync("createNewDiagram", "#" + containerId);
	}

	public async ValueTask SaveDiagram(string containerId) {
	var module = await moduleTask.Value;
	// The download name is fixed to "diagram.bpmn" here; callers cannot change it.
	await module.InvokeVoidAsync("saveDiagram", "#" + containerId, "diagram.bpmn");

	}

	public async ValueTask ZoomIn(string containerId) {
	var module = await moduleTask.Value;
	await module.InvokeVoidAsync("zoomIn", "#" + containerId);

	}
	public async ValueTask ZoomOut(string containerId) {
	var module = await moduleTask.Value;
	await module.InvokeVoidAsync("zoomOut", "#" + containerId);
	}

	public async ValueTask ZoomReset(string containerId) {
	var module = await moduleTask.Value;
	await module.InvokeVoidAsync("zoomReset", "#" + containerId);
	}


	public async ValueTask DisposeAsync() {
	// This check skips disposal when no call ever ran the import. Without it, reading Value would
	// import the module only to release it again.
	if (moduleTask.IsValueCreated) {
		var module = await moduleTask.Value;
		await module.DisposeAsync();
		}
	}
} // class
