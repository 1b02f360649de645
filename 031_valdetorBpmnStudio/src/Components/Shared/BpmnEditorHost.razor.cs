using System.Text.Json;
using System.Text.Json.Serialization;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace valdetor.BpmnStudio.Components.Shared;

/// <summary>
/// Host component that drives the vendored bpmn-studio editor bundle through the
/// <c>window.valdetorBpmnHost</c> JS global (lifecycle / load / export / zoom / element editing).
/// </summary>
public partial class BpmnEditorHost : ComponentBase, IAsyncDisposable
{
	/// <summary>
	/// Display theme passed to the editor bundle. The BPMN-side theme is independent from
	/// whatever theme Bootstrap and the AntDesign wrapper use.
	/// </summary>
	[Parameter] public string Theme { get; set; } = "valdetor-light";

	[Parameter] public string Language { get; set; } = "en-US";
	[Parameter] public bool AutoFit { get; set; } = true;

	/// <summary>BPMN 2.0 XML to load into the editor. A new value reloads the diagram.</summary>
	[Parameter] public string? BpmnXml { get; set; }

	/// <summary>
	/// When <c>true</c>, the editor is created with its own elements palette inside the BPMN
	/// container. Read when the editor is created.
	/// </summary>
	[Parameter] public bool Palette { get; set; } = false;

	/// <summary>
	/// When <c>true</c>, the editor is created in read-only mode. Defaults to <c>false</c>.
	/// </summary>
	[Parameter] public bool Readonly { get; set; } = false;

	/// <summary>
	/// Fires after the editor successfully loads a diagram (or warns about unsupported elements).
	/// Warnings list + counts go in the payload.
	/// </summary>
	[Parameter] public EventCallback<LoadOutcome> OnLoaded { get; set; }

	/// <summary>Fires when the editor or the host wrapper reports an error.</summary>
	[Parameter] public EventCallback<string> OnError { get; set; }

	/// <summary>
	/// Fires when the user's selection in the BPMN canvas changes. Payload carries the bpmnjs IDs
	/// (e.g. <c>Activity_xxx</c>) of the now-selected elements; empty list when nothing is selected.
	/// Consumers typically pass the *first* id to <see cref="GetElementAsync"/> to populate a
	/// properties panel.
	/// </summary>
	[Parameter] public EventCallback<SelectionChangedEventArgs> OnSelectionChanged { get; set; }

	/// <summary>
	/// Fires after the editor reports an executed command (element create / move / resize / delete /
	/// label edit). Callers should treat it as "the diagram model has changed since the last
	/// OnLoaded", e.g. update a dirty flag or re-fetch element props for the selected target.
	/// </summary>
	[Parameter] public EventCallback OnModelChanged { get; set; }

	[Inject] private IJSRuntime JS { get; set; } = null!;

	/// <summary>
	/// Unique per instance so several editors can coexist on one page; the same id is the key for
	/// every JS call.
	/// </summary>
	public string ContainerId { get; } = "bpmn-host-" + Guid.NewGuid().ToString("N");

	private DotNetObjectReference<BpmnEditorHost>? _selfRef;
	private bool _created;
	private string? _lastLoadedXml;
	private bool _disposed;

	// ============================================================================ Lifecycle

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// Renders can still complete after disposal; this stops further interop against a disposed
		// editor.
		if (_disposed) return;

		if (firstRender)
		{
			// Created once on first render and released in DisposeAsync; the JS side holds it
			// until then.
			_selfRef = DotNetObjectReference.Create(this);
			var options = new
			{
				theme = Theme,
				language = Language,
				autoFit = AutoFit,
				zoom = 1.0,
				palette = Palette,
				readonly_ = Readonly
			};
			try
			{
				// The bundle gets this component's reference so it can call OnBpmnHostEvent; the
				// editor is bound to the div rendered with ContainerId, which only exists after
				// the first render.
				var result = await JS.InvokeAsync<HostResult>("valdetorBpmnHost.create", ContainerId, options, _selfRef);
				if (result is null || !result.Ok)
				{
					await RaiseErrorAsync(result?.Error ?? "Failed to create BpmnEditor instance");
					return;
				}
				// Every public method and the load step check this flag, so after a failed create
				// they all do nothing and return null where a value is expected.
				_created = true;
			}
			catch (Exception ex)
			{
				await RaiseErrorAsync($"BpmnEditor create failed: {ex.Message}");
				return;
			}
		}

