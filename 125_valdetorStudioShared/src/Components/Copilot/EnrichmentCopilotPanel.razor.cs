/*
 * Provides the enrichment copilot. Rendering is gated on tenant initialization as in the dashboard
 * panel, but no DatasetId is passed, and base knowledge is built in memory from the CaseView
 * parameter instead of being loaded. The text lists each activity name from a count pivot over
 * CaseView. When the Operator parameter is a Python operator, that operator's data description is
 * appended. The result is wrapped in a single segment named "EnrichmentContext"; empty text or any
 * exception yields an empty array.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Api.Client.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Engine.Model.Super;
using valdetor.Studio.CoPilot;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.ApplicationState;

namespace valdetor.Studio.Shared.Components.Copilot
{
    /// <summary>
    /// Enrichment Copilot panel with specific assistant ID and configuration.
    /// </summary>
    public class EnrichmentCopilotPanel : CopilotPanelBase
    {
        // Hardcoded enrichment assistant GUID - change quickly if assistant needs replacement
        private static readonly Guid ENRICHMENT_ASSISTANT_ID = Guid.Parse("682871E2-3E86-4B1E-B3A8-430B52B3BC03");

        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public required SuperCaseView CaseView { get; set; }

        [Parameter]
        public IEnrichmentOperator Operator { get; set; }

        [Parameter]
        public CoPilotEnvironmentInfo EnvironmentInfo { get; set; }

        protected override Guid AssistantId => ENRICHMENT_ASSISTANT_ID;
        protected override string PanelName => "Enrichment";

        /// <summary>
        /// The work runs synchronously and its result is wrapped with Task.FromResult, so it
        /// completes on the caller's thread whenever the child invokes the delegate.
        /// </summary>
        protected override Task<KnowledgeSegment[]> GetBaseKnowledgeAsync()
        {
            try
            {
                // Build enrichment-specific context based on element status
                var enrichmentContext = BuildEnrichmentContext();

                // BuildEnrichmentContext returns string.Empty only from its own catch; on success
                // the header lines make the text non-empty, so this branch in practice means that
                // build failed.
                if (string.IsNullOrEmpty(enrichmentContext))
                {
                    return Task.FromResult(Array.Empty<KnowledgeSegment>());
                }

                // Everything is sent as one segment whatever its length, under the fixed key
                // "EnrichmentContext".
                var knowledgeSegment = new KnowledgeSegment("EnrichmentContext", enrichmentContext);
                return Task.FromResult(new[] { knowledgeSegment });
            }
            catch (Exception ex)
            {
                // Reached only by exceptions that escape BuildEnrichmentContext's own catch.
                Logger.LogError(ex, "Error getting enrichment base knowledge - copilot will work with assistant instructions only");
                return Task.FromResult(Array.Empty<KnowledgeSegment>());
            }
        }

        /// <summary>
        /// Output shape: a header framed by blank lines, "These are the Activities:", one line per
        /// pivot row (rows "Create" and "Approve" give two lines), then the optional Python
        /// description.
        /// </summary>
        private string BuildEnrichmentContext()
        {
            var builder = new StringBuilder();

            try
            {
                // Pivots on ActivityName with a Count aggregate; only each row's first column is
                // read later, so the counts themselves are discarded.
                var calculator = new CalculatorPivotTwoColumns()
                {
                    ColumnName1 = "ActivityName",
                    Function = valdetor.Engine.SuperMath.EnumAggregateFunction.Count
                };

                var result = calculator.Calculate(CaseView);
                // The cast expects Calculate to return a CalculatorOutputBase; any other type
                // throws InvalidCastException, which the catch below turns into an empty string.
                var table = ((CalculatorOutputBase)result).GetFirstTable();

                // The leading and trailing "\r\n" plus AppendLine's own newline put blank lines
                // around the header text.
                builder.AppendLine("\r\nThis is the data describing my process\r\n");
                builder.AppendLine("These are the Activities:");
                foreach (System.Data.DataRow row in table.Rows)
                {
                    // Writes the first column of each row, the activity name, one per line.
                    builder.AppendLine($"{row[0]}");
                }

                // Per-operator-type context dispatch (only fire for matching type)
                if (Operator is valdetor.Engine.Enrichment.Operators.Python.OperatorPython oPython)
                {
                    // Only the Python operator type contributes extra context; its selected
                    // columns are passed as an array along with its new-column list, and a null
                    // result adds nothing.
                    var pythonContext = valdetor.Engine.Enrichment.Operators.Python.OperatorPython.GetDataInfo(
                        CaseView, oPython.SelectedColumnList.ToArray(), oPython.NewColumnList);
                    if (pythonContext != null)
                        builder.AppendLine(pythonContext);
                }

                return builder.ToString();
            }
            catch (Exception ex)
            {
                // Any exception discards the whole builder, including activity lines already
                // written, and returns string.Empty.
                Logger.LogError(ex, "Error building enrichment context");
                return string.Empty;
            }
        }

        /// <summary>
        /// Sequence numbers 0–11 (copilot branch) and 12–19 (placeholder) must remain unique
        /// constants for Blazor's diffing. This panel passes no DatasetId, unlike the dashboard
        /// one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (_initialized && _currentTenantId != Guid.Empty)
            {
                __builder.OpenComponent<UnifiedCopilotPanel>(0);
                __builder.AddComponentParameter(1, "TenantId", _currentTenantId);
                __builder.AddComponentParameter(2, "AssistantId", AssistantId);
                __builder.AddComponentParameter(3, "GetBaseKnowledgeAsync", new Func<Task<KnowledgeSegment[]>>(GetBaseKnowledgeAsync));
                __builder.AddComponentParameter(4, "BaseKnowledgeSource", PanelName);
                __builder.AddComponentParameter(5, "CurrentUserDisplayName", ApplicationState.GetCurrentUserDisplayName());
                __builder.AddComponentParameter(6, "CoPilotSetting", CoPilotSetting);
                __builder.AddComponentParameter(7, "Collapsed", _collapsed);
                // Bound to this component, so a collapse toggle in the child updates the local
                // flag and ApplicationState and re-renders this panel.
                __builder.AddComponentParameter(8, "CollapsedChanged", EventCallback.Factory.Create<bool>(this, HandleCollapsedChanged));
                __builder.AddComponentParameter(9, "CopilotTitle", (string)L["Copilot.Enrichment.Title"]);
                __builder.AddComponentParameter(10, "CopilotTagLine", (string)L["Copilot.Enrichment.TagLine"]);
                __builder.AddComponentParameter(11, "EmptyStateMessage", (string)L["Copilot.Enrichment.EmptyStateMessage"]);
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-justify-center tw-p-8 tw-h-full");
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-3");
                __builder.AddMarkupContent(16, "<div class=\"tw-animate-spin tw-rounded-full tw-h-10 tw-w-10 tw-border-b-2 tw-border-primary\"></div>\r\n            ");
                __builder.OpenElement(17, "span");
                __builder.AddAttribute(18, "class", "tw-text-sm tw-text-bodytext");
                // Uses an enrichment-specific localization key for the initializing caption, not
                // the shared panel key used by the dashboard.
                __builder.AddContent(19, (string)L["Copilot.Enrichment.Initializing"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}
