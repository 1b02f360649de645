/*
 * Serves an authorized preview area that lists operator editors taken from the injected
 * ValdetorViewFactory and opens one editor without a dataset. The route fills EditorType and
 * OperatorName. OnParametersSet calls LoadOperators, which fills Operators or CurrentMapper from
 * ViewMapperList, and BuildRenderTree then picks one of three views by which of the two parameters
 * are empty. The type view counts mappers directly, the list view groups Operators by category,
 * and the editor view passes CurrentMapper's types to EditorPreviewRenderer. Every count and
 * listing keeps only mappers that are not Hidden and have an EditorType.
 */
using valdetor.BlockViews;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Types;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.Shared.Pages.Preview
{
    /// <summary>
    /// Page for previewing editor components without loading a full dataset.
    /// Accessible via /editor-preview/{EditorType} where EditorType is calculators, filters or enrichments.
    /// </summary>
    [Route("/editor-preview")]
    [Route("/editor-preview/{EditorType}")]
    [Route("/editor-preview/{EditorType}/{OperatorName}")]
    [Authorize]
    [Layout(typeof(PreviewLayout))]
    public class EditorPreviewPage : ComponentBase
    {
        /// <summary>
        /// Raw style block that BuildRenderTree emits as markup after the page div; its selectors
        /// target the class names the render methods assign.
        /// </summary>
        private const string PageStyles = "<style>\r\n    .editor-preview-page {\r\n        font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif;\r\n    }\r\n\r\n    .editor-preview-page h1 {\r\n        color: #1a1a2e;\r\n        margin-bottom: 16px;\r\n    }\r\n\r\n    .editor-preview-page h2 {\r\n        color: #1a1a2e;\r\n        margin-bottom: 8px;\r\n    }\r\n\r\n    .editor-preview-page h3 {\r\n        color: #4a4a6a;\r\n        margin: 16px 0 8px 0;\r\n        padding-bottom: 4px;\r\n        border-bottom: 1px solid #e0e0e0;\r\n    }\r\n\r\n    .type-list, .operator-list ul {\r\n        list-style: none;\r\n        padding: 0;\r\n    }\r\n\r\n    .type-list li {\r\n        margin: 8px 0;\r\n    }\r\n\r\n    .type-list a {\r\n        font-size: 18px;\r\n        color: #0066cc;\r\n        text-decoration: none;\r\n    }\r\n\r\n    .type-list a:hover {\r\n        text-decoration: underline;\r\n    }\r\n\r\n    .category-section {\r\n        margin-bottom: 24px;\r\n    }\r\n\r\n    .operator-list ul li {\r\n        margin: 6px 0;\r\n        padding: 4px 0;\r\n    }\r\n\r\n    .operator-list a {\r\n        color: #0066cc;\r\n        text-decoration: none;\r\n        font-weight: 500;\r\n    }\r\n\r\n    .operator-list a:hover {\r\n        text-decoration: underline;\r\n    }\r\n\r\n    .description {\r\n        color: #666;\r\n        font-size: 0.9em;\r\n    }\r\n\r\n    .editor-header {\r\n        margin-bottom: 20px;\r\n        padding-bottom: 16px;\r\n        border-bottom: 2px solid #e0e0e0;\r\n    }\r\n\r\n    .editor-description {\r\n        color: #666;\r\n        margin: 8px 0;\r\n    }\r\n\r\n    .editor-info {\r\n        font-size: 0.85em;\r\n        color: #888;\r\n    }\r\n\r\n    .editor-container {\r\n        background: #f8f9fa;\r\n        border: 1px solid #e0e0e0;\r\n        border-radius: 8px;\r\n        padding: 20px;\r\n        min-height: 200px;\r\n    }\r\n\r\n    .error-message {\r\n        color: #cc0000;\r\n        padding: 20px;\r\n        background: #fff0f0;\r\n        border-radius: 4px;\r\n    }\r\n\r\n    .back-link {\r\n        margin-top: 20px;\r\n    }\r\n\r\n    .back-link a {\r\n        color: #0066cc;\r\n    }\r\n\r\n    .no-operators {\r\n        color: #666;\r\n        font-style: italic;\r\n    }\r\n</style>";

        /// <summary>
        /// The editor type to preview. Options: calculators, filters, enrichments
        /// </summary>
        [Parameter]
        public string? EditorType { get; set; }

        /// <summary>
        /// Optional specific operator name to preview a specific editor
        /// </summary>
        [Parameter]
        public string? OperatorName { get; set; }

        /// <summary>
        /// Supplied by dependency injection; its ViewMapperList is the only source for the counts,
        /// the operator lists and the single-editor lookup.
        /// </summary>
        [Inject]
        private ValdetorViewFactory ValdetorViewFactory { get; set; } = default!;

        /// <summary>
        /// LoadOperators fills this when EditorType is given but OperatorName is empty, and clears
        /// it when EditorType is empty; null or empty makes RenderOperatorList show the
        /// no-operators message.
        /// </summary>
        private List<ValdetorViewMapper>? Operators { get; set; }
        /// <summary>
        /// LoadOperators sets this to the first mapper whose OperatorName matches exactly, or to
        /// null. With null, RenderEditor shows an empty heading, "Unknown" as the category and the
        /// not-found message.
        /// </summary>
        private ValdetorViewMapper? CurrentMapper { get; set; }

        /// <summary>
        /// Each sequence number is a fixed constant tied to its call site, so Blazor's diff can
        /// match frames between renders. The helper methods continue the same series, and the
        /// trailing markup uses 86 and 87 so those numbers stay above every number used by the
        /// helpers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The title is set through the PageTitle component, whose child content is a separate
            // fragment with its own sequence numbering.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Editor Preview | renbeliaStudio")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "editor-preview-page");
            // No type shows the type links, a type without an operator shows the list, and both
            // show the editor; for example, /editor-preview/filters/X reaches RenderEditor with
            // OperatorName "X".
            if (string.IsNullOrEmpty(EditorType))
            {
                RenderTypeSelection(builder);
            }
            else if (string.IsNullOrEmpty(OperatorName))
            {
                RenderOperatorList(builder);
            }
            else
            {
                RenderEditor(builder);
            }
            builder.CloseElement();

            builder.AddMarkupContent(86, "\r\n\r\n");
            // Added after the closing div, so the styles are present in all three views.
            builder.AddMarkupContent(87, PageStyles);
        }

        /// <summary>
        /// Each of the three links shows a live count. Calculators and filters use GetOperatorCount
        /// with their single block type; enrichments use GetEnrichmentCount because they span five
        /// block types.
        /// </summary>
        private void RenderTypeSelection(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(6, "<h1>Editor Preview Mode</h1>\r\n        ");
            builder.AddMarkupContent(7, "<p>Select an editor type to preview:</p>\r\n        ");
            builder.OpenElement(8, "ul");
            builder.AddAttribute(9, "class", "type-list");

            builder.OpenElement(10, "li");
            builder.OpenElement(11, "a");
            builder.AddAttribute(12, "href", "/editor-preview/calculators");
            builder.AddContent(13, "Calculators (");
            builder.AddContent(14, GetOperatorCount(EBlockType.CalculatorBlockType));
            builder.AddContent(15, ")");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n            ");

            builder.OpenElement(17, "li");
            builder.OpenElement(18, "a");
            builder.AddAttribute(19, "href", "/editor-preview/filters");
            builder.AddContent(20, "Filters (");
            builder.AddContent(21, GetOperatorCount(EBlockType.FilterBlockType));
            builder.AddContent(22, ")");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n            ");

            builder.OpenElement(24, "li");
            builder.OpenElement(25, "a");
            builder.AddAttribute(26, "href", "/editor-preview/enrichments");
            builder.AddContent(27, "Enrichments (");
            builder.AddContent(28, GetEnrichmentCount());
            builder.AddContent(29, ")");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The heading comes from GetTypeDisplayName; for example, "filters" gives "Filter
        /// Editors".
        /// </summary>
        private void RenderOperatorList(RenderTreeBuilder builder)
        {
            builder.OpenElement(30, "h1");
            builder.AddContent(31, GetTypeDisplayName());
            builder.AddContent(32, " Editors");
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n        ");
            builder.AddMarkupContent(34, "<p>Select an operator to preview its editor:</p>");

            if (Operators != null && Operators.Any())
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "operator-list");
                // Mappers with a null Category are grouped as "Other". Groups are sorted by name,
                // and mappers by DisplayName within each group; categories "Time", null and "Cost"
                // render as Cost, Other, Time.
                foreach (var category in Operators.GroupBy(o => o.Category ?? "Other").OrderBy(g => g.Key))
                {
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "category-section");
                    builder.OpenElement(39, "h3");
                    builder.AddContent(40, category.Key);
                    builder.CloseElement();
                    builder.AddMarkupContent(41, "\r\n                        ");
                    builder.OpenElement(42, "ul");
                    foreach (var mapper in category.OrderBy(o => o.DisplayName))
                    {
                        builder.OpenElement(43, "li");
                        builder.OpenElement(44, "a");
                        // The EditorType segment is reused exactly as it arrived, so the casing
                        // typed in the URL carries into the editor link.
                        builder.AddAttribute(45, "href", "/editor-preview/" + EditorType + "/" + mapper.OperatorName);
                        builder.AddContent(46, mapper.DisplayName);
                        builder.CloseElement();
                        if (!string.IsNullOrEmpty(mapper.Description))
                        {
                            builder.OpenElement(47, "span");
                            builder.AddAttribute(48, "class", "description");
                            builder.AddContent(49, " - ");
                            builder.AddContent(50, mapper.Description);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(51, "<p class=\"no-operators\">No operators found for this type.</p>");
            }

            builder.AddMarkupContent(52, "<p><a href=\"/editor-preview\">Back to type selection</a></p>");
        }

        private void RenderEditor(RenderTreeBuilder builder)
        {
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "editor-header");
            builder.OpenElement(55, "h2");
            // The null-conditional keeps the header rendering with an empty heading when no mapper
            // matched OperatorName.
            builder.AddContent(56, CurrentMapper?.DisplayName);
            builder.CloseElement();
            if (!string.IsNullOrEmpty(CurrentMapper?.Description))
            {
                builder.OpenElement(57, "p");
                builder.AddAttribute(58, "class", "editor-description");
                // CurrentMapper cannot be null here, because IsNullOrEmpty is true for the null
                // that the null-conditional yields when the mapper is missing.
                builder.AddContent(59, CurrentMapper.Description);
                builder.CloseElement();
            }
            builder.OpenElement(60, "p");
            builder.AddAttribute(61, "class", "editor-info");
            builder.AddMarkupContent(62, "<strong>Operator:</strong> ");
            builder.AddContent(63, OperatorName);
            builder.AddMarkupContent(64, " |\r\n                ");
            builder.AddMarkupContent(65, "<strong>Category:</strong> ");
            builder.AddContent(66, CurrentMapper?.Category ?? "Unknown");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "editor-container");
            // Only a mapper with an EditorType can be shown. EditorPreviewRenderer receives the
            // component and operator types and builds the editor itself.
            if (CurrentMapper?.EditorType != null)
            {
                builder.OpenComponent<EditorPreviewRenderer>(69);
                builder.AddComponentParameter(70, "EditorType", CurrentMapper.EditorType);
                builder.AddComponentParameter(71, "OperatorType", CurrentMapper.OperatorType);
                builder.AddComponentParameter(72, "OperatorName", OperatorName);
                builder.AddComponentParameter(73, "DisplayName", CurrentMapper.DisplayName);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "error-message");
                builder.OpenElement(76, "p");
                builder.AddContent(77, "Editor not found for operator: ");
                builder.AddContent(78, OperatorName);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(79, "p");
            builder.AddAttribute(80, "class", "back-link");
            builder.OpenElement(81, "a");
            // Returns to the list for the same type segment that was used to reach this editor.
            builder.AddAttribute(82, "href", "/editor-preview/" + EditorType);
            builder.AddContent(83, "Back to ");
            builder.AddContent(84, GetTypeDisplayName());
            builder.AddContent(85, " list");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs before each render that follows a parameter change, so moving between preview URLs
        /// on the same page instance reloads the data before the view is built.
        /// </summary>
        protected override void OnParametersSet()
        {
            LoadOperators();
        }

        private void LoadOperators()
        {
            // With no type selected, both results are cleared so the type-selection view starts
            // fresh.
            if (string.IsNullOrEmpty(EditorType))
            {
                Operators = null;
                CurrentMapper = null;
                return;
            }

            // blockType is read only by the non-enrichment list branch below; the lookup and the
            // enrichment branch ignore it.
            var blockType = GetBlockType();

            // The lookup checks neither block type, Hidden nor EditorType, so the type segment in
            // the URL does not limit which mapper is found.
            if (!string.IsNullOrEmpty(OperatorName))
            {
                // Find specific operator
                CurrentMapper = ValdetorViewFactory.ViewMapperList
                    .FirstOrDefault(m => m.OperatorName == OperatorName);
            }
            else
            {
                // List all operators of this type
                if (EditorType?.ToLower() == "enrichments")
                {
                    // Enrichments span several block types
                    Operators = ValdetorViewFactory.ViewMapperList
                        .Where(m => m.BlockType == EBlockType.CaseEnrichment
                                 || m.BlockType == EBlockType.ActivityEnrichment
                                 || m.BlockType == EBlockType.EventEnrichment
                                 || m.BlockType == EBlockType.ResourceEnrichment
                                 || m.BlockType == EBlockType.OrganizationEnrichment)
                        .Where(m => !m.Hidden)
                        .Where(m => m.EditorType != null)
                        .ToList();
                }
                else
                {
                    // Any type that is not "calculators" or "filters" lists filter mappers
                    // here. For example, "/editor-preview/xyz" shows case filters under the
                    // heading "xyz".
                    Operators = ValdetorViewFactory.ViewMapperList
                        .Where(m => m.BlockType == blockType)
                        .Where(m => !m.Hidden)
                        .Where(m => m.EditorType != null)
                        .ToList();
                }
            }
        }

        /// <summary>
        /// Compares the segment case-insensitively through ToLower. Every value other than
        /// "calculators" gives FilterBlockType, including "enrichments" and unknown segments.
        /// </summary>
        private EBlockType GetBlockType()
        {
            return EditorType?.ToLower() switch
            {
                "calculators" => EBlockType.CalculatorBlockType,
                "filters" => EBlockType.FilterBlockType,
                _ => EBlockType.FilterBlockType
            };
        }

        /// <summary>
        /// Feeds the list heading and the back link. Unknown segments are shown as typed, so "xyz"
        /// produces "xyz Editors", and a null segment gives "Unknown".
        /// </summary>
        private string GetTypeDisplayName()
        {
            return EditorType?.ToLower() switch
            {
                "calculators" => "Calculator",
                "filters" => "Filter",
                "enrichments" => "Enrichment",
                _ => EditorType ?? "Unknown"
            };
        }

        /// <summary>
        /// Uses the same three conditions as LoadOperators' non-enrichment branch, so a count
        /// matches the number of links on that type's list page.
        /// </summary>
        private int GetOperatorCount(EBlockType blockType)
        {
            return ValdetorViewFactory.ViewMapperList
                .Count(m => m.BlockType == blockType && !m.Hidden && m.EditorType != null);
        }

        /// <summary>
        /// Counts the same five enrichment block types as the enrichment branch in LoadOperators,
        /// with the same Hidden and EditorType filters.
        /// </summary>
        private int GetEnrichmentCount()
        {
            return ValdetorViewFactory.ViewMapperList
                .Count(m => (m.BlockType == EBlockType.CaseEnrichment
                          || m.BlockType == EBlockType.ActivityEnrichment
                          || m.BlockType == EBlockType.EventEnrichment
                          || m.BlockType == EBlockType.ResourceEnrichment
                          || m.BlockType == EBlockType.OrganizationEnrichment)
                         && !m.Hidden && m.EditorType != null);
        }
    }
}
