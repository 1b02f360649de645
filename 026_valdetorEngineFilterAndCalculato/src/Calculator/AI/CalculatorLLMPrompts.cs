/*
 * Builds text sections that describe an event-log case view for a language-model prompt. Each
 * section is a titled table rendered as JSON by LlmDataTableHelper.CreateJsonFromTable. Calculate
 * reads DataLevel first. Levels 0 and 1 produce only a notice. Level 2 adds the activity and
 * attribute-schema section. Levels 3 and 4 add the remaining sections, each switched by its own
 * Include flag. Every section comes from a private helper that either runs another calculator
 * (pivot, histogram, pair performance, start/end frequency, dataset info) or groups the case rows
 * itself, and large tables are cut to their first 100 rows. The sections are joined and a word
 * count is appended; the settings round-trip through SaveSettingsToString and
 * LoadSettingsFromText.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.FilterAndCalculator.Calculators.Frequency;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.Helpers;
using valdetor.Engine.Helpers.LLM;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using valdetor.Types;
using Newtonsoft.Json;
using Log = valdetor.SuperLogging.Log;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AI
{
    public class CalculatorLLMPrompts : Calculators.ICalculator<CalculatorLLMPromptsOutput>
    {
        /// <summary>
        /// Accepted DataLevel values. Calculate compares DataLevel to these with ordinal string
        /// equality, so any other string, or a different casing, produces no sections at all.
        /// </summary>
        public const string Level_0 = nameof(Level_0);
        public const string Level_1 = nameof(Level_1);
        public const string Level_2 = nameof(Level_2);
        public const string Level_3 = nameof(Level_3);
        public const string Level_4 = nameof(Level_4);

        /// <summary>
        /// Names given to each KnowledgeSegment, one per section helper, so consumers can find a
        /// section by key.
        /// </summary>
        public const string ActivitiesAndAttributes = nameof(ActivitiesAndAttributes);
        public const string AttributeBreakdown = nameof(AttributeBreakdown);
        public const string TimeBetweenActivities = nameof(TimeBetweenActivities);
        public const string DurationHistogram = nameof(DurationHistogram);
        public const string DatasetInformation = nameof(DatasetInformation);
        public const string StartAndEndsWithFrequencies = nameof(StartAndEndsWithFrequencies);
        public const string ResourceFrequency = nameof(ResourceFrequency);
        public const string VariantInformation = nameof(VariantInformation);

        /// <summary>
        /// Each Include flag defaults to true and only matters when DataLevel allows its section:
        /// this one needs level 2, 3 or 4, the others need level 3 or 4.
        /// </summary>
        public bool IncludeActivitiesAndAttributes { get; set; } = true;

        public bool IncludeAttributeBreakdown { get; set; } = true;

        public bool IncludeTimeBetweenActivities { get; set; } = true;

        public bool IncludeDurationHistogram { get; set; } = true;

        public bool IncludeDatasetInformation { get; set; } = true;

        public bool IncludeStartAndEndsWithFrequencies { get; set; } = true;

        public bool IncludeResourceFrequency { get; set; } = true;

        public bool IncludeVariantInformation { get; set; } = true;

        /// <summary>
        /// Defaults to the most permissive level, so a freshly created calculator emits every
        /// section.
        /// </summary>
        public string DataLevel { get; set; } = Level_4;

        /// <summary>
        /// Calculate does not read PreFix or PostFix; they are only carried through save and load.
        /// </summary>
        public string PreFix
        {
            get;
            set;
        }

        public string PostFix
        {
            get;
            set;
        }

        /// <summary>
        /// Calculate raises this once, with 100, just before returning a built result; the early
        /// return for missing data raises nothing.
        /// </summary>
        public event Calculators.CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Adds one KnowledgeSegment per enabled section, in the fixed order below. It then stores
        /// the joined text plus a word-count line in SingleValue. Exceptions thrown by a section
        /// helper propagate, except in the resource and variant helpers, which log and swallow
        /// them.
        /// </summary>
        public CalculatorLLMPromptsOutput Calculate(SuperCaseView caseView)
        {
            // A null view or a view without rows gets a placeholder output instead of any
            // sections.
            if (caseView is null || !caseView.Rows.Any())
                return new CalculatorLLMPromptsOutput("No Data", "no data");

            var debug = new StringBuilder();
            var result = new CalculatorLLMPromptsOutput("", debug.ToString());

            // At levels 0 and 1 the notice replaces the activities section regardless of
            // IncludeActivitiesAndAttributes, and no other section is added.
            if (DataLevel == Level_0 || DataLevel == Level_1)
            {
                result.MessageSections.Add(new KnowledgeSegment(ActivitiesAndAttributes,
                    "The settings do not allow to share any data with the Copilot "));
            }
            else if ((DataLevel == Level_2 || DataLevel == Level_3 || DataLevel == Level_4) &&
                     IncludeActivitiesAndAttributes)
            {
                var activitiesAttributesData = GetActivitiesAndAttributes(caseView);
                result.MessageSections.Add(new KnowledgeSegment(ActivitiesAndAttributes,
                    activitiesAttributesData.ToString()));
            }

            // Only levels 3 and 4 reach the detailed sections; with the level check shown here
            // there is no difference between level 3 and level 4.
            if (DataLevel == Level_3 || DataLevel == Level_4)
            {
                if (IncludeAttributeBreakdown)
                {
                    StringBuilder attributeBreakDown = GetAttributeBreakdown(caseView);
                    result.MessageSections.Add(new KnowledgeSegment(AttributeBreakdown, attributeBreakDown.ToString()));
                }

                if (IncludeTimeBetweenActivities)
                {
                    var timeBetweenActivities = GetTimeBetweenActivities(caseView);
                    result.MessageSections.Add(new KnowledgeSegment(TimeBetweenActivities,
                        timeBetweenActivities.ToString()));
                }

                if (IncludeDurationHistogram)
                {
                    var durationHistogram = GetDurationHistogram(caseView);
                    result.MessageSections.Add(new KnowledgeSegment(DurationHistogram, durationHistogram.ToString()));
                }

                if (IncludeDatasetInformation)
                {
                    var datasetInformation = GetDatasetInformation(caseView);
                    result.MessageSections.Add(new KnowledgeSegment(DatasetInformation, datasetInformation.ToString()));
                }

                if (IncludeStartAndEndsWithFrequencies)
                {
                    var startAndEndsWithFrequencies = GetStartAndEndsWithFrequencies(caseView);
                    result.MessageSections.Add(new KnowledgeSegment(StartAndEndsWithFrequencies,
                        startAndEndsWithFrequencies.ToString()));
                }

                if (IncludeResourceFrequency)
                {
                    var resourceFrequency = GetResourceFrequency(caseView);
                    result.MessageSections.Add(new KnowledgeSegment(ResourceFrequency, resourceFrequency.ToString()));
                }

                if (IncludeVariantInformation)
                {
                    var variantInformation = GetVariantInformation(caseView);
                    result.MessageSections.Add(new KnowledgeSegment(VariantInformation, variantInformation.ToString()));
                }
            }

            // count the number of words
            var output = string.Join(Environment.NewLine, result.Messages);
            // The count is taken before the "Word Count" line is appended, so that line is not
            // counted in its own number.
            int count = WordCount(output);
            output += Environment.NewLine + $"Word Count: {count}";

            result.SingleValue = output;

            ProgressEvent?.Invoke(100);
            return result;
        }

        /// <summary>
        /// Counts tokens separated by space, tab, CR or LF, dropping empty entries. For example, "a
        /// b\r\nc" splits into "a", "b" and "c", giving 3. Other whitespace characters do not
        /// separate words.
        /// </summary>
        private int WordCount(string allText)
        {
            // true allText null, empty, or blank
            if (string.IsNullOrWhiteSpace(allText))
                return 0;

            char[] delimiters = new char[] { ' ', '\t', '\n', '\r' };
            var arr = allText.Split(
                delimiters,
                StringSplitOptions.RemoveEmptyEntries
            );

            return arr.Length;
        }

        /// <summary>
        /// Renders one count/percent table per eligible case column, then one per eligible event
        /// column. ExtractAttributeInfo does the filtering and appends directly into the shared
        /// builder.
        /// </summary>
        private StringBuilder GetAttributeBreakdown(SuperCaseView caseView)
        {
            var log = caseView.Log;
            var sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine("These are the counts and frequencies of the event log attributes:");

            // ToArray takes a snapshot of the case column list before the pivot calculations run.
            foreach (var column in log.CaseTable.ColumnList.Select(column => column).ToArray())
            {
                ExtractAttributeInfo(caseView, sb, column, "Case");
            }

            sb.AppendLine();
            var events = log.EventTable.ColumnList.Select(column => column);

            foreach (SuperColumn column in events)
            {
                ExtractAttributeInfo(caseView, sb, column, "Event");
            }

            sb.AppendLine();
            return sb;
        }

        /// <summary>
        /// Appends nothing for null or excluded columns. For a column with more than 100 distinct
        /// values it appends a single line. Otherwise it appends a JSON table of values with their
        /// case count and case percent, sorted by count descending.
        /// </summary>
        private static void ExtractAttributeInfo(SuperCaseView caseView, StringBuilder sb, SuperColumn column,
            string attributeType)
        {
            if (column == null)
                return;

            // Excludes hidden columns, the case-id and activity columns, and columns typed
            // TimeSpan, DateTime, Double or Unknown. Only the remaining types are broken down into
            // categories.
            if (column.Hidden || column.ColumnName == caseView.Log.CaseTable.CaseIdColumnName ||
                column.ColumnName == caseView.Log.EventTable.ActivityColumnName ||
                column.DataType == TypeEnum.TimeSpan || column.DataType == TypeEnum.DateTime ||
                column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Unknown)
                return;

            if (column.ColumnName is not null)
            {
                // Groups the view by this one column with two aggregations, Count and CasePercent.
                // The output is ordered by "Case Count" descending, so the most common values come
                // first.
                var calc = new PivotOneRow.CalculatorPivotOneRow
                {
                    CategoryColumnNames = new[] { column.ColumnName },
                    AggregationSettingsList = new List<AggregationSettings>()
                    {
                        new AggregationSettings()
                            { AggregateFunction = EnumAggregateFunction.Count, AggregateColumnName = "Case Count" },
                        new AggregationSettings()
                            { AggregateFunction = EnumAggregateFunction.CasePercent, AggregateColumnName = "Case Percent" },
                    },
                    SortColumnName = "Case Count",
                    SortOrder = Advanced.EnumOrdering.Descending
                };

                var dataTable = calc.Calculate(caseView).GetFirstTable();
                // The names are taken by position (0 = category, 1 = count, 2 = percent) and
                // passed back as the columns to render, so the pivot's output column order matters
                // here.
                var columnName = dataTable.Columns[0].ColumnName;
                // The limit is strict: 100 categories are still rendered, while 101 produce the
                // one-line message instead of a table.
                if (dataTable.Rows.Count > 100)
                {
                    sb.AppendLine($"Case Attribute '{columnName}' has too many categories");
                    return;
                }

                var countColumnName = dataTable.Columns[1].ColumnName;
                var countPercentName = dataTable.Columns[2].ColumnName;

                sb.AppendLine();
                sb.AppendLine(LlmDataTableHelper.CreateJsonFromTable(dataTable,
                    "Count and Frequency of " + attributeType + " Attribute: " + columnName, 0,
                    new[] { columnName, countColumnName, countPercentName }));
            }
        }

        /// <summary>
        /// Renders the first table from CalculatorDataInformation as Name/Value pairs, with no
        /// filtering or trimming.
        /// </summary>
        private static StringBuilder GetDatasetInformation(SuperCaseView caseView)
        {
            var sb = new StringBuilder();
            sb.AppendLine();

            var calc = new CalculatorDataInformation();
            var result = calc.Calculate(caseView);
            var table = result.GetFirstTable();
            var json = LlmDataTableHelper.CreateJsonFromTable(table, "Dataset information", 0, new[] { "Name", "Value" });
            sb.AppendLine(json);
            return sb;
        }

        /// <summary>
        /// Requires a column named exactly "Resource". Any exception is logged and whatever was
        /// already appended is returned, so the section may be empty or partial rather than failing
        /// Calculate.
        /// </summary>
        private static StringBuilder GetResourceFrequency(SuperCaseView caseView)
        {
            var sb = new StringBuilder();
            try
            {
                // Upper bound on rendered resources; both the trimming and the title wording use
                // it.
                var defaultResources = 100;
                if (caseView.HasColumn("Resource"))
                {
                    sb.AppendLine();

                    var calc = new PivotOneRow.CalculatorPivotOneRow();
                    calc.CategoryColumnNames = new[] { "Resource" };
                    calc.AggregationSettingsList = new List<AggregationSettings>()
                    {
                        new AggregationSettings()
                        {
                            // Single CasePercent aggregation grouped by Resource, giving each
                            // resource's share of cases.
                            ActivityName = "Resource", AggregateFunction = EnumAggregateFunction.CasePercent,
                            AggregateColumnName = "CasePercent"
                        }
                    };
                    // The sort column is the "CasePercent" column defined above, so the busiest
                    // resources come first.
                    calc.SortColumnName = "CasePercent";
                    calc.SortOrder = Advanced.EnumOrdering.Descending;

                    var dataTable = calc.Calculate(caseView).GetFirstTable();

                    // Clone copies only the schema. The loop then keeps rows whose Resource is a
                    // non-empty string; null, empty and non-string values are dropped, because the
                    // "as string" cast yields null.
                    var cleanedTable = dataTable.Clone();

                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(dataTable.Rows[i]["Resource"] as string))
                            cleanedTable.ImportRow(dataTable.Rows[i]);
                    }

                    dataTable = cleanedTable;
                    // Counted after filtering but before trimming, so the title reports the full
                    // total. For example, 250 resources give the title "250 resources" plus the
                    // capacity note, while the table holds the first 100.
                    int countRows = dataTable.Rows.Count;
                    if (dataTable == null || countRows == 0)
                    {
                        sb.AppendLine("There are no resources for this dataset.");
                    }
                    else
                    {
                        // Trims to the first rows in pivot order, which is CasePercent descending.
                        dataTable = GetTopRows(defaultResources, dataTable);

                        string title;
                        if (countRows > defaultResources)
                        {
                            title = $"The process has {countRows} resources." +
                                    $"I only have capacity to work with the top {defaultResources} resources";
                        }
                        else
                        {
                            title = $"The process has {countRows} resources.";
                        }

                        sb.AppendLine(LlmDataTableHelper.CreateJsonFromTable(dataTable, title, 0,
                            new[] { "Resource", "CasePercent" }));
                    }
                }
                else
                {
                    sb.AppendLine("There are no resources selected for this dataset.");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }

            return sb;
        }

        /// <summary>
        /// Returns the same instance when the table already fits. Otherwise it returns a new table
        /// with the same schema holding the first maxRows rows, so callers must sort beforehand if
        /// they want the top entries.
        /// </summary>
        private static DataTable GetTopRows(int maxRows, DataTable dataTable)
        {
            if (dataTable.Rows.Count <= maxRows)
                return dataTable;

            var topTable = dataTable.Clone();

            for (int i = 0; i < maxRows; i++)
            {
                topTable.ImportRow(dataTable.Rows[i]);
            }

            return topTable;
        }

        /// <summary>
        /// Builds a count histogram over the computed case-duration column "~calc~CaseDuration" in
        /// Hyper mode. The description names the duration unit the histogram reports in
        /// XDurationType, so the bucket bounds can be read correctly.
        /// </summary>
        private static StringBuilder GetDurationHistogram(SuperCaseView caseView)
        {
            var sb = new StringBuilder();
            var calc = new CalculatorHistogram()
            {
                ColumnName = "~calc~CaseDuration",
                CalculationMode = CalculationModeEnum.Hyper,
                Function = EnumAggregateFunction.Count
            };

            var result2 = calc.Calculate(caseView);
            sb.AppendLine();

            var json = LlmDataTableHelper.CreateJsonFromTable(result2.GetFirstTable(),
                description: $"This is the duration histogram ({result2.XDurationType}):", 0,
                columnsNameToUse: new[] { "FromValue", "ToValue", "Count" });
            sb.AppendLine(json);
            return sb;
        }

        private static StringBuilder GetTimeBetweenActivities(SuperCaseView caseView)
        {
            var sb = new StringBuilder();
            var calc = new CalculatorPairPerformance();
            // Set to 0 before Calculate; the rows returned are then capped at 100 below.
            calc.CasePercentThreshold = 0;
            int defaultRows = 100;
            var dataTable = calc.Calculate(caseView).GetFirstTable();

            // The title reports the pair count before trimming, so the model sees the real total
            // even when only 100 rows follow.
            var title = $"The process has {dataTable.Rows.Count} pairs of activities. " +
                        $"Activity1 is the From activity and Activity2 it the To activity.";

            if (dataTable.Rows.Count > defaultRows)
            {
                title += Environment.NewLine +
                         $"I only have capacity to work with the top {defaultRows} pairs";
                // Keeps the first 100 rows in the order the pair-performance calculator returned
                // them.
                dataTable = GetTopRows(defaultRows, dataTable);
            }

            var columns = new[] { "Activity1", "Activity2", "Case Count", "Case Percent", "Mean Duration" };
            sb.AppendLine();
            var json = LlmDataTableHelper.CreateJsonFromTable(dataTable, title, 0, columns);
            sb.AppendLine(json);
            return sb;
        }

        /// <summary>
        /// Produces two tables, starting activities and ending activities, each with a Percent
        /// column. A log without an activity column throws here, and Calculate does not catch it.
        /// </summary>
        private static StringBuilder GetStartAndEndsWithFrequencies(SuperCaseView caseView)
        {
            var activityColumnName = caseView.Log.EventTable.ActivityColumnName
                ?? throw new ValdetorEngineException(
                    "Cannot build LLM start/end-frequency prompt: event log has no activity column.");

            var sb = new StringBuilder();
            sb.AppendLine();
            var calc = new CalculatorStartsWithFrequency { ColumnName = activityColumnName };
            var dataTable = calc.Calculate(caseView).GetFirstTable();
            var json = LlmDataTableHelper.CreateJsonFromTable(dataTable, "Cases starts with", 0,
                new[] { activityColumnName, "Percent" });

            sb.AppendLine(json);
            sb.AppendLine();
            sb.AppendLine(":");
            var calc2 = new CalculatorEndsWithFrequency { ColumnName = activityColumnName };
            var result2 = calc2.Calculate(caseView);
            var json2 = LlmDataTableHelper.CreateJsonFromTable(result2.GetFirstTable(), "Cases ends with", 0,
                new[] { activityColumnName, "Percent" });
            sb.AppendLine(json2);

            return sb;
        }

        /// <summary>
        /// Groups cases into variants by VariantFullString and lists up to 100 variants with their
        /// case share and mean case duration. Errors are logged and swallowed, and an empty view
        /// yields an empty builder.
        /// </summary>
        private static StringBuilder GetVariantInformation(SuperCaseView caseView)
        {
            var sb = new StringBuilder();
            try
            {
                // Each case duration is computed once here and looked up per group below, instead
                // of calling GetCaseDuration again for every variant.
                var durationCache = new Dictionary<SuperCaseRow, TimeSpan>();
                foreach (var row in caseView.Rows)
                {
                    durationCache[row] = row.GetCaseDuration();
                }

                // Variants are ordered by case count, largest first. The LINQ ordering is stable,
                // so variants with equal counts keep the order in which their first case appears.
                var variants = (from c in caseView.Rows
                    group c by c.VariantFullString
                    into grp
                    select new { grp, grpCount = grp.Count() }
                    into a
                    orderby a.grpCount descending
                    select new
                    {
                        GroupArray = a.grp.ToArray(),
                        Variant = a.grp.Key,
                        CaseCount = a.grpCount,
                        TypicalCase = a.grp.First(),
                        Events = a.grp.First().EventCount
                    }).ToArray();
                // Sums group sizes, which equals the number of rows in the view; zero skips the
                // table entirely.
                var totalCases = variants.Sum(p => p.CaseCount);
                if (totalCases > 0)
                {
                    var table = new DataTable();
                    table.Columns.Add(new DataColumn("Variant", typeof(string)));
                    table.Columns.Add(new DataColumn("Percent", typeof(string)));
                    table.Columns.Add(new DataColumn("Mean Duration", typeof(TimeSpan)));

                    var rows = 0;
                    foreach (var variant in variants)
                    {
                        var duration = variant.GroupArray.Select(p => durationCache[p]).ToArray().Mean();
                        // A fraction from 0 to 1, not a percentage. For example, 30 of 120 cases
                        // gives 0.25. It is written into a string column, so it is stored as text.
                        var percent = (float)variant.CaseCount / (float)totalCases;

                        var row = table.NewRow();
                        row["Variant"] = variant.Variant;
                        row["Percent"] = percent;
                        row["Mean Duration"] = duration;
                        table.Rows.Add(row);

                        rows++;
                        // Stops after the 100th variant; rows then holds at most 100.
                        if (rows >= 100)
                            break;
                    }

                    sb.AppendLine();
                    var message = $"The process has {variants.Length} variants in {totalCases} cases.";
                    // The note is added only when variants were cut. For example, 340 variants
                    // give rows = 100, which is less than 340.
                    if (rows < variants.Length)
                        message += $"I only have capacity to work with the top {rows} variants";
                    // Mean durations are rendered in hours.
                    var json = LlmDataTableHelper.CreateJsonFromTable(table, description: message,
                        columnsNameToUse: new[] { "Variant", "Percent", "Mean Duration" },
                        durationTypeEnum: TimeSpanDurationTypeEnum.Hours);

                    sb.AppendLine(json);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }

            return sb;
        }

        /// <summary>
        /// Builds the level 2 section in three parts. First come activities with case count and
        /// case percent, sorted by count descending. Then come two schema tables listing each
        /// visible case column and each visible event column by display name, data type and column
        /// type. Attribute values are not included.
        /// </summary>
        private static StringBuilder GetActivitiesAndAttributes(SuperCaseView caseView)
        {
            // Throws when the log has no activity column; the exception propagates out of
            // Calculate.
            var activityColumnName = caseView.Log.EventTable.ActivityColumnName
                ?? throw new ValdetorEngineException(
                    "Cannot build LLM activity prompt: event log has no activity column.");

            var calc = new PivotOneRow.CalculatorPivotOneRow();
            calc.CategoryColumnNames = new[] { activityColumnName };
            calc.AggregationSettingsList = new List<AggregationSettings>()
            {
                new AggregationSettings()
                    { AggregateFunction = EnumAggregateFunction.Count, AggregateColumnName = "CaseCount" },
                new AggregationSettings()
                    { AggregateFunction = EnumAggregateFunction.CasePercent, AggregateColumnName = "CasePercent" },
            };
            calc.SortColumnName = "CaseCount";
            calc.SortOrder = Advanced.EnumOrdering.Descending;

            var dataTable = calc.Calculate(caseView).GetFirstTable();

            var sb = new StringBuilder();

            // Raw string literal whose blank lines are kept in the output, giving the section its
            // leading spacing and its "Level 2 Data:" heading.
            sb.AppendLine("""

                          This is the data describing my process

                          Level 2 Data:

                          """);
            sb.AppendLine(LlmDataTableHelper.CreateJsonFromTable(dataTable, description: $"These are the Activities:", 0,
                new[] { activityColumnName, "CaseCount", "CasePercent" }));

            var attributeColumns = new DataTable();
            attributeColumns.Columns.Add(new DataColumn("ColumnName", typeof(string)));
            attributeColumns.Columns.Add(new DataColumn("DataType", typeof(string)));
            attributeColumns.Columns.Add(new DataColumn("ColumnType", typeof(string)));
            // Hidden columns are left out. DisplayName is used, so the model sees the user-facing
            // name rather than ColumnName.
            foreach (var column in caseView.Log.CaseTable.ColumnList)
            {
                if (column.Hidden)
                    continue;
                var row = attributeColumns.NewRow();
                row["ColumnName"] = column.DisplayName;
                row["DataType"] = column.DataType.ToString();
                row["ColumnType"] = column.ColumnType.ToString();
                attributeColumns.Rows.Add(row);
            }

            sb.AppendLine(LlmDataTableHelper.CreateJsonFromTable(attributeColumns, "These are the Case Attributes", 0,
                new[] { "ColumnName", "DataType", "ColumnType" }));

            var eventColumns = new DataTable();
            eventColumns.Columns.Add(new DataColumn("ColumnName", typeof(string)));
            eventColumns.Columns.Add(new DataColumn("DataType", typeof(string)));
            eventColumns.Columns.Add(new DataColumn("ColumnType", typeof(string)));
            sb.AppendLine();

            // Same schema listing as for case columns, applied to the event table.
            foreach (var column in caseView.Log.EventTable.ColumnList)
            {
                if (column.Hidden)
                    continue;
                var row = eventColumns.NewRow();
                row["ColumnName"] = column.DisplayName;
                row["DataType"] = column.DataType.ToString();
                row["ColumnType"] = column.ColumnType.ToString();
                eventColumns.Rows.Add(row);
            }

            sb.AppendLine(LlmDataTableHelper.CreateJsonFromTable(eventColumns, "These are the Event Attributes", 0,
                new[] { "ColumnName", "DataType", "ColumnType" }));
            return sb;
        }

        public Calculators.CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Serializes the whole calculator, and loading restores PreFix, PostFix, DataLevel and the
        /// Include flags.
        /// </summary>
        public string SaveSettingsToString()
        {
            return JsonSuperConverter.SerializeObject(this);
        }

        /// <summary>
        /// Deserializes into a separate instance and copies the eleven settings (PreFix, PostFix,
        /// DataLevel and the eight Include flags). Properties missing from the JSON take the new
        /// instance's defaults, which are true for the flags and Level_4. A null result, for
        /// example from the text "null", leaves the current settings untouched, while malformed
        /// JSON makes JsonConvert throw.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<CalculatorLLMPrompts>(text);
            if (settings is not null)
            {
                this.PreFix = settings.PreFix;
                this.PostFix = settings.PostFix;
                this.DataLevel = settings.DataLevel;
                this.IncludeActivitiesAndAttributes = settings.IncludeActivitiesAndAttributes;
                this.IncludeAttributeBreakdown = settings.IncludeAttributeBreakdown;
                this.IncludeTimeBetweenActivities = settings.IncludeTimeBetweenActivities;
                this.IncludeDurationHistogram = settings.IncludeDurationHistogram;
                this.IncludeDatasetInformation = settings.IncludeDatasetInformation;
                this.IncludeStartAndEndsWithFrequencies = settings.IncludeStartAndEndsWithFrequencies;
                this.IncludeResourceFrequency = settings.IncludeResourceFrequency;
                this.IncludeVariantInformation = settings.IncludeVariantInformation;
            }
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            throw new NotSupportedException();
        }
    }
}
