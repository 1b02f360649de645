/*
 * Exposes five Semantic Kernel functions that return help text about process mining and about the
 * assistant's own functions. Only explain_concept does any lookup: it matches the caller's term
 * against a static table of definitions, first exactly, then by substring, and otherwise returns a
 * list of every known term. The other four return fixed text, either as raw string literals or
 * built line by line with a StringBuilder. None of them reads a loaded log or changes anything, so
 * calls need no particular order.
 */
using System.ComponentModel;
using Microsoft.SemanticKernel;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Semantic Kernel plugin providing help and guidance about process mining concepts.
/// </summary>
public class HelpPlugin
{
    /// <summary>
    /// Keys are all lowercase and the dictionary uses the default case-sensitive comparer, so
    /// lookups succeed only on lowercased input; a key added with capitals could never be reached
    /// by the exact lookup in ExplainConcept.
    /// </summary>
    private static readonly Dictionary<string, string> Concepts = new()
    {
        ["variant"] = "A variant is a unique sequence of activities that a case follows. For example, 'Create Order -> Review -> Approve -> Ship' is one variant. Cases with the same activity sequence share the same variant. Process mining uses variants to understand the different paths through your process.",

        ["bottleneck"] = "A bottleneck is a point in the process where work piles up, causing delays. In process mining, we identify bottlenecks by looking at the time between activities - transitions that take much longer than others are potential bottlenecks.",

        ["rework"] = "Rework occurs when an activity is repeated within the same case. This often indicates errors, corrections, or loops in the process. High rework rates suggest process inefficiency. Use the rework filter or calculator to analyze rework patterns.",

        ["conformance"] = "Conformance checking compares actual process behavior (from the event log) against a reference model (how the process should work). It identifies deviations like skipped activities, wrong sequences, or unauthorized actions.",

        ["event log"] = "An event log is the data source for process mining. Each row typically represents one event - something that happened at a specific time in a specific case. The three essential columns are: Case ID (which process instance), Activity (what happened), and Timestamp (when it happened).",

        ["case"] = "A case (also called process instance or trace) represents one execution of a business process from start to finish. For example, one customer order from creation to delivery is one case. Each case has a unique Case ID and contains multiple events.",

        ["activity"] = "An activity is a step or task in the process, like 'Create Order', 'Approve Payment', or 'Ship Product'. Activities are what get executed, and the sequence of activities in a case forms a trace or variant.",

        ["root cause analysis"] = "Root cause analysis identifies factors that correlate with certain outcomes. For example, finding which attributes correlate with long case duration or rework.",

        ["enrichment"] = "Log Enrichment allows you to add calculated fields to your event log. For example, you can add a 'Is Rework' flag, 'Case Duration' attribute, or 'Department' based on the user.",

        ["process map"] = "A process map (or directly-follows graph) visualizes the flow of activities. Nodes are activities, edges show which activities follow each other. Edge thickness often represents frequency, and colors can show duration.",

        ["handover"] = "A handover occurs when work is passed from one resource (person/team/system) to another. Analyzing handovers helps identify collaboration patterns, communication bottlenecks, and potential inefficiencies."
    };

