using Microsoft.SemanticKernel;
using System.ComponentModel;

namespace valdetor.WebSearch.Plugins;

/// <summary>
/// Semantic Kernel plugin that provides web search capability for domain expert agents.
/// </summary>
public class WebSearchPlugin
{
    private readonly WebSearchClient _searchClient;

    /// <summary>
    /// Create a new WebSearchPlugin.
    /// </summary>
    /// <param name="searchClient">The web search client</param>
    public WebSearchPlugin(WebSearchClient searchClient)
    {
        // Failing here keeps a null client from surfacing later as an error inside a search call.
        ArgumentNullException.ThrowIfNull(searchClient);
        _searchClient = searchClient;
    }

    /// <summary>
    /// Search the web for information about ERP systems, database schemas, table structures,
    /// process mining, or best practices. Returns results with URLs that can be cited.
    /// </summary>
    /// <param name="query">The search query (e.g., "SAP VBAK table columns", "Dynamics AX CUSTINVOICEJOUR")</param>
    /// <returns>Formatted search results with titles, URLs, and descriptions</returns>
    [KernelFunction("search_web")]
    [Description("Search the web for information about ERP systems, database schemas, table structures, process mining, or best practices. Returns results with URLs to actual sources you should cite.")]
    public async Task<string> SearchWebAsync(
        [Description("Search query (e.g., 'SAP VBAK table columns', 'Dynamics AX CUSTINVOICEJOUR')")] string query)
    {
        // The 5 caps how many results are requested; the formatter numbers whatever count comes
        // back and does not trim further.
        var results = await _searchClient.SearchAsync(query, 5);
        return FormatResults(results, query);
    }

    /// <summary>
    /// Format search results into a readable text block for the AI agent.
    /// </summary>
    private static string FormatResults(List<WebSearchResult> results, string context)
    {
        if (results.Count == 0)
        {
            return $"No web search results found for: {context}";
        }

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"Web search results for: {context}");
        sb.AppendLine();

        for (int i = 0; i < results.Count; i++)
        {
            var result = results[i];
            // Numbering starts at 1 so the agent can refer to results as [1], [2] and so on.
            sb.AppendLine($"[{i + 1}] {result.Title}");
            sb.AppendLine($"    URL: {result.Url}");
            sb.AppendLine($"    {result.Description}");
            // The published line is written only when a date is present, so results without one
            // have one line fewer.
            if (!string.IsNullOrEmpty(result.DatePublished))
            {
                sb.AppendLine($"    Published: {result.DatePublished}");
            }
            sb.AppendLine();
        }

        // The citation instruction is appended after the results so the agent reads it with every
        // non-empty answer; the empty-result message omits it.
        sb.AppendLine("IMPORTANT: When using these results, cite the source URL so the user can verify the information.");

        return sb.ToString();
    }
}
