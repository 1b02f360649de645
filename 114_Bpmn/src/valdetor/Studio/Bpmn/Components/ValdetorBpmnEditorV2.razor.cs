using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Bpmn.Components;

/// <summary>
/// BPMN editor component (editor V2): a canvas hosting the JS editor module.
/// Exposes CreateNewDiagram, LoadDiagram, SaveDiagram, AutoLayout,
/// GetXml.
/// </summary>
public class ValdetorBpmnEditorV2 : ComponentBase, IAsyncDisposable {

	private bool _disposed;

	/// <summary>
	/// A new GUID per instance keeps the container id unique, so several editors on one page never
	/// share a JS editor.
	/// </summary>
	public string ContainerId { get; private set; } = "mzBpmnEditorV2_" + Guid.NewGuid().ToString("N");

	private string ErrorMessage { get; set; } = string.Empty;

	[Inject]
	public required ILogger<ValdetorBpmnEditorV2> Logger { get; set; }

	[Inject]
	public required ValdetorBpmnEditorV2Interop Interop { get; set; }

	/// <summary>Shows the editor palette.</summary>
	[Parameter]
	public bool Palette { get; set; } = true;

	/// <summary>True → mount with a readonly canvas (no edit surface).</summary>
	[Parameter]
	public bool Readonly { get; set; } = false;

	/// <summary>Editor controls; off by default.</summary>
	[Parameter]
	public bool Controls { get; set; } = false;

	/// <summary>
	/// BPMN XML rendered when the editor first mounts. When null/empty the editor
	/// mounts with a blank new diagram and the caller can follow up with
	/// LoadDiagramAsync/CreateNewDiagramAsync.
	/// </summary>
	[Parameter]
	public string InitialXml { get; set; }

	/// <summary>Optional ceiling for the editor's zoom-to-fit.</summary>
	[Parameter]
	public double? MaxAutoFitZoom { get; set; }

	/// <summary>
	/// Read at each call, so parameter changes take effect on the next create or load, not on the
	/// diagram already shown.
	/// </summary>
	private ValdetorBpmnEditorV2Interop.EditorOptions BuildOptions() =>
		new(Palette, Readonly, Controls, MaxAutoFitZoom);

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-flex-1 tw-h-full tw-w-full");

		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "tw-flex-grow tw-border tw-bg-background tw-rounded-lg tw-overflow-hidden tw-relative");
		// The JS module finds the canvas through this id; it must stay equal to ContainerId.
		builder.AddAttribute(4, "id", ContainerId);
		builder.AddAttribute(5, "style", "min-height: 400px;");
		builder.CloseElement();

		// The error panel is rendered below the canvas, so the canvas element and its JS editor
		// are kept while an error shows.
		if (!string.IsNullOrEmpty(ErrorMessage)) {
			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "tw-mt-4 tw-p-4 tw-bg-danger/10 tw-border tw-border-danger/30 tw-rounded-md tw-text-danger");
			builder.OpenElement(8, "p");
			builder.AddMarkupContent(9, "<strong>Error:</strong> ");
			builder.AddContent(10, ErrorMessage);
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.CloseElement();
	}

	/// <summary>
	/// JS interop needs the element in the DOM, so the editor is mounted after the first render
	/// only; later renders must not re-create it.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender) {
		if (!firstRender) {
			return;
		}

		try {
			// Whitespace-only XML counts as absent here and yields a blank diagram; the interop's
			// own check rejects only null or empty.
			if (!string.IsNullOrWhiteSpace(InitialXml)) {
				await LoadDiagramAsync(InitialXml);
				return;
			}

			await CreateNewDiagramAsync();
		}
		catch (Exception ex) {
			await HandleExceptionAsync(ex, "An error occurred while initializing the BPMN editor.");
		}
	}

	/// <summary>Creates a blank diagram, replacing the current one.</summary>
	public async Task CreateNewDiagramAsync() {
		try {
			await Interop.CreateNewDiagramAsync(ContainerId, BuildOptions());
			// A success clears any earlier error so the panel disappears.
			ErrorMessage = string.Empty;
			await InvokeAsync(StateHasChanged);
		}
		catch (Exception ex) {
			await HandleExceptionAsync(ex, "An error occurred while creating a new diagram.");
		}
	}

	/// <summary>Loads a .bpmn file chosen via InputFile.</summary>
	public async Task LoadDiagramAsync(InputFileChangeEventArgs e, bool autoLayout = false) {
		string content;
		try {
			var file = e.File;
			// Files over 10 MB (10 × 1024 × 1024 bytes) make OpenReadStream throw, which shows the
			// load error.
			using var stream = file.OpenReadStream(maxAllowedSize: 1024 * 1024 * 10);
			using var reader = new StreamReader(stream);
			content = await reader.ReadToEndAsync();
		}
		catch (Exception ex) {
			await HandleExceptionAsync(ex, "An error occurred while loading the BPMN diagram.");
			return;
		}
		await LoadDiagramAsync(content, autoLayout);
	}

	/// <summary>Loads BPMN XML given as a string.</summary>
	public async Task LoadDiagramAsync(string xmlContent, bool autoLayout = false) {
		try {
			await Interop.LoadDiagramAsync(xmlContent, ContainerId, BuildOptions());
			if (autoLayout) {
				await Interop.AutoLayoutAsync(ContainerId);
			}
			ErrorMessage = string.Empty;
			await InvokeAsync(StateHasChanged);
		}
		catch (Exception ex) {
			await HandleExceptionAsync(ex, "An error occurred while loading the BPMN diagram.");
		}
	}

	/// <summary>Saves the current diagram as diagram.bpmn.</summary>
	public async Task SaveDiagramAsync() {
		try {
			await Interop.SaveDiagramAsync(ContainerId);
		}
		catch (Exception ex) {
			await HandleExceptionAsync(ex, "An error occurred while saving the BPMN diagram.");
		}
	}

	/// <summary>Runs the auto-layout; true when it applied.</summary>
	public async Task<bool> AutoLayoutAsync() {
		try {
			return await Interop.AutoLayoutAsync(ContainerId);
		}
		catch (Exception ex) {
			await HandleExceptionAsync(ex, "An error occurred while auto-laying out the diagram.");

			// A failed layout reports false, the same as a layout that did not apply, and also
			// shows the error.
			return false;
		}
	}

	/// <summary>Current diagram as BPMN XML; null when it cannot be read.</summary>
	public async Task<string> GetXmlAsync() {
		try {
			return await Interop.GetXmlAsync(ContainerId);
		}
		catch (Exception ex) {
			// Reading XML only logs a warning and shows no error panel, so a caller can treat null
			// as "nothing to read".
			Logger.LogWarning(ex, "Failed to read BPMN XML from the editor.");

			return null;
		}
	}

	private async Task HandleExceptionAsync(Exception ex, string message) {
		ErrorMessage = message;

		// The message goes in as a template argument so it is not parsed as a format string.
		Logger.LogError(ex, "{Message}", message);
		await InvokeAsync(StateHasChanged);
	}

	public async ValueTask DisposeAsync() {
		// The flag makes a second dispose a no-op, so the JS teardown runs once.
		if (_disposed) {
			return;
		}

		_disposed = true;

		try {
			await Interop.DisposeInstanceAsync(ContainerId);
		}
		catch {
			// Best-effort teardown; the circuit may already be gone.
		}
	}

} // class
