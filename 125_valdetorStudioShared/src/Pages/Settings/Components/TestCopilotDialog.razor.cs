/*
 * Tests a tenant's copilot setup from a settings dialog. When the component initializes it builds
 * an LLM service and loads the tenant's models; the user can then send one prompt to a chosen
 * model and see the reply as rendered Markdown, with token and timing figures. OnInitializedAsync
 * fills the shared fields (_llmService, ConfigurationMode, AvailableModels, SelectedModelId), and
 * the render methods read them to choose between a loading view, an initialization-error view and
 * the test form. SendTestMessage relies on initialization having set _llmService, and it writes
 * the result or error fields that the body and footer then display. All markup is built directly
 * with RenderTreeBuilder calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Shared.Services;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Pek.Markdig.HighlightJs;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public class TestCopilotDialog : ComponentBase
    {
        /// <summary>
        /// Selects whose copilot configuration and model list are loaded. It is read only in
        /// OnInitializedAsync, which runs once, so changing it after the first render reloads
        /// nothing.
        /// </summary>
        [Parameter, EditorRequired]
        public required Guid TenantId { get; set; }

        /// <summary>
        /// Raised by HandleClose from both the footer Close button and the dialog's close callback.
        /// This component passes IsDialogShown as true on every render, so taking the dialog off
        /// screen depends on what the parent does with this callback.
        /// </summary>
        [Parameter, EditorRequired]
        public required EventCallback OnClose { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<TestCopilotDialog> Logger { get; set; }

        [Inject]
        public required ICopilotServiceFactory CopilotServiceFactory { get; set; }

        [Inject]
        public required ICopilotModelService CopilotModelService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Stays null until CopilotServiceFactory reports success. SendTestMessage checks it and
        /// shows an error instead of sending when it is still null.
        /// </summary>
        private ILLMService? _llmService;
        /// <summary>
        /// Also acts as the view state for RenderBody. The exact text "Loading..." selects the
        /// spinner, any value starting with "Error" selects the initialization-error panel, and
        /// "Local Models" picks the tenant-models hint over the cloud hint. Changing these strings
        /// here or in OnInitializedAsync changes which view is drawn.
        /// </summary>
        private string ConfigurationMode { get; set; } = "Loading...";
        private bool _isCloudMode;
        private List<ModelInfo> AvailableModels { get; set; } = new();
        /// <summary>
        /// Holds Guid.Empty when the model service returns no default. It changes only when the
        /// select fires its change event.
        /// </summary>
        private Guid SelectedModelId { get; set; }
        /// <summary>
        /// Written by the textarea's change binding, so it holds the text as of the last change
        /// event, not as of each keystroke.
        /// </summary>
        private string TestMessage { get; set; } = string.Empty;
        /// <summary>
        /// True only while SendTestMessage runs. It disables the select, the textarea and the send
        /// button, and it swaps the button label to the sending text.
        /// </summary>
        private bool IsSending { get; set; } = false;
        private string ResponseContent { get; set; } = string.Empty;
        /// <summary>
        /// HTML produced from ResponseContent by Markdig. It is written to the page as a
        /// MarkupString, so it is not HTML-encoded again.
        /// </summary>
        private string ResponseMarkdown { get; set; } = string.Empty;
        /// <summary>
        /// Shared by initialization and sending failures. When ConfigurationMode starts with
        /// "Error" it fills the init-error panel; otherwise it shows in the response area and also
        /// makes the footer offer the "test another" button.
        /// </summary>
        private string ErrorMessage { get; set; } = string.Empty;
        /// <summary>
        /// Null until a send succeeds. It is cleared at the start of every send and by
        /// ClearResponse.
        /// </summary>
        private ResponseMetadataModel? ResponseMetadata { get; set; }

        /// <summary>
        /// Runs once per component instance. Every exit path, including the catch, assigns
        /// ConfigurationMode and requests a re-render, so the spinner is replaced by whatever view
        /// that value selects.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                Logger.LogInformation("Initializing Test Copilot Dialog for tenant {TenantId}", TenantId);

                // The factory result supplies the success flag, the service, the cloud-mode flag,
                // the banner text and an error type and message, all used below.
                var serviceResult = await CopilotServiceFactory.CreateServiceAsync(TenantId);

                if (!serviceResult.Success)
                {
                    Logger.LogError("Failed to initialize copilot service: {Error}", serviceResult.ErrorMessage);
                    // Uses fixed text when the factory's message is null.
                    ErrorMessage = serviceResult.ErrorMessage ?? "Failed to initialize";
                    // The "Error" prefix is what makes RenderBody show the error panel. For
                    // example, ProviderError yields "Error - Provider Error".
                    ConfigurationMode = $"Error - {GetErrorTitle(serviceResult.ErrorType)}";
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                // The service is kept even if model loading fails below. In that case the form
                // stays hidden, because ConfigurationMode is then set to an error value.
                _llmService = serviceResult.Service;
                _isCloudMode = serviceResult.IsCloudMode;
                // Shown verbatim in the banner. Only the exact value "Local Models" gets the
                // tenant-models hint; every other value gets the cloud hint.
                ConfigurationMode = serviceResult.Mode;

                // Load available models using service
                var modelsResult = await CopilotModelService.GetAvailableModelsAsync(TenantId);

                if (!modelsResult.Success)
                {
                    Logger.LogError("Failed to load models: {Error}", modelsResult.ErrorMessage);
                    ErrorMessage = modelsResult.ErrorMessage ?? "Failed to load models";
                    ConfigurationMode = "Error - Model Loading Failed";
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                AvailableModels = modelsResult.Models;
                // Preselects the default model. With no default, the select still lists options,
                // but SelectedModelId stays Guid.Empty until the user changes the selection.
                SelectedModelId = modelsResult.DefaultModel?.Id ?? Guid.Empty;

                Logger.LogInformation("Test dialog initialized in {Mode} mode with {ModelCount} models", serviceResult.Mode, AvailableModels.Count);

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Any exception from the logging or from either service call lands here. Its
                // message becomes the panel text, and the mode "Error" selects the error view.
                Logger.LogError(ex, "Error initializing test dialog");
                ErrorMessage = $"Failed to initialize: {ex.Message}";
                ConfigurationMode = "Error";

                // The re-render is guarded on its own, so a failure while drawing the error state
                // is only logged and does not escape initialization.
                try
                {
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception stateEx)
                {
                    Logger.LogError(stateEx, "Error updating UI state after initialization failure");
                }
            }
        }

        /// <summary>
        /// Maps the factory's error category to the title placed after "Error - " in
        /// ConfigurationMode. Unlisted values give "Error", so the mode then reads "Error - Error".
        /// </summary>
        private string GetErrorTitle(CopilotErrorType errorType)
        {
            return errorType switch
            {
                CopilotErrorType.LicenseRequired => "License Required",
                CopilotErrorType.NoModelsAvailable => "No Models Available",
                CopilotErrorType.ConfigurationError => "Configuration Error",
                CopilotErrorType.InitializationFailed => "Initialization Failed",
                CopilotErrorType.ProviderError => "Provider Error",
                _ => "Error"
            };
        }

        /// <summary>
        /// Handler for the send button. It clears the previous result, re-renders to show the busy
        /// state, and sends one user message to the selected model. It then stores either the
        /// rendered reply with its metadata or a formatted error. The finally block resets
        /// IsSending and re-renders on every path, including the early returns for blank text or a
        /// missing service.
        /// </summary>
        private async Task SendTestMessage()
        {
            try
            {
                // Validation
                if (string.IsNullOrWhiteSpace(TestMessage))
                {
                    // The button is also disabled for blank text, but this check stops a send if
                    // the handler runs anyway. A whitespace-only prompt counts as blank.
                    MessageService.ShowWarning("Please enter a test message");
                    return;
                }

                if (_llmService == null)
                {
                    Logger.LogError("LLM service is not initialized");
                    // No request is made. This text appears in the response area when the finally
                    // block re-renders.
                    ErrorMessage = "Copilot service is not initialized. Please close and reopen this dialog.";
                    return;
                }

                // Every result field is cleared before the await, so a failed send does not show
                // the previous reply next to the new error.
                IsSending = true;
                ResponseContent = string.Empty;
                ResponseMarkdown = string.Empty;
                ErrorMessage = string.Empty;
                ResponseMetadata = null;

                try
                {
                    // Rendering here, before the long await, is what shows the disabled controls
                    // and the sending label while the request is in flight. A failure at this
                    // point is only a warning, and the send still proceeds.
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception stateEx)
                {
                    Logger.LogWarning(stateEx, "Error updating UI state before send");
                }

                try
                {
                    // Track response time
                    var stopwatch = Stopwatch.StartNew();

                    // Get the selected model
                    var selectedModel = AvailableModels.FirstOrDefault(m => m.Id == SelectedModelId);
                    // Reached when SelectedModelId matches no entry in AvailableModels. The
                    // exception is caught below, and because the lowered text "selected model not
                    // found" contains "not found", ParseErrorMessage titles it "Model Not Found".
                    if (selectedModel == null)
                    {
                        throw new InvalidOperationException("Selected model not found");
                    }

                    // The entry's ModelId goes into the request. ProviderModelName is only logged
                    // here and shown under the select.
                    var modelToUse = selectedModel.ModelId;
                    var providerName = selectedModel.ProviderName;

                    Logger.LogInformation("Using model: {DisplayName} (ModelId: {ModelId}, ProviderModelName: {ProviderModelName}) from {Provider}",
                        selectedModel.DisplayName, selectedModel.ModelId, selectedModel.ProviderModelName, providerName);

                    // Create test request
                    var request = new LLMRequest
                    {
                        ModelId = modelToUse,
                        Messages = new List<LLMMessage>
                        {
                            new()
                            {
                                // Only this single user-role message is sent, with no earlier
                                // turns and no system message.
                                Role = LLMMessageRole.User,
                                Content = TestMessage
                            }
                        },
                        Options = null // Use defaults
                    };

                    Logger.LogInformation("Sending test request to model: {ModelId}", modelToUse);

                    // Send request
                    var response = await _llmService.SendAsync(request);
                    // Timing covers the model lookup, request building and the SendAsync round
                    // trip, but not the Markdown conversion. For example, 1534 elapsed ms becomes
                    // ResponseTime "1534ms" and, through 1534 / 1000.0 formatted with F1,
                    // ResponseTimeSeconds "1.5s".
                    stopwatch.Stop();

                    // Process response
                    ResponseContent = response.Content;

                    // Convert to markdown
                    var markdownPipeline = new MarkdownPipelineBuilder()
                        .UseAdvancedExtensions()
                        .UseHighlightJs()
                        .DisableHtml()
                        .Build();

                    // A new pipeline is built for each send. DisableHtml makes raw HTML in the
                    // model's reply come out as text rather than markup. The advanced extensions
                    // add tables and similar syntax, and the highlight.js extension marks code
                    // blocks for highlighting in the page.
                    ResponseMarkdown = Markdig.Markdown.ToHtml(response.Content, markdownPipeline);

                    // Build metadata
                    ResponseMetadata = new ResponseMetadataModel
                    {
                        ModelUsed = modelToUse,
                        Provider = providerName,
                        InputTokens = response.Usage.InputTokens,
                        OutputTokens = response.Usage.OutputTokens,
                        TotalTokens = response.Usage.TotalTokens,
                        ResponseTime = $"{stopwatch.ElapsedMilliseconds}ms",
                        ResponseTimeSeconds = $"{stopwatch.ElapsedMilliseconds / 1000.0:F1}s"
                    };

                    Logger.LogInformation("Test request successful - Tokens: {Total} ({Input} in, {Output} out), Time: {Time}ms",
                        response.Usage.TotalTokens, response.Usage.InputTokens, response.Usage.OutputTokens, stopwatch.ElapsedMilliseconds);

                    // The toast fires after content and metadata are set. The reply itself appears
                    // on the finally block's re-render.
                    MessageService.ShowSuccess("Test successful!");
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Error during test message send");

                    // ParseErrorMessage supplies a title and advice, and the exception's own
                    // message is appended as the technical part. The blank lines display because
                    // the error box uses whitespace-pre-wrap.
                    var (title, friendlyMessage) = ParseErrorMessage(ex);
                    ErrorMessage = $"{title}\n\n{friendlyMessage}\n\nTechnical: {ex.Message}";

                    try
                    {
                        // A failing toast is logged and swallowed here, so it cannot reach the
                        // outer catch and overwrite the detailed message already stored.
                        MessageService.ShowError("Test failed - see details in dialog");
                    }
                    catch (Exception msgEx)
                    {
                        Logger.LogError(msgEx, "Error showing error message");
                    }
                }
            }
            catch (Exception outerEx)
            {
                // Catches anything thrown outside the inner request block, such as the warning
                // toast in the validation branch. It replaces ErrorMessage with the exception's
                // message and stack trace.
                Logger.LogError(outerEx, "CRITICAL: Outer exception in SendTestMessage");
                ErrorMessage = $"Critical error: {outerEx.Message}\n\nStack: {outerEx.StackTrace}";

                try
                {
                    MessageService.ShowError($"Critical test error: {outerEx.Message}");
                }
                catch
                {
                    // No way to recover
                }
            }
            finally
            {
                // Reset here so the controls re-enable after success, failure and the early
                // returns alike.
                IsSending = false;

                try
                {
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception stateEx)
                {
                    Logger.LogError(stateEx, "Error updating UI state in finally block");
                }
            }
        }

        /// <summary>
        /// Classifies an exception by case-insensitive substring search of its message, returning
        /// the first rule in order that matches. For "Response status code 429 (Too Many
        /// Requests)", the lowered text contains none of "401", "unauthorized", "api key", "404" or
        /// "not found", so the "429" rule returns "Rate Limit Exceeded". Because order decides, a
        /// message containing both "license" and "proxy" gets the license title. Digits match
        /// anywhere in the text, not only as status codes.
        /// </summary>
        private (string title, string message) ParseErrorMessage(Exception ex)
        {
            // The message is lowered once here, which lets every pattern below be written in
            // lowercase.
            var errorMessage = ex.Message.ToLower();

            // Check for common error patterns
            if (errorMessage.Contains("401") || errorMessage.Contains("unauthorized") || errorMessage.Contains("api key"))
            {
                return ("Authentication Failed", "Your API key is invalid or not configured correctly. Check provider settings.");
            }
            else if (errorMessage.Contains("404") || errorMessage.Contains("not found"))
            {
                return ("Model Not Found", "The model could not be found. It may not be configured in the provider or the name is incorrect.");
            }
            else if (errorMessage.Contains("429") || errorMessage.Contains("rate limit") || errorMessage.Contains("quota"))
            {
                return ("Rate Limit Exceeded", "You've reached the API usage limit. Wait a few moments or check your provider quota.");
            }
            else if (errorMessage.Contains("timeout") || errorMessage.Contains("timed out"))
            {
                return ("Request Timeout", "The request took too long. The provider may be slow or unavailable.");
            }
            else if (errorMessage.Contains("network") || errorMessage.Contains("connection"))
            {
                return ("Network Error", "Could not connect to the provider. Check your internet connection and provider URL.");
            }
            else if (errorMessage.Contains("license"))
            {
                return ("License Error", "No valid valdetor license found. A license is required to use cloud proxy mode.");
            }
            else if (errorMessage.Contains("internalservererror") || errorMessage.Contains("internal server error") || errorMessage.Contains("500"))
            {
                return ("Server Error", "The AI provider returned an internal server error. This is usually temporary - please try again in a moment.");
            }
            else if (errorMessage.Contains("proxy"))
            {
                return ("Proxy Error", "There was an error communicating with the valdetor proxy service. Please check your license and try again.");
            }
            else
            {
                return ("Unexpected Error", "An unexpected error occurred. See technical details below.");
            }
        }

        /// <summary>
        /// Clears the prompt as well as the result, so the form starts empty. The re-render that
        /// follows this event callback empties the response area and hides the "test another"
        /// button.
        /// </summary>
        private void ClearResponse()
        {
            TestMessage = string.Empty;
            ResponseContent = string.Empty;
            ResponseMarkdown = string.Empty;
            ErrorMessage = string.Empty;
            ResponseMetadata = null;
        }

        /// <summary>
        /// Shared by the footer Close button and the dialog's OnCloseDialog. It only notifies the
        /// parent.
        /// </summary>
        private async Task HandleClose()
        {
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Hosts the header, body and footer fragments in a SuperDialog at a fixed 800px width,
        /// with its built-in close button hidden. Sequence numbers are literal constants tied to
        /// each call site so the renderer can match frames between renders. They must stay fixed in
        /// the code, never be computed, and remain distinct within each fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "Width", "800px");
            builder.AddComponentParameter(3, "HideCloseButton", true);
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleClose));
            // Each fragment is passed as a RenderFragment delegate, so it runs again on every
            // render of this component and reads the current field values.
            builder.AddAttribute(5, "Header", (RenderFragment)RenderHeader);
            builder.AddAttribute(9, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute(147, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(8, L["Settings.Copilot.TestConfigTitle"].Value);
            builder.CloseElement();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            // An exact match against the initial value, so the spinner shows only until
            // OnInitializedAsync assigns a mode.
            if (ConfigurationMode == "Loading...")
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-justify-center tw-p-8");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-3");
                builder.AddMarkupContent(14, "<div class=\"tw-animate-spin tw-rounded-full tw-h-10 tw-w-10 tw-border-b-2 tw-border-primary\"></div>");
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "tw-text-sm tw-text-gray-600");
                builder.AddContent(17, L["Settings.Copilot.Initializing"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // Initialization failures stop the body here, hiding the model list and the send form.
            // Send errors never reach this branch, because SendTestMessage does not change
            // ConfigurationMode.
            if (ConfigurationMode.StartsWith("Error"))
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "tw-bg-red-50 tw-border tw-border-red-300 tw-rounded tw-p-4");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "tw-text-sm tw-font-semibold tw-text-red-800 tw-mb-2");
                builder.AddContent(22, L["Settings.Copilot.InitError"].Value);
                builder.CloseElement();
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-text-sm tw-text-red-700");
                builder.AddContent(26, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-space-y-4");

            // Configuration mode banner
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tw-bg-blue-50 tw-border tw-border-blue-200 tw-rounded tw-p-3");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-text-sm tw-font-semibold tw-text-blue-800");
            builder.AddContent(33, L["Settings.Copilot.ConfigMode"].Value);
            builder.AddContent(34, " ");
            builder.AddContent(35, ConfigurationMode);
            builder.CloseElement();
            // An exact string comparison, so any other mode text shows the cloud hint.
            if (ConfigurationMode == "Local Models")
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "tw-text-xs tw-text-blue-600 tw-mt-1");
                builder.AddContent(38, L["Settings.Copilot.UsingTenantModels"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "tw-text-xs tw-text-blue-600 tw-mt-1");
                builder.AddContent(41, L["Settings.Copilot.UsingCloudAI"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Model selection
            if (AvailableModels.Any())
            {
                // The model picker is left out when the list is empty. A send then fails as "Model
                // Not Found", since no entry can match SelectedModelId.
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "tw-space-y-2");
                builder.OpenElement(44, "label");
                builder.AddAttribute(45, "class", "tw-text-sm tw-font-medium");
                builder.AddContent(46, L["Settings.Copilot.SelectModelToTest"].Value);
                builder.CloseElement();

                builder.OpenElement(48, "select");
                builder.AddAttribute(49, "class", "tw-w-full tw-px-3 tw-py-2 tw-border tw-rounded tw-bg-white");
                builder.AddAttribute(50, "disabled", IsSending);
                builder.AddAttribute(51, "value", BindConverter.FormatValue(SelectedModelId));
                // Binds the select's string value to a Guid through CreateBinder, assigning
                // SelectedModelId on change. SetUpdatesAttributeName tells the renderer that the
                // browser itself updates "value".
                builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder<Guid>(this, value => SelectedModelId = value, SelectedModelId));
                builder.SetUpdatesAttributeName("value");
                foreach (var model in AvailableModels)
                {
                    // The option text is "DisplayName - ProviderName", plus the localized default
                    // suffix for the default model. For example, "ModelA - ProviderB" followed by
                    // that suffix.
                    var optionText = model.DisplayName + " - " + model.ProviderName;
                    if (model.IsDefault)
                    {
                        optionText += $" {L["Settings.Copilot.DefaultSuffix"]}";
                    }
                    builder.OpenElement(53, "option");
                    // The option value is the entry's Id, which the Guid binder parses back into
                    // SelectedModelId.
                    builder.AddAttribute(54, "value", model.Id);
                    builder.AddContent(55, optionText);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Shows the provider-side model name for the current selection. Nothing is shown
                // when the selection is Guid.Empty or matches no entry.
                if (SelectedModelId != Guid.Empty && AvailableModels.Any())
                {
                    var selected = AvailableModels.FirstOrDefault(m => m.Id == SelectedModelId);
                    if (selected != null)
                    {
                        builder.OpenElement(56, "div");
                        builder.AddAttribute(57, "class", "tw-text-xs tw-text-gray-600");
                        builder.AddContent(58, L["Settings.Copilot.ProviderModelLabel"].Value);
                        builder.AddContent(59, " ");
                        builder.OpenElement(60, "span");
                        builder.AddAttribute(61, "class", "tw-font-mono");
                        builder.AddContent(62, selected.ProviderModelName);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }

            // Test message input
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "tw-space-y-2");
            builder.OpenElement(65, "label");
            builder.AddAttribute(66, "class", "tw-text-sm tw-font-medium");
            builder.AddContent(67, L["Settings.Copilot.TestMessage"].Value);
            builder.CloseElement();
            builder.OpenElement(69, "textarea");
            builder.AddAttribute(70, "class", "tw-w-full tw-px-3 tw-py-2 tw-border tw-rounded tw-min-h-[100px]");
            builder.AddAttribute(71, "placeholder", L["Settings.Copilot.TestPlaceholder"].Value);
            builder.AddAttribute(72, "disabled", IsSending);
            builder.AddAttribute(73, "value", BindConverter.FormatValue(TestMessage));
            // Change-event binding: TestMessage updates, and with it the send button's enabled
            // state, when the textarea fires change after an edit (on losing focus), not on every
            // keystroke.
            builder.AddAttribute(74, "onchange", EventCallback.Factory.CreateBinder(this, value => TestMessage = value, TestMessage));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Send button
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "tw-flex tw-justify-start");
            builder.OpenComponent<SuperButton>(78);
            // The EventCallback targets this component, so it re-renders after SendTestMessage
            // completes, on top of the method's own re-renders.
            builder.AddComponentParameter(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendTestMessage));
            // Disabled while a send is running or while the bound prompt is blank.
            builder.AddComponentParameter(80, "Disabled", IsSending || string.IsNullOrWhiteSpace(TestMessage));
            builder.AddAttribute(81, "ChildContent", (RenderFragment)(content =>
            {
                if (IsSending)
                {
                    content.OpenElement(82, "span");
                    content.AddContent(83, L["Settings.Copilot.Sending"].Value);
                    content.CloseElement();
                }
                else
                {
                    content.OpenElement(84, "span");
                    content.AddContent(85, L["Settings.Copilot.SendTestMessage"].Value);
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Response
            if (!string.IsNullOrEmpty(ResponseContent) || !string.IsNullOrEmpty(ErrorMessage))
            {
                // The response area appears when a reply or an error is present, and the error
                // panel takes precedence. A send clears both first, so usually only one is set.
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "tw-space-y-2");
                builder.OpenElement(88, "label");
                builder.AddAttribute(89, "class", "tw-text-sm tw-font-medium");
                builder.AddContent(90, L["Settings.Copilot.Response"].Value);
                builder.CloseElement();

                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    builder.OpenElement(91, "div");
                    builder.AddAttribute(92, "class", "tw-bg-red-50 tw-border tw-border-red-300 tw-rounded tw-p-4");
                    builder.OpenElement(93, "div");
                    builder.AddAttribute(94, "class", "tw-text-sm tw-font-semibold tw-text-red-800 tw-mb-2");
                    builder.AddContent(95, L["Settings.Copilot.Error"].Value);
                    builder.CloseElement();
                    builder.OpenElement(97, "div");
                    builder.AddAttribute(98, "class", "tw-text-sm tw-text-red-700 tw-whitespace-pre-wrap");
                    builder.AddContent(99, ErrorMessage);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (!string.IsNullOrEmpty(ResponseContent))
                {
                    builder.OpenElement(100, "div");
                    builder.AddAttribute(101, "class", "tw-relative tw-border tw-rounded tw-p-4 tw-bg-white");
                    // The seconds badge sits in the top-right corner of the reply box. It needs
                    // metadata with a non-empty ResponseTimeSeconds.
                    if (ResponseMetadata != null && !string.IsNullOrEmpty(ResponseMetadata.ResponseTimeSeconds))
                    {
                        builder.OpenElement(102, "div");
                        builder.AddAttribute(103, "class", "tw-absolute tw-top-1 tw-right-2 tw-text-[10px] tw-text-gray-400");
                        builder.AddContent(104, ResponseMetadata.ResponseTimeSeconds);
                        builder.CloseElement();
                    }

                    builder.OpenElement(105, "div");
                    builder.AddAttribute(106, "class", "tw-prose tw-max-w-none tw-text-sm");
                    // MarkupString inserts the converted HTML as raw markup rather than as text.
                    builder.AddContent(107, new MarkupString(ResponseMarkdown));
                    builder.CloseElement();

                    // Two-column grid listing the model id, provider, input, output and total
                    // tokens, and the response time in milliseconds.
                    if (ResponseMetadata != null)
                    {
                        builder.OpenElement(108, "div");
                        builder.AddAttribute(109, "class", "tw-mt-4 tw-pt-4 tw-border-t tw-border-gray-200");
                        builder.OpenElement(110, "div");
                        builder.AddAttribute(111, "class", "tw-text-xs tw-font-semibold tw-text-gray-700 tw-mb-2");
                        builder.AddContent(112, L["Settings.Copilot.Metadata"].Value);
                        builder.CloseElement();

                        builder.OpenElement(114, "div");
                        builder.AddAttribute(115, "class", "tw-grid tw-grid-cols-2 tw-gap-2 tw-text-xs tw-text-gray-600");

                        builder.OpenElement(116, "div");
                        builder.AddContent(117, L["Settings.Copilot.ModelUsed"].Value);
                        builder.AddContent(118, " ");
                        builder.OpenElement(119, "span");
                        builder.AddAttribute(120, "class", "tw-font-mono");
                        builder.AddContent(121, ResponseMetadata.ModelUsed);
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(123, "div");
                        builder.AddContent(124, L["Settings.Copilot.ProviderUsed"].Value);
                        builder.AddContent(125, " ");
                        builder.AddContent(126, ResponseMetadata.Provider);
                        builder.CloseElement();

                        builder.OpenElement(128, "div");
                        builder.AddContent(129, L["Settings.Copilot.InputTokens"].Value);
                        builder.AddContent(130, " ");
                        builder.AddContent(131, ResponseMetadata.InputTokens);
                        builder.CloseElement();

                        builder.OpenElement(133, "div");
                        builder.AddContent(134, L["Settings.Copilot.OutputTokens"].Value);
                        builder.AddContent(135, " ");
                        builder.AddContent(136, ResponseMetadata.OutputTokens);
                        builder.CloseElement();

                        builder.OpenElement(138, "div");
                        builder.AddContent(139, L["Settings.Copilot.TotalTokens"].Value);
                        builder.AddContent(140, " ");
                        builder.AddContent(141, ResponseMetadata.TotalTokens);
                        builder.CloseElement();

                        builder.OpenElement(143, "div");
                        builder.AddContent(144, L["Settings.Copilot.ResponseTime"].Value);
                        builder.AddContent(145, " ");
                        builder.AddContent(146, ResponseMetadata.ResponseTime);
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(148, "div");
            builder.AddAttribute(149, "class", "tw-flex tw-justify-end tw-space-x-2");
            // Uses the same condition as the body's response area, so "test another" appears
            // exactly when a reply or error is shown. It calls ClearResponse.
            if (!string.IsNullOrEmpty(ResponseContent) || !string.IsNullOrEmpty(ErrorMessage))
            {
                builder.OpenComponent<SuperButton>(150);
                builder.AddComponentParameter(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearResponse));
                builder.AddComponentParameter(152, "ButtonStyle", ButtonStyle.Outline);
                builder.AddAttribute(153, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(154, L["Settings.Copilot.TestAnother"].Value);
                }));
                builder.CloseComponent();
            }

            // Outline button in the danger colour, routed through HandleClose like the dialog's
            // own close callback.
            builder.OpenComponent<SuperButton>(155);
            builder.AddComponentParameter(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
            builder.AddComponentParameter(157, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(158, "ButtonClassColor", "danger");
            builder.AddAttribute(159, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(160, L["Action.Close"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Display-only snapshot of one successful send. Times are stored as preformatted strings,
        /// and token counts as the ints from the response's Usage.
        /// </summary>
        private class ResponseMetadataModel
        {
            public string ModelUsed { get; set; } = string.Empty;
            public string Provider { get; set; } = string.Empty;
            public int InputTokens { get; set; }
            public int OutputTokens { get; set; }
            public int TotalTokens { get; set; }
            public string ResponseTime { get; set; } = string.Empty;
            public string ResponseTimeSeconds { get; set; } = string.Empty;
        }
    }
}
