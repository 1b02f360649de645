/*
 * Renders, by hand in a render tree, a dialog where the user describes a problem, sees what a
 * troubleshooting package will contain, and opts into extra items, then builds the package as a
 * zip and downloads it. The parent supplies identifiers, conversation messages and log entries as
 * parameters. The private fields hold form state across renders. DownloadPackage checks the
 * description and builds options, gated by which IDs are present. It converts the untyped messages
 * and log entries into typed records through reflection, gets the zip bytes from PackageService
 * and hands them to ExportService, then calls Close, which clears the form and raises OnClose. The
 * render methods read the same fields, so changing a flag and re-rendering updates the buttons,
 * spinner and messages.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Dialog;
using Microsoft.Extensions.Localization;
using valdetor.Studio.ExportData;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Components.AITeammate;

/// <summary>
/// Dialog for downloading a troubleshooting package.
/// Shows what's included and handles creation and download.
/// </summary>
public class TroubleshootingDownloadDialog : ComponentBase
{
    /// <summary>
    /// Shared by RenderOptionCheckbox and the dataset checkbox in RenderBody; the dataset checkbox
    /// appends a top-margin class to it.
    /// </summary>
    private const string CheckboxClass = "tw-rounded tw-border-headertext/40 tw-text-primary focus:tw-ring-primary";
    /// <summary>
    /// Inserted verbatim through AddMarkupContent, so it is emitted as HTML rather than escaped
    /// text.
    /// </summary>
    private const string CheckIconMarkup = "<i class=\"fas fa-check tw-text-green-500 tw-text-xs\"></i>";
    private const string SectionTitleClass = "tw-text-xs tw-font-medium tw-text-headertext-inactive tw-uppercase tw-mb-2";

    /// <summary>
    /// The injected services are all used inside DownloadPackage and the render methods; L supplies
    /// every visible label by resource key.
    /// </summary>
    [Inject]
    public required TroubleshootingPackageService PackageService { get; set; }

    [Inject]
    public required ExportDataService ExportService { get; set; }

    [Inject]
    public required ILogger<TroubleshootingDownloadDialog> Logger { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Whether the dialog is visible.
    /// </summary>
    [Parameter]
    public bool Visible { get; set; }

    /// <summary>
    /// The teammate ID (analyst, enrichments, actions).
    /// </summary>
    [Parameter]
    public string TeammateId { get; set; } = string.Empty;

    /// <summary>
    /// The name of the dataset.
    /// </summary>
    [Parameter]
    public string? DatasetName { get; set; }

    /// <summary>
    /// The dataset ID.
    /// </summary>
    [Parameter]
    public Guid DatasetId { get; set; }

    /// <summary>
    /// The project ID.
    /// </summary>
    [Parameter]
    public Guid ProjectId { get; set; }

    /// <summary>
    /// The tenant ID.
    /// </summary>
    [Parameter]
    public Guid TenantId { get; set; }

    /// <summary>
    /// The analysis notebook ID (if there is one).
    /// </summary>
    [Parameter]
    public Guid? AnalysisNotebookId { get; set; }

    /// <summary>
    /// The enrichment ID (if there is one).
    /// </summary>
    [Parameter]
    public Guid? EnrichmentId { get; set; }

    /// <summary>
    /// The messages.
    /// </summary>
    [Parameter]
    public IList<object>? Messages { get; set; }

    /// <summary>
    /// The log entries.
    /// </summary>
    [Parameter]
    public IList<object>? LogEntries { get; set; }

    /// <summary>
    /// Callback when dialog closes.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    // State
    private string _problemDescription = string.Empty;
    /// <summary>
    /// The three teammate-specific options start checked, so they are opted in unless the user
    /// unticks them; none of the include flags are reset by Close or by OnParametersSet, so choices
    /// persist while this component instance lives.
    /// </summary>
    private bool _includeAnalysis = true;
    private bool _includeEnrichment = true;
    private bool _includeActions = true;
    /// <summary>
    /// Defaults to false, making the dataset CSV an explicit opt-in.
    /// </summary>
    private bool _includeDataset;
    /// <summary>
    /// True only while DownloadPackage is awaiting; it disables both footer buttons and swaps the
    /// download label for a spinner.
    /// </summary>
    private bool _isDownloading;
    private bool _showValidationError;
    /// <summary>
    /// A non-null value makes RenderBody show the red error box.
    /// </summary>
    private string? _errorMessage;

    /// <summary>
    /// Runs on every parameter update, not only when the dialog first opens, so any parent
    /// re-render while Visible is true clears the validation and error messages; the typed
    /// description is kept.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Visible)
        {
            // Reset state when dialog opens
            _showValidationError = false;
            _errorMessage = null;
        }
    }

    /// <summary>
    /// Invoked by the footer's download button; on success the dialog closes through Close, on
    /// failure it stays open with the error shown.
    /// </summary>
    private async Task DownloadPackage()
    {
        // Validate input
        if (string.IsNullOrWhiteSpace(_problemDescription))
        {
            // Whitespace-only text counts as empty; returning here leaves _isDownloading
            // untouched, so the buttons stay enabled and only the red hint appears.
            _showValidationError = true;
            return;
        }

        _showValidationError = false;
        _errorMessage = null;
        _isDownloading = true;
        // Forces a render before the first await so the spinner and disabled buttons appear while
        // the package is being built.
        StateHasChanged();

        // Each include flag is combined with a data check, so a checked box with nothing behind it
        // is dropped; for example, _includeEnrichment defaults to true, but with EnrichmentId null
        // IncludeEnrichment becomes false.
        try
        {
            // Prepare package options
            var options = new PackageOptions
            {
                ProblemDescription = _problemDescription,
                IncludeAnalysis = _includeAnalysis && AnalysisNotebookId.HasValue,
                IncludeEnrichment = _includeEnrichment && EnrichmentId.HasValue,
                IncludeActions = _includeActions && TeammateId == "actions",
                IncludeDataset = _includeDataset && DatasetId != Guid.Empty
            };

            // Prepare package context
            var context = new PackageContext
            {
                TeammateId = TeammateId,
                DatasetName = DatasetName,
                DatasetId = DatasetId,
                ProjectId = ProjectId,
                TenantId = TenantId,
                AnalysisNotebookId = AnalysisNotebookId,
                EnrichmentId = EnrichmentId,
                Messages = ConvertMessages(),
                LogEntries = ConvertLogEntries()
            };

            // The converted message and log lists are built while the context is created, before
            // this log line and before the service call.
            Logger.LogInformation("Creating troubleshooting package for teammate: {TeammateId}", TeammateId);

            // Create package
            var zipBytes = await PackageService.CreatePackageAsync(options, context);

            // Generate filename
            var fileName = TroubleshootingPackageService.GetPackageFileName(TeammateId);

            // Trigger download
            await ExportService.Download(zipBytes, fileName, null);

            // Reached only after the download call returns without throwing.
            Logger.LogInformation("Troubleshooting package downloaded: {FileName}", fileName);

            // Close clears the description and raises OnClose; the finally block below still runs
            // afterwards and triggers one more render.
            await Close();
        }
        catch (Exception ex)
        {
            // Any exception from conversion, package creation or download lands here; the
            // description is kept so the user can retry.
            Logger.LogError(ex, "Failed to create troubleshooting package");
            // The exception text is shown to the user as is, prefixed with a fixed English phrase
            // rather than a localized resource.
            _errorMessage = $"Failed to create package: {ex.Message}";
        }
        finally
        {
            // Runs on both success and failure, so the buttons are re-enabled even when the
            // service throws.
            _isDownloading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Messages are typed as object, so each field is read by property name through reflection; a
    /// null list yields an empty list rather than null.
    /// </summary>
    private List<ConversationMessage> ConvertMessages()
    {
        if (Messages == null)
        {
            return new List<ConversationMessage>();
        }

        var result = new List<ConversationMessage>();
        foreach (var msg in Messages)
        {
            // The try is per item, so one message that fails to convert is logged and skipped
            // while the rest are kept.
            try
            {
                var type = msg.GetType();
                // Missing or non-string values fall back: Id gets a fresh GUID, Role becomes
                // "unknown", Content becomes empty, and Timestamp and IsError take their defaults,
                // DateTime.MinValue and false.
                result.Add(new ConversationMessage
                {
                    Id = GetPropertyValue<string>(msg, "Id") ?? Guid.NewGuid().ToString(),
                    Role = GetPropertyValue<string>(msg, "Role") ?? "unknown",
                    Content = GetPropertyValue<string>(msg, "Content") ?? string.Empty,
                    AgentName = GetPropertyValue<string>(msg, "AgentName"),
                    Timestamp = GetPropertyValue<DateTime>(msg, "Timestamp"),
                    IsError = GetPropertyValue<bool>(msg, "IsError")
                });
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to convert message");
            }
        }

        return result;
    }

    /// <summary>
    /// Same per-item reflection pattern as ConvertMessages; a null list gives an empty list, and a
    /// failing entry is logged and dropped.
    /// </summary>
    private List<LogEntryData> ConvertLogEntries()
    {
        if (LogEntries == null)
        {
            return new List<LogEntryData>();
        }

        var result = new List<LogEntryData>();
        foreach (var entry in LogEntries)
        {
            try
            {
                // Category and Message fall back to empty strings; a missing or differently typed
                // Timestamp becomes DateTime.MinValue.
                result.Add(new LogEntryData
                {
                    Timestamp = GetPropertyValue<DateTime>(entry, "Timestamp"),
                    Category = GetPropertyValue<string>(entry, "Category") ?? string.Empty,
                    Message = GetPropertyValue<string>(entry, "Message") ?? string.Empty,
                    AgentName = GetPropertyValue<string>(entry, "AgentName")
                });
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to convert log entry");
            }
        }

        return result;
    }

    /// <summary>
    /// Returns default when the property is absent, its value is null, or the value is not a T; it
    /// never converts, so a Timestamp stored as a string or DateTimeOffset yields
    /// default(DateTime). Exceptions from reflection propagate to the caller's per-item catch.
    /// </summary>
    private static T? GetPropertyValue<T>(object obj, string propertyName)
    {
        var prop = obj.GetType().GetProperty(propertyName);
        if (prop == null) return default;

        var value = prop.GetValue(obj);
        if (value == null) return default;

        // The is-pattern accepts the exact type or anything assignable to it, such as a derived
        // class when T is a base type.
        if (value is T typed) return typed;
        return default;
    }

    /// <summary>
    /// Shared by the Cancel button, the dialog's own close event and a successful download; it does
    /// not change Visible, which the parent owns and is expected to update from OnClose.
    /// </summary>
    private async Task Close()
    {
        _problemDescription = string.Empty;
        _showValidationError = false;
        _errorMessage = null;
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// The sequence numbers are fixed literals so Blazor's diffing can match frames between
    /// renders; the parameter names passed as strings must match SuperDialog's parameter names.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "IsDialogShown", Visible);
        builder.AddComponentParameter(2, "Width", "600px");
        // Routing the dialog's own dismissal to Close means closing it that way clears the form
        // exactly as Cancel does.
        builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, new Func<Task>(Close)));
        builder.AddAttribute(4, "Header", (RenderFragment)RenderHeader);
        builder.AddAttribute(5, "Body", (RenderFragment)RenderBody);
        builder.AddAttribute(6, "Footer", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2");
        builder.AddMarkupContent(2, "<i class=\"fas fa-download tw-text-primary\"></i>");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "tw-text-lg tw-font-semibold");
        builder.AddContent(5, L["AI.Troubleshooting.DownloadPackageTitle"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-space-y-4");

        // Problem description
        builder.OpenElement(2, "div");
        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "tw-block tw-text-sm tw-font-medium tw-text-headertext tw-mb-1");
        builder.AddContent(5, L["AI.Troubleshooting.ProblemDescription"].Value);
        builder.AddContent(6, " ");
        builder.AddMarkupContent(7, "<span class=\"tw-text-red-500\">*</span>");
        builder.CloseElement();
        builder.OpenElement(8, "textarea");
        builder.AddAttribute(9, "placeholder", L["AI.Troubleshooting.DescribeIssuePlaceholder"].Value);
        builder.AddAttribute(10, "rows", "4");
        builder.AddAttribute(11, "class", "tw-w-full tw-px-3 tw-py-2 tw-border tw-border-headertext/20 tw-rounded tw-bg-background tw-text-headertext tw-text-sm focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-primary");
        // This is manual two-way binding: the field is formatted into value, the oninput binder
        // writes each keystroke back, and SetUpdatesAttributeName tells the renderer the browser
        // itself changes value.
        builder.AddAttribute(12, "value", BindConverter.FormatValue(_problemDescription));
        builder.AddAttribute(13, "oninput", EventCallback.Factory.CreateBinder(this, value => _problemDescription = value, _problemDescription));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        // The hint appears only after a download attempt with an empty description and disappears
        // on the next attempt, on Close, or on a parameter update while visible.
        if (_showValidationError)
        {
            builder.OpenElement(14, "p");
            builder.AddAttribute(15, "class", "tw-text-red-500 tw-text-xs tw-mt-1");
            builder.AddContent(16, L["AI.Troubleshooting.PleaseDescribeProblem"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Always included
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "tw-bg-containerwrapper tw-rounded tw-p-3");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", SectionTitleClass);
        builder.AddContent(21, L["AI.Troubleshooting.AlwaysIncluded"].Value);
        builder.CloseElement();
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "tw-space-y-1 tw-text-sm tw-text-bodytext");
        RenderIncludedItem(builder, 24, L["AI.Troubleshooting.ProblemDescription"].Value);
        // The counts come from the raw parameter lists, so items later dropped by conversion are
        // still counted here.
        RenderIncludedItem(builder, 25, $"{L["AI.Troubleshooting.ConversationHistory"].Value} ({Messages?.Count ?? 0} {L["AI.Troubleshooting.Messages"].Value})");
        RenderIncludedItem(builder, 26, $"{L["AI.Agent.AgentLog"].Value} ({LogEntries?.Count ?? 0} {L["AI.Agent.Entries"].Value})");
        RenderIncludedItem(builder, 27, L["AI.Troubleshooting.ContextMetadata"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Additional data
        builder.OpenElement(28, "div");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", SectionTitleClass);
        builder.AddContent(31, L["AI.Troubleshooting.AdditionalData"].Value);
        builder.CloseElement();
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "tw-space-y-2");
        // Each teammate option appears only for its teammate and, where applicable, only when the
        // matching ID exists; a hidden box keeps its field value.
        if (TeammateId == "analyst" && AnalysisNotebookId.HasValue)
        {
            RenderOptionCheckbox(builder, 34, _includeAnalysis, value => _includeAnalysis = value, "AI.Troubleshooting.IncludeAnalysisNotebook");
        }
        if (TeammateId == "enrichments" && EnrichmentId.HasValue)
        {
            RenderOptionCheckbox(builder, 35, _includeEnrichment, value => _includeEnrichment = value, "AI.Troubleshooting.IncludeEnrichmentPipeline");
        }
        if (TeammateId == "actions")
        {
            RenderOptionCheckbox(builder, 36, _includeActions, value => _includeActions = value, "AI.Troubleshooting.IncludeActionsConfig");
        }
        // The dataset option needs a non-empty DatasetId, mirroring the check used when building
        // PackageOptions.
        if (DatasetId != Guid.Empty)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-border-t tw-border-headertext/10 tw-pt-2 tw-mt-2");
            builder.OpenElement(39, "label");
            builder.AddAttribute(40, "class", "tw-flex tw-items-start tw-space-x-2 tw-cursor-pointer");
            builder.OpenElement(41, "input");
            builder.AddAttribute(42, "type", "checkbox");
            builder.AddAttribute(43, "class", CheckboxClass + " tw-mt-0.5");
            builder.AddAttribute(44, "checked", BindConverter.FormatValue(_includeDataset));
            // Same manual binding as the option checkboxes, written inline because this one adds a
            // second line of warning text beneath its label.
            builder.AddAttribute(45, "onchange", EventCallback.Factory.CreateBinder(this, value => _includeDataset = value, _includeDataset));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.OpenElement(46, "div");
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "tw-text-sm tw-text-bodytext");
            builder.AddContent(49, L["AI.Troubleshooting.IncludeDatasetCsv"].Value);
            builder.CloseElement();
            builder.OpenElement(50, "p");
            builder.AddAttribute(51, "class", "tw-text-xs tw-text-headertext-inactive");
            builder.AddContent(52, L["AI.Troubleshooting.LargeFileWarning"].Value);
            builder.AddContent(53, " ");
            // A null DatasetName renders no text after the warning.
            builder.AddContent(54, DatasetName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Error message
        if (_errorMessage != null)
        {
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "tw-bg-red-50 tw-border tw-border-red-200 tw-rounded tw-p-3 tw-text-sm tw-text-red-700");
            builder.AddMarkupContent(57, "<i class=\"fas fa-exclamation-circle tw-mr-2\"></i>");
            builder.AddContent(58, _errorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-space-x-3 tw-w-full");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Close)));
        // Cancel is disabled too, so the dialog cannot be cleared through this button while a
        // package is being built.
        builder.AddAttribute(4, "disabled", _isDownloading);
        builder.AddAttribute(5, "class", "tw-px-4 tw-py-2 tw-text-sm tw-text-bodytext hover:tw-bg-headertext/10 tw-rounded tw-transition-colors disabled:tw-opacity-50");
        builder.AddContent(6, L["Common.Cancel"].Value);
        builder.CloseElement();

        builder.OpenElement(7, "button");
        // Disabling this button during a download prevents a second click from starting another
        // package in parallel.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(DownloadPackage)));
        builder.AddAttribute(9, "disabled", _isDownloading);
        builder.AddAttribute(10, "class", "tw-px-4 tw-py-2 tw-text-sm tw-bg-primary tw-text-white tw-rounded tw-font-medium hover:tw-bg-primary/80 tw-transition-colors disabled:tw-opacity-50");
        if (_isDownloading)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.AddMarkupContent(13, "<div class=\"tw-animate-spin tw-rounded-full tw-h-4 tw-w-4 tw-border-2 tw-border-white tw-border-t-transparent\"></div>");
            builder.OpenElement(14, "span");
            builder.AddContent(15, L["AI.Troubleshooting.CreatingPackage"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(16, "span");
            builder.AddMarkupContent(17, "<i class=\"fas fa-download tw-mr-2\"></i>");
            builder.AddContent(18, L["Common.Download"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// OpenRegion gives the item its own sequence space, so the inner numbers 0 to 4 never clash
    /// with the caller's; each call must still pass a distinct outer sequence, as 24 to 27 do.
    /// </summary>
    private static void RenderIncludedItem(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2");
        builder.AddMarkupContent(2, CheckIconMarkup);
        builder.OpenElement(3, "span");
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The value arrives by copy, so the setValue lambda is what writes the selection back to the
    /// caller's field; the binder is created with the current value for change detection.
    /// </summary>
    private void RenderOptionCheckbox(RenderTreeBuilder builder, int sequence, bool value, Action<bool> setValue, string labelKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2 tw-cursor-pointer");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        builder.AddAttribute(4, "class", CheckboxClass);
        builder.AddAttribute(5, "checked", BindConverter.FormatValue(value));
        // onchange fires when the box is toggled, and the binder converts the checkbox state to a
        // bool before calling setValue.
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(9, L[labelKey].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
