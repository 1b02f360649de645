/*
 * Builds a side panel that summarises a guided workflow from one workflow configuration object. On
 * each render it reads collected-data entries and gate states and turns them into five step rows,
 * a fixed gate-type legend, a progress bar and a generate button. The system, process, case ID and
 * activity rows are child field components, while research is rendered inline with its own three
 * states. Edit clicks from the rows reach the parent with a fixed step key, and the generate
 * button raises the parent's callback once at least five gates are complete.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.SemanticKernel.DataDesigner.Workflows;

namespace valdetor.DataDesigner.Blazor.Components.Wizards;

/// <summary>
/// Shared requirements panel that displays the 6-step MDD workflow trail.
/// </summary>
public class MddRequirementsPanel : ComponentBase
{
    /// <summary>
    /// Dereferenced on every render and in each helper without a null check.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public WorkflowConfig Workflow { get; set; } = null!;

    /// <summary>Called when user clicks Generate Event Log.</summary>
    [Parameter]
    public EventCallback OnGenerate { get; set; }

    /// <summary>Called when user clicks Edit on a config item (passes step name).</summary>
    [Parameter]
    public EventCallback<string> OnEditField { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-[350px] tw-flex-shrink-0 tw-border-l tw-border-neutral-700 tw-bg-neutral-900 tw-flex tw-flex-col");
        builder.AddMarkupContent(2,
            "<div class=\"tw-px-4 tw-py-3 tw-border-b tw-border-neutral-700\">" +
            "<h3 class=\"tw-text-sm tw-font-semibold tw-text-neutral-200\">Configuration</h3>" +
            "<p class=\"tw-text-xs tw-text-neutral-500 tw-mt-1\">6-step guided workflow</p></div>");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tw-flex-1 tw-overflow-y-auto tw-p-4 tw-space-y-4");
        builder.OpenElement(5, "div");
        builder.AddMarkupContent(6, "<div class=\"tw-text-xs tw-font-semibold tw-text-neutral-500 tw-uppercase tw-tracking-wider tw-mb-3\">Collected Data</div>");

        // Step 1: system
        var systemName = Workflow.GetDataString("system_name");
        // System counts as filled once a name was collected, and as confirmed only when the
        // user_verified flag reads as true. Focus follows the current gate's id.
        builder.OpenComponent<MddConfigField>(7);
        builder.AddComponentParameter(8, nameof(MddConfigField.Name), "1. System");
        builder.AddComponentParameter(9, nameof(MddConfigField.Value), systemName);
        builder.AddComponentParameter(10, nameof(MddConfigField.IsFilled), !string.IsNullOrEmpty(systemName));
        builder.AddComponentParameter(11, nameof(MddConfigField.IsConfirmed), IsFlagSet("user_verified"));
        builder.AddComponentParameter(12, nameof(MddConfigField.IsCurrentFocus), IsCurrentGate("system-detection"));
        builder.AddComponentParameter(13, nameof(MddConfigField.OnEdit), EditCallback("System"));
        builder.CloseComponent();

        // Step 2: process
        var processName = Workflow.GetDataString("process_name");
        var processVariant = Workflow.GetDataString("process_variant");
        // The variant is appended in parentheses when present: name "Sales" and variant "Standard"
        // give "Sales (Standard)". With a variant but no name, the value is " (Standard)", yet the
        // row does not count as filled.
        var processValue = string.IsNullOrEmpty(processVariant) ? processName : $"{processName} ({processVariant})";
        builder.OpenComponent<MddConfigField>(14);
        builder.AddComponentParameter(15, nameof(MddConfigField.Name), "2. Process");
        builder.AddComponentParameter(16, nameof(MddConfigField.Value), processValue);
        builder.AddComponentParameter(17, nameof(MddConfigField.IsFilled), !string.IsNullOrEmpty(processName));
        // Process is always passed as confirmed, so once a process name exists the row goes
        // straight to the green check state.
        builder.AddComponentParameter(18, nameof(MddConfigField.IsConfirmed), true);
        builder.AddComponentParameter(19, nameof(MddConfigField.IsCurrentFocus), IsCurrentGate("process-selection"));
        builder.AddComponentParameter(20, nameof(MddConfigField.OnEdit), EditCallback("Process"));
        builder.CloseComponent();

        // Step 3: research
        var researchComplete = Workflow.CollectedData.ContainsKey("research_complete");
        var researching = IsCurrentGate("research-phase");
        var sourcesConsulted = Workflow.GetData<int>("sources_consulted");
        // Completion is checked before the current gate, so a finished research step shows the
        // check even while its gate is still current.
        if (researchComplete)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-mb-3 tw-p-3 tw-rounded tw-bg-neutral-800 tw-border tw-border-green-700/30");
            builder.AddMarkupContent(23,
                "<div class=\"tw-flex tw-items-center tw-gap-2\"><i class=\"fas fa-check tw-text-green-400 tw-text-xs\"></i>" +
                " <span class=\"tw-text-sm tw-text-neutral-200\">3. Research</span></div>");
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "tw-text-xs tw-text-neutral-500 tw-mt-1 tw-ml-5");
            // Only a positive count is shown: 4 gives "4 sources consulted", and anything else
            // gives the generic completion text.
            builder.AddContent(26, sourcesConsulted > 0 ? $"{sourcesConsulted} sources consulted" : "Research complete");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (researching)
        {
            builder.AddMarkupContent(27,
                "<div class=\"tw-mb-3 tw-p-3 tw-rounded tw-bg-neutral-800 tw-border tw-border-blue-700/30\">" +
                "<div class=\"tw-flex tw-items-center tw-gap-2\"><i class=\"fas fa-search fa-pulse tw-text-blue-400 tw-text-xs\"></i>" +
                " <span class=\"tw-text-sm tw-text-neutral-200\">3. Research</span></div>" +
                "<p class=\"tw-text-xs tw-text-neutral-500 tw-mt-1 tw-ml-5\">Researching documentation...</p></div>");
        }
        else
        {
            builder.AddMarkupContent(28,
                "<div class=\"tw-mb-3 tw-p-3 tw-rounded tw-bg-neutral-800 tw-border tw-border-neutral-700\">" +
                "<div class=\"tw-flex tw-items-center tw-gap-2\"><i class=\"fas fa-clock tw-text-neutral-600 tw-text-xs\"></i>" +
                " <span class=\"tw-text-sm tw-text-neutral-500\">3. Research</span></div>" +
                "<p class=\"tw-text-xs tw-text-neutral-600 tw-mt-1 tw-ml-5\">Auto-runs after process selection</p></div>");
        }

        // Step 4: case id
        var caseTable = Workflow.GetDataString("case_table");
        var caseColumn = Workflow.GetDataString("case_column");
        var caseFilter = Workflow.GetDataString("case_filter");
        // Both table and column are required; a filter on its own fills nothing.
        var hasCaseId = !string.IsNullOrEmpty(caseTable) && !string.IsNullOrEmpty(caseColumn);
        // Confirmation comes from the case-id gate's own completion flag, and is false when no
        // gate has that id.
        var caseIdConfirmed = Workflow.Gates.FirstOrDefault(g => g.Id == "case-id-configuration")?.IsComplete ?? false;
        // Table "orders" with column "id" gives "orders.id". Adding the filter "status = 'open'"
        // gives "orders.id WHERE status = 'open'".
        var caseIdValue = !hasCaseId
            ? ""
            : string.IsNullOrEmpty(caseFilter) ? $"{caseTable}.{caseColumn}" : $"{caseTable}.{caseColumn} WHERE {caseFilter}";
        builder.OpenComponent<MddConfigField>(29);
        builder.AddComponentParameter(30, nameof(MddConfigField.Name), "4. Case ID");
        builder.AddComponentParameter(31, nameof(MddConfigField.Value), caseIdValue);
        builder.AddComponentParameter(32, nameof(MddConfigField.IsFilled), hasCaseId);
        builder.AddComponentParameter(33, nameof(MddConfigField.IsConfirmed), caseIdConfirmed);
        builder.AddComponentParameter(34, nameof(MddConfigField.IsCurrentFocus), IsCurrentGate("case-id-configuration"));
        builder.AddComponentParameter(35, nameof(MddConfigField.OnEdit), EditCallback("CaseId"));
        builder.CloseComponent();

        // Step 5: activities
        var activitiesConfirmed = IsFlagSet("activities_confirmed");
        var activityCount = Workflow.GetData<int>("activity_count");
        // Activities count as present if a positive count was stored or an activities entry exists
        // at all. With the entry present but no positive count, the value reads "0 activities".
        var hasActivities = activityCount > 0 || Workflow.CollectedData.ContainsKey("activities");
        builder.OpenComponent<MddConfigField>(36);
        builder.AddComponentParameter(37, nameof(MddConfigField.Name), "5. Activities");
        builder.AddComponentParameter(38, nameof(MddConfigField.Value), hasActivities ? $"{activityCount} activities" : "");
        builder.AddComponentParameter(39, nameof(MddConfigField.IsFilled), hasActivities);
        builder.AddComponentParameter(40, nameof(MddConfigField.IsConfirmed), activitiesConfirmed);
        builder.AddComponentParameter(41, nameof(MddConfigField.IsCurrentFocus), IsCurrentGate("activities-configuration"));
        builder.AddComponentParameter(42, nameof(MddConfigField.OnEdit), EditCallback("Activities"));
        builder.CloseComponent();
        // Closes the collected-data block before the legend, which stays inside the scrolling
        // area.
        builder.CloseElement();

        builder.AddMarkupContent(44,
            "<div class=\"tw-mt-4 tw-pt-3 tw-border-t tw-border-neutral-700\">" +
            "<div class=\"tw-text-xs tw-font-semibold tw-text-neutral-500 tw-uppercase tw-tracking-wider tw-mb-2\">Gate Types</div>" +
            "<div class=\"tw-space-y-1 tw-text-[10px] tw-text-neutral-600\">" +
            "<div><span class=\"tw-text-neutral-400\">(A)</span> AI-Lead: AI analyzes, you confirm</div>" +
            "<div><span class=\"tw-text-neutral-400\">(B)</span> Autonomous: AI researches, auto-advances</div>" +
            "<div><span class=\"tw-text-neutral-400\">(C)</span> User-Lead: You provide, AI validates</div></div></div>");
        builder.CloseElement();

        // Footer: progress and generate button
        var completedGates = Workflow.Gates.Count(g => g.IsComplete);
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "tw-px-4 tw-py-3 tw-border-t tw-border-neutral-700 tw-space-y-3");
        builder.OpenElement(48, "div");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "tw-flex tw-justify-between tw-text-xs tw-mb-1");
        builder.AddMarkupContent(51, "<span class=\"tw-text-neutral-500\">Progress</span>");
        builder.OpenElement(52, "span");
        builder.AddAttribute(53, "class", "tw-text-neutral-200");
        builder.AddContent(54, completedGates);
        builder.AddContent(55, " of ");
        builder.AddContent(56, Workflow.Gates.Count);
        builder.AddContent(57, " gates");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "tw-h-2 tw-bg-neutral-700 tw-rounded-full tw-overflow-hidden");
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "tw-h-full tw-bg-blue-500 tw-rounded-full tw-transition-all tw-duration-300");
        builder.AddAttribute(63, "style", $"width: {Workflow.ProgressPercentage}%");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Generating needs at least five completed gates, whichever gates they are and however
        // many exist. Below that, the button is disabled and shows a waiting label.
        var canGenerate = completedGates >= 5;
        builder.OpenElement(64, "button");
        // The handler is attached in both states; it is the disabled attribute that keeps the
        // button from raising OnGenerate below the threshold.
        builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGenerate));
        builder.AddAttribute(66, "disabled", !canGenerate);
        builder.AddAttribute(67, "class", "tw-w-full tw-py-3 tw-rounded-lg tw-font-semibold tw-text-sm tw-transition-colors " +
            (canGenerate
                ? "tw-bg-green-600 hover:tw-bg-green-500 tw-text-white tw-cursor-pointer"
                : "tw-bg-neutral-700 tw-text-neutral-500 tw-cursor-default"));
        builder.AddAttribute(68, "aria-label", "Generate event log");
        if (canGenerate)
        {
            builder.AddMarkupContent(69, "<span><i class=\"fas fa-magic tw-mr-2\"></i>6. Generate Event Log</span>");
        }
        else
        {
            builder.AddMarkupContent(70, "<span><i class=\"fas fa-clock tw-mr-2\"></i>Complete gates above</span>");
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A null current gate compares as null against every id, so no row is marked as focused.
    /// </summary>
    private bool IsCurrentGate(string gateId) => Workflow.CurrentGate?.Id == gateId;

    /// <summary>
    /// Reads a collected-data flag leniently: a boxed true, or any value whose text is "true" in
    /// any letter case (for example the string "True"), counts as set. Missing keys, null and every
    /// other value count as false.
    /// </summary>
    private bool IsFlagSet(string key)
    {
        if (!Workflow.CollectedData.TryGetValue(key, out var value))
        {
            return false;
        }
        return value is true || value?.ToString()?.ToLower() == "true";
    }

    /// <summary>
    /// Each call builds a parameterless callback that forwards its fixed step key, for example
    /// "CaseId", to OnEditField. A new callback is created on each render.
    /// </summary>
    private EventCallback EditCallback(string step) =>
        EventCallback.Factory.Create(this, () => OnEditField.InvokeAsync(step));
}
