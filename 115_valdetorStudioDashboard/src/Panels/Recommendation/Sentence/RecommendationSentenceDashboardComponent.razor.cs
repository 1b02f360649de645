/*
 * Renders a dashboard panel that turns the decision-tree statistics of its parent calculator block
 * into short recommendation sentences. Update runs LoadComponentParameters before LoadData,
 * because LoadData needs the row limit and JSON display settings that it reads; LoadData then
 * fetches the likelihood-ranked or case-count-ranked stats and trims them to that limit.
 * BuildRenderTree shows an error, a pending status, a small count-only summary, or a PageContainer
 * whose template calls BuildStatSentence for each stat. UpdatePanel reloads data only, while
 * RefreshPanel reloads everything and briefly removes the content so it is rebuilt.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.Dashboard.Panels.Recommendation.Sentence
{
    public class RecommendationSentenceDashboardComponent : DashboardPanelComponentBase
    {
        public DataTable Data { get; set; }
        /// <summary>
        /// Null until LoadData runs; after that it is an empty list when the parent block is not a
        /// calculator with decision-tree output, or otherwise whatever that output returns,
        /// possibly trimmed to MaxCount.
        /// </summary>
        private IEnumerable<SingleStats> CaseStats { get; set; } = null; 
        /// <summary>
        /// While true, BuildRenderTree renders only the error component with ErrorMessage, ahead of
        /// any other state.
        /// </summary>
        private bool Error { get; set; } = false;
        private string ErrorMessage { get; set; }
        private string OutcomeName { get; set; }
        /// <summary>
        /// True only between the two re-renders in RefreshPanel; it leaves the panel content out
        /// for one render so that the content is built again from scratch.
        /// </summary>
        private bool Refresh { get; set; } = false;
        /// <summary>
        /// Upper bound on how many stats LoadData keeps, taken from MaxRows; it is separate from
        /// the per-size number passed to PageContainer.
        /// </summary>
        private int MaxCount { get; set; }

        /// <summary>
        /// Deserialized from the block's JSON, but it can still be null when that JSON is the
        /// literal null, which is why every reader uses ?. with a false default.
        /// </summary>
        private RecommendationPanelDisplaySettings DisplaySettings { get; set; }

        /// <summary>
        /// An exception from loading, such as a non-numeric MaxRows or malformed display JSON,
        /// turns the panel into an error display instead of failing the render; base.OnInitialized
        /// is then skipped.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                Update();
                base.OnInitialized();
            }
            catch (Exception ex)
            {
                this.Error = true;
                this.ErrorMessage = ex.Message;
                MessageService.LogError("Unable to load panel.", ex);
            }
        }

        private void Update()
        {
            this.LoadComponentParameters();
            this.LoadData();
            this.SetColors();
        }

        public override void LoadComponentParameters()
        {
            // Without a MaxRows setting MaxCount is unbounded, and LoadData then keeps every
            // result.
            if (BlockSettings != null && BlockSettings.TryGetValue("MaxRows", out dynamic max))
            {
                MaxCount = Convert.ToInt32(max);
            }
            else
            {
                MaxCount = int.MaxValue;
            }
            
            Title = DashboardPanel?.Title;

            if(!string.IsNullOrEmpty(DashboardBlock?.DisplaySettings))
            {
                DisplaySettings = JsonSerializer.Deserialize<RecommendationPanelDisplaySettings>(DashboardBlock.DisplaySettings);
            }
            else
            {
                DisplaySettings = new RecommendationPanelDisplaySettings();
            }
        }

        /// <summary>
        /// Reloads data with the current parameters; the one-millisecond delay yields before asking
        /// the renderer's dispatcher for a re-render.
        /// </summary>
        public override async Task UpdatePanel()
        {
            this.LoadData();
            this.SetColors();
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Renders once with Refresh set, which leaves the content div out, then renders again
        /// without it. Because the content subtree disappears and returns, the PageContainer is
        /// created anew instead of updated in place. The delay before each render lets the first
        /// render go through before the flag flips back.
        /// </summary>
        public override async Task RefreshPanel()
        {
            this.Update();
            Refresh = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            Refresh = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Prefers the display name of the stat's column from its case view's log. It falls back to
        /// the stat's Category when the stat or case view is null or no column is found.
        /// </summary>
        private string GetDisplayName(SingleStats stat)
        {
            var column = stat?.CaseView?.Log.GetColumn(stat.ColumnName);
            if (column is null)
                return stat?.Category;

            return column.DisplayName;
        }

        /// <summary>
        /// Resets CaseStats to an empty list first, so a parent that is not a calculator block with
        /// decision-tree output yields no sentences. Any exception is caught and shown as a generic
        /// message.
        /// </summary>
        private void LoadData()
        {
            try
            {
                CaseStats = new List<SingleStats>();
                if (DashboardBlock != null && DashboardBlock.ParentBlock != null)
                {
                    if (DashboardBlock.ParentBlock is CalculatorBlock calcBlock)
                    {
                        if (calcBlock.Calculator is CalculatorDecisionTree decisionTree)
                        {
                            OutcomeName = decisionTree.OutcomeName;
                        }

                        // OutcomeName is not reset on each call, so a calculator that is not a
                        // decision tree keeps the previous name; the fallback applies only when
                        // the name was never set or is empty.
                        if (string.IsNullOrEmpty(OutcomeName))
                        {
                            OutcomeName = "selected outcome";
                        }

                        if (calcBlock.OutputData is CalculatorDecisionTreeOutput output)
                        {
                            // HighestLikelihood chooses which ranking is fetched. HighestValue,
                            // read in BuildStatSentence, only changes how each sentence is ordered
                            // and colored.
                            if (DisplaySettings?.HighestLikelihood ?? false)
                            {
                                CaseStats = output.GetHighestLikelihoodStats();
                            }
                            else
                            {
                                CaseStats = output.GetHighestNumberOfCasesStats();
                            }

                            // Example: with MaxRows 5 and 8 stats, Take keeps the first 5 in the
                            // output's order. A MaxRows of 0 or less keeps nothing, since any
                            // non-empty count exceeds it and Take of such a count is empty.
                            if (CaseStats != null && CaseStats.Count() > MaxCount )
                            {
                                CaseStats = CaseStats.Take(MaxCount);
                            }
                        }
                    }
                }
                
            }
            catch (Exception)
            {
                this.Error = true;
                this.ErrorMessage = "Error in calculating data";
            }
        }

        /// <summary>
        /// Maps the share of outcome cases a stat explains to the divider color: above 0.5 gives
        /// danger, above 0.2 up to 0.5 gives yellow, and anything else gives blue. For example,
        /// 0.35 gives yellow and exactly 0.2 gives blue.
        /// </summary>
        private string GetCasesStyle(SingleStats singleStats)
        {
            if(singleStats.FractionExplained > 0.5)
            {
                return "tw-divide-danger";
            }
            else if(singleStats.FractionExplained > 0.2 && singleStats.FractionExplained <= 0.5)
            {
                return "tw-divide-yellow-500";
            }
            else
            {
                return "tw-divide-blue-500";
            }
        }

        /// <summary>
        /// Uses the same thresholds as GetCasesStyle but applies them to Likelihood, for use when
        /// HighestValue is off; for example, 0.6 gives danger and 0.1 gives blue.
        /// </summary>
        private string GetLikelihoodStyle(SingleStats singleStats)
        {
            if (singleStats.Likelihood > 0.5)
            {
                return "tw-divide-danger";
            }
            else if (singleStats.Likelihood > 0.2 && singleStats.Likelihood <= 0.5)
            {
                return "tw-divide-yellow-500";
            }
            else
            {
                return "tw-divide-blue-500";
            }
        }

        /// <summary>
        /// Small only when both dimensions are under their limits: a 4 by 2 panel is small, while 4
        /// by 3 or 5 by 2 is not.
        /// </summary>
        private bool IsPanelSmall()
        {
            if (DashboardPanel != null && DashboardPanel.SizeX < 5 && DashboardPanel.SizeY < 3)
                return true;

            return false;
        }

        /// <summary>
        /// Chooses the MaxCount given to PageContainer from the panel's grid size. At the default
        /// width only height counts: SizeY of 2 or less gives 1, 3 gives 2, and anything taller
        /// gives 3. At other widths, a panel narrower than 6 gives 1 up to height 3 and 2 at height
        /// 4, while any wider or taller panel gives 3. With no panel the result is 3.
        /// </summary>
        private int GetMaxCountByPanelSize()
        {
            if(DashboardPanel != null)
            {
                if(DashboardPanel.DefaultSizeX == DashboardPanel.SizeX)
                {
                    if(DashboardPanel.SizeY <= 2)
                    {
                        return 1;
                    }
                    else if(DashboardPanel.SizeY <= 3)
                    {
                        return 2;
                    }
                    else
                    {
                        return 3;
                    }
                }
                else
                {
                    if (DashboardPanel.SizeX < 6 && DashboardPanel.SizeY <= 3)
                    {
                        return 1;
                    }
                    else if (DashboardPanel.SizeX < 6 && DashboardPanel.SizeY <= 4)
                    {
                        return 2;
                    }
                    else
                    {
                        return 3;
                    }
                }
            }

            return 3;
        }

        /// <summary>
        /// Sequence numbers are fixed literals at each call site so Blazor's diff can match frames
        /// across renders; the small layout and each sentence template use their own ranges.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", PanelInstanceId);
            builder.AddAttribute(2, "class", "tw-h-full tw-p-4 tw-flex tw-flex-col " + DefaultCSS);
            builder.AddAttribute(3, "style", StyleText);

            // Error takes precedence over everything, and after that HasExecuted decides between
            // the content and a pending status.
            if (Error)
            {
                builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Error.GeneralErrorComponent>(4);
                builder.AddAttribute(5, "AdditionalMessage", "Panel:" + ErrorMessage);
                builder.CloseComponent();
            }
            else if (HasExecuted)
            {
                if (!Refresh)
                {
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", " tw-h-full tw-px-4 tw-bg-background");

                    if (IsPanelSmall())
                    {
                        BuildSmallPanel(builder);
                    }
                    else
                    {
                        // Items receives a materialized list, so the Take from LoadData is
                        // evaluated here; a null CaseStats passes null.
                        builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Container.Page.PageContainer<SingleStats>>(8);
                        builder.AddAttribute(9, "Items", CaseStats?.ToList());
                        builder.AddAttribute(10, "Title", Title);
                        builder.AddAttribute(11, "MaxCount", GetMaxCountByPanelSize());
                        // Each stat is rendered by BuildStatSentence into the builder that
                        // PageContainer supplies for that item.
                        builder.AddAttribute(12, "ChildTemplate", (RenderFragment<SingleStats>)(stat => statBuilder => BuildStatSentence(statBuilder, stat)));
                        builder.CloseComponent();
                    }

                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Status.GeneralStatusComponent>(13);
                builder.AddAttribute(14, "StatusMessage", "Pending Execution");
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        private void BuildSmallPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-flex tw-flex-col tw-px-8 tw-space-y-4 tw-h-full tw-justify-center");

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "tw-text-center tw-text-xl tw-font-bold");
            builder.AddAttribute(24, "style", "color:" + PanelTitleColor);
            builder.AddContent(25, Title);
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex tw-flex-col tw-space-y-2");

            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "tw-text-center tw-text-3xl tw-font-Poppins");
            // Shows the number of stats left after the MaxRows trim; a null CaseStats renders
            // empty content.
            builder.AddContent(30, (object)CaseStats?.Count());
            builder.CloseElement();

            builder.AddMarkupContent(31, "<span class=\"tw-text-center tw-text-sm tw-italic\">Total Recommendations</span>");

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds one row: a left column with the column's display name and value, and a right
        /// column of three sentences whose order depends on HighestValue. Example:
        /// FractionExplained 0.4567, Likelihood 0.123 and RiskRatio 1.876 give 45.7%, 12.3% and
        /// 1.88 times, formatted with the current culture.
        /// </summary>
        private void BuildStatSentence(RenderTreeBuilder builder, SingleStats stat)
        {
            bool highestValue = DisplaySettings?.HighestValue ?? false;
            string fractionExplained = $"{Math.Round(stat.FractionExplained * 100d, 1)}%";
            string likelihood = $"{Math.Round(stat.Likelihood * 100d, 1)}%";
            // Starts with a space because it is appended straight after the likelihood percentage.
            string casesWithOutcome = $" of cases ({stat.CaseCountCategoryWithOutcome} out of {stat.CaseCountCategory}) have {OutcomeName}";
            string riskIncrease = $"Likelihood of {OutcomeName} increases {Math.Round(stat.RiskRatio, 2)} times";

            builder.OpenElement(40, "div");
            // The divider color follows the metric that leads the sentences: FractionExplained
            // when HighestValue is set, Likelihood otherwise.
            builder.AddAttribute(41, "class", "tw-flex tw-px-2 tw-space-x-2 tw-divide-x-4 " + (highestValue ? GetCasesStyle(stat) : GetLikelihoodStyle(stat)));

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "tw-flex tw-flex-col tw-px-2 tw-w-1/3");

            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "tw-font-bold tw-text-sm tw-font-Poppins tw-break-words tw-pb-1");
            builder.AddContent(46, GetDisplayName(stat));
            builder.AddContent(47, ":");
            builder.CloseElement();

            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "tw-font-bold tw-text-sm tw-font-Poppins tw-break-words tw-pb-2 ");
            builder.AddContent(50, stat.ColumnValue);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "tw-flex tw-flex-col tw-flex-1 tw-space-y-2 tw-px-2");

            // HighestValue puts the explained share first; the other branch leads with the bold
            // likelihood and ends with the explained share.
            if (highestValue)
            {
                builder.OpenElement(53, "p");
                builder.AddAttribute(54, "class", "tw-text-sm");
                builder.AddContent(55, "Explains ");
                builder.OpenElement(56, "b");
                builder.AddContent(57, fractionExplained);
                builder.CloseElement();
                builder.AddContent(58, " of cases with " + OutcomeName);
                builder.CloseElement();

                builder.OpenElement(59, "p");
                builder.AddAttribute(60, "class", "tw-text-sm");
                builder.AddContent(61, likelihood + casesWithOutcome);
                builder.CloseElement();

                builder.OpenElement(62, "p");
                builder.AddAttribute(63, "class", "tw-text-sm");
                builder.AddContent(64, riskIncrease);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(65, "p");
                builder.AddAttribute(66, "class", "tw-text-sm");
                builder.OpenElement(67, "b");
                builder.AddContent(68, likelihood);
                builder.CloseElement();
                builder.AddContent(69, casesWithOutcome);
                builder.CloseElement();

                builder.OpenElement(70, "p");
                builder.AddAttribute(71, "class", "tw-text-sm");
                builder.AddContent(72, riskIncrease);
                builder.CloseElement();

                builder.OpenElement(73, "p");
                builder.AddAttribute(74, "class", "tw-text-sm");
                builder.AddContent(75, $"Explains {fractionExplained} of cases with {OutcomeName}");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
