/*
 * Exposes fixed help text to a Semantic Kernel model as four callable tools: one explains a named
 * process mining concept, and the others return an operator category list, a quick start guide and
 * a list of buildable operators. Each method only returns string literals or text built from them.
 * None reads event log data or keeps state, so the functions can run in any order and any number
 * of times with the same result. The KernelFunction names and Description texts are the only
 * interface the model sees, so renaming them changes how the model finds and calls these tools.
 */
using System.ComponentModel;
using System.Text;
using Microsoft.SemanticKernel;

namespace valdetor.SemanticKernel.Enrichment.Plugins;

/// <summary>
/// Plugin providing help and information about enrichment and process mining concepts.
/// </summary>
public class EnrichmentHelpPlugin
{
    /// <summary>
    /// The Description on the parameter lists the accepted keys for the model; keep it in step with
    /// the switch arms below and with the fallback text so the model asks for concepts that have an
    /// answer.
    /// </summary>
    [KernelFunction("explain_concept")]
    [Description("Explain an enrichment or process mining concept.")]
    public string ExplainConcept(
        [Description("The concept to explain: enrichment, fold, duration, activity, case, event, variant, filter, calculator, column, operator")] string concept)
    {
        // The input is trimmed and lowered before matching, so " Fold " becomes "fold" and hits
        // the folding arm. A null concept would throw here, so callers must pass a string.
        var conceptLower = concept.ToLowerInvariant().Trim();

        // Several arms accept aliases that the Description does not list ("log enrichment",
        // "folding", "activity folding", "duration calculation", "attribute"), so those phrasings
        // also match. Any other input reaches the default arm, which echoes the caller's original
        // text rather than the normalized form, followed by the list of supported keys. The
        // answers are verbatim strings, so their line breaks and Markdown-style bold markers reach
        // the model exactly as written.
        return conceptLower switch
        {
            "enrichment" or "log enrichment" => @"**Log Enrichment** is the process of transforming and enhancing an event log before analysis.

**Purpose:**
- Clean up messy data (rename columns, fix values)
- Remove noise (irrelevant activities)
- Add calculated fields (durations, counts)
- Prepare data for specific analyses

**Key difference from Filters:**
- Filters REMOVE data temporarily for analysis
- Enrichments TRANSFORM data permanently before analysis

**Common use cases:**
- Calculate payment timeliness (days from invoice to payment)
- Remove system activities that clutter process maps
- Rename cryptic column names to meaningful ones
- Fold repeated activities to simplify the process",

            "fold" or "folding" or "activity folding" => @"**Activity Folding** removes consecutive duplicate activities, keeping only the first occurrence.

**Example:**
Before: A -> B -> B -> B -> C
After:  A -> B -> C

**When to use:**
- Data has 'stuttering' where activities repeat in a row
- System records multiple events for a single action
- You want to simplify the process map

**Types:**
1. Fold specific activity - Only fold one activity type
2. Fold all - Remove all consecutive duplicates",

            "duration" or "duration calculation" => @"**Duration Between Activities** calculates the time elapsed between two activities in a case.

**Use cases:**
- Payment timeliness (Invoice Created -> Payment Received)
- Order fulfillment (Order Placed -> Shipped)
- SLA compliance (Request Received -> Request Resolved)

**Important notes:**
- Uses the FIRST occurrence of the start activity
- Uses the FIRST occurrence of the end activity
- Result is stored as a new case attribute
- Cases without both activities get a null value",

            "activity" => @"**Activity** is a step or action in a process.

**In event logs:**
- Each event has an activity name
- Activities are the building blocks of process maps
- Examples: 'Create Order', 'Approve Request', 'Send Email'

**Enrichment operations on activities:**
- Remove activities (filter out noise)
- Rename activities (fix naming)
- Fold activities (remove stuttering)
- Count activities (measure occurrences)",

            "case" => @"**Case** represents one instance of a process from start to finish.

**Examples:**
- One purchase order (from creation to payment)
- One support ticket (from open to closed)
- One patient visit (from admission to discharge)

**In event logs:**
- Each case has a unique Case ID
- Cases contain multiple events
- Case attributes apply to the entire case (e.g., customer name)",

            "event" => @"**Event** is a single recorded occurrence within a case.

**Required attributes:**
- Case ID (which case this event belongs to)
- Activity (what happened)
- Timestamp (when it happened)

**Optional attributes:**
- Resource (who did it)
- Any other recorded data (cost, region, etc.)",

            "variant" => @"**Variant** is a unique sequence of activities that cases follow.

**Example variants:**
- Variant 1: Create -> Approve -> Ship -> Close (50% of cases)
- Variant 2: Create -> Reject -> Close (30% of cases)
- Variant 3: Create -> Approve -> Rework -> Ship -> Close (20% of cases)

**Why variants matter:**
- Identify the 'happy path' vs. exceptions
- Find rework patterns
- Understand process complexity",

            "filter" => @"**Filter** temporarily narrows the data for analysis.

**Key points:**
- Filters are applied AFTER enrichment
- Filters don't change the source data
- Multiple filters can be combined

**Filter vs. Enrichment:**
- Enrichment: Permanently transforms data (rename, calculate, remove activities)
- Filter: Temporarily selects a subset (cases longer than X, cases from region Y)",

            "calculator" => @"**Calculator** adds analysis blocks to a notebook.

**Common calculators:**
- Bottleneck detection
- Rework analysis
- Variant explorer
- Duration statistics

**Calculator vs. Enrichment:**
- Enrichment: Transforms the event log data
- Calculator: Analyzes the (enriched) data and shows results",

            "column" or "attribute" => @"**Column (Attribute)** is a field in the event log data.

**Types:**
- Case columns: Apply to the whole case (Customer, Region, Priority)
- Event columns: Apply to each event (Activity, Timestamp, Resource)

**Enrichment operations on columns:**
- Rename (fix bad names)
- Hide (remove from output)
- Replace values (standardize data)
- Calculate new columns (durations, counts)",

            "operator" => @"**Operator** is a specific enrichment transformation.

**Categories (80+ operators):**
1. Column operations (rename, hide, replace)
2. Activity operations (remove, fold, rename)
3. Calculation operations (duration, count)
4. Conformance operations (mandatory activity, SLA)
5. Text operations (trim, upper case)
6. Python/AI operations (custom scripts)

**Adding operators:**
- Each operator becomes a 'block' in the enrichment notebook
- Blocks are executed in order from top to bottom
- You can remove or reorder blocks",

            _ => $"I don't have a specific explanation for '{concept}'. Try: enrichment, fold, duration, activity, case, event, variant, filter, calculator, column, operator"
        };
    }

