/*
 * Wraps a WebSearchClient as two Semantic Kernel functions: one builds a benchmark query from
 * industry and process area, the other passes the model's own query through. Both request five
 * results and hand them to FormatResults, which renders a numbered text list with URLs,
 * descriptions and optional dates, ending with a reminder to cite sources.
 */
using System.ComponentModel;
using System.Text;
using Microsoft.SemanticKernel;
using valdetor.WebSearch;

namespace valdetor.SemanticKernel.PiInfo.Plugins;

/// <summary>
/// Semantic Kernel plugin for web search. Enables the AI model to search the internet
/// for process mining benchmarks, ROI data, case studies, and other real-world information
/// with source URLs for citation.
/// </summary>
public class WebSearchPlugin
{
    private readonly WebSearchClient _searchClient;

    public WebSearchPlugin(WebSearchClient searchClient)
    {
        _searchClient = searchClient;
    }

    [KernelFunction("search_process_mining_benchmarks")]
    [Description("Search the web for real process mining benchmarks, ROI data, and case studies for a specific industry and process area. Returns results with URLs to actual sources.")]
    public async Task<string> SearchProcessMiningBenchmarks(
        [Description("Industry (e.g., Manufacturing, Financial Services, Healthcare, Retail)")] string industry,
        [Description("Process area (e.g., Accounts Payable, Order-to-Cash, Procurement)")] string processArea)
    {
        // The inputs sit between fixed keywords; FormatResults gets a readable label instead of
        // this query text.
        var query = $"process mining {industry} {processArea} ROI benchmark case study results";
        var results = await _searchClient.SearchAsync(query, 5);
        return FormatResults(results, $"Process mining benchmarks for {industry} - {processArea}");
    }

    [KernelFunction("search_web")]
    [Description("Search the web for any topic related to process mining, business process improvement, or ROI data. Returns results with URLs to actual sources you must cite.")]
    public async Task<string> SearchWeb(
        [Description("Search query")] string query)
    {
        var results = await _searchClient.SearchAsync(query, 5);
        return FormatResults(results, query);
    }

    private static string FormatResults(List<WebSearchResult> results, string context)
    {
        // An empty list yields one line naming the context, with no header or citation note.
        if (results.Count == 0)
            return $"No web search results found for: {context}";

        var sb = new StringBuilder();
        sb.AppendLine($"Web search results for: {context}");
        sb.AppendLine();

        for (int i = 0; i < results.Count; i++)
        {
            var r = results[i];
            // Entries are numbered from 1 so the model can cite them as [1], [2] and so on.
            sb.AppendLine($"[{i + 1}] {r.Title}");
            sb.AppendLine($"    URL: {r.Url}");
            sb.AppendLine($"    {r.Description}");
            // The Published line appears only when the result carries a date.
            if (!string.IsNullOrEmpty(r.DatePublished))
                sb.AppendLine($"    Published: {r.DatePublished}");
            sb.AppendLine();
        }

        sb.AppendLine("IMPORTANT: When using these results, cite the source URL so the user can verify the information.");
        return sb.ToString();
    }
}
