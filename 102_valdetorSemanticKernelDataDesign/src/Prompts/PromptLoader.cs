/*
 * Serves prompt and knowledge text stored as embedded resources in this assembly through static
 * string properties, and each property passes a dotted resource suffix to Load. Load first checks
 * a process-wide concurrent cache. On a miss it finds the first manifest resource name that ends
 * with the suffix, reads that resource as text and stores the result, so later accesses return the
 * stored string.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;

namespace valdetor.SemanticKernel.DataDesigner.Prompts;

/// <summary>
/// Loads prompt text from embedded resources, cached for the process lifetime.
/// Resource naming: [Root namespace]. Folder. Folder. File.
///
/// Enables externalizing instructions to editable .md files while keeping
/// typed C# accessors — a missing resource surfaces as a FileNotFoundException.
/// </summary>
public static class PromptLoader
{
    /// <summary>
    /// Resources are looked up only in the assembly that defines this class.
    /// </summary>
    private static readonly Assembly Assembly = typeof(PromptLoader).Assembly;
    /// <summary>
    /// Keyed by the suffix as passed, so two suffixes that differ only in case get separate entries
    /// even though the lookup itself ignores case.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> Cache = new();

    // ── Agent phase prompts ─────────────────────────────────────────────────
    public static string PlanningPhase => Load("Prompts.Agents.PlanningPhase.md");
    public static string ExecutionPhase => Load("Prompts.Agents.ExecutionPhase.md");
    public static string DatabaseAssistant => Load("Prompts.Agents.DatabaseAssistant.md");

    // ── Swappable knowledge layer ──────────────────────────────────────────
    public static string NoErpKnowledgeOverride => Load("Prompts.Agents.NoErpKnowledgeOverride.md");

    // ── Security ────────────────────────────────────────────────────────────
    public static string InputGuard => Load("Prompts.Security.InputGuard.md");

    // ── Workflow operation prompts ──────────────────────────────────────────
    public static string WorkflowAIEventLogBuilder => Load("Prompts.Workflows.AIEventLogBuilder.md");
    public static string WorkflowCaseAttributeCreator => Load("Prompts.Workflows.CaseAttributeCreator.md");
    public static string WorkflowActivitiesCreator => Load("Prompts.Workflows.ActivitiesCreator.md");
    public static string WorkflowQueryReview => Load("Prompts.Workflows.QueryReview.md");
    public static string WorkflowDatabaseQualityChecker => Load("Prompts.Workflows.DatabaseQualityChecker.md");

    // ── Knowledge references ────────────────────────────────────────────────
    /// <summary>ETL methodology knowledge reference.</summary>
    public static string EtlMethodology => Load("Knowledge.EtlMethodology.md");

    // ── Loading ─────────────────────────────────────────────────────────────

    private static string Load(string resourceSuffix)
    {
        // If the factory throws, nothing is stored and the next access retries. Under concurrent
        // first access the factory may run more than once, but only one value is kept.
        return Cache.GetOrAdd(resourceSuffix, suffix =>
        {
            // Matching is by suffix only, so "Prompts.Agents.PlanningPhase.md" matches a name like
            // "Root.Prompts.Agents.PlanningPhase.md". If several names end with the suffix, the
            // first in manifest order wins.
            var fullName = Assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));

            if (fullName == null)
                throw new FileNotFoundException(
                    $"Prompt resource not found: {suffix}. " +
                    $"Available resources: {string.Join(", ", Assembly.GetManifestResourceNames())}");

            // GetManifestResourceStream returns null when the name cannot be opened, which is
            // turned into the same exception type as a missing name.
            using var stream = Assembly.GetManifestResourceStream(fullName)
                               ?? throw new FileNotFoundException(
                                   $"Could not open resource stream: {fullName}");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        });
    }
}