    /// <summary>
    /// Resolves a term in three steps and returns at the first that succeeds: exact lookup on the
    /// trimmed lowercase term, a two-way substring match against every key, and finally a message
    /// listing all keys. The parameter description repeats the eleven Concepts keys as literal
    /// text, so adding a key means editing both places.
    /// </summary>
    [KernelFunction("explain_concept")]
    [Description("Explain a process mining concept.")]
    public string ExplainConcept(
        [Description("Concept to explain: variant, bottleneck, rework, conformance, event log, case, activity, root cause analysis, enrichment, process map, handover")]
        string concept)
    {
        // ToLower uses the current culture and runs before Trim; concept must not be null because
        // it is dereferenced here, and a whitespace-only term becomes an empty string that misses
        // the exact lookup.
        var lowerConcept = concept.ToLower().Trim();

        // Exact hit: for example "  Rework " becomes "rework" and finds its entry directly.
        if (Concepts.TryGetValue(lowerConcept, out var explanation))
        {
            // The header echoes the caller's original text uppercased rather than the key, so
            // spaces from untrimmed input appear inside the header; lines are separated with "\n",
            // not Environment.NewLine.
            return $"=== {concept.ToUpper()} ===\n\n{explanation}";
        }

        // Try partial match
        var match = Concepts.FirstOrDefault(kvp => kvp.Key.Contains(lowerConcept) || lowerConcept.Contains(kvp.Key));
        // FirstOrDefault on a dictionary yields a default KeyValuePair whose Key is null when
        // nothing matches, which this check detects. The match works both ways: "rework rate"
        // contains the key "rework", and "cas" is contained in the key "case". The first pair
        // enumerated wins, and an empty term is contained in every key, so it returns whichever
        // entry comes first.
        if (!string.IsNullOrEmpty(match.Key))
        {
            // Here the header shows the matched key, not the input; for example "root cause"
            // yields a header of "ROOT CAUSE ANALYSIS".
            return $"=== {match.Key.ToUpper()} ===\n\n{match.Value}";
        }

        // Fallback echoes the original term and lists every key on its own line, indented with two
        // spaces and a hyphen, in the dictionary's enumeration order.
        return $"I don't have a definition for '{concept}'.\n\nAvailable concepts I can explain:\n{string.Join("\n", Concepts.Keys.Select(k => $"  - {k}"))}";
    }

    /// <summary>
    /// Returns the same fixed guide on every call; the function names and sample calls inside are
    /// plain text and are not checked against the functions actually registered.
    /// </summary>
    [KernelFunction("get_quick_start")]
    [Description("Get a quick start guide for using this assistant.")]
    public string GetQuickStart()
    {
        // In a raw string literal, the whitespace before the closing quotes is stripped from every
        // line, so the returned text starts at column zero; each content line must be indented at
        // least that far or the file does not compile.
        return """
            === QUICK START GUIDE ===

            This assistant has THREE capabilities:

            1. DATA ANALYSIS
               Ask questions about your loaded data:
               - "What are the bottlenecks?"
               - "Show me rework activities"
               - "How many variants are there?"

            2. NOTEBOOK BUILDING
               Build analyses by adding filters and calculators:
               - "Filter to cases longer than 24 hours"
               - "Add a rework calculator"
               - "Remove the first filter"

            3. HELP & GUIDANCE
               Learn how to use valdetor:
               - "What calculators are available?"
               - "Explain bottleneck analysis"

            GETTING STARTED:
            1. Load your data (CSV file or event log)
            2. Map your Case ID, Activity, and Timestamp columns
            3. Start asking questions!

            NOTEBOOK:
            The notebook shows your analysis blocks.
            Each filter you add creates a new filtered view.
            Subsequent operations use the filtered data.

            COMMON TASKS:
            - Investigate long cases: add_filter_by_duration(minHours: 24)
            - Find rework issues: add_calculator('rework')
            - Analyze specific segment: add_filter_by_attribute('Region', 'Equal', 'EMEA')
            """;
    }

    /// <summary>
    /// The catalogue is written by hand, so renaming, adding or removing a kernel function
    /// elsewhere leaves this list unchanged until it is edited here.
    /// </summary>
    [KernelFunction("get_available_functions")]
    [Description("List all available functions organized by category.")]
    public string GetAvailableFunctions()
    {
        return """
            === AVAILABLE FUNCTIONS ===

            DATA ANALYSIS (read-only):
            - get_data_overview: Comprehensive data summary
            - get_activities: List all activities
            - get_attributes: List all attributes
            - get_case_count, get_event_count: Basic counts
            - get_activity_frequency: Activity occurrence counts
            - get_top_variants: Most common process paths
            - get_start_activities, get_end_activities: Entry/exit points
            - get_case_duration_stats: Duration statistics
            - get_bottleneck_pairs: Find slowest transitions
            - get_rework_activities: Find repeated activities
            - get_attribute_values: Explore attribute values
            - get_time_between_activities: Duration between specific activities

            DISCOVERY (explore data before filtering):
            - get_available_columns: List columns for filtering
            - get_available_activities: Activities with frequencies
            - get_valid_compare_methods: Comparison operators for a column
            - get_column_values: Sample values from a column
            - get_date_range: Date range of the data
            - get_duration_range: Duration statistics
            - list_available_filters: All filter types

            NOTEBOOK BUILDING:
            - add_filter_by_duration: Filter by case duration
            - add_filter_by_attribute: Filter by any attribute
            - add_filter_by_activity: Filter by activity presence
            - add_filter_by_date_range: Filter by date
            - add_filter_by_rework: Filter by rework presence
            - add_calculator: Add analysis calculator
            - remove_block: Remove a block
            - clear_notebook: Clear all blocks
            - get_notebook_state: View current blocks
            - reset_view: Reset to original data

            HELP & GUIDANCE:
            - explain_concept: Explain process mining concepts
            - get_quick_start: Quick start guide
            - get_available_functions: This list
            """;
    }

