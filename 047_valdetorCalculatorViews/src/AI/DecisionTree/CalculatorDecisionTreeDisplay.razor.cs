/*
 * Shows the results of a decision-tree calculator block in four displays: a sentence summary, all
 * stats, outcome likelihood and outcome value. Each table display can be viewed as a grid or a
 * chart. Settings are first read from the dashboard selector or the block's stored JSON, with
 * defaults when these are empty. After the first render the data is loaded from the block's output
 * and shaped for the selected display; grid tables are taken from the output as is, while chart
 * tables are built from them with extra tooltip and label columns. User changes to display, view
 * or sort are written back to the block as JSON and rebuild the data. Re-running the block resets
 * the settings but keeps the chosen view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.AMCharts.Components;
using valdetor.BlockViews;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Studio.Blazor.SimpleComponents.Container.Page;
using valdetor.Studio.Blazor.Grid;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.SuperCharts;

namespace valdetor.CalculatorViews.AI.DecisionTree
{
    public partial class CalculatorDecisionTreeDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// These suffixes are appended to a value column name to make the chart's tooltip and
        /// bullet-label columns. For example, "Remaining" becomes "RemainingTooltip" and
        /// "RemainingBulletLabel".
        /// </summary>
        private const string CHART_TOOLTIP_COLUMNNAME_SUFFIX = "Tooltip";
        private const string CHART_BULLET_LABEL_COLUMNNAME_SUFFIX = "BulletLabel";

        /// <summary>
        /// Column names read from the output tables and reused in the chart tables. They must match
        /// the names the calculator output produces, or the casts and indexers below throw.
        /// </summary>
        private const string Likelihood = "Likelihood";
        private const string CategoryWithOutcome = "CaseCountCategoryWithOutcome";
        private const string CategoryPercent = "CategoryPercent";
        private const string FractionExplained = "FractionExplained";
        private const string Score = "Score";
        private const string CategoryTotal = "CaseCountCategory";

        /// <summary>
        /// These defaults hold the same names as Likelihood, CategoryWithOutcome and Score. Each
        /// one must also appear in that display's sort dictionary, so the chart and grid sort by a
        /// column that exists.
        /// </summary>
        private const string DEFAULT_SORT_COLUMN_OUTCOMELIKELIHOOD = "Likelihood";
        private const string DEFAULT_SORT_COLUMN_OUTCOMEVALUE = "CaseCountCategoryWithOutcome";
        private const string DEFAULT_SORT_COLUMN_STATS = "Score";

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// Set in SetData from the executed block. Its OutcomeName drives the sentence titles and
        /// the chart captions.
        /// </summary>
        CalculatorDecisionTree Calculator { get; set; }
        bool Ready { get; set; }
        /// <summary>
        /// The case view read from the clicked grid row's "CaseView" field; it is sent with the
        /// show-data event.
        /// </summary>
        SuperCaseView FilteredData { get; set; }

        /// <summary>
        /// The view names offered to the user, built from the Grid and Chart enum values.
        /// </summary>
        List<string> ValidViews { get; set; }
        /// <summary>
        /// Maps each label shown to the user to its display enum value.
        /// </summary>
        Dictionary<string, DecisionTreeDisplays> ValidDisplays { get; set; }

        List<SingleStats> Stats { get; set; }
        CalculatorDecisionTreeDisplaySettings DisplaySettings { get; set; }
        /// <summary>
        /// Stays true only while one render is queued after a display, view or chart-sort change,
        /// and is then cleared.
        /// </summary>
        bool ResetChartUI { get; set; }
        string CategoryColumn { get; set; }
        List<string> ValueColumns { get; set; }
        bool Recommending { get; set; }
        /// <summary>
        /// The sort choices for the current display, mapping a label to a column name.
        /// SetDataForDisplay sets it to null for Sentence. SortChartData falls back to its first
        /// entry.
        /// </summary>
        Dictionary<string, string> ValidSortColumns { get; set; }

        CalculatorDecisionTreeOutput Output { get; set; }
        string ShowDataTitle { get; set; }
        /// <summary>
        /// Passed to the grid: the column and direction to sort by. SetSortOption fills it in from
        /// DisplaySettings.
        /// </summary>
        GridSortResult SortOption { get; set; }
        /// <summary>
        /// Holds at most one style, which makes the first column of the current grid clickable.
        /// </summary>
        List<SuperDataTableLinkColumnStyle> Links { get; set; }

        // Display variables 
        #region Sentence

        List<SingleStats> LikelihoodStats { get; set; }
        /// <summary>
        /// Filled once from the output's highest-case stats and kept until SetData clears it.
        /// </summary>
        List<SingleStats> CaseStats { get; set; }

        string LikelihoodStatsTitle { get; set; }
        string CaseStatsTitle { get; set; }
        string OutcomeName { get; set; }

        #endregion

        #region Stats

        /// <summary>
        /// The grid table comes straight from the output. The chart table is derived from the grid
        /// table's rows that are used.
        /// </summary>
        DataTable StatsGridData { get; set; }
        DataTable StatsChartData { get; set; }

        /// <summary>
        /// Sort labels for the Stats display. Priority maps to the Score column.
        /// </summary>
        Dictionary<string, string> ValidStatsSortColumns { get; set; }

        #endregion

        #region Outcome Likelihood

        DataTable OutcomeLikelihoodGridData { get; set; }
        DataTable OutcomeLikelihoodChartData { get; set; }

        Dictionary<string, string> ValidOutcomeLikelihoodSortColumns { get; set; }

        #endregion

        #region Outcome Value

        DataTable OutcomeValueGridData { get; set; }
        DataTable OutcomeValueChartData { get; set; }

        Dictionary<string, string> ValidOutcomeValueSortColumns { get; set; }

        #endregion

        /// <summary>
        /// When the component is bound to a block, this creates empty settings, a sort option and
        /// links so later code can assume they exist. It subscribes to block execution and builds
        /// the fixed lists of displays, views and sort columns. Data is not loaded here; that waits
        /// for the first render.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    DisplaySettings = new CalculatorDecisionTreeDisplaySettings();
                    SortOption = new GridSortResult();
                    Links = new List<SuperDataTableLinkColumnStyle>();

                    // Dispose removes this handler again. Without that, the block would keep
                    // calling into a disposed component.
                    ExistingBlock.ExecutedEvent += HandleOnBlockExecuted;
                    SetValidDisplays();
                    SetValidViews();
                    SetValidSortedColumns();
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // Loading runs on a thread-pool task so the first render is not blocked. Ready
                    // is set before the re-render so the view can switch from its waiting state.
                    Task.Run(async () =>
                    {
                        SetData();
                        SetDataForDisplay();
                        Ready = true;
                        await Task.Delay(1);
                        // InvokeAsync moves StateHasChanged back onto the renderer's context,
                        // because this task runs off it.
                        await InvokeAsync(StateHasChanged);
                    });
                }
                catch (Exception error)
                {
                    RaiseException(error);
                }
            }
        }

        /// <summary>
        /// Chooses the sort choices for the selected display and fills its data. For table displays
        /// the order is: load the grid table, apply the grid sort and link settings to it, then
        /// build the chart table from it. The chart step needs the grid table to be loaded first.
        /// </summary>
        private void SetDataForDisplay()
        {
            try
            {
                if (DisplaySettings != null)
                {
                    switch (DisplaySettings.SelectedDisplay)
                    {
                        // The sentence display has no sort choices, so ValidSortColumns is cleared
                        // for it.
                        case DecisionTreeDisplays.Sentence:
                            ValidSortColumns = null;
                            SetSentenceData();
                            break;
                        case DecisionTreeDisplays.Stats:
                            ValidSortColumns = ValidStatsSortColumns;
                            SetStatsGridData();
                            SetDisplayGridSettings(StatsGridData);
                            SetStatsChartData();
                            break;
                        case DecisionTreeDisplays.OutcomeLikelihood:
                            ValidSortColumns = ValidOutcomeLikelihoodSortColumns;
                            SetOutcomeLikelihoodGridData();
                            SetDisplayGridSettings(OutcomeLikelihoodGridData);
                            SetOutcomeLikelihoodChartData();
                            break;
                        case DecisionTreeDisplays.OutcomeValue:
                            ValidSortColumns = ValidOutcomeValueSortColumns;
                            SetOutcomeValueGridData();
                            SetDisplayGridSettings(OutcomeValueGridData);
                            SetOutcomeValueChartData();
                            break;
                    }

                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// The order here is the order the options are offered in.
        /// </summary>
        private void SetValidViews()
        {
            ValidViews = new List<string>
            {
                DecisionTreeViews.Grid.ToString(),
                DecisionTreeViews.Chart.ToString()
            };
        }

        /// <summary>
        /// The keys are the labels shown to the user. The values are parsed back as enum names in
        /// HandleOnDisplayChanged.
        /// </summary>
        private void SetValidDisplays()
        {
            ValidDisplays = new Dictionary<string, DecisionTreeDisplays>()
            {
                { "Sentence", DecisionTreeDisplays.Sentence },
                { "All Stats", DecisionTreeDisplays.Stats },
                { "Outcome Likelihood", DecisionTreeDisplays.OutcomeLikelihood },
                { "Outcome Value", DecisionTreeDisplays.OutcomeValue }
            };
        }

        /// <summary>
        /// Reloads everything from the block. It clears the cached grid, stats-chart and sentence
        /// data so the lazy setters load them again. It then reads the calculator and its output
        /// and keeps only used stats, ordered by descending Score. Last, it reloads the display
        /// settings.
        /// </summary>
        private void SetData()
        {
            try
            {
                // The Set...Data methods only fill these when they are null. Clearing them here
                // makes them load again from the new output.
                StatsGridData = null;
                StatsChartData = null;
                LikelihoodStats = null;
                CaseStats = null;
                OutcomeLikelihoodGridData = null;
                OutcomeValueGridData = null;

                // The cast expects a CalculatorBlock. With any other block type, reading
                // Calculator throws, and the catch below reports the error.
                var block = ExistingBlock as CalculatorBlock;
                Calculator = block.Calculator;
                Output = block?.OutputData as CalculatorDecisionTreeOutput;

                // When OrderedStats is null, Stats stays null instead of becoming an empty list.
                Stats = Output.OrderedStats?
                    .Where(s => s.IsUsed)
                    .OrderByDescending((s) => s.Score)
                    .ToList();

                // Settings must be loaded before the title is chosen, because the title depends on
                // the selected display.
                SetDisplaySettings();
                SetShowDataTitle(DisplaySettings.SelectedDisplay);
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Loads the output table named "Outcome Likelihood", but only when that display is
        /// selected, the output has tables and nothing is cached yet. It stays null when no table
        /// has that name.
        /// </summary>
        private void SetOutcomeLikelihoodGridData()
        {
            if (DisplaySettings != null &&
                DisplaySettings.SelectedDisplay == DecisionTreeDisplays.OutcomeLikelihood &&
                Output != null &&
                OutcomeLikelihoodGridData == null &&
                Output.TableCount > 0)
            {
                OutcomeLikelihoodGridData = Output.Tables?.FirstOrDefault(t => t.TableName.Equals("Outcome Likelihood"));
            }
        }

        private void SetOutcomeValueGridData()
        {
            if (DisplaySettings != null &&
                DisplaySettings.SelectedDisplay == DecisionTreeDisplays.OutcomeValue &&
                Output != null &&
                OutcomeValueGridData == null &&
                Output.TableCount > 0)
            {
                OutcomeValueGridData = Output.Tables?.FirstOrDefault(t => t.TableName.Equals("Outcome Value"));
            }
        }

        /// <summary>
        /// Builds the two sentence lists and their titles. When the calculator has no outcome name,
        /// the text "selected outcome" is used, so a title reads "Highest likelihood of selected
        /// outcome".
        /// </summary>
        private void SetSentenceData()
        {
            if (DisplaySettings != null && DisplaySettings.SelectedDisplay == DecisionTreeDisplays.Sentence && Output != null)
            {
                if (Calculator != null && !string.IsNullOrEmpty(Calculator.OutcomeName))
                {
                    OutcomeName = Calculator.OutcomeName;
                }
                else
                {
                    OutcomeName = "selected outcome";
                }

                // Each list is fetched once and kept until SetData clears it. The title is set
                // only alongside its list.
                if (LikelihoodStats == null)
                {
                    LikelihoodStats = Output.GetHighestLikelihoodStats().ToList();
                    LikelihoodStatsTitle = $"Highest likelihood of {OutcomeName}";
                }

                if (CaseStats == null)
                {
                    CaseStats = Output.GetHighestNumberOfCasesStats().ToList();
                    CaseStatsTitle = $"Highest number of cases with {OutcomeName}";
                }
            }
        }

        /// <summary>
        /// Returns the display name of the stat's column from its case view's log. When the log has
        /// no such column, it falls back to the stat's category text.
        /// </summary>
        private string GetDisplayName(SingleStats stat)
        {
            var column = stat.CaseView.Log.GetColumn(stat.ColumnName);
            if (column != null)
            {
                return column.DisplayName;
            }
            return stat.Category;
        }

        /// <summary>
        /// Uses the output's first table as the stats grid. It loads only when the Stats display is
        /// selected and no table is cached.
        /// </summary>
        private void SetStatsGridData()
        {
            if (DisplaySettings != null &&
                DisplaySettings.SelectedDisplay == DecisionTreeDisplays.Stats &&
                Output != null &&
                StatsGridData == null &&
                Output.TableCount > 0)
            {
                StatsGridData = Output.GetFirstTable();
            }
        }

        /// <summary>
        /// Nothing is applied when no sort column is stored, such as the sentence default of an
        /// empty string. When the named column is not in the table, the Columns indexer returns
        /// null, and the sort option gets a null column.
        /// </summary>
        private void SetDisplayGridSettings(DataTable table)
        {
            if (DisplaySettings != null && table != null)
            {
                if (!string.IsNullOrEmpty(DisplaySettings.SortedColumn))
                {
                    SetSortOption(table.Columns[DisplaySettings.SortedColumn]);
                    // The first column is made the link column. Clicking it opens that row's
                    // cases.
                    SetLinkColumn(table.Columns[0]);
                }
            }
        }

        /// <summary>
        /// Builds the stats chart table from the stats grid rows where IsUsed is true. This happens
        /// only when the chart view is selected and no chart table is cached. CategoryColumn and
        /// ValueColumns are set before the guard, so the view sees the right names even when no
        /// chart table is built.
        /// </summary>
        private void SetStatsChartData()
        {
            CategoryColumn = "Category";
            ValueColumns = new List<string> { "LikelihoodValueFromTotal", "Remaining" };
            if (DisplaySettings != null &&
                DisplaySettings.SelectedDisplay == DecisionTreeDisplays.Stats &&
                DisplaySettings.SelectedView == DecisionTreeViews.Chart &&
                StatsGridData != null &&
                StatsChartData == null)
            {
                var outcomeNameExists = !string.IsNullOrEmpty(Calculator.OutcomeName);

                // The outcome caption capitalises the outcome name, and the remaining caption puts
                // "No " before it. Example: "churn" gives "Churn" and "No churn", while "Churn"
                // gives "Churn" and "No Churn". With no name, the captions are "Likelihood of
                // outcome for category" and "Remaining".
                var categoryColumnCaption = outcomeNameExists ? char.IsUpper(Calculator.OutcomeName.First<char>()) ? Calculator.OutcomeName : Calculator.OutcomeName.First<char>().ToString().ToUpper() + Calculator.OutcomeName.Substring(1) : "Likelihood of outcome for category";
                var remainingColumnCaption = outcomeNameExists ? char.IsUpper(Calculator.OutcomeName.First<char>()) ? $"No {Calculator.OutcomeName}" : $"No {Calculator.OutcomeName.First<char>().ToString().ToLower() + Calculator.OutcomeName.Substring(1)}" : "Remaining";
                BuildStatsChartData(categoryColumnCaption, remainingColumnCaption);
                foreach (DataRow row in StatsGridData.Rows)
                {
                    if ((bool)row["IsUsed"])
                    {
                        // Worked example: CategoryPercent 0.4 and Likelihood 0.25 give
                        // outcomeValue 0.1 and remaining 0.3. These two stacked bars add up to the
                        // category's share of 0.4. The tooltips then read 25% and 75%.
                        var categoryCasePercent = (double)row[CategoryPercent];
                        var categoryLikelihood = (double)row[Likelihood];
                        var outcomeValue = categoryCasePercent * categoryLikelihood;
                        var outcomePercent = Math.Round(categoryLikelihood * 100, 1);

                        var remaining = categoryCasePercent - outcomeValue;
                        var chartDataRow = StatsChartData.NewRow();
                        chartDataRow[CategoryColumn] = row[CategoryColumn];
                        chartDataRow[ValueColumns[0]] = outcomeValue;
                        chartDataRow[ValueColumns[1]] = remaining;
                        chartDataRow[Likelihood] = categoryLikelihood;
                        chartDataRow[Score] = row[Score];
                        chartDataRow[FractionExplained] = row[FractionExplained];
                        chartDataRow[ValueColumns[0] + CHART_TOOLTIP_COLUMNNAME_SUFFIX] = $"{categoryColumnCaption} [bold]({outcomePercent}%)";
                        chartDataRow[ValueColumns[1] + CHART_TOOLTIP_COLUMNNAME_SUFFIX] = $"{remainingColumnCaption} [bold]({Math.Round(100 - outcomePercent, 1)}%)";
                        chartDataRow[ValueColumns[0] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX] = $"{categoryColumnCaption}: {outcomePercent}%";
                        // When the likelihood rounds to 100% or more, the remaining bar has
                        // nothing to show, so its label is left empty.
                        chartDataRow[ValueColumns[1] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX]
                            = (outcomePercent >= 100) ? string.Empty : $"{remainingColumnCaption}: {Math.Round(100 - outcomePercent, 1)}%";
                        StatsChartData.Rows.Add(chartDataRow);
                    }
                }

                // The sort is applied once the rows are added. It replaces the table with a new
                // sorted copy.
                StatsChartData = SortChartData(StatsChartData, DisplaySettings.SortedColumn, DisplaySettings.IsAsc);
            }
        }

        /// <summary>
        /// Creates the empty chart table. There is the category text column, two double value
        /// columns whose captions are the outcome and remaining captions, Likelihood, Score as int
        /// and FractionExplained. Four string columns hold the tooltip and bullet-label text for
        /// each value column.
        /// </summary>
        private void BuildStatsChartData(string categoryColumnCaption, string remainingColumnCaption)
        {
            StatsChartData = new DataTable();
            StatsChartData.Columns.Add(CategoryColumn);
            var outcomeColumn = new DataColumn(ValueColumns[0], typeof(double));
            outcomeColumn.Caption = categoryColumnCaption;
            StatsChartData.Columns.Add(outcomeColumn);
            var remainingColumn = new DataColumn(ValueColumns[1], typeof(double));
            remainingColumn.Caption = remainingColumnCaption;
            StatsChartData.Columns.Add(remainingColumn);
            StatsChartData.Columns.Add(Likelihood, typeof(double));
            StatsChartData.Columns.Add(Score, typeof(int));
            StatsChartData.Columns.Add(FractionExplained, typeof(double));

            // Column names for tooltips and bullets
            StatsChartData.Columns.Add(ValueColumns[0] + CHART_TOOLTIP_COLUMNNAME_SUFFIX, typeof(string));
            StatsChartData.Columns.Add(ValueColumns[1] + CHART_TOOLTIP_COLUMNNAME_SUFFIX, typeof(string));
            StatsChartData.Columns.Add(ValueColumns[0] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX, typeof(string));
            StatsChartData.Columns.Add(ValueColumns[1] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX, typeof(string));
        }

        /// <summary>
        /// Same pattern as the stats chart, but every row of the outcome-likelihood grid is used
        /// and no IsUsed check is made. The value columns are "OutcomeLikelihood" and "Remaining".
        /// </summary>
        private void SetOutcomeLikelihoodChartData()
        {
            CategoryColumn = "Category";
            ValueColumns = new List<string> { "OutcomeLikelihood", "Remaining" };
            if (DisplaySettings != null &&
                DisplaySettings.SelectedDisplay == DecisionTreeDisplays.OutcomeLikelihood &&
                DisplaySettings.SelectedView == DecisionTreeViews.Chart &&
                OutcomeLikelihoodGridData != null &&
                OutcomeLikelihoodChartData == null)
            {
                var outcomeNameExists = !string.IsNullOrEmpty(Calculator.OutcomeName);

                var categoryColumnCaption = outcomeNameExists ? char.IsUpper(Calculator.OutcomeName.First<char>()) ? Calculator.OutcomeName : Calculator.OutcomeName.First<char>().ToString().ToUpper() + Calculator.OutcomeName.Substring(1) : "Likelihood of outcome for category";
                var remainingColumnCaption = outcomeNameExists ? char.IsUpper(Calculator.OutcomeName.First<char>()) ? $"No {Calculator.OutcomeName}" : $"No {Calculator.OutcomeName.First<char>().ToString().ToLower() + Calculator.OutcomeName.Substring(1)}" : "Remaining";
                BuildOutcomeLikelihoodChartData(categoryColumnCaption, remainingColumnCaption);
                
                foreach (DataRow row in OutcomeLikelihoodGridData.Rows)
                {
                    // The two bars are the likelihood and its complement, so they stack to 1. For
                    // example, 0.35 gives 0.65, with tooltips of 35% and 65%.
                    var categoryLikelihood = (double)row[Likelihood];
                    var outcomePercent = Math.Round(categoryLikelihood * 100, 1);

                    var chartDataRow = OutcomeLikelihoodChartData.NewRow();
                    chartDataRow[CategoryColumn] = row[CategoryColumn];
                    chartDataRow[ValueColumns[0]] = categoryLikelihood;
                    chartDataRow[ValueColumns[1]] = 1 - categoryLikelihood;
                    chartDataRow[Likelihood] = categoryLikelihood;
                    chartDataRow[FractionExplained] = row[FractionExplained];
                    chartDataRow[ValueColumns[0] + CHART_TOOLTIP_COLUMNNAME_SUFFIX] = $"{categoryColumnCaption} [bold]({outcomePercent}%)";
                    chartDataRow[ValueColumns[1] + CHART_TOOLTIP_COLUMNNAME_SUFFIX] = $"{remainingColumnCaption} [bold]({Math.Round(100 - outcomePercent, 1)}%)";
                    chartDataRow[ValueColumns[0] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX] = $"{categoryColumnCaption}: {outcomePercent}%";
                    chartDataRow[ValueColumns[1] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX]
                        = (outcomePercent >= 100) ? string.Empty : $"{remainingColumnCaption}: {Math.Round(100 - outcomePercent, 1)}%";
                    OutcomeLikelihoodChartData.Rows.Add(chartDataRow);
                }

                OutcomeLikelihoodChartData = SortChartData(OutcomeLikelihoodChartData, DisplaySettings.SortedColumn, DisplaySettings.IsAsc);
            }
        }

        private void BuildOutcomeLikelihoodChartData(string categoryColumnCaption, string remainingColumnCaption)
        {
            OutcomeLikelihoodChartData = new DataTable();
            OutcomeLikelihoodChartData.Columns.Add(CategoryColumn);
            var outcomeColumn = new DataColumn(ValueColumns[0], typeof(double));
            outcomeColumn.Caption = categoryColumnCaption;
            OutcomeLikelihoodChartData.Columns.Add(outcomeColumn);
            var remainingColumn = new DataColumn(ValueColumns[1], typeof(double));
            remainingColumn.Caption = remainingColumnCaption;
            OutcomeLikelihoodChartData.Columns.Add(remainingColumn);
            OutcomeLikelihoodChartData.Columns.Add(Likelihood, typeof(double));
            OutcomeLikelihoodChartData.Columns.Add(FractionExplained, typeof(double));

            // Column names for tooltips and bullets
            OutcomeLikelihoodChartData.Columns.Add(ValueColumns[0] + CHART_TOOLTIP_COLUMNNAME_SUFFIX, typeof(string));
            OutcomeLikelihoodChartData.Columns.Add(ValueColumns[1] + CHART_TOOLTIP_COLUMNNAME_SUFFIX, typeof(string));
            OutcomeLikelihoodChartData.Columns.Add(ValueColumns[0] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX, typeof(string));
            OutcomeLikelihoodChartData.Columns.Add(ValueColumns[1] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX, typeof(string));
        }

        /// <summary>
        /// Builds the outcome-value chart from the grid's case counts rather than fractions. The
        /// outcome bar is the number of cases with the outcome, and the remaining bar is the rest
        /// of the category's cases.
        /// </summary>
        private void SetOutcomeValueChartData()
        {
            CategoryColumn = "Category";
            ValueColumns = new List<string> { "OutcomeValue", "Remaining" };
            if (DisplaySettings != null &&
                DisplaySettings.SelectedDisplay == DecisionTreeDisplays.OutcomeValue &&
                DisplaySettings.SelectedView == DecisionTreeViews.Chart &&
                OutcomeValueGridData != null &&
                OutcomeValueChartData == null)
            {
                var outcomeNameExists = !string.IsNullOrEmpty(Calculator.OutcomeName);

                var categoryColumnCaption = outcomeNameExists ? char.IsUpper(Calculator.OutcomeName.First<char>()) ? Calculator.OutcomeName : Calculator.OutcomeName.First<char>().ToString().ToUpper() + Calculator.OutcomeName.Substring(1) : "Number of outcome for category";
                var remainingColumnCaption = outcomeNameExists ? char.IsUpper(Calculator.OutcomeName.First<char>()) ? $"No {Calculator.OutcomeName}" : $"No {Calculator.OutcomeName.First<char>().ToString().ToLower() + Calculator.OutcomeName.Substring(1)}" : "Remaining";
                BuildOutcomeValueChartData(categoryColumnCaption, remainingColumnCaption);
                foreach (DataRow row in OutcomeValueGridData.Rows)
                {
                    // Both counts are unboxed as int, so the source columns must hold int values.
                    // Example: 120 cases with 30 outcomes give bars of 30 and 90, with labels "…:
                    // 30" and "…: 90".
                    var categoryTotal = (int)row[CategoryTotal];
                    var outcomeValue = (int)row[CategoryWithOutcome];
                    var remaining = categoryTotal - outcomeValue;
                    var chartDataRow = OutcomeValueChartData.NewRow();
                    chartDataRow[CategoryColumn] = row[CategoryColumn];
                    chartDataRow[ValueColumns[0]] = outcomeValue;
                    chartDataRow[ValueColumns[1]] = remaining;
                    chartDataRow[CategoryWithOutcome] = outcomeValue;
                    chartDataRow[FractionExplained] = row[FractionExplained];
                    chartDataRow[ValueColumns[0] + CHART_TOOLTIP_COLUMNNAME_SUFFIX] = $"{categoryColumnCaption} [bold]({outcomeValue})";
                    chartDataRow[ValueColumns[1] + CHART_TOOLTIP_COLUMNNAME_SUFFIX] = $"{remainingColumnCaption} [bold]({remaining})";
                    chartDataRow[ValueColumns[0] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX] = $"{categoryColumnCaption}: {outcomeValue}";
                    // The remaining label is left empty when no cases are left without the
                    // outcome.
                    chartDataRow[ValueColumns[1] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX]
                        = (remaining <= 0) ? string.Empty : $"{remainingColumnCaption}: {remaining}";
                    OutcomeValueChartData.Rows.Add(chartDataRow);
                }

                OutcomeValueChartData = SortChartData(OutcomeValueChartData, DisplaySettings.SortedColumn, DisplaySettings.IsAsc);
            }
        }

        /// <summary>
        /// Same layout as the other chart tables, except the kept column is
        /// CaseCountCategoryWithOutcome instead of Likelihood. The int counts are stored in double
        /// columns.
        /// </summary>
        private void BuildOutcomeValueChartData(string categoryColumnCaption, string remainingColumnCaption)
        {
            OutcomeValueChartData = new DataTable();
            OutcomeValueChartData.Columns.Add(CategoryColumn);
            var outcomeColumn = new DataColumn(ValueColumns[0], typeof(double));
            outcomeColumn.Caption = categoryColumnCaption;
            OutcomeValueChartData.Columns.Add(outcomeColumn);
            var remainingColumn = new DataColumn(ValueColumns[1], typeof(double));
            remainingColumn.Caption = remainingColumnCaption;
            OutcomeValueChartData.Columns.Add(remainingColumn);
            OutcomeValueChartData.Columns.Add(CategoryWithOutcome, typeof(double));
            OutcomeValueChartData.Columns.Add(FractionExplained, typeof(double));

            // Column names for tooltips and bullets
            OutcomeValueChartData.Columns.Add(ValueColumns[0] + CHART_TOOLTIP_COLUMNNAME_SUFFIX, typeof(string));
            OutcomeValueChartData.Columns.Add(ValueColumns[1] + CHART_TOOLTIP_COLUMNNAME_SUFFIX, typeof(string));
            OutcomeValueChartData.Columns.Add(ValueColumns[0] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX, typeof(string));
            OutcomeValueChartData.Columns.Add(ValueColumns[1] + CHART_BULLET_LABEL_COLUMNNAME_SUFFIX, typeof(string));
        }

        /// <summary>
        /// Maps a stat's priority text to a divider style class. Any other value, null included,
        /// gets an empty class.
        /// </summary>
        private string GetStatPriorityStyle(string priority)
        {
            switch (priority)
            {
                case "High":
                    return "tw-divide-danger";
                case "Medium":
                    return "tw-divide-yellow-500";
                case "Low":
                    return "tw-divide-blue-500";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Three bands: above 0.5, above 0.2 up to 0.5, and everything else. Exactly 0.2 falls into
        /// the last band, and so does 0.5000001 into the first.
        /// </summary>
        private string GetCasesStyle(SingleStats singleStats)
        {
            if (singleStats.FractionExplained > 0.5)
            {
                return "tw-divide-danger";
            }
            else if (singleStats.FractionExplained > 0.2 && singleStats.FractionExplained <= 0.5)
            {
                return "tw-divide-yellow-500";
            }

            return "tw-divide-blue-500";
        }

        /// <summary>
        /// Uses the same bands as GetCasesStyle, but applied to Likelihood.
        /// </summary>
        private string GetLikelihoodStyle(SingleStats singleStats)
        {
            if (singleStats.Likelihood > 0.5)
            {
                return "tw-divide-danger";
            }
            else if (singleStats.Likelihood>0.2 && singleStats.Likelihood <= 0.5)
            {
                return "tw-divide-yellow-500";
            }

            return "tw-divide-blue-500";
        }

        /// <summary>
        /// On a dashboard, the settings come from the selector's JSON. Otherwise they come from the
        /// block's stored JSON. In both cases an empty string means defaults. If the JSON fails to
        /// parse, the error is reported and the earlier settings object stays in place.
        /// </summary>
        private void SetDisplaySettings()
        {
            try
            {
                if (IsDisplayingOnDashboard)
                {
                    if (!string.IsNullOrEmpty(FullCalculatorSelector?.JsonText))
                    {
                        DisplaySettings = JsonSerializer.Deserialize<CalculatorDecisionTreeDisplaySettings>(FullCalculatorSelector.JsonText);
                    }
                    else
                    {
                        SetDefaultDisplaySettings();
                    }
                }
                else if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings))
                {
                    SetDefaultDisplaySettings();
                }
                else
                {
                    DisplaySettings = JsonSerializer.Deserialize<CalculatorDecisionTreeDisplaySettings>(ExistingBlock.DisplaySettings);
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// The defaults are the sentence display, with no grid or chart view and no sort column.
        /// </summary>
        private void SetDefaultDisplaySettings()
        {
            DisplaySettings = new CalculatorDecisionTreeDisplaySettings();
            DisplaySettings.SelectedView = DecisionTreeViews.None;
            DisplaySettings.SelectedDisplay = DecisionTreeDisplays.Sentence;
            SetDefaultGridSort();
        }

        private void SetDefaultGridSort()
        {
            DisplaySettings.SortedColumn = string.Empty;
            DisplaySettings.IsAsc = false;
        }

        /// <summary>
        /// Turns the stored IsAsc flag into the grid's sort direction for the given column.
        /// </summary>
        private void SetSortOption(DataColumn column)
        {
            SortOption.Column = column;
            SortOption.SortOrder = DisplaySettings.IsAsc ? GridSortOrder.Ascending : GridSortOrder.Descending;
        }

        /// <summary>
        /// Replaces any earlier link. The click handler reads only the first entry, so there must
        /// be exactly one.
        /// </summary>
        private void SetLinkColumn(DataColumn column)
        {
            if (Links != null && column != null)
            {
                Links.Clear();
                Links.Add(new SuperDataTableLinkColumnStyle
                {
                    ColumnName = column.ColumnName,
                    StlyeCSS = "tw-underline tw-cursor-pointer"
                });
            }
        }

        /// <summary>
        /// Builds the sort choices for each table display. The first entry in each is the fallback
        /// SortChartData uses when the stored column is missing from a chart table. That is Score
        /// for Stats, Likelihood for outcome likelihood and CaseCountCategoryWithOutcome for
        /// outcome value.
        /// </summary>
        private void SetValidSortedColumns()
        {
            ValidStatsSortColumns = new Dictionary<string, string>
            {
                { "Priority", Score },
                { "Likelihood", Likelihood },
                { "Percentage Explained", FractionExplained },
                { "Alphabetical", "Category" }
            };

            ValidOutcomeLikelihoodSortColumns = new Dictionary<string, string>
            {
                { "Likelihood", Likelihood },
                { "Percentage Explained", FractionExplained },
                { "Alphabetical", "Category" }
            };

            ValidOutcomeValueSortColumns = new Dictionary<string, string>
            {
                { "Outcome", CategoryWithOutcome },
                { "Percentage Explained", FractionExplained },
                { "Alphabetical", "Category" }
            };
        }

        /// <summary>
        /// The title is the name of the selected display's grid table, used for the show-data
        /// dialog. It is empty for the sentence display or when the table is not loaded yet.
        /// </summary>
        private void SetShowDataTitle(DecisionTreeDisplays display)
        {
            switch (display)
            {
                case DecisionTreeDisplays.Stats:
                    ShowDataTitle = StatsGridData?.TableName ?? string.Empty;
                    break;
                case DecisionTreeDisplays.OutcomeLikelihood:
                    ShowDataTitle = OutcomeLikelihoodGridData?.TableName ?? string.Empty;
                    break;
                case DecisionTreeDisplays.OutcomeValue:
                    ShowDataTitle = OutcomeValueGridData?.TableName ?? string.Empty;
                    break;
                default:
                    ShowDataTitle = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Clears the block's stored settings, so that SetData then falls back to defaults when not
        /// on a dashboard.
        /// </summary>
        private void ResetDisplaySettings(BaseBlock block)
        {
            try
            {
                if (block != null)
                {
                    block.DisplaySettings = string.Empty;
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Writes the settings to the block as JSON only when they changed or nothing was stored.
        /// They are published only after the first load has set Ready, so settings set during
        /// loading are stored without being published.
        /// </summary>
        private void UpdateBlockDisplaySettings()
        {
            try
            {
                if (DisplaySettings != null)
                {
                    var jsonData = JsonSerializer.Serialize(DisplaySettings);
                    if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings) ||
                        ExistingBlock.DisplaySettings != null && !ExistingBlock.DisplaySettings.Equals(jsonData))
                    {
                        ExistingBlock.DisplaySettings = jsonData;
                        if (Ready)
                            PublishDisplaySettings();
                    }
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Each table display starts sorted by its main measure in descending order. The sentence
        /// display gets no sort column.
        /// </summary>
        private void SetDefaultSortingByDisplay(DecisionTreeDisplays displayType)
        {
            if (DisplaySettings != null)
            {
                switch (displayType)
                {
                    case DecisionTreeDisplays.Stats:
                        DisplaySettings.SortedColumn = DEFAULT_SORT_COLUMN_STATS;
                        DisplaySettings.IsAsc = false;
                        break;
                    case DecisionTreeDisplays.OutcomeLikelihood:
                        DisplaySettings.SortedColumn = DEFAULT_SORT_COLUMN_OUTCOMELIKELIHOOD;
                        DisplaySettings.IsAsc = false;
                        break;
                    case DecisionTreeDisplays.OutcomeValue:
                        DisplaySettings.SortedColumn = DEFAULT_SORT_COLUMN_OUTCOMEVALUE;
                        DisplaySettings.IsAsc = false;
                        break;
                    case DecisionTreeDisplays.Sentence:
                        DisplaySettings.SortedColumn = "";
                        DisplaySettings.IsAsc = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Stores the grid's own sorted copy back into the current display's table, so later reads
        /// see the user's order. It then saves the sort column and direction.
        /// </summary>
        private void HandleOnGridSorted((string sortColumnName, bool sortAscending, DataTable gridData) args)
        {
            try
            {
                switch (DisplaySettings.SelectedDisplay)
                {
                    case DecisionTreeDisplays.Stats:
                        StatsGridData = args.gridData;
                        break;
                    case DecisionTreeDisplays.OutcomeLikelihood:
                        OutcomeLikelihoodGridData = args.gridData;
                        break;
                    case DecisionTreeDisplays.OutcomeValue:
                        OutcomeValueGridData = args.gridData;
                        break;
                }

                DisplaySettings.IsAsc = args.sortAscending;
                DisplaySettings.SortedColumn = args.sortColumnName;
                UpdateBlockDisplaySettings();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Handles the grid's header sort. It saves the column name and direction and updates
        /// SortOption so the grid shows the same sort after the next render.
        /// </summary>
        private void HandleOnGridSorted(GridSortResult args)
        {
            try
            {
                if (args != null)
                {
                    DisplaySettings.IsAsc = args.SortOrder == GridSortOrder.Ascending;
                    DisplaySettings.SortedColumn = args.Column.ColumnName;
                    SetSortOption(args.Column);
                    UpdateBlockDisplaySettings();
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Acts only on clicks in the single link column. The column name is compared exactly.
        /// </summary>
        private void HandleOnLinkClicked(GridSelectionResult args)
        {
            try
            {
                if (args != null && Links != null)
                {
                    var linkColumn = Links.FirstOrDefault()?.ColumnName;
                    if (args.Column != null && args.Column.ColumnName.Equals(linkColumn))
                    {
                        HandleOnLinkClicked((args.Column, args.Row));
                    }
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Reads the rows' cases from the "CaseView" field, which the output table must have. It
        /// then asks the session to open a dialog with those cases under the current table title. A
        /// click with no row or column clears FilteredData instead.
        /// </summary>
        private void HandleOnLinkClicked((DataColumn column, DataRow row) args)
        {
            try
            {
                if (args.row != null && args.column != null)
                {
                    FilteredData = args.row.Field<SuperCaseView>("CaseView");
                    SessionBus.Publish(new ShowDataDialogEvent
                    {
                        CaseView = FilteredData,
                        InvestigationId = InvestigationId,
                        Title = ShowDataTitle
                    });
                }
                else
                {
                    FilteredData = null;
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Parses the chosen view name. Text that does not parse is ignored. The view is switched,
        /// the data is rebuilt, and the settings are saved.
        /// </summary>
        private async Task HandleOnViewChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && Enum.TryParse(typeof(DecisionTreeViews), args.Value.ToString(), out var selectedView))
                {
                    DisplaySettings.SelectedView = (DecisionTreeViews)selectedView;
                    SetDataForDisplay();
                    UpdateBlockDisplaySettings();
                    // The flag is raised, a render is forced after a short delay, and the flag is
                    // then cleared. Rendering with the flag set before it is reset is what the
                    // view depends on.
                    ResetChartUI = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    ResetChartUI = false;
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Switches to the chosen display and reloads its data. The title is set after the data
        /// load so it can use the new table's name.
        /// </summary>
        private async Task HandleOnDisplayChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && Enum.TryParse(args.Value.ToString(), out DecisionTreeDisplays selectedValue))
                {
                    // The sentence display has no view. Leaving the sentence display starts on
                    // Grid. Moving between table displays keeps the current view.
                    if(selectedValue == DecisionTreeDisplays.Sentence)
                    {
                        DisplaySettings.SelectedView = DecisionTreeViews.None;
                    }
                    else if(DisplaySettings.SelectedDisplay == DecisionTreeDisplays.Sentence)
                    {
                        DisplaySettings.SelectedView = DecisionTreeViews.Grid;
                    }
                    DisplaySettings.SelectedDisplay = selectedValue;
                    // Each display change resets sorting to that display's default before the data
                    // and chart are built.
                    SetDefaultSortingByDisplay(DisplaySettings.SelectedDisplay);
                    SetDataForDisplay();
                    SetShowDataTitle(selectedValue);
                    UpdateBlockDisplaySettings();
                    ResetChartUI = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    ResetChartUI = false;
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private void HandleOnException(Exception ex)
        {
            RaiseException(ex);
        }

        /// <summary>
        /// Unsubscribes from the block's execution event so a block that outlives the component
        /// does not call back into it.
        /// </summary>
        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= HandleOnBlockExecuted;
            }
        }

        /// <summary>
        /// After the block runs again, the settings are reset and all data is reloaded, and only
        /// the chosen view is carried over. Without a dashboard, SetData falls back to defaults, so
        /// the display goes back to Sentence with the restored view. The rebuilt settings are then
        /// written back to the block.
        /// </summary>
        private void HandleOnBlockExecuted(BaseBlock block)
        {
            try
            {
                var viewSetting = DisplaySettings.SelectedView;
                ResetDisplaySettings(block);
                SetData();
                DisplaySettings.SelectedView = viewSetting;
                SetDataForDisplay();
                UpdateBlockDisplaySettings();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Builds a new recommendation from a stat. Its description is the stat's sentence, its
        /// priority comes from GetPriority, and it records the block's notebook and block IDs in
        /// the findings path. It is published so a dialog can open it; nothing is saved here.
        /// </summary>
        private void HandleOnAddRecommendationClick(SingleStats stat)
        {
            string url = $"{Navigator.BaseUri}analysis/{ExistingBlock.Notebook.NotebookId}/block/{ExistingBlock.BlockId}";

            var recommendation = new TblRecommendation
            {
                Title = "A valdetor recommendation for " + ExistingBlock.Title + " block",
                RecommendationDate = DateOnly.FromDateTime(DateTime.UtcNow.ToLocalTime()),
                Priority = GetPriority(stat.Priority),
                RecommendationType = 1,
                RecommendationStatus = 1,
                Description = stat.GetSentence(),
                FindingsUrl = url,
                AlertBlockId = null,
                DateCreated = DateTime.UtcNow,
                ProjectId = ProjectId,
                RecommendationId = Guid.NewGuid(),
                RecommendationSource = null
            };

            SessionBus.Publish(new OpenRecommendationEvent { OpenAddRecommendation = true, Recommendation = recommendation, NotebookId = ExistingBlock.Notebook.NotebookId });
        }

        /// <summary>
        /// The priority text maps to a number: High to 1, Medium to 2, Low to 3, and any other
        /// value to 0.
        /// </summary>
        private int GetPriority(string priorityName)
        {
            switch (priorityName)
            {
                case "High": return 1;
                case "Medium": return 2;
                case "Low": return 3;
            }
            return 0;
        }

        /// <summary>
        /// The dropdown value must parse as a bool; other values are ignored. Only the chart table
        /// is sorted again here, and the grid data is left as is.
        /// </summary>
        private async Task HandleOnChartSortChanged(ChangeEventArgs args)
        {
            try
            {
                if (bool.TryParse(args?.Value?.ToString(), out var isAsc))
                {
                    DisplaySettings.IsAsc = isAsc;
                    SortChartData();
                    UpdateBlockDisplaySettings();
                    ResetChartUI = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    ResetChartUI = false;
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Gets the required height for the chart based on number of columns in table.
        /// </summary>
        private string GetChartHeight(DataTable table)
        {
            // With no columns, or 8 or fewer, the height is 24rem. Above 8, it is 18px per column
            // with a floor of 300. For example, 12 columns give 216, which is raised to 300, and
            // 20 columns give 360.
            if (table == null || table.Columns == null)
                return "24rem";

            if (table.Columns.Count > 8)
            {
                var height = (table.Columns.Count) * 18;

                if (height < 300)
                {
                    height = 300;
                }

                return $"{height}px;";
            }
            return "24rem";
        }

        /// <summary>
        /// Stores the chosen chart sort column and sorts the current chart table again. When the
        /// value is not a column of that table, SortChartData replaces it with the display's first
        /// sort choice.
        /// </summary>
        private async Task HandleOnChartSortedColumnChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    var sortedColumn = args.Value.ToString();
                    DisplaySettings.SortedColumn = sortedColumn;
                    SortChartData();
                    UpdateBlockDisplaySettings();
                    ResetChartUI = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    ResetChartUI = false;
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Publishes the current block so a sentence panel for it can be added elsewhere.
        /// </summary>
        private void HandleOnAddAsPanelClicked()
        {
            try
            {
                SessionBus.Publish(new AddRecommendationSentencePanelEvent { CurrentBlock = (ExistingBlock as CalculatorBlock) });
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Sorts the chart table of the current display again. The sentence display has no chart
        /// and is skipped.
        /// </summary>
        private void SortChartData()
        {
            switch (DisplaySettings.SelectedDisplay)
            {
                case DecisionTreeDisplays.Stats:
                    StatsChartData = SortChartData(StatsChartData, DisplaySettings.SortedColumn, DisplaySettings.IsAsc);
                    break;
                case DecisionTreeDisplays.OutcomeLikelihood:
                    OutcomeLikelihoodChartData = SortChartData(OutcomeLikelihoodChartData, DisplaySettings.SortedColumn, DisplaySettings.IsAsc);
                    break;
                case DecisionTreeDisplays.OutcomeValue:
                    OutcomeValueChartData = SortChartData(OutcomeValueChartData, DisplaySettings.SortedColumn, DisplaySettings.IsAsc);
                    break;
            }
        }

        /// <summary>
        /// Returns null when there is no chart table. Otherwise it returns a new table sorted by
        /// the given column.
        /// </summary>
        private DataTable SortChartData(DataTable chartData, string sortedColumn, bool isAsc)
        {
            if (chartData != null)
            {
                // A column the table lacks falls back to the first sort choice for the display.
                // That choice is also written back to the settings, so the UI and the saved JSON
                // match the actual sort.
                if (!chartData.Columns.Contains(sortedColumn))
                {
                    sortedColumn = ValidSortColumns.First().Value;
                    DisplaySettings.SortedColumn = sortedColumn;
                }

                // Sorting goes through the table's DefaultView. ToTable copies the rows in view
                // order into a new table, which the callers keep in place of the old one.
                var sorter = chartData.DefaultView;
                if (isAsc)
                {
                    sorter.Sort = sortedColumn + " desc";
                }
                else
                {
                    sorter.Sort = sortedColumn + " asc";
                }

                return sorter.ToTable();
            }

            return null;
        }

        /// <summary>
        /// This panel offers no separate display types to the dashboard.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            return new List<string>();
        }

        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the current settings as JSON, which is the same format SetDisplaySettings reads
        /// back on a dashboard. Returns null when there are no settings.
        /// </summary>
        public string GetCurrentDisplaySettings()
        {
            if (DisplaySettings != null)
            {
                return JsonSerializer.Serialize(DisplaySettings);
            }
            return null;
        }
    }
}