		// Reference equality, not string equality: only a new string instance triggers a reload,
		// so the same XML text passed again as a fresh string reloads, while re-rendering with the
		// same instance does not. Null or empty XML never loads.
		if (_created && !string.IsNullOrEmpty(BpmnXml) && !ReferenceEquals(BpmnXml, _lastLoadedXml))
		{
			// Recorded before the call, so a failed load is not retried on later renders until a
			// different instance arrives.
			_lastLoadedXml = BpmnXml;
			try
			{
				var result = await JS.InvokeAsync<LoadResult>("valdetorBpmnHost.load", ContainerId, BpmnXml);
				if (result is null || !result.Ok)
				{
					var msg = result?.Error ?? "Unknown load error";
					// A JS-side code is prefixed, e.g. code "PARSE" and error "bad xml" give
					// "[PARSE] bad xml".
					if (!string.IsNullOrEmpty(result?.Code)) msg = $"[{result.Code}] {msg}";
					await RaiseErrorAsync(msg);
					return;
				}
				if (OnLoaded.HasDelegate)
				{
					// Null lists from JS become empty arrays so consumers never receive null in
					// LoadOutcome.
					await OnLoaded.InvokeAsync(new LoadOutcome(
						result.Warnings ?? Array.Empty<string>(),
						result.ElementsRendered,
						result.ElementsSkipped,
						result.UnsupportedTypes ?? Array.Empty<string>()));
				}
			}
			catch (Exception ex)
			{
				await RaiseErrorAsync($"BpmnEditor load failed: {ex.Message}");
			}
		}
	}

	// ============================================================================ Public API

	/// <summary>Zoom the canvas in by one notch.</summary>
	public async Task ZoomInAsync()
	{
		if (!_created) return;
		// The JS result is not inspected; zoom failures are not reported.
		await JS.InvokeAsync<HostResult>("valdetorBpmnHost.zoomIn", ContainerId);
	}

	/// <summary>Zoom the canvas out by one notch.</summary>
	public async Task ZoomOutAsync()
	{
		if (!_created) return;
		await JS.InvokeAsync<HostResult>("valdetorBpmnHost.zoomOut", ContainerId);
	}

	/// <summary>Fit the diagram to the canvas viewport.</summary>
	public async Task ZoomToFitAsync()
	{
		if (!_created) return;
		await JS.InvokeAsync<HostResult>("valdetorBpmnHost.zoomToFit", ContainerId);
	}

	/// <summary>
	/// Serialise the current diagram to BPMN 2.0 XML. Returns null when the editor has not been
	/// created yet or the export fails.
	/// </summary>
	public async Task<string?> ExportXmlAsync()
	{
		if (!_created) return null;
		var result = await JS.InvokeAsync<StringResult>("valdetorBpmnHost.getXml", ContainerId);
		// Any failure, including a null result, collapses to null; the JS error text is dropped.
		return result?.Ok == true ? result.Value : null;
	}

	/// <summary>
	/// Look up a single element by its bpmnjs ID. Returns null when the editor isn't attached
	/// (or the lookup fails). Consumers use the <see cref="BpmnElementInfo.Supported"/> flag to
	/// decide whether to render a real properties panel or a "not yet supported" message.
	/// </summary>
	public async Task<BpmnElementInfo?> GetElementAsync(string elementId)
	{
		if (!_created) return null;
		var result = await JS.InvokeAsync<ElementResult>("valdetorBpmnHost.getElement", ContainerId, elementId);
		return result?.Ok == true ? result.Value : null;
	}

	/// <summary>
	/// Rename an element's label through the editor. Returns silently when not attached.
	/// </summary>
	public async Task SetElementNameAsync(string elementId, string name)
	{
		if (!_created) return;
		await JS.InvokeAsync<HostResult>("valdetorBpmnHost.setElementName", ContainerId, elementId, name);
	}

	/// <summary>
	/// Create a BPMN element of the requested shape type on the canvas. The JS side resolves
	/// <paramref name="shapeType"/> to a create-shape call. Returns the new element's id, or null
	/// when not attached / the type isn't recognised.
	/// </summary>
	public async Task<string?> CreateShapeAsync(string shapeType)
	{
		if (!_created) return null;
		var result = await JS.InvokeAsync<StringResult>("valdetorBpmnHost.createShape", ContainerId, shapeType);
		// An empty id is treated the same as failure.
		return result?.Ok == true && !string.IsNullOrEmpty(result.Value) ? result.Value : null;
	}

	// ============================================================================ JS callbacks

	/// <summary>
	/// Single inbound entry point for events the bundle pushes to .NET. Dispatches <c>error</c>
	/// into <see cref="OnError"/>, <c>command-executed</c> into <see cref="OnModelChanged"/> and
	/// <c>selection-change</c> into <see cref="OnSelectionChanged"/>.
	/// </summary>
	[JSInvokable]
	public Task OnBpmnHostEvent(string eventName, JsonElement payload)
	{
		// Events with no subscribed handler, and unknown event names, fall through to the
		// completed task.
		if (eventName == "error" && OnError.HasDelegate)
		{
			var message = "BPMN editor error";
			// A missing or non-string message keeps the generic text rather than failing.
			if (payload.ValueKind == JsonValueKind.Object
				&& payload.TryGetProperty("message", out var m)
				&& m.ValueKind == JsonValueKind.String)
			{
				message = m.GetString() ?? message;
			}
			return OnError.InvokeAsync(message);
		}
		if (eventName == "command-executed" && OnModelChanged.HasDelegate)
		{
			return OnModelChanged.InvokeAsync();
		}
		if (eventName == "selection-change" && OnSelectionChanged.HasDelegate)
		{
			var ids = new List<string>();
			if (payload.ValueKind == JsonValueKind.Object
				&& payload.TryGetProperty("current", out var arr)
				&& arr.ValueKind == JsonValueKind.Array)
			{
				foreach (var item in arr.EnumerateArray())
				{
					// Non-string entries in "current" are skipped; a missing or non-array
					// "current" yields an empty list.
					if (item.ValueKind == JsonValueKind.String && item.GetString() is { } s)
					{
						ids.Add(s);
					}
				}
			}
			return OnSelectionChanged.InvokeAsync(new SelectionChangedEventArgs(ids));
		}
		return Task.CompletedTask;
	}

	private async Task RaiseErrorAsync(string message)
	{
		if (OnError.HasDelegate) await OnError.InvokeAsync(message);
	}

	// ============================================================================ Dispose

	public async ValueTask DisposeAsync()
	{
		if (_disposed) return;
		// Set before the awaited dispose so a second concurrent call returns at once.
		_disposed = true;
		try
		{
			if (_created)
			{
				await JS.InvokeAsync<HostResult>("valdetorBpmnHost.dispose", ContainerId);
			}
		}
		catch
		{
			// swallow — page may be navigating away.
		}
		// Released after the JS dispose so the bundle cannot call back into a freed reference
		// during teardown.
		_selfRef?.Dispose();
		_selfRef = null;
	}

	/// <summary>
	/// Hand-written render tree: one div carrying the container id, with no children for Blazor to
	/// diff.
	/// </summary>
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "id", ContainerId);
		__builder.AddAttribute(2, "class", "bpmn-host");
		__builder.CloseElement();
	}
}