    /// <summary>
    /// Builds the text with a StringBuilder; AppendLine ends each line with Environment.NewLine, so
    /// line endings here follow the platform, unlike the "\n" used in ExplainConcept.
    /// </summary>
    [KernelFunction("list_filter_types")]
    [Description("List all available filter types with descriptions.")]
    public string ListFilterTypes()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("=== AVAILABLE FILTER TYPES ===");
        // Each empty AppendLine inserts the blank line that separates one numbered filter section
        // from the next.
        sb.AppendLine();
        sb.AppendLine("1. DURATION FILTER (add_filter_by_duration)");
        sb.AppendLine("   Filter cases by how long they took from start to end.");
        sb.AppendLine("   Parameters: minHours, maxHours");
        sb.AppendLine();
        sb.AppendLine("2. ATTRIBUTE FILTER (add_filter_by_attribute)");
        sb.AppendLine("   Filter cases by any column value.");
        sb.AppendLine("   Parameters: attributeName, compareMethod, value");
        sb.AppendLine("   Compare methods: Equal, NotEqual, Contains, BeginsWith, GreaterThan, LessThan");
        sb.AppendLine();
        sb.AppendLine("3. ACTIVITY FILTER (add_filter_by_activity)");
        sb.AppendLine("   Filter cases that contain or don't contain a specific activity.");
        sb.AppendLine("   Parameters: activityName, mode ('must_contain' or 'must_not_contain')");
        sb.AppendLine();
        sb.AppendLine("4. DATE RANGE FILTER (add_filter_by_date_range)");
        sb.AppendLine("   Filter cases by when they occurred.");
        sb.AppendLine("   Parameters: startDate, endDate, filterType");
        sb.AppendLine("   Filter types: 'started', 'completed', 'contained', 'intersecting'");
        sb.AppendLine();
        sb.AppendLine("5. REWORK FILTER (add_filter_by_rework)");
        sb.AppendLine("   Filter cases based on whether they have repeated activities.");
        sb.AppendLine("   Parameters: mode ('with_rework' or 'without_rework')");
        // The five sections are numbered by hand, so inserting one means renumbering every section
        // after it.
        return sb.ToString();
    }

    /// <summary>
    /// Lists forty calculator names in eight categories. Each heading's count is typed by hand and
    /// matches the lines beneath it (6, 10, 8, 6, 4, 2, 3, 1), so adding or removing a line means
    /// updating its heading too.
    /// </summary>
    [KernelFunction("list_calculator_types")]
    [Description("List all available calculator types with descriptions.")]
    public string ListCalculatorTypes()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("=== AVAILABLE CALCULATOR TYPES ===");
        sb.AppendLine();
        // The escaped quotes make the output read add_calculator_block('type_name',
        // '{"settings":"value"}'), which shows the settings argument as a JSON string.
        sb.AppendLine("Use: add_calculator_block('type_name') or add_calculator_block('type_name', '{\"settings\":\"value\"}')");
        sb.AppendLine();
        sb.AppendLine("DURATION CALCULATORS (6):");
        sb.AppendLine("  - case_duration: Statistics about case duration");
        sb.AppendLine("  - time_between_activities: Duration between two specific activities");
        sb.AppendLine("  - time_to_activity: Duration from case start to an activity");
        sb.AppendLine("  - pair_performance: Duration statistics for all activity pairs (bottlenecks)");
        sb.AppendLine("  - concurrent_activities: Activities that run in parallel");
        sb.AppendLine("  - main_duration_pairs: Top bottleneck activity pairs by duration");
        sb.AppendLine();
        sb.AppendLine("FREQUENCY CALCULATORS (10):");
        sb.AppendLine("  - start_activities: Frequency of first activity in cases");
        sb.AppendLine("  - end_activities: Frequency of last activity in cases");
        sb.AppendLine("  - activity_frequency: Frequency of all activities");
        sb.AppendLine("  - activity_info: Detailed information about all activities");
        sb.AppendLine("  - variant_frequency: Process variants and their frequencies");
        sb.AppendLine("  - case_frequency_by_column: Case count by attribute values");
        sb.AppendLine("  - event_frequency_by_column: Event count by attribute values");
        sb.AppendLine("  - histogram: Distribution of numeric values");
        sb.AppendLine("  - events_by_day: Event frequency by day of week");
        sb.AppendLine("  - events_by_month: Event frequency by month");
        sb.AppendLine();
        sb.AppendLine("SINGLE VALUE CALCULATORS (8):");
        sb.AppendLine("  - case_count: Count of cases");
        sb.AppendLine("  - event_count: Count of events");
        sb.AppendLine("  - sum: Sum of a numeric column");
        sb.AppendLine("  - sum_for_activity: Sum of a column for specific activity");
        sb.AppendLine("  - average: Average of a numeric column");
        sb.AppendLine("  - min: Minimum of a numeric column");
        sb.AppendLine("  - max: Maximum of a numeric column");
        sb.AppendLine("  - median: Median of a numeric column");
        sb.AppendLine();
        sb.AppendLine("ANALYSIS CALCULATORS (6):");
        sb.AppendLine("  - rework: Analysis of repeated activities (rework)");
        sb.AppendLine("  - dataset_info: Summary of the dataset");
        sb.AppendLine("  - timestamp_quality: Quality analysis of timestamps");
        sb.AppendLine("  - pivot: Breakdown by two categories");
        sb.AppendLine("  - pivot_one: Breakdown by single category");
        sb.AppendLine("  - process_map: Visual process flow");
        sb.AppendLine();
        sb.AppendLine("PERFORMANCE CALCULATORS (4):");
        sb.AppendLine("  - variant_performance: Performance statistics by process variant");
        sb.AppendLine("  - resource_allocation: Resource assignment and workload analysis");
        sb.AppendLine("  - utilization: Resource utilization percentage");
        sb.AppendLine("  - performance_matrix: Activity pair performance matrix");
        sb.AppendLine();
        sb.AppendLine("STATISTICAL CALCULATORS (2):");
        sb.AppendLine("  - attribute_statistics: Statistical summary of an attribute");
        sb.AppendLine("  - trend: Trend comparison over time");
        sb.AppendLine();
        sb.AppendLine("QUALITY CALCULATORS (3):");
        sb.AppendLine("  - duplicate_cases: Detect duplicate cases");
        sb.AppendLine("  - date_outliers: Detect date outliers");
        sb.AppendLine("  - data_info: Data quality metrics");
        sb.AppendLine();
        sb.AppendLine("OTHER (1):");
        sb.AppendLine("  - rate: Calculate rate percentage");
        sb.AppendLine();
        sb.AppendLine("QUICK ACCESS (using add_calculator):");
        // The count 5 matches the five add_calculator lines that follow; four of them name the
        // calculator they correspond to, while 'rework' is listed without an alias.
        sb.AppendLine("For the 5 most common calculators, you can use the simpler add_calculator():");
        sb.AppendLine("  - add_calculator('bottlenecks') -> same as pair_performance");
        sb.AppendLine("  - add_calculator('rework')");
        sb.AppendLine("  - add_calculator('variants') -> same as variant_frequency");
        sb.AppendLine("  - add_calculator('duration') -> same as case_duration");
        sb.AppendLine("  - add_calculator('frequency') -> same as activity_frequency");
        // Returns the assembled text; as in ListFilterTypes, its line endings come from
        // Environment.NewLine.
        return sb.ToString();
    }
}