    /// <summary>
    /// Takes no arguments and always returns the same catalogue. The model can call it to see
    /// operator categories before suggesting enrichment steps.
    /// </summary>
    [KernelFunction("list_available_operators")]
    [Description("List all available enrichment operator categories with descriptions.")]
    public string ListAvailableOperators()
    {
        // The text is built line by line with a StringBuilder; each category is a header line, two
        // indented detail lines and a blank separator line.
        var sb = new StringBuilder();

        // The header totals must agree with the per-category counts below:
        // 13+9+12+4+7+9+8+6+6+2+3+2 = 81 across 12 categories, which matches "80+" and "12
        // categories". Adjust both if a category count changes.
        sb.AppendLine("Available Enrichment Operator Categories (80+ operators across 12 categories):");
        // This blank line separates the header from the first category, matching the spacing
        // between the categories that follow.
        sb.AppendLine();

        sb.AppendLine("1. TIME OPERATIONS (13 operators)");
        sb.AppendLine("   - Duration calculations, time zone corrections, time extraction");
        sb.AppendLine("   - Examples: Duration between activities, Time to current, Categorize duration");
        sb.AppendLine();

        sb.AppendLine("2. ACTIVITY OPERATIONS (9 operators)");
        sb.AppendLine("   - Remove, rename, fold, group activities");
        sb.AppendLine("   - Examples: Remove activities, Activity folding, Rename activity");
        sb.AppendLine();

        sb.AppendLine("3. ATTRIBUTE OPERATIONS (12 operators)");
        sb.AppendLine("   - Rename, hide, copy, convert attributes");
        sb.AppendLine("   - Examples: Rename attribute, Hide attribute, Convert to case attribute");
        sb.AppendLine();

        sb.AppendLine("4. ARITHMETIC OPERATIONS (4 operators)");
        sb.AppendLine("   - Add, subtract, multiply, divide attributes");
        sb.AppendLine("   - Examples: Add attribute, Multiply attribute");
        sb.AppendLine();

        sb.AppendLine("5. GROUPING & CATEGORIZATION (7 operators)");
        sb.AppendLine("   - Group values, categorize, case classification");
        sb.AppendLine("   - Examples: Group attribute values, Categorize by filter, Case class");
        sb.AppendLine();

        sb.AppendLine("6. COMPARISON OPERATIONS (9 operators)");
        sb.AppendLine("   - Compare attributes, dates, match values");
        sb.AppendLine("   - Examples: Compare attributes, Two/Three way match, Date comparison");
        sb.AppendLine();

        sb.AppendLine("7. CONFORMANCE CHECKING (8 operators)");
        sb.AppendLine("   - Mandatory/undesired activities, SLA checks");
        sb.AppendLine("   - Examples: Mandatory activity, Wrong activity order, Activity SLA");
        sb.AppendLine();

        sb.AppendLine("8. STATISTICAL CALCULATIONS (6 operators)");
        sb.AppendLine("   - Event counts, min/max/sum values");
        sb.AppendLine("   - Examples: Event count, Count activities, Sum attribute values");
        sb.AppendLine();

        sb.AppendLine("9. TEXT OPERATIONS (6 operators)");
        sb.AppendLine("   - Trim, replace, case conversion");
        sb.AppendLine("   - Examples: Trim attribute, Upper case, Replace text");
        sb.AppendLine();

        // From category 10 onward the detail lines are indented one extra space, so they stay
        // aligned under the wider two-digit numbers.
        sb.AppendLine("10. LOGIC OPERATIONS (2 operators)");
        sb.AppendLine("    - OR, negate operations");
        sb.AppendLine("    - Examples: Logical OR, Negate");
        sb.AppendLine();

        sb.AppendLine("11. PROGRAMMING & AI (3 operators)");
        sb.AppendLine("    - Python scripts, AI predictions");
        sb.AppendLine("    - Examples: Python script, AI case prediction, Format string");
        sb.AppendLine();

        // The last category ends without a trailing blank AppendLine, so the returned text ends in
        // a single newline.
        sb.AppendLine("12. UTILITY OPERATIONS (2 operators)");
        sb.AppendLine("    - Filter process log, duplicate cases");
        sb.AppendLine("    - Examples: Filter process log, Duplicate cases");

        // A new builder is used on each call, so repeated calls never accumulate text.
        return sb.ToString();
    }

