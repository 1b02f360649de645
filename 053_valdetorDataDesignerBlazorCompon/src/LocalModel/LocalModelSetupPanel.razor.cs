/*
 * Renders a hand-built Blazor panel for importing, checking, loading and unloading a local GGUF
 * model file, and for choosing its context size. OnInitialized points the shared LocalLlmConfig at
 * a Models folder under the project's ETL directory, then creates the model manager and reads
 * server memory figures once. Import, validation, load and unload each change private fields, and
 * each ends by calling RefreshStatus, ValidateModel or a re-render. BuildRenderTree reads only
 * those fields, so what the panel shows always follows the latest _status, _validationResult and
 * message strings. The LocalLlmService exists only while a model is loaded, and the panel disposes
 * it on unload, on a failed load or on Dispose.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.LocalLlm;

namespace valdetor.DataDesigner.Blazor.Components.LocalModel;

/// <summary>
/// Setup panel for managing the local LLM model.
/// Allows importing, loading, and configuring a GGUF model file.
/// Only appropriate when cloud LLM providers are not available.
/// </summary>
public class LocalModelSetupPanel : ComponentBase, IDisposable
{
	/// <summary>
	/// Used to create typed loggers for the model manager and the local service, which are built by
	/// hand here rather than injected.
	/// </summary>
	[Inject]
	private Microsoft.Extensions.Logging.ILoggerFactory LoggerFactory { get; set; } = null!;

	[Inject]
	private Microsoft.Extensions.Logging.ILogger<LocalModelSetupPanel> Logger { get; set; } = null!;

	[Inject]
	private MddProjectState ProjectState { get; set; } = null!;

	/// <summary>Event fired when the model becomes ready.</summary>
	[Parameter]
	public EventCallback OnModelLoaded { get; set; }

	/// <summary>
	/// Shared by the model manager and by every LocalLlmService this panel creates, so directory
	/// and context-size changes made here reach both.
	/// </summary>
	private LocalLlmConfig _config = new LocalLlmConfig();
	/// <summary>
	/// Created once in OnInitialized. It stays null only if initialization has not run, which makes
	/// HandleFileImport return early.
	/// </summary>
	private LocalLlmModelManager? _modelManager;
	/// <summary>
	/// Non-null only between a successful LoadModelAsync and UnloadModel, a failed load or Dispose.
	/// RefreshStatus uses its presence to decide where the status comes from.
	/// </summary>
	private LocalLlmService? _localService;
	/// <summary>
	/// Placeholder shown before OnInitialized runs RefreshStatus. Its 4096 context size matches the
	/// _contextSize default.
	/// </summary>
	private LocalLlmStatus _status = new LocalLlmStatus
	{
		IsModelAvailable = false,
		IsModelLoaded = false,
		ModelFileName = string.Empty,
		ContextSize = 4096
	};
	/// <summary>
	/// Null when the manager reports no model file, which hides the Model and Size lines in the
	/// status section.
	/// </summary>
	private ModelFileInfo? _modelFileInfo;
	/// <summary>
	/// Bound two-way to the Context Size dropdown. It is copied into _config only when a model is
	/// loaded, so changing it has no effect on a model that is already in memory.
	/// </summary>
	private uint _contextSize = 4096;
	/// <summary>
	/// All-zero placeholder, replaced in OnInitialized. After that it is never re-read, so the
	/// figures shown are those from when the panel was created.
	/// </summary>
	private MemoryStats _memoryStats = new MemoryStats { TotalPhysicalBytes = 0, AvailableBytes = 0 };
	/// <summary>
	/// Makes Dispose idempotent, so a second call does not dispose the service again.
	/// </summary>
	private bool _disposed;
	/// <summary>
	/// True while HandleFileImport runs. It shows the progress ring and bar in the import section.
	/// </summary>
	private bool _isImporting;
	private bool _isLoading;
	/// <summary>
	/// Fraction of the import completed, expected between 0 and 1. It is formatted as a percent and
	/// scaled by 100 for the bar width.
	/// </summary>
	private double _importProgress;
	private string _errorMessage = string.Empty;
	private string _successMessage = string.Empty;
	/// <summary>
	/// True when a sidecar file named after the model path plus ".import" exists, which shows the
	/// interrupted-import notice.
	/// </summary>
	private bool _hasPartialImport;
	/// <summary>
	/// Last validation result. It is kept until a later ValidateModel call replaces it, because
	/// ValidateModel returns early without clearing it when no model is available.
	/// </summary>
	private GgufValidationResult? _validationResult;

	/// <inheritdoc/>
	protected override void OnInitialized()
	{
		// The directory must be set before the manager is constructed, because the manager
		// receives this same config instance.
		_config.ModelDirectory = GetModelsDirectory();
		_config.ContextSize = _contextSize;

		_modelManager = new LocalLlmModelManager(_config, LoggerFactory.CreateLogger<LocalLlmModelManager>());
		// Memory is sampled once. The Available colour and the low-memory warning both depend on
		// HasEnoughForModel from this snapshot.
		_memoryStats = ServerMemoryInfo.GetMemoryStats();
		// Runs before the availability check so that _status and _modelFileInfo are filled for the
		// first render.
		RefreshStatus();

		// Validation only runs when a model file already exists, so an empty panel shows no
		// compatibility box.
		if (_config.IsModelAvailable)
		{
			ValidateModel();
		}
	}

	private string GetModelsDirectory()
	{
		try
		{
			// If reading ETLDirectoryPath throws InvalidOperationException, the catch below
			// returns an empty directory instead of failing component initialization.
			return Path.Combine(ProjectState.ETLDirectoryPath, "Models");
		}
		catch (InvalidOperationException)
		{
			// The returned empty string becomes the config's model directory until the panel is
			// created again.
			Logger.LogWarning("Tenant not selected, model directory not available yet");
			return string.Empty;
		}
	}

	private void RefreshStatus()
	{
		_modelFileInfo = _modelManager?.GetModelFileInfo();
		// For example, a model path of Models/m.gguf is checked as Models/m.gguf.import. The check
		// is skipped when the config is not configured, so no path is built from an empty value.
		_hasPartialImport = _config.IsConfigured && File.Exists(_config.ModelFilePath + ".import");

		// A live service reports its own load state. Without one, the status is rebuilt from the
		// config with IsModelLoaded forced to false, which is how UnloadModel and a failed load
		// show as not loaded.
		if (_localService != null)
		{
			_status = _localService.GetStatus();
		}
		else
		{
			_status = new LocalLlmStatus
			{
				IsModelAvailable = _config.IsModelAvailable,
				IsModelLoaded = false,
				ModelFileName = _config.ModelFileName,
				ContextSize = _config.ContextSize
			};
		}
	}

	/// <summary>
	/// Handles file selection and imports the GGUF model.
	/// </summary>
	private async Task HandleFileImport(Microsoft.AspNetCore.Components.Forms.IBrowserFile file)
	{
		// Both messages are cleared at the start, so a previous load or import result does not
		// stay on screen next to the new import.
		_isImporting = true;
		_importProgress = 0;
		_errorMessage = string.Empty;
		_successMessage = string.Empty;

		try
		{
			// Returning from inside the try still runs the finally block, so _isImporting is reset
			// and the panel re-renders.
			if (_modelManager == null)
			{
				return;
			}

			// The 15L literal keeps the arithmetic in long: 15 × 1024³ = 16,106,127,360 bytes,
			// which would overflow int. It matches the MaxFileSize given to the file input.
			await using var stream = file.OpenReadStream(maxAllowedSize: 15L * 1024 * 1024 * 1024); // 15GB max

			// The file size is passed separately because a browser upload stream's length may not
			// be known ahead of time. The callback receives the fraction used for _importProgress.
			await _modelManager.ImportFromGgufAsync(
				stream,
				file.Size,
				progress =>
				{
					_importProgress = progress;
					// The progress callback may run off the renderer's context, so the re-render
					// is sent through InvokeAsync. It is not awaited, so the import is not held up
					// by rendering.
					InvokeAsync(StateHasChanged);
				});

			// Reloads the file info first, so ValidateModel sees the newly imported file through
			// _config.IsModelAvailable.
			RefreshStatus();
			ValidateModel();

			// The success message is set whenever the result is null or reports IsSupported. Only
			// an explicit unsupported result sets the error, using the validator's reason or a
			// generic fallback.
			if (_validationResult != null && !_validationResult.IsSupported)
			{
				_errorMessage = _validationResult.UnsupportedReason ?? "This model is not compatible.";
			}
			else
			{
				_successMessage = "Model imported and validated successfully.";
			}
		}
		catch (Exception exception)
		{
			Logger.LogError(exception, "Error importing model file");
			_errorMessage = "Import failed. The file may be in use by another program. " +
				"Close any other applications that might have the file open and try again.";
			// Refreshing after a failure updates _hasPartialImport, so a leftover .import sidecar
			// file shows the interrupted-import notice on the next render.
			RefreshStatus();
		}
		finally
		{
			_isImporting = false;
			// Awaited here so the cleared _isImporting flag and the final message are rendered
			// before the handler finishes.
			await InvokeAsync(StateHasChanged);
		}
	}

	private void ValidateModel()
	{
		// With no model file there is nothing to check. The earlier _validationResult, if any, is
		// left unchanged.
		if (!_config.IsModelAvailable)
		{
			return;
		}

		_validationResult = GgufValidator.Validate(_config.ModelFilePath);
	}

	/// <summary>
	/// Loads the model into memory.
	/// </summary>
	private async Task LoadModelAsync()
	{
		// _isLoading disables the Load button and changes its label while the load is in progress.
		_isLoading = true;
		_errorMessage = string.Empty;
		_successMessage = string.Empty;

		try
		{
			// The dropdown value is applied only here, so the chosen context size takes effect at
			// load time.
			_config.ContextSize = _contextSize;
			// A new service is built on every load, so it reads the config as it is now. An old
			// one is not reused, because UnloadModel disposes it.
			_localService = new LocalLlmService(_config, LoggerFactory.CreateLogger<LocalLlmService>());
			// LoadModel is synchronous, so it runs on the thread pool to keep the renderer's
			// context free while a multi-gigabyte file loads.
			await Task.Run(() => _localService.LoadModel());
			_successMessage = "Model loaded and ready for use.";
			RefreshStatus();
			// The parent is notified only after the status shows the model as loaded.
			await OnModelLoaded.InvokeAsync();
		}
		catch (Exception exception)
		{
			Logger.LogError(exception, "Error loading model");
			_errorMessage = exception.Message;
			// The partly created service is disposed and cleared, so a later RefreshStatus,
			// UnloadModel or Dispose does not act on it.
			_localService?.Dispose();
			_localService = null;
		}
		finally
		{
			// The finally block resets the flag and re-renders on both success and failure.
			_isLoading = false;
			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// Unloads the model from memory.
	/// </summary>
	private void UnloadModel()
	{
		// The model is unloaded before the service is disposed. Clearing the field next makes
		// RefreshStatus fall back to config-based status with IsModelLoaded false. No explicit
		// re-render is needed, because the button's event callback re-renders after the handler
		// returns.
		_localService?.UnloadModel();
		_localService?.Dispose();
		_localService = null;
		_successMessage = "Model unloaded.";
		RefreshStatus();
	}

	/// <inheritdoc/>
	public void Dispose()
	{
		// Only the load service is disposed here. The model manager is not touched.
		if (_disposed) return;
		_disposed = true;
		_localService?.Dispose();
	}

	/// <inheritdoc/>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Shared by the four section containers and by the Validate and Unload buttons.
		const string sectionClass = "tw-rounded-lg tw-border tw-border-border tw-p-5 tw-bg-background";
		const string secondaryButtonClass = "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-rounded-md tw-border tw-border-border tw-text-headertext hover:tw-bg-surface tw-transition-colors";

		// Each sequence number is a fixed literal that Blazor's diffing uses to match render
		// frames between renders. Numbers must stay unique and in increasing source order,
		// including inside branches that are not taken.
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-gap-6 tw-p-6 tw-max-w-4xl");

		// Header
		builder.AddMarkupContent(2, "<div class=\"tw-flex tw-items-center tw-gap-3\"><i class=\"fas fa-microchip tw-text-primary tw-text-2xl\"></i>\r\n        <div><h2 class=\"tw-text-xl tw-font-semibold tw-text-headertext\">Local SQL Model</h2>\r\n            <p class=\"tw-text-sm tw-text-bodytext tw-mt-1\">\r\n                Run a local AI model for SQL query assistance without cloud services.\r\n            </p></div></div>\r\n\r\n    ");

		// Warning about cloud providers
		builder.AddMarkupContent(3, "<div class=\"tw-rounded-lg tw-border tw-border-yellow-400 tw-bg-yellow-50 tw-p-5\"><div class=\"tw-flex tw-items-start tw-gap-3\"><i class=\"fas fa-exclamation-triangle tw-text-yellow-600 tw-text-lg tw-mt-0.5\"></i>\r\n            <div><h3 class=\"tw-text-sm tw-font-semibold tw-text-yellow-800 tw-mb-1\">Only use this if you do NOT have access to cloud LLM models</h3>\r\n                <p class=\"tw-text-sm tw-text-yellow-700 tw-leading-relaxed\">\r\n                    This feature is designed for environments where cloud-based AI services (OpenAI, Azure OpenAI, etc.)\r\n                    are not available due to security policies or network restrictions. The local model provides basic SQL\r\n                    query assistance but is significantly less capable than cloud models. If you have access to cloud LLM\r\n                    providers, configure them in Settings instead.\r\n                </p></div></div></div>\r\n\r\n    ");

		// Server resources
		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", sectionClass);
		builder.AddMarkupContent(6, "<h3 class=\"tw-text-base tw-font-semibold tw-text-headertext tw-mb-3\">Server Resources</h3>\r\n        ");
		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "tw-grid tw-grid-cols-3 tw-gap-4");

		builder.OpenElement(9, "div");
		builder.AddMarkupContent(10, "<div class=\"tw-text-xs tw-font-medium tw-text-headertext-inactive tw-uppercase tw-tracking-wider\">Total RAM</div>\r\n                ");
		builder.OpenElement(11, "div");
		builder.AddAttribute(12, "class", "tw-text-lg tw-font-semibold tw-text-bodytext tw-mt-1");
		// F1 gives one decimal place, so, for example, 15.73 GB shows as 15.7.
		builder.AddContent(13, $"{_memoryStats.TotalPhysicalGb:F1}");
		builder.AddContent(14, " GB");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(15, "\r\n            ");

		builder.OpenElement(16, "div");
		builder.AddMarkupContent(17, "<div class=\"tw-text-xs tw-font-medium tw-text-headertext-inactive tw-uppercase tw-tracking-wider\">Available</div>\r\n                ");
		builder.OpenElement(18, "div");
		// Green or red is decided by the same HasEnoughForModel flag that shows the low-memory
		// warning below.
		builder.AddAttribute(19, "class", "tw-text-lg tw-font-semibold tw-mt-1 " + (_memoryStats.HasEnoughForModel ? "tw-text-green-600" : "tw-text-red-600"));
		builder.AddContent(20, $"{_memoryStats.AvailableGb:F1}");
		builder.AddMarkupContent(21, " GB\r\n                ");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(22, "\r\n            ");

		builder.AddMarkupContent(23, "<div><div class=\"tw-text-xs tw-font-medium tw-text-headertext-inactive tw-uppercase tw-tracking-wider\">Required</div>\r\n                <div class=\"tw-text-lg tw-font-semibold tw-text-bodytext tw-mt-1\">~8 GB</div></div>");
		builder.CloseElement();

		// The warning is only shown. Loading is not blocked by it, because the Load button's
		// disabled state ignores memory.
		if (!_memoryStats.HasEnoughForModel)
		{
			builder.AddMarkupContent(24, "<div class=\"tw-mt-4 tw-rounded tw-bg-red-50 tw-border tw-border-red-200 tw-p-3 tw-text-sm tw-text-red-700\">\r\n                Not enough available memory to load a model. Close other applications or increase server RAM.\r\n            </div>");
		}
		builder.CloseElement();
		builder.AddMarkupContent(25, "\r\n\r\n    ");

		// Model status
		builder.OpenElement(26, "div");
		builder.AddAttribute(27, "class", sectionClass);
		builder.AddMarkupContent(28, "<h3 class=\"tw-text-base tw-font-semibold tw-text-headertext tw-mb-3\">Model Status</h3>\r\n\r\n        ");

		builder.OpenElement(29, "div");
		builder.AddAttribute(30, "class", "tw-flex tw-items-center tw-gap-3 tw-mb-3");
		// Loaded is checked before available, so a loaded model shows the green "Loaded and ready"
		// state even though it is also available.
		if (_status.IsModelLoaded)
		{
			builder.AddMarkupContent(31, "<span class=\"tw-inline-block tw-w-3 tw-h-3 tw-rounded-full tw-bg-green-500\"></span>\r\n                ");
			builder.AddMarkupContent(32, "<span class=\"tw-text-sm tw-font-medium tw-text-bodytext\">Loaded and ready</span>");
		}
		else if (_status.IsModelAvailable)
		{
			builder.AddMarkupContent(33, "<span class=\"tw-inline-block tw-w-3 tw-h-3 tw-rounded-full tw-bg-yellow-500\"></span>\r\n                ");
			builder.AddMarkupContent(34, "<span class=\"tw-text-sm tw-font-medium tw-text-bodytext\">Available (not loaded)</span>");
		}
		else
		{
			builder.AddMarkupContent(35, "<span class=\"tw-inline-block tw-w-3 tw-h-3 tw-rounded-full tw-bg-red-500\"></span>\r\n                ");
			builder.AddMarkupContent(36, "<span class=\"tw-text-sm tw-font-medium tw-text-bodytext\">Not installed</span>");
		}
		builder.CloseElement();

		// Shown only when the manager returned file info for the configured model.
		if (_modelFileInfo != null)
		{
			builder.OpenElement(37, "div");
			builder.AddAttribute(38, "class", "tw-text-sm tw-text-bodytext tw-space-y-1 tw-mb-3");

			builder.OpenElement(39, "div");
			builder.AddContent(40, "Model: ");
			builder.OpenElement(41, "span");
			builder.AddAttribute(42, "class", "tw-font-medium");
			builder.AddContent(43, _modelFileInfo.FileName);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(44, "\r\n                ");

			builder.OpenElement(45, "div");
			builder.AddContent(46, "Size: ");
			builder.OpenElement(47, "span");
			builder.AddAttribute(48, "class", "tw-font-medium");
			builder.AddContent(49, _modelFileInfo.FileSizeFormatted);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}

		// The box is styled green or red from IsSupported. A reason line is added only when the
		// validator gave one.
		if (_validationResult != null)
		{
			var isSupported = _validationResult.IsSupported;
			var textColor = isSupported ? "tw-text-green-700" : "tw-text-red-700";

			builder.OpenElement(50, "div");
			builder.AddAttribute(51, "class", "tw-mt-3 tw-rounded-lg tw-border tw-p-4 " + (isSupported ? "tw-border-green-200 tw-bg-green-50" : "tw-border-red-200 tw-bg-red-50"));

			builder.OpenElement(52, "div");
			builder.AddAttribute(53, "class", "tw-text-sm tw-font-semibold tw-mb-2 " + textColor);
			builder.AddContent(54, isSupported ? "Compatible" : "Not Compatible");
			builder.CloseElement();
			builder.AddMarkupContent(55, "\r\n                ");

			builder.OpenElement(56, "div");
			builder.AddAttribute(57, "class", "tw-text-sm tw-space-y-1 " + textColor);

			builder.OpenElement(58, "div");
			builder.AddContent(59, "Architecture: ");
			builder.OpenElement(60, "span");
			builder.AddAttribute(61, "class", "tw-font-medium");
			builder.AddContent(62, _validationResult.Architecture);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(63, "\r\n                    ");

			builder.OpenElement(64, "div");
			builder.AddContent(65, "Model: ");
			builder.OpenElement(66, "span");
			builder.AddAttribute(67, "class", "tw-font-medium");
			builder.AddContent(68, _validationResult.ModelName);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(69, "\r\n                    ");

			builder.OpenElement(70, "div");
			builder.AddContent(71, "Quantization: ");
			builder.OpenElement(72, "span");
			builder.AddAttribute(73, "class", "tw-font-medium");
			builder.AddContent(74, _validationResult.QuantizationType);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(75, "\r\n                    ");

			builder.OpenElement(76, "div");
			builder.AddContent(77, "Size: ");
			builder.OpenElement(78, "span");
			builder.AddAttribute(79, "class", "tw-font-medium");
			builder.AddContent(80, _validationResult.FileSizeFormatted);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();

			if (_validationResult.UnsupportedReason != null)
			{
				builder.OpenElement(81, "div");
				builder.AddAttribute(82, "class", "tw-mt-2 tw-text-sm tw-font-semibold tw-text-red-700");
				builder.AddContent(83, _validationResult.UnsupportedReason);
				builder.CloseElement();
			}

			builder.CloseElement();
		}

		// Actions
		builder.OpenElement(84, "div");
		// Load and Validate appear only for an available, unloaded model. Unload appears only when
		// a model is loaded. With no model file, this row is empty.
		builder.AddAttribute(85, "class", "tw-flex tw-gap-2 tw-mt-4");
		if (_status.IsModelAvailable && !_status.IsModelLoaded)
		{
			builder.OpenElement(86, "button");
			builder.AddAttribute(87, "class", "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-rounded-md tw-bg-primary tw-text-white hover:tw-bg-primary/90 tw-transition-colors disabled:tw-opacity-50");
			builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadModelAsync));
			// Loading is disabled while a load is running or when validation found the file
			// unsupported. A file that has not been validated can still be loaded.
			builder.AddAttribute(89, "disabled", _isLoading || (_validationResult != null && !_validationResult.IsSupported));
			builder.AddAttribute(90, "aria-label", "Load model into memory");
			builder.AddContent(91, _isLoading ? "Loading model..." : "Load Model");
			builder.CloseElement();
			builder.AddMarkupContent(92, "\r\n                ");

			builder.OpenElement(93, "button");
			builder.AddAttribute(94, "class", secondaryButtonClass);
			// The Validate button re-runs the file check in place. The event callback re-renders
			// the compatibility box afterwards.
			builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ValidateModel));
			builder.AddAttribute(96, "aria-label", "Validate model file");
			builder.AddMarkupContent(97, "\r\n                    Validate\r\n                ");
			builder.CloseElement();
		}
		else if (_status.IsModelLoaded)
		{
			builder.OpenElement(98, "button");
			builder.AddAttribute(99, "class", secondaryButtonClass);
			builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UnloadModel));
			builder.AddAttribute(101, "aria-label", "Unload model from memory");
			builder.AddMarkupContent(102, "\r\n                    Unload Model\r\n                ");
			builder.CloseElement();
		}
		builder.CloseElement();

		builder.CloseElement();

		// Import
		if (!_status.IsModelAvailable)
		{
			// The import section is rendered only when no model file is available, so it
			// disappears once an import produces the file.
			builder.OpenElement(103, "div");
			builder.AddAttribute(104, "class", sectionClass);
			builder.AddMarkupContent(105, "<h3 class=\"tw-text-base tw-font-semibold tw-text-headertext tw-mb-2\">Import Model</h3>\r\n            ");
			builder.AddMarkupContent(106, "<p class=\"tw-text-sm tw-text-bodytext tw-mb-4 tw-leading-relaxed\">\r\n                Import a GGUF model file. The recommended model is <span class=\"tw-font-semibold\">Qwen 2.5 Coder 7B Instruct (Q6_K)</span>\r\n                which is optimized for SQL query generation (~6 GB, runs on CPU only).\r\n            </p>\r\n\r\n            ");
			builder.AddMarkupContent(107, "<div class=\"tw-rounded-lg tw-border tw-border-blue-200 tw-bg-blue-50 tw-p-4 tw-mb-4\"><div class=\"tw-text-sm tw-font-semibold tw-text-blue-800 tw-mb-1\">Download the recommended model</div>\r\n                <p class=\"tw-text-sm tw-text-blue-700 tw-mb-2\">\r\n                    Download this file, then use the file picker below to import it.\r\n                </p>\r\n                <a href=\"https://huggingface.co/lmstudio-community/Qwen2.5-Coder-7B-Instruct-GGUF/resolve/main/Qwen2.5-Coder-7B-Instruct-Q6_K.gguf\" target=\"_blank\" rel=\"noopener\" class=\"tw-text-sm tw-text-blue-600 tw-font-medium tw-underline tw-break-all hover:tw-text-blue-800\">\r\n                    https://huggingface.co/lmstudio-community/Qwen2.5-Coder-7B-Instruct-GGUF/resolve/main/Qwen2.5-Coder-7B-Instruct-Q6_K.gguf\r\n                </a></div>\r\n\r\n            ");

			builder.OpenElement(108, "div");
			builder.AddAttribute(109, "class", "tw-space-y-3");
			// Set by RefreshStatus from the presence of the .import sidecar file.
			if (_hasPartialImport)
			{
				builder.AddMarkupContent(110, "<div class=\"tw-rounded tw-bg-yellow-50 tw-border tw-border-yellow-300 tw-p-3 tw-text-sm tw-text-yellow-700\">\r\n                        A previous import was interrupted. Select the same file to resume from where it left off.\r\n                    </div>");
			}

			// The file input only accepts .gguf files. Its selection handler is HandleFileImport,
			// which does all the work for each chosen file.
			builder.OpenComponent<MddFileInput>(111);
			builder.AddComponentParameter(112, "Accept", ".gguf");
			builder.AddComponentParameter(113, "OnFileSelected", EventCallback.Factory.Create<IBrowserFile>(this, HandleFileImport));
			builder.AddComponentParameter(114, "Label", "Select model file (.gguf)");
			builder.AddComponentParameter(115, "MaxFileSize", 15L * 1024 * 1024 * 1024);
			builder.CloseComponent();

			if (_isImporting)
			{
				builder.OpenElement(116, "div");
				builder.AddAttribute(117, "class", "tw-flex tw-items-center tw-gap-2");
				builder.OpenComponent<MddProgressRing>(118);
				builder.AddComponentParameter(119, "Size", 14);
				builder.AddComponentParameter(120, "CssClass", "tw-text-primary");
				builder.CloseComponent();
				builder.AddMarkupContent(121, "\r\n                        ");
				builder.OpenElement(122, "span");
				builder.AddAttribute(123, "class", "tw-text-sm tw-text-bodytext");
				builder.AddContent(124, "Importing... ");
				// P0 formats the fraction as a whole percent in the current culture, so 0.42 shows
				// as about 42 %.
				builder.AddContent(125, $"{_importProgress:P0}");
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(126, "\r\n                    ");

				builder.OpenElement(127, "div");
				builder.AddAttribute(128, "class", "tw-w-full tw-bg-surface tw-rounded-full tw-h-2.5");
				builder.OpenElement(129, "div");
				builder.AddAttribute(130, "class", "tw-bg-primary tw-h-2.5 tw-rounded-full tw-transition-all tw-duration-300");
				// The invariant culture keeps a dot as the decimal separator in the CSS width, so
				// 0.425 becomes "42.5%" even under cultures that write a comma.
				builder.AddAttribute(131, "style", "width: " + (_importProgress * 100).ToString(CultureInfo.InvariantCulture) + "%");
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();

			builder.CloseElement();
		}

		// Configuration
		builder.OpenElement(132, "div");
		builder.AddAttribute(133, "class", sectionClass);
		builder.AddMarkupContent(134, "<h3 class=\"tw-text-base tw-font-semibold tw-text-headertext tw-mb-3\">Configuration</h3>\r\n        ");
		builder.OpenElement(135, "div");
		builder.AddMarkupContent(136, "<label class=\"tw-text-xs tw-font-medium tw-text-headertext-inactive tw-uppercase tw-tracking-wider\">Context Size</label>\r\n            ");

		builder.OpenElement(137, "select");
		builder.AddAttribute(138, "class", "tw-mt-1 tw-w-full tw-px-3 tw-py-2.5 tw-text-sm tw-rounded-md tw-border tw-border-border tw-bg-background tw-text-bodytext");
		builder.AddAttribute(139, "aria-label", "Context window size");
		builder.AddAttribute(140, "value", BindConverter.FormatValue(_contextSize, culture: null));
		// The binder parses the selected option text into a uint and stores it in _contextSize.
		// SetUpdatesAttributeName tells the renderer that the change event updates "value".
		builder.AddAttribute(141, "onchange", EventCallback.Factory.CreateBinder<uint>(this, value => _contextSize = value, _contextSize, culture: null));
		builder.SetUpdatesAttributeName("value");

		// Each option value must parse as a uint for the binder. The three sizes offered are 2048,
		// 4096 and 8192.
		builder.OpenElement(142, "option");
		builder.AddAttribute(143, "value", "2048");
		builder.AddContent(144, "2048 tokens");
		builder.CloseElement();
		builder.AddMarkupContent(145, "\r\n                ");

		builder.OpenElement(146, "option");
		builder.AddAttribute(147, "value", "4096");
		builder.AddContent(148, "4096 tokens (recommended)");
		builder.CloseElement();
		builder.AddMarkupContent(149, "\r\n                ");

		builder.OpenElement(150, "option");
		builder.AddAttribute(151, "value", "8192");
		builder.AddContent(152, "8192 tokens (more RAM)");
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		// Messages
		if (!string.IsNullOrEmpty(_errorMessage))
		{
			// The error and success boxes are independent. Load and import clear both at the
			// start, but UnloadModel sets only the success message.
			builder.OpenElement(153, "div");
			builder.AddAttribute(154, "class", "tw-rounded-lg tw-border tw-border-red-300 tw-bg-red-50 tw-p-4 tw-text-sm tw-text-red-700");
			builder.AddContent(155, _errorMessage);
			builder.CloseElement();
		}

		if (!string.IsNullOrEmpty(_successMessage))
		{
			builder.OpenElement(156, "div");
			builder.AddAttribute(157, "class", "tw-rounded-lg tw-border tw-border-green-300 tw-bg-green-50 tw-p-4 tw-text-sm tw-text-green-700");
			builder.AddContent(158, _successMessage);
			builder.CloseElement();
		}

		// Closes the outer container opened at the top of the method, so every section above stays
		// inside it.
		builder.CloseElement();
	}
}
