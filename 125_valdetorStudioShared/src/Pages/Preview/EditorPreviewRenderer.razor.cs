/*
 * Hosts one editor component inside EditorWrapper for preview, giving it a mock case view in place
 * of real data. OnInitialized asks the service provider for a MockDataProvider to build that case
 * view. OnParametersSet sets or clears the error flag depending on whether EditorType is null.
 * BuildRenderTree shows either an error panel or the wrapper with no existing block and callbacks
 * that only log.
 */
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Services.Preview;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;

namespace valdetor.Studio.Shared.Pages.Preview
{
    /// <summary>
    /// Renderer component that wraps an editor component type and handles initialization
    /// with mock data for preview purposes.
    /// </summary>
    public class EditorPreviewRenderer : ComponentBase
    {
        /// <summary>
        /// Appended after the wrapper div. Its rules hide the editor's action controls inside the
        /// preview-editor-content container.
        /// </summary>
        private const string RendererStyles = "<style>\r\n    .preview-editor-wrapper {\r\n        background: #ffffff;\r\n        padding: 16px;\r\n        border-radius: 4px;\r\n    }\r\n\r\n    .preview-error {\r\n        color: #cc0000;\r\n        padding: 16px;\r\n        background: #fff5f5;\r\n        border: 1px solid #ffcccc;\r\n        border-radius: 4px;\r\n    }\r\n\r\n    .preview-error details {\r\n        margin-top: 12px;\r\n    }\r\n\r\n    .preview-error pre {\r\n        font-size: 11px;\r\n        overflow-x: auto;\r\n        white-space: pre-wrap;\r\n        word-break: break-word;\r\n    }\r\n\r\n    /* Hide the action buttons in preview mode */\r\n    .preview-editor-content .tw-flex.tw-justify-between.tw-items-center:last-child {\r\n        display: none !important;\r\n    }\r\n\r\n    /* Hide the Cancel/Create/Update buttons */\r\n    .preview-editor-content button[class*=\"danger\"],\r\n    .preview-editor-content button:contains(\"Cancel\"),\r\n    .preview-editor-content button:contains(\"Create\"),\r\n    .preview-editor-content button:contains(\"Update\") {\r\n        display: none !important;\r\n    }\r\n\r\n</style>";

        /// <summary>
        /// The Type of the editor component to render
        /// </summary>
        [Parameter]
        public System.Type? EditorType { get; set; }

        /// <summary>
        /// The operator type this editor is for
        /// </summary>
        [Parameter]
        public System.Type? OperatorType { get; set; }

        /// <summary>
        /// The operator name
        /// </summary>
        [Parameter]
        public string? OperatorName { get; set; }

        /// <summary>
        /// Display name for error reporting
        /// </summary>
        [Parameter]
        public string? DisplayName { get; set; }

        /// <summary>
        /// Resolving through GetService gives null when no MockDataProvider is registered, where
        /// constructor injection would fail.
        /// </summary>
        [Inject]
        private IServiceProvider ServiceProvider { get; set; } = default!;

        [Inject]
        private ILogger<EditorPreviewRenderer> Logger { get; set; } = default!;

        [Inject]
        private ValdetorViewFactory ValdetorViewFactory { get; set; } = default!;

        /// <summary>
        /// Null when no MockDataProvider is registered or creating the mock threw; it is still
        /// passed to the editor as its CaseView.
        /// </summary>
        private SuperCaseView? MockCaseView { get; set; }
        /// <summary>
        /// Chooses which branch BuildRenderTree renders; OnInitialized and OnParametersSet both
        /// write it.
        /// </summary>
        private bool HasError { get; set; }
        private string? ErrorMessage { get; set; }
        private string? ErrorDetails { get; set; }

        /// <summary>
        /// Sequence numbers are fixed per call site, as Blazor's diff requires, so both branches
        /// use distinct constants in ascending order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "preview-editor-wrapper");
            if (HasError)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "preview-error");
                builder.AddMarkupContent(4, "<p><strong>Error rendering editor:</strong></p>\r\n            ");
                builder.OpenElement(5, "p");
                builder.AddContent(6, ErrorMessage);
                builder.CloseElement();
                // Only OnInitialized sets the details, to the exception's full text, which appears
                // inside a collapsible details element.
                if (!string.IsNullOrEmpty(ErrorDetails))
                {
                    builder.OpenElement(7, "details");
                    builder.AddMarkupContent(8, "<summary>Details</summary>\r\n                    ");
                    builder.OpenElement(9, "pre");
                    builder.AddContent(10, ErrorDetails);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "preview-editor-content");
                // The editor is opened as for a new block: ExistingBlock is null, the settings
                // state is the enum default, and the title and description inputs are disabled.
                builder.OpenComponent<EditorWrapper>(13);
                builder.AddComponentParameter(14, "EditorType", EditorType);
                builder.AddComponentParameter(15, "OperatorType", OperatorType);
                builder.AddComponentParameter(16, "CaseView", MockCaseView);
                builder.AddComponentParameter(17, "ExistingBlock", (BaseBlock?)null);
                builder.AddComponentParameter(18, "SettingsViewState", default(ESettingsViewState));
                builder.AddComponentParameter(19, "DisableTitleDescription", true);
                // Using this as the callback receiver makes the component re-render after each
                // handler runs.
                builder.AddComponentParameter(20, "OnAdd", EventCallback.Factory.Create<BaseBlock>(this, HandleAdd));
                builder.AddComponentParameter(21, "OnCancel", EventCallback.Factory.Create(this, HandleCancel));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(22, "\r\n\r\n");
            builder.AddMarkupContent(23, RendererStyles);
        }

        /// <summary>
        /// Runs once per component instance, before the first OnParametersSet, so the mock case
        /// view is built once and kept while parameters change.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // Create mock CaseView
                MockCaseView = CreateMockCaseView();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error initializing preview renderer");
                HasError = true;
                ErrorMessage = "Failed to initialize preview.";
                ErrorDetails = ex.ToString();
            }
        }

        protected override void OnParametersSet()
        {
            // A null EditorType leaves nothing for EditorWrapper to build, so the error panel is
            // shown instead.
            if (EditorType == null)
            {
                HasError = true;
                ErrorMessage = "No editor type specified.";
                return;
            }

            // Reset error state when parameters change
            HasError = false;
            ErrorMessage = null;
        }

        private SuperCaseView? CreateMockCaseView()
        {
            try
            {
                // GetService returns null for an unregistered type, and the null-conditional then
                // makes the result null without calling the provider.
                var mockDataProvider = ServiceProvider.GetService<MockDataProvider>();
                return mockDataProvider?.CreateMockCaseView();
            }
            catch (Exception ex)
            {
                // Failure is logged as a warning and turned into null, so the editor still renders
                // without mock data.
                Logger.LogWarning(ex, "Could not create mock CaseView, editors may have limited functionality");
                return null;
            }
        }

        private void HandleAdd(BaseBlock block)
        {
            // The block built by the editor is not stored anywhere; only the operator name is
            // logged.
            Logger.LogInformation("Preview mode: Add block requested for {OperatorName}", OperatorName);
            // In preview mode, we just log - no actual dataset modification
        }

        private void HandleCancel()
        {
            // Logging is the handler's only effect, so the editor stays on screen after the cancel
            // request.
            Logger.LogInformation("Preview mode: Cancel requested for {OperatorName}", OperatorName);
            // In preview mode, cancel is a no-op
        }
    }
}