    /// <summary>
    /// Returns a fixed walkthrough that tells the user which plain-language requests to make at
    /// each stage of exploring data and building enrichments.
    /// </summary>
    [KernelFunction("get_quick_start")]
    [Description("Get a quick start guide for using the Enrichment AI Teammate.")]
    public string GetQuickStart()
    {
        // In this verbatim string, doubled quotes produce single literal quotes around each
        // example request. The requests are only sample wording; this method does not run them.
        return @"**Quick Start Guide - Enrichment AI Teammate**

**Step 1: Explore Your Data**
Ask me about your data to understand what you're working with:
- ""What columns do I have?""
- ""What activities are in my data?""
- ""Show me activity transitions""

**Step 2: Identify Issues**
Ask me to analyze your data for improvement opportunities:
- ""Suggest enrichments for my data""
- ""What should I clean up?""

**Step 3: Build Enrichments**
Tell me what you want to do in plain language:
- ""Rename the 'Case_ID' column to 'CaseID'""
- ""Remove the 'System Check' activity""
- ""Calculate duration from 'Order Placed' to 'Shipped'""
- ""Hide the password column""

**Step 4: Review & Manage**
Check your work and make adjustments:
- ""Show me current blocks""
- ""Remove the last block""
- ""Clear all blocks and start over""

**Common Tasks:**
1. **Payment timeliness**: Calculate days from invoice to payment
2. **Clean up noise**: Remove system activities that clutter process maps
3. **Fix naming**: Rename columns with spaces or unclear names
4. **Measure cycles**: Calculate time between key activities";
    }

    /// <summary>
    /// Lists the operator-building tools as text. The answer gives the model a short reference for
    /// calls it may suggest to the user.
    /// </summary>
    [KernelFunction("list_buildable_operators")]
    [Description("List the operators that can be built directly by the AI Teammate.")]
    public string ListBuildableOperators()
    {
        // The names and parameter lists in this text are plain text. Nothing here validates or
        // invokes them, so they must be updated by hand whenever the corresponding tool signatures
        // change.
        return @"**Operators I Can Build Directly:**

**Column Operations:**
- add_rename_column(columnName, newName) - Rename a column
- add_hide_column(columnName) - Hide a column from output
- add_replace_value(columnName, oldValue, newValue) - Replace values

**Activity Operations:**
- add_remove_activities(activitiesToRemove[]) - Remove activities by name
- add_fold_activities(activityName?) - Fold consecutive duplicates
- add_rename_activity(oldName, newName) - Rename an activity

**Calculation Operations:**
- add_duration_between_activities(from, to, newColumn) - Time between activities
- add_event_count(newColumn) - Count events per case
- add_activity_count(activityName, newColumn) - Count activity occurrences

**Block Management:**
- get_enrichment_state() - View current blocks
- remove_block(positionOrId) - Remove a specific block
- clear_all_blocks() - Remove all blocks

For other operators (80+ available), I can explain how to configure them in cyraNex.";
    }
}
