/*
 * Builds, in a single constructor run, the list of analysis-block descriptors exposed through
 * IValdetorViewMapperList.Data. Each ValdetorViewMapper pairs display text and visibility flags
 * with three types: the calculation class (OperatorType), the result view (ViewType) and the
 * settings editor (EditorType). The constructor first assigns the main collection initializer to
 * Data. It then appends single entries, calls AddProcureToPayCalculatorViews partway through and
 * appends the remaining entries, so the sequence of statements is the only ordering Data has. No
 * lookup, filtering, sorting or de-duplication happens here; Data is the only state the
 * constructor and the helper method share.
 */
using System.Collections.Generic;
using valdetor.BlockViews;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis;
using valdetor.Engine.FilterAndCalculator.Calculator.Automation;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;
using valdetor.Engine.FilterAndCalculator.Calculator.Compare;
using valdetor.Engine.FilterAndCalculator.Calculator.Discovery;
using valdetor.Engine.FilterAndCalculator.Calculator.Maps;
using valdetor.Engine.FilterAndCalculator.Calculator.Resource;
using valdetor.Engine.FilterAndCalculator.Calculator.Variants;
using valdetor.Engine.FilterAndCalculator.Calculator.Process;
using valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow;
using valdetor.Engine.FilterAndCalculator.Calculator.ReWork;
using valdetor.Engine.FilterAndCalculator.Calculator.Sales;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.FilterAndCalculator.Calculators.Frequency;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Engine.FilterAndCalculator.Calculators.Process;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using valdetor.Engine.FilterAndCalculator.Calculators.WhatIf;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.FilterAndCalculator.Calculator.Count;
using valdetor.Engine.FilterAndCalculator.Calculator.Info;
using valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage;
using valdetor.Studio.Types;
using valdetor.CalculatorViews.Advanced.CaseOutcomeByCategory;
using valdetor.CalculatorViews.Advanced.CasesByCategoryOverTime;
using valdetor.CalculatorViews.Advanced.DuplicateCases;
using valdetor.CalculatorViews.Advanced.DuplicateInvoices;
using valdetor.CalculatorViews.Advanced.Rate;
using valdetor.CalculatorViews.Advanced.RateOverTime;
using valdetor.CalculatorViews.Advanced.ThreeWayMatch;
using valdetor.CalculatorViews.Advanced.Utilization;
using valdetor.CalculatorViews.Advanced.ValueOverTime;
using valdetor.CalculatorViews.AI.DecisionTree;
using valdetor.CalculatorViews.AI.LLMPrompts;
using valdetor.CalculatorViews.Bpmn;
using valdetor.CalculatorViews.Compare.Trend;
using valdetor.CalculatorViews.Count.BooleanCounts;
using valdetor.CalculatorViews.Discovery;
using valdetor.CalculatorViews.Durations.CaseDurations;
using valdetor.CalculatorViews.Durations.CaseDurationAboveThresholdGroupByAttribute;
using valdetor.CalculatorViews.Durations.TimeFromActivityToActivity;
using valdetor.CalculatorViews.Durations.TimeToActivity;
using valdetor.CalculatorViews.Frequency.ActiveCaseCountByDay;
using valdetor.CalculatorViews.Frequency.ActivityFrequency;
using valdetor.CalculatorViews.Frequency.CaseFrequencyByCaseColumn;
using valdetor.CalculatorViews.Frequency.CaseFrequencyByFirstEvent;
using valdetor.CalculatorViews.Frequency.CaseFrequencyByLastEvent;
using valdetor.CalculatorViews.Frequency.DurationFrequency;
using valdetor.CalculatorViews.Frequency.EventFrequencyByDay;
using valdetor.CalculatorViews.Frequency.EventFrequencyByEventColumn;
using valdetor.CalculatorViews.Generic;
using valdetor.CalculatorViews.Hospital.ChairUsage;
using valdetor.CalculatorViews.Info;
using valdetor.CalculatorViews.Pivot;
using valdetor.CalculatorViews.Pivot.PivotOneRow;
using valdetor.CalculatorViews.Process.ProcessFollows;
using valdetor.CalculatorViews.Process.ProcessPerformance;
using valdetor.CalculatorViews.Process.ProcessStandardsChecker;
using valdetor.CalculatorViews.Resource;
using valdetor.CalculatorViews.Rework.Generic;
using valdetor.CalculatorViews.SingleValue;
using valdetor.CalculatorViews.SingleValue.AttributeAverage;
using valdetor.CalculatorViews.SingleValue.AttributeMax;
using valdetor.CalculatorViews.SingleValue.AttributeMedian;
using valdetor.CalculatorViews.SingleValue.AttributeMin;
using valdetor.CalculatorViews.SingleValue.CaseCount;
using valdetor.CalculatorViews.SingleValue.EventCount;
using valdetor.CalculatorViews.SingleValue.GenericSingleValue;
using valdetor.CalculatorViews.SingleValue.Sales;
using valdetor.CalculatorViews.SingleValue.SumEventColumn;
using valdetor.CalculatorViews.SingleValue.SumEventColumnWithValue;
using valdetor.CalculatorViews.SingleValue.UniqueCaseColumnValues;
using valdetor.CalculatorViews.SingleValue.UniqueEventColumnValues;
using valdetor.CalculatorViews.Statistics.Histogram;
using valdetor.CalculatorViews.Variant.CaseFrequencyByVariant;
using valdetor.CalculatorViews.Variant.VariantPerformanceDisplay;
using valdetor.CalculatorViews.WhatIf.Rework;
using valdetor.CalculatorViews.WhatIf.WorkingCapital;
using valdetor.CalculatorViews.WorldMap;
using valdetor.CalculatorViews.Info.ShowData;
using valdetor.CalculatorViews.Info.SelectData;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.CalculatorViews.Performance;
using valdetor.CalculatorViews.Performance.ResourcePerformanceVsConformance;
using valdetor.CalculatorViews.Performance.CaseStage;
using valdetor.CalculatorViews.Performance.MainDurationPairs;
using valdetor.Engine.FilterAndCalculator.Calculator.DataQuality;
using valdetor.CalculatorViews.DataQuality;
using valdetor.CalculatorViews.AI.CausalAnalysis;

namespace valdetor.CalculatorViews
{
    /// <summary>
    /// Holds the studio's catalogue of analysis blocks. Each ValdetorViewMapper ties one block's
    /// category, name, description and visibility to its calculation type (OperatorType), its
    /// result view (ViewType) and its settings editor (EditorType). Every entry here sets BlockType
    /// to EBlockType.CalculatorBlockType.
    /// </summary>
    public class ValdetorViewMapperList : IValdetorViewMapperList
    {
        /// <summary>
        /// This constant is used by three entries: General 3 Way Match and the two What-If
        /// Simulation entries. Because Category is a plain string, matching spelling is the only
        /// thing tying entries to one category. Not every category has a constant: the literals
        /// "Manufacturing", "Integrity", "Info", "Single Value", "AI", "Accounts Receivable" and
        /// "Accounts Payable" are written inline. Changing a constant's value renames the category
        /// for every entry that uses it at once. A literal category must be edited in each entry;
        /// for example, the seven "Integrity" entries are spread over the main list, the single
        /// additions and the Procure-to-Pay group.
        /// </summary>
        private const string categoryAdvanced = "Advanced";

        /// <summary>
        /// Used by three entries, Rate Over Time, Selected Cases Over Time and Selected Cases by
        /// Category Over Time, and each of them sets UsageFrequencyPercent (0.95, 0.03 and 0.94).
        /// The plain Rate entry, whose calculator shares the CalculatorRate prefix with Rate Over
        /// Time, is filed under Frequency rather than here. Putting a new over-time block beside
        /// these three therefore only needs this same constant. Nothing in the list ties the
        /// category to the calculator's namespace or name.
        /// </summary>
        private const string categoryTime = "Time";
        /// <summary>
        /// Frequency mixes visible and hidden entries more than any other constant-backed category.
        /// Six of its entries set Hidden = true: Active Case Count By Day, Case count by case
        /// attribute, Activity count by activity name, Activity count by activity attribute,
        /// Duration count and Value Count in Event Attribute. Start Activities and End Activities
        /// set Hidden = false explicitly, which gives the same result as any entry that sets Hidden
        /// = false. The category also spans all three parts of the build: the main list, and
        /// Activity Information inside the Procure-to-Pay group. Hidden entries stay in Data;
        /// nothing in this class removes them.
        /// </summary>
        private const string categoryFrequency = "Frequency";
        /// <summary>
        /// Duration entries are spread across the build: most sit in the main list, and Case Stage
        /// Performance comes from AddProcureToPayCalculatorViews. One of them, Duration - Case
        /// above threshold grouped by attribute, is hidden. Case Duration pairs its own display
        /// with the shared CalculatorGenericEditor. The event-to-event timing blocks each have a
        /// dedicated editor. Concurrent Activities is one of only two entries that set
        /// RequiresNewFeatures, and its DisplayName carries the "(*)" marker that the other such
        /// entry, Process Discovery, also has.
        /// </summary>
        private const string categoryDuration = "Duration";
        /// <summary>
        /// Overview is used in the main list, in the single additions and in the Procure-to-Pay
        /// group. Several of its entries are hidden: Data Selector, Show Notes, Find Date Outliers,
        /// Follows Graphs and LLM Prompts. Column Info is instead restricted through
        /// BlockViewAccess while staying visible. Follows Graphs and LLM Prompts combine Hidden =
        /// true with the restricted access level. Any count of Overview blocks shown to a user
        /// therefore depends on how a consumer treats both Hidden and BlockViewAccess, not on the
        /// number of entries here.
        /// </summary>
        private const string categoryOverview = "Overview";
        /// <summary>
        /// Attribute gathers the single-number blocks Sum of Values, Sum of Values for Activity,
        /// Average, Minimum, Maximum and Median. All of them use the shared
        /// CalculatorSingleValueDisplay, each paired with its own editor type. The category also
        /// holds Breakdown by Categories, the only entry in the whole list that sets
        /// AutoTitleEnabled. Several later single additions use this category as well, such as
        /// Boolean Counts, World Map and Automation, and so does Pivot Table from the
        /// Procure-to-Pay group.
        /// </summary>
        private const string categoryAttribute = "Attribute";

        /// <summary>
        /// Used only by the Chair Usage entry, which is also hidden and limited to Valdetor users.
        /// </summary>
        private const string categoryHospital = "Hospital";

        /// <summary>
        /// Set once in the constructor and get-only afterwards, so the property cannot be pointed
        /// at another list. The List&lt;T&gt; it returns can still be changed by any holder through
        /// Add, Remove or Clear, because C# get-only properties do not make the list itself
        /// read-only. Each ValdetorViewMapperList instance builds its own list and its own
        /// ValdetorViewMapper objects. Two instances therefore never share entries, and changes to
        /// one do not appear in the other.
        /// </summary>
        public List<ValdetorViewMapper> Data { get; }

        /// <summary>
        /// Fills the catalogue in a fixed order: the main list, then a run of single additions
        /// with the Procure-to-Pay group among them. Any ordering a consumer relies on comes from
        /// this sequence, not from sorting.
        /// </summary>
        public ValdetorViewMapperList()
        {
            // Entries that leave out Hidden, BlockViewAccess, ProcessName or UsageFrequencyPercent
            // keep the ValdetorViewMapper defaults for those members. Where UsageFrequencyPercent
            // is set, the values shown range from 0.03 up to 1.0.
            Data = new List<ValdetorViewMapper>
            {
                new()
                {
                    // Every entry in Data, including this first one, sets OperatorName to a string
                    // equal to the simple name of its OperatorType, for example
                    // "Calculator3WayMatch" beside typeof(Calculator3WayMatch). Because the name
                    // is a literal rather than nameof, renaming a calculator class updates
                    // OperatorType but leaves OperatorName unchanged. The two must then be edited
                    // together to keep that match. OperatorName is not unique: the Days Of Sales
                    // Outstanding and Days Of Payment Outstanding entries both use
                    // "CalculatorOutstandingInvoices".
                    Category = categoryAdvanced, 
                    Description = "General 3 way Match for any process", 
                    DisplayName = "General 3 Way Match", 
                    BlockType = EBlockType.CalculatorBlockType, OperatorName = "Calculator3WayMatch",
                    OperatorType = typeof(Calculator3WayMatch), 
                    ViewType = typeof(Calculator3WayMatchDisplay), 
                    EditorType = typeof(Calculator3WayMatchEditor)
                },
                new()
                {
                    Category = categoryTime, 
                    DisplayName = "Rate Over Time", 
                    Description = "Shows how the fraction of cases in a selected category changes over time.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorRateOverTime",
                    OperatorType = typeof(CalculatorRateOverTime), 
                    ViewType = typeof(CalculatorRateOverTimeDisplay), 
                    EditorType = typeof(CalculatorRateOverTimeEditor),
                    UsageFrequencyPercent = 0.95
                },
                new()
                {
                    Category = categoryTime, 
                    DisplayName = "Selected Cases Over Time", 
                    Description = "Shows how a selected process property changes over time.", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorValueOverTime", 
                    OperatorType = typeof(CalculatorValueOverTime), 
                    ViewType = typeof(CalculatorValueOverTimeDisplay), 
                    EditorType = typeof(CalculatorValueOverTimeEditor), 
                    UsageFrequencyPercent = 0.03
                },
                new()
                {
                    Category = categoryFrequency, 
                    DisplayName = "Rate", 
                    Description = "Shows the fraction of cases in a selected category.", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorRate", 
                    OperatorType = typeof(CalculatorRate), 
                    ViewType = typeof(CalculatorRateDisplay), 
                    EditorType = typeof(CalculatorRateEditor)
                },
                new()
                {
                    Category = categoryAttribute, 
                    DisplayName = "Selected Cases by Category", 
                    Description = "Shows the number and the percentage of cases with a selected property by category.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorCaseOutcomeByCategory",
                    OperatorType = typeof(CalculatorCaseOutcomeByCategory), 
                    ViewType = typeof(CalculatorCaseOutcomeByCategoryDisplay), 
                    EditorType = typeof(CalculatorCaseOutcomeByCategoryEditor)
                },
                new()
                {
                    Category = "Manufacturing", 
                    ProcessName = "Manufacturing", 
                    DisplayName = "Utilization", 
                    Description = "Shows information about utilization of selected resources.", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorUtilization", 
                    OperatorType = typeof(CalculatorUtilization), 
                    ViewType = typeof(CalculatorUtilizationDisplay), 
                    EditorType = typeof(CalculatorUtilizationEditor)
                },

                new()
                {
                    Category = categoryDuration,
                    DisplayName = "Case Duration",
                    Description = "Shows information about case duration.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorCaseDurations",
                    OperatorType = typeof(CalculatorCaseDurations),
                    ViewType = typeof(CalculatorCaseDurationsDisplay),
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryDuration, 
                    DisplayName = "Time Between Selected Events", 
                    Description = "Shows information about time between two selected events.", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorTimeFromActivityToActivity",
                    OperatorType = typeof(CalculatorTimeFromActivityToActivity), 
                    ViewType = typeof(CalculatorTimeFromActivityToActivityDisplay), 
                    EditorType = typeof(CalculatorTimeFromActivityToActivityEditor)
                },
                new()
                {
                    Category = categoryDuration, 
                    DisplayName = "Time From Case Start to Selected Event", 
                    Description = "Shows information about time from case start to a selected event.", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorTimeToActivity", 
                    OperatorType = typeof(CalculatorTimeToActivity), 
                    ViewType = typeof(CalculatorTimeToActivityDisplay), 
                    EditorType = typeof(CalculatorTimeToActivityEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = categoryDuration, 
                    DisplayName = "Duration - Case above threshold grouped by attribute", 
                    Description = "Shows statistics for the duration above threshold grouped by attribute", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorCaseDurationAboveThresholdGroupByAttribute", 
                    OperatorType = typeof(CalculatorCaseDurationAboveThresholdGroupByAttribute), 
                    ViewType = typeof(CalculatorCaseDurationAboveThresholdGroupByAttributeDisplay), 
                    EditorType = typeof(CalculatorCaseDurationAboveThresholdGroupByAttributeEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = categoryFrequency, 
                    DisplayName = "Active Case Count By Day", 
                    Description = "Show active case count for each day", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorActiveCaseCountByDay",
                    OperatorType = typeof(CalculatorActiveCaseCountByDay), 
                    ViewType = typeof(CalculatorActiveCaseCountByDayDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = categoryFrequency, 
                    DisplayName = "Case count by case attribute", 
                    Description = "Shown the count of each value in for the case attribute", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorCaseFrequencyByCaseColumn",
                    OperatorType = typeof(CalculatorCaseFrequencyByCaseColumn), 
                    ViewType = typeof(CalculatorCaseFrequencyByCaseColumnDisplay), 
                    EditorType = typeof(CalculatorCaseFrequencyByCaseColumnEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = categoryFrequency, 
                    DisplayName = "Activity count by activity name", 
                    Description = "Activity count calculator", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorActivityFrequency",
                    OperatorType = typeof(CalculatorActivityFrequency), 
                    ViewType = typeof(CalculatorActivityFrequencyDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = "Integrity", 
                    DisplayName = "Daily Event Count", 
                    Description = "Shows daily event count.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorEventFrequencyByDay",
                    OperatorType = typeof(CalculatorEventFrequencyByDay), 
                    ViewType = typeof(CalculatorEventFrequencyByDayDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Hidden = false, 
                    Category = categoryFrequency, 
                    DisplayName = "Start Activities", 
                    Description = "Shows the frequency of the first activity in each case", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorCaseFrequencyByFirstEvent",
                    OperatorType = typeof(CalculatorCaseFrequencyByFirstEvent), 
                    ViewType = typeof(CalculatorCaseFrequencyByFirstEventDisplay), 
                    EditorType = typeof(CalculatorCaseFrequencyByFirstEventEditor)
                },
                new()
                {
                    Hidden = false, 
                    Category = categoryFrequency, 
                    DisplayName = "End Activities", 
                    Description = "Shows the frequency of the last activity in each case", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorCaseFrequencyByLastEvent",
                    OperatorType = typeof(CalculatorCaseFrequencyByLastEvent), 
                    ViewType = typeof(CalculatorCaseFrequencyByLastEventDisplay), 
                    EditorType = typeof(CalculatorCaseFrequencyByLastEventEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = categoryFrequency, 
                    Description = "Activity count by activity attribute", 
                    DisplayName = "Activity count by activity attribute", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorEventFrequencyByEventColumn",
                    OperatorType = typeof(CalculatorEventFrequencyByEventColumn), 
                    ViewType = typeof(CalculatorEventFrequencyByEventColumnDisplay), 
                    EditorType = typeof(CalculatorEventFrequencyByEventColumnEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = categoryFrequency, 
                    DisplayName = "Duration count", 
                    Description = "Count of cases based on duration", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorDurationFrequency",
                    OperatorType = typeof(CalculatorDurationFrequency), 
                    ViewType = typeof(CalculatorDurationFrequencyDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Hidden = false, 
                    Category = categoryOverview, 
                    DisplayName = "Variant DNA", 
                    Description = "Provides information about selected process variants and allows to explore them.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorCaseFrequencyByVariant",
                    OperatorType = typeof(CalculatorCaseFrequencyByVariant), 
                    ViewType = typeof(CalculatorCaseFrequencyByVariantDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryDuration, 
                    DisplayName = "Time Between All Activity Pairs",
                    Description = "Shows information about time between all pairs of activities in the process.",
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorPairPerformance",
                    OperatorType = typeof(CalculatorPairPerformance), 
                    ViewType = typeof(CalculatorPairPerformanceDisplay), 
                    EditorType = typeof(CalculatorPairPerformanceEditor), 
                    UsageFrequencyPercent = 0.97
                },
                new()
                {
                    Category = categoryDuration,
                    DisplayName = "Concurrent Activities (*)",
                    Description = "Shows activities that run concurrently (overlapping in time) within cases.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorConcurrentActivities",
                    OperatorType = typeof(CalculatorConcurrentActivities),
                    ViewType = typeof(CalculatorGenericDisplay),
                    EditorType = typeof(CalculatorConcurrentActivitiesEditor),
                    UsageFrequencyPercent = 0.8,
                    RequiresNewFeatures = true,
                },

                new()
                {
                    Hidden = true, 
                    Category = "Info", 
                    DisplayName = "Log Info", 
                    Description = "Log Info Calculator", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorLogInfo", 
                    OperatorType = typeof(CalculatorLogInfo), 
                    ViewType = typeof(CalculatorLogInfoDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryOverview, 
                    DisplayName = "Dataset Information", 
                    Description = "Provides a summary of the process data.", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorDataInformation", 
                    OperatorType = typeof(CalculatorDataInformation),
                    ViewType = typeof(CalculatorDataInformationDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryOverview, 
                    DisplayName = "Find Text In Attributes", 
                    Description = "Find text in all attributes", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorFindTextInAttributes", 
                    OperatorType = typeof(CalculatorFindTextInAttributes),
                    ViewType = typeof(CalculatorGenericDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = "Single Value", 
                    Description = "Average calculator", 
                    DisplayName = "Average calculator", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorCaseDurationMean", 
                    OperatorType = typeof(CalculatorCaseDurationMean),
                    ViewType = typeof(CalculatorCaseDurationMeanDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = "Single Value", 
                    Description = "Max case duration", 
                    DisplayName = "Max case duration", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorCaseDurationMax", 
                    OperatorType = typeof(CalculatorCaseDurationMax),
                    ViewType = typeof(CalculatorCaseDurationMaxDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = "Single Value", 
                    DisplayName = "Stdev case duration", 
                    Description = "Stdev case duration", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorCaseDurationStdev", 
                    OperatorType = typeof(CalculatorCaseDurationStdev),
                    ViewType = typeof(CalculatorCaseDurationStdevDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryAttribute, 
                    DisplayName = "Sum of Values", 
                    Description = "Summarizes values of a selected attribute.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorSumEventColumn",
                    OperatorType = typeof(CalculatorSumEventColumn), 
                    ViewType = typeof(CalculatorSingleValueDisplay),
                    EditorType = typeof(CalculatorSumEventColumnEditor)
                },
                new()
                {
                    Category = categoryAttribute, 
                    DisplayName = "Sum of Values for Activity", 
                    Description = "Summarizes values of a selected attribute for a selected activity.", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorSumEventColumnWithValue", 
                    OperatorType = typeof(CalculatorSumEventColumnWithValue),
                    ViewType = typeof(CalculatorSingleValueDisplay), 
                    EditorType = typeof(CalculatorSumEventColumnWithValueEditor)
                },

                new()
                {
                    Hidden = true, 
                    Category = categoryFrequency, 
                    DisplayName = "Value Count in Event Attribute",
                    Description = "Counts the number of distinct values of a selected event attribute.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorUniqueEventColumnValues",
                    OperatorType = typeof(CalculatorUniqueEventColumnValues), 
                    ViewType = typeof(CalculatorUniqueEventColumnValuesDisplay),
                    EditorType = typeof(CalculatorUniqueEventColumnValuesEditor)
                },
                new()
                {
                    Category = categoryFrequency, 
                    DisplayName = "Value Count in Attribute",
                    Description = "Counts the number of distinct values of a selected case attribute.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorUniqueCaseColumnValues",
                    OperatorType = typeof(CalculatorUniqueCaseColumnValues), 
                    ViewType = typeof(CalculatorUniqueCaseColumnValuesDisplay),
                    EditorType = typeof(CalculatorUniqueCaseColumnValuesEditor)
                },
                new()
                {
                    Category = categoryFrequency, 
                    DisplayName = "Case Count", 
                    Description = "Counts the number of cases in the event log.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorCaseCount",
                    OperatorType = typeof(CalculatorCaseCount), 
                    ViewType = typeof(CalculatorCaseCountDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryFrequency, 
                    DisplayName = "Event Count", 
                    Description = "Counts the number of events in the event log.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorEventCount",
                    OperatorType = typeof(CalculatorEventCount), 
                    ViewType = typeof(CalculatorEventCountDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryAttribute, 
                    DisplayName = "Average Value", 
                    Description = "Calculates the average value of a selected attribute.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorAttributeAverage", 
                    OperatorType = typeof(CalculatorAttributeAverage),
                    ViewType = typeof(CalculatorSingleValueDisplay),
                    EditorType = typeof(CalculatorAttributeAverageEditor)
                },
                new()
                {
                    Category = categoryAttribute, 
                    DisplayName = "Minimum Value", 
                    Description = "Calculates the minimum value of a selected attribute.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorAttributeMin", 
                    OperatorType = typeof(CalculatorAttributeMin),
                    ViewType = typeof(CalculatorSingleValueDisplay),
                    EditorType = typeof(CalculatorAttributeMinEditor)
                },
                new()
                {
                    Category = categoryAttribute, 
                    DisplayName = "Maximum Value", 
                    Description = "Calculates the maximum value of a selected attribute.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorAttributeMax", 
                    OperatorType = typeof(CalculatorAttributeMax),
                    ViewType = typeof(CalculatorSingleValueDisplay),
                    EditorType = typeof(CalculatorAttributeMaxEditor)
                },
                new()
                {
                    Category = categoryAttribute, 
                    DisplayName = "Median Value", 
                    Description = "Calculates the median value of a selected attribute.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorAttributeMedian", 
                    OperatorType = typeof(CalculatorAttributeMedian),
                    ViewType = typeof(CalculatorSingleValueDisplay),
                    EditorType = typeof(CalculatorAttributeMedianEditor)
                },
                new()
                {
                    Category = categoryOverview,
                    DisplayName = "Process Map",
                    Description = "Creates new process map.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorProcessFollows",
                    OperatorType = typeof(CalculatorProcessFollows),
                    EditorType = typeof(CalculatorProcessFollowsEditor),
                    ViewType = typeof(CalculatorProcessFollowsDisplay)
                },
                new()
                {
                    Category = categoryFrequency, 
                    DisplayName = "Repeated Activities",
                    Description = "Provides information about the number of repetitions of different activities and their impact on the process duration.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorReworkGeneric", 
                    OperatorType = typeof(CalculatorReworkGeneric),
                    ViewType = typeof(CalculatorReworkGenericDisplay),
                    EditorType = typeof(CalculatorGenericEditor),
                    UsageFrequencyPercent = 0.96
                },
                new()
                {
                    Category = categoryFrequency,
                    DisplayName = "Histogram", 
                    Description = "Shows the distribution of values of a selected attribute.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorHistogram",
                    OperatorType = typeof(CalculatorHistogram), 
                    ViewType = typeof(CalculatorHistogramDisplay), 
                    EditorType = typeof(CalculatorHistogramEditor),
                    UsageFrequencyPercent = 0.98
                },
                new()
                {
                    Category = categoryAdvanced, 
                    DisplayName = "What-If Simulation: Rework", 
                    Description = "Shows potential savings from Purchase Order rework reduction.",
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorWhatIfRework",
                    OperatorType = typeof(CalculatorWhatIfRework), 
                    ViewType = typeof(CalculatorWhatIfReworkDisplay), 
                    EditorType = typeof(CalculatorWhatIfReworkEditor)
                },
                new()
                {
                    Category = categoryAdvanced, 
                    DisplayName = "What-If Simulation: Working Capital", 
                    Description = "Shows the effect of payment timeliness on working capital.",
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorWhatIfWorkingCapital",
                    OperatorType = typeof(CalculatorWhatIfWorkingCapital), 
                    ViewType = typeof(CalculatorWhatIfWorkingCapitalDisplay), 
                    EditorType = typeof(CalculatorWhatIfWorkingCapitalEditor)
                },
                new()
                {
                    AutoTitleEnabled = true, 
                    Category = categoryAttribute, 
                    DisplayName = "Breakdown by Categories", 
                    Description = "Breaks down data by category. Supports several breakdown options (e.g., by case count or the total or average value in a selected field).",
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorPivotTwoColumns",
                    OperatorType = typeof(CalculatorPivotTwoColumns), 
                    ViewType = typeof(CalculatorPivotTwoColumnsDisplay), 
                    EditorType = typeof(CalculatorPivotTwoColumnsEditor), 
                    UsageFrequencyPercent = 1.0
                },
                new()
                {
                    Category = categoryTime, 
                    DisplayName = "Selected Cases by Category Over Time", 
                    Description = "Shows how a selected process property changes over time for different categories.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorCasesByCategoryOverTime",
                    OperatorType = typeof(CalculatorCasesByCategoryOverTime), 
                    ViewType = typeof(CalculatorCasesByCategoryOverTimeDisplay), 
                    EditorType = typeof(CalculatorCasesByCategoryOverTimeEditor), 
                    UsageFrequencyPercent = 0.94
                },
                new()
                {
                    Category = "AI", 
                    DisplayName = "AI Causal Analysis",
                    Description = "Identifies multi-attribute drivers of a selected outcome and distinguishes correlation from causation. Define the problem as a filter; the calculator picks attributes and settings automatically.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorCausalAnalysis",
                    OperatorType = typeof(CalculatorCausalAnalysis), 
                    ViewType = typeof(CalculatorCausalAnalysisDisplay), 
                    EditorType = typeof(CalculatorCausalAnalysisEditor),
                    UsageFrequencyPercent = 1.0
                },
                new()
                {
                    Category = "AI", 
                    DisplayName = "Root Cause Analysis",
                    Description = "Identifies the root causes of a selected process behaviour (e.g., rework or late payments).", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorDecisionTree",
                    OperatorType = typeof(CalculatorDecisionTree), 
                    ViewType = typeof(CalculatorDecisionTreeDisplay), 
                    EditorType = typeof(CalculatorDecisionTreeEditor),
                    UsageFrequencyPercent = 0.99
                },
                new()
                {
                    Hidden = true, 
                    Category = "Integrity", 
                    DisplayName = "Standard Checker", 
                    Description = "Checks current process standard.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorStandardChecker",
                    OperatorType = typeof(CalculatorStandardChecker), 
                    ViewType = typeof(CalculatorStandardCheckerDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryAttribute, 
                    DisplayName = "Duplicate Cases", 
                    Description = "Identifies cases with identical values of selected attributes.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorDuplicateCases",
                    OperatorType = typeof(CalculatorDuplicateCases), 
                    ViewType = typeof(CalculatorDuplicateCasesDisplay),
                    EditorType = typeof(CalculatorDuplicateCasesEditor)
                },
                new()
                {
                    BlockViewAccess = EBlockViewAccess.AvailableToValdetorUserOnly, 
                    Category = categoryOverview,
                    DisplayName = "Column Info", 
                    Description = "Shows Column Info - This is slow calculator only used for research - should not be used in production",
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorColumnInfo",
                    OperatorType = typeof(CalculatorColumnInfo), 
                    ViewType = typeof(CalculatorGenericDisplay),
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryOverview, 
                    DisplayName = "Process Performance Matrix",
                    Description = "Show the conformance versus the performance categories as a matrix", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorProcessPerformanceMatrix",
                    OperatorType = typeof(CalculatorProcessPerformanceMatrix), 
                    ViewType = typeof(CalculatorProcessPerformanceMatrixDisplay), 
                    EditorType = typeof(CalculatorProcessPerformanceMatrixEditor)
                },
                new()
                {
                    Category = categoryDuration, 
                    DisplayName = "Main Duration Pairs", 
                    Description = "Main Duration Pairs", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorMainDurationPairs",
                    OperatorType = typeof(CalculatorMainDurationPairs), 
                    ViewType = typeof(CalculatorGenericDisplay),
                    EditorType = typeof(CalculatorMainDurationPairsEditor)
                },
                new()
                {
                    Category = categoryAttribute, 
                    DisplayName = "Trend",
                    Description = "The calculator is used to compare the trends or changes in a selected attribute over time, or for different groups (e.g., departments).", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorTrend",
                    OperatorType = typeof(CalculatorTrend), 
                    ViewType = typeof(CalculatorTrendDisplay), 
                    EditorType = typeof(CalculatorTrendEditor)
                }
            };

            // Appends after the main initializer, so this entry follows Trend in Data. AddRange
            // with a one-element list has the same effect as Data.Add would. Any entry added to
            // this inline list lands between Trend and Data Selector, and keeps its position
            // relative to the rest of the inline list. No check runs for an existing entry with
            // the same OperatorName or DisplayName, so a repeated entry would simply appear twice
            // in Data.
            Data.AddRange(new List<ValdetorViewMapper>
            {
                new()
                {
                    // "Integrity" is written as a literal rather than through a constant. It must
                    // match the spelling used by Daily Event Count, Standard Checker,
                    // Attribute-Activity Matrix, Metadata, Timestamp Quality and Duplicate Events
                    // for these blocks to share a category. This entry reuses both generic types,
                    // CalculatorGenericDisplay and CalculatorGenericEditor. The calculator
                    // CalculatorActivityCountByPeriod is therefore the only type unique to it.
                    Category = "Integrity", 
                    DisplayName = "Daily Activity Count", 
                    Description = "Shows daily count for different activities.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorActivityCountByPeriod",
                    OperatorType = typeof(CalculatorActivityCountByPeriod), 
                    ViewType = typeof(CalculatorGenericDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                }
            });

            // Data Selector is hidden but still stored in Data, right after Daily Activity Count.
            // Its description states that it works on the output of a previous calculator. It
            // pairs a dedicated CalculatorSelectDataEditor with the shared generic display.
            // Data.Add appends at the end, so inserting a new statement above this one shifts this
            // entry and every later one by one position.
            Data.Add(new ValdetorViewMapper()
            {
                Hidden = true, 
                Category = categoryOverview, 
                DisplayName = "Data Selector", 
                Description = "Allows to select relevant output from a previous calculator and to configure emailing of the selected data.",
                BlockType = EBlockType.CalculatorBlockType,
                OperatorName = "CalculatorSelectData",
                OperatorType = typeof(CalculatorSelectData),
                ViewType = typeof(CalculatorGenericDisplay),
                EditorType = typeof(CalculatorSelectDataEditor)
            });

            // Resource Performance Vs Conformance is one of the entries with its own calculator,
            // view and editor types, so none of the three is shared with another entry. It keeps
            // the default Hidden and BlockViewAccess values because it sets neither member. It
            // sits under Overview even though the neighbouring single additions mostly use
            // Attribute.
            Data.Add(new ValdetorViewMapper()
            {
                Category = categoryOverview, 
                DisplayName = "Resource Performance Vs Conformance", 
                Description = "Creates a bubble chart that positions resources based on the performance metrics and conformance issues associated with their cases",     
                BlockType = EBlockType.CalculatorBlockType,
                OperatorName = "CalculatorResourcePerformanceVsConformance", 
                OperatorType = typeof(CalculatorResourcePerformanceVsConformance), 
                ViewType = typeof(CalculatorResourcePerformanceVsConformanceDisplay), 
                EditorType = typeof(CalculatorResourcePerformanceVsConformanceEditor)
            });

            // Boolean Counts combines a dedicated CalculatorBooleanCountsEditor with the shared
            // CalculatorGenericDisplay. Of its three types, only the calculator and the editor are
            // specific to this block. Like the other single additions, it is appended with
            // Data.Add. Its position is fixed by where this statement stands: after Resource
            // Performance Vs Conformance and before Same Time Pairs.
            Data.Add(new ValdetorViewMapper()
            {
                Category = categoryAttribute, 
                DisplayName = "Boolean Counts", 
                Description = "Shows counts for all boolean attributes", 
                BlockType = EBlockType.CalculatorBlockType, 
                OperatorName = "CalculatorBooleanCounts", 
                OperatorType = typeof(CalculatorBooleanCounts),
                ViewType = typeof(CalculatorGenericDisplay), 
                EditorType = typeof(CalculatorBooleanCountsEditor)
            });

            // The extra parentheses around the object creation have no effect; the call appends
            // the entry exactly as the unparenthesized Data.Add calls do. Same Time Pairs uses the
            // generic display and the generic editor. Its Description repeats its DisplayName word
            // for word, as Resource Allocation, World Map, Conformance Counts and Automation also
            // do.
            Data.Add((new ValdetorViewMapper()
            {
                Category = categoryAttribute, 
                DisplayName = "Same Time Pairs", 
                Description = "Same Time Pairs", 
                BlockType = EBlockType.CalculatorBlockType, 
                OperatorName = "CalculatorSameTimePairs", 
                OperatorType = typeof(CalculatorSameTimePairs),
                ViewType = typeof(CalculatorGenericDisplay), 
                EditorType = typeof(CalculatorGenericEditor)
            }));

            // Resource Allocation sets Hidden = true but, unlike the restricted entries, leaves
            // BlockViewAccess at its default. It is the only hidden entry among the single
            // additions besides Data Selector. It has a dedicated editor,
            // CalculatorResourceAllocationEditor, while its result uses the shared
            // CalculatorGenericDisplay.
            Data.Add((new ValdetorViewMapper()
            {
                Hidden = true,
                Category = categoryAttribute, 
                DisplayName = "Resource Allocation",
                Description = "Resource Allocation", 
                BlockType = EBlockType.CalculatorBlockType,
                OperatorName = "CalculatorResourceAllocation", 
                OperatorType = typeof(CalculatorResourceAllocation),
                ViewType = typeof(CalculatorGenericDisplay), 
                EditorType = typeof(CalculatorResourceAllocationEditor)
            }));

            // World Map has its own display and editor types and is the last entry added before
            // the Procure-to-Pay group. An entry meant to appear before that group must be added
            // above the AddProcureToPayCalculatorViews call. An entry meant to appear after the
            // group must be added below it.
            Data.Add((new ValdetorViewMapper()
            {
                Category = categoryAttribute, 
                DisplayName = "World Map", 
                Description = "World Map", 
                BlockType = EBlockType.CalculatorBlockType, 
                OperatorName = "CalculatorWorldMap",
                OperatorType = typeof(CalculatorWorldMap), 
                ViewType = typeof(CalculatorWorldMapDisplay), 
                EditorType = typeof(CalculatorWorldMapEditor)
            }));

            // The helper appends its whole group at this point, between World Map and Conformance
            // Counts. Moving the call changes where every one of its entries falls in Data. The
            // helper writes through Data, so it needs Data already assigned. If the call were
            // placed before the main list is assigned, Data would still be null and the AddRange
            // inside the helper would throw NullReferenceException.
            AddProcureToPayCalculatorViews();
            
            // Conformance Counts is the first entry added after the Procure-to-Pay group, so its
            // index depends on how many entries that group appends. Adding or removing an entry in
            // AddProcureToPayCalculatorViews shifts this entry and the two after it. It uses only
            // the shared generic display and editor.
            Data.Add(new ValdetorViewMapper()
            {
                Category = categoryAttribute, 
                DisplayName = "Conformance Counts", 
                Description = "Conformance Counts", 
                BlockType = EBlockType.CalculatorBlockType,
                OperatorName = "CalculatorConformanceCounts", 
                OperatorType = typeof(CalculatorConformanceCounts),
                ViewType = typeof(CalculatorGenericDisplay), 
                EditorType = typeof(CalculatorGenericEditor)
            });


            // Automation is another single addition that pairs the generic display with the
            // generic editor. Its Description repeats its DisplayName word for word. It keeps the
            // default visibility and access because it sets neither Hidden nor BlockViewAccess.
            Data.Add((new ValdetorViewMapper()
            {
                Category = categoryAttribute, 
                DisplayName = "Automation", 
                Description = "Automation", 
                BlockType = EBlockType.CalculatorBlockType,
                OperatorName = "CalculatorAutomation", 
                OperatorType = typeof(CalculatorAutomation),
                ViewType = typeof(CalculatorGenericDisplay), 
                EditorType = typeof(CalculatorGenericEditor)
            }));

            // Extraction Time is the final statement of the constructor and so the last entry in
            // Data. It reuses CalculatorSingleValueDisplay, the view shared by the Attribute
            // single-number blocks and by both Days Outstanding entries, but pairs it with the
            // generic editor rather than a dedicated one. Anything added after this statement
            // becomes the new last entry.
            Data.Add((new ValdetorViewMapper()
            {
                Category = categoryOverview, 
                DisplayName = "Extraction Time",
                Description = "Shows the date and time the dataset was extracted from data sources", 
                BlockType = EBlockType.CalculatorBlockType,
                OperatorName = "CalculatorLastExtractionDateTime",
                OperatorType = typeof(CalculatorLastExtractionDateTime),
                ViewType = typeof(CalculatorSingleValueDisplay), 
                EditorType = typeof(CalculatorGenericEditor)
            }));
        }

        /// <summary>
        /// Appends one fixed list of entries to Data in a single AddRange, and is called only from
        /// the constructor, after Data has been assigned. Despite the name, the group mixes
        /// Accounts Receivable and Accounts Payable blocks with Overview, Integrity, Frequency,
        /// Attribute, Duration and Hospital entries. Calling it a second time would append every
        /// entry again, since nothing checks for ones already present. The two Days Outstanding
        /// entries share OperatorType, ViewType, EditorType and OperatorName. They differ only in
        /// ProcessName, Category, DisplayName and Description.
        /// </summary>
        private void AddProcureToPayCalculatorViews()
        {
            // AddRange keeps the inline list's order, so Variant Performance comes first and
            // Duplicate Events last within the group. This is the only place in the file where
            // both ProcessName values without spaces ("AccountsReceivable", "AccountsPayable")
            // appear beside Category values with spaces ("Accounts Receivable", "Accounts
            // Payable"). Code that compares either member must use the exact form written here.
            // Process Discovery in this group is the second entry with RequiresNewFeatures set.
            Data.AddRange(new List<ValdetorViewMapper>
            {
                new()
                {
                    // Variant Performance pairs its own editor with the shared generic display.
                    // Case Explorer, which follows it, has a dedicated display and editor. Both
                    // leave UsageFrequencyPercent unset, as does every other entry in this group.
                    // Only entries in the main list carry that value; among them, Breakdown by
                    // Categories and AI Causal Analysis both hold 1.0, so ordering by that value
                    // alone cannot separate the two.
                    Category = categoryOverview, 
                    DisplayName = "Variant Performance",
                    Description = "Shows performance metrics for different process variants.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorVariantPerformance",
                    OperatorType = typeof(CalculatorVariantPerformance), 
                    ViewType = typeof(CalculatorGenericDisplay),
                    EditorType = typeof(CalculatorVariantPerformanceEditor)
                },
                new()
                {
                    Category = categoryOverview, 
                    DisplayName = "Case Explorer",
                    Description = "Shows selected case attributes and allows to explore cases.", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorShowData",
                    OperatorType = typeof(CalculatorShowData),
                    ViewType = typeof(CalculatorShowDataDisplay),
                    EditorType = typeof(CalculatorShowDataEditor)
                },
                new()
                {
                    BlockViewAccess =  EBlockViewAccess.AvailableToValdetorUserOnly, 
                    Category = "Integrity",
                    DisplayName = "Attribute-Activity Matrix", 
                    Description = "For each attribute and activity, shows the number of cases with values.", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorAttributeVsActivityMatrix", 
                    OperatorType = typeof(CalculatorAttributeVsActivityMatrix),
                    ViewType = typeof(CalculatorGenericDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = "Integrity",
                    DisplayName = "Metadata", 
                    Description = "Shows information about how the dataset was generated.", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorDatasetInformation",
                    OperatorType = typeof(CalculatorDatasetInformation), 
                    ViewType = typeof(CalculatorGenericDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    ProcessName = "AccountsReceivable", 
                    Category = "Accounts Receivable",
                    DisplayName = "Days Of Sales Outstanding", 
                    Description = "Calculates the DSO for the selected period.",
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorOutstandingInvoices",
                    OperatorType = typeof(CalculatorOutstandingInvoices), 
                    ViewType = typeof(CalculatorSingleValueDisplay), 
                    EditorType = typeof(CalculatorOutstandingInvoicesEditor)
                },
                new()
                {
                    ProcessName = "AccountsPayable", 
                    Category = "Accounts Payable",
                    DisplayName = "Days Of Payment Outstanding", 
                    Description = "Calculates the DPO for the selected period.",
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorOutstandingInvoices",
                    OperatorType = typeof(CalculatorOutstandingInvoices), 
                    ViewType = typeof(CalculatorSingleValueDisplay), 
                    EditorType = typeof(CalculatorOutstandingInvoicesEditor)
                },
                new()
                {
                    Category = categoryFrequency,
                    DisplayName = "Activity Information", 
                    Description = "Shows the frequency statistics for each of the activity values along with some other descriptions", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorActivityInfo",
                    OperatorType = typeof(CalculatorActivityInfo), 
                    ViewType = typeof(CalculatorGenericDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryAttribute, 
                    DisplayName = "Pivot Table", 
                    Description = "This creates a Pivot Table", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorPivotOneRow",
                    OperatorType = typeof(CalculatorPivotOneRow), 
                    ViewType = typeof(CalculatorGenericDisplay), 
                    EditorType = typeof(CalculatorPivotOneRowEditor)
                },
                new()
                {
                    Hidden = true, 
                    Category = categoryOverview, 
                    DisplayName = "Show Notes", 
                    Description = "Add notes to the analysis", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorNotes",
                    OperatorType = typeof(CalculatorNotes), 
                    ViewType = typeof(CalculatorNotesDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = categoryOverview, 
                    DisplayName = "Find Duplicate Invoices", 
                    Description = "Find Duplicate Invoices", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorDuplicateInvoices",
                    OperatorType = typeof(CalculatorDuplicateInvoices), 
                    ViewType = typeof(CalculatorDuplicateInvoicesDisplay), 
                    EditorType = typeof(CalculatorDuplicateInvoicesEditor)
                },
                new()
                {
                    Hidden =true, 
                    BlockViewAccess =  EBlockViewAccess.AvailableToValdetorUserOnly, 
                    Category = categoryOverview, 
                    DisplayName = "Follows Graphs", 
                    Description = "Used for testing EFG and DFG", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorFollowsGraphs", 
                    OperatorType = typeof(CalculatorFollowsGraphs), 
                    EditorType = typeof(CalculatorGenericEditor),
                    ViewType = typeof(CalculatorGenericDisplay)
                },
                new()
                {
                    Category = categoryOverview, 
                    DisplayName = "BPMN",
                    Description = "Business Process Modeling Notation (BPMN) flow chart that models the steps of a planned business process.",
                    BlockType = EBlockType.CalculatorBlockType, OperatorName = "CalculatorBpmn",
                    OperatorType = typeof(CalculatorBpmn),
                    EditorType = typeof(CalculatorBpmnEditor),
                    ViewType = typeof(CalculatorBpmnDisplay)
                },
                new()
                {
                    Category = categoryOverview,
                    DisplayName = "Process Discovery (*)",
                    Description = "Discover process models using multiple algorithms: Inductive Miner, Alpha Miner, Heuristics Miner, and Split Miner.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorProcessDiscovery",
                    OperatorType = typeof(CalculatorProcessDiscovery),
                    EditorType = typeof(CalculatorDiscoveryEditor),
                    ViewType = typeof(CalculatorDiscoveryDisplay),
                    RequiresNewFeatures = true
                },
                new()
                {
                    Hidden = true, 
                    BlockViewAccess =  EBlockViewAccess.AvailableToValdetorUserOnly, 
                    Category = categoryOverview, 
                    DisplayName = "LLM Prompts",
                    Description = "LLM Prompts",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorLLMPrompts",
                    OperatorType = typeof(CalculatorLLMPrompts),
                    EditorType = typeof(CalculatorGenericEditor),
                    ViewType = typeof(CalculatorLLMPromptsDisplay)
                },
                new()
                {
                    Hidden = true,
                    BlockViewAccess =  EBlockViewAccess.AvailableToValdetorUserOnly, 
                    Category = categoryHospital,
                    DisplayName = "Chair Usage", 
                    Description = "Displays Chair Usage", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorChairUsage",
                    OperatorType = typeof(CalculatorChairUsage),
                    EditorType = typeof(CalculatorChairUsageEditor),
                    ViewType = typeof(CalculatorChairUsageDisplay)
                },
                new()
                {
                    Category = categoryDuration, 
                    DisplayName = "Case Stage Performance",
                    Description = "The calculator allows to monitor the performance of a selected process stage and to alert about the cases which stay at the process stage longer than a selected threshold.", 
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorCaseStage",
                    OperatorType = typeof(CalculatorCaseStage),
                    EditorType = typeof(CalculatorCaseStageEditor),
                    ViewType = typeof(CalculatorCaseStageDisplay)
                },
                new()
                {
                    Hidden = true, 
                    Category = categoryOverview, 
                    DisplayName = "Find Date Outliers", 
                    Description = "Find Date outliers for all attributes in you event log", 
                    BlockType = EBlockType.CalculatorBlockType, 
                    OperatorName = "CalculatorDateOutliers", 
                    OperatorType = typeof(CalculatorDateOutliers), 
                    ViewType = typeof(CalculatorGenericDisplay), 
                    EditorType = typeof(CalculatorGenericEditor)
                },
                new()
                {
                    Category = "Integrity",
                    DisplayName = "Timestamp Quality",
                    Description = "Analyzes timestamp quality - detects future timestamps, default timestamps, and same-timestamp events within cases.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorTimestampQuality",
                    OperatorType = typeof(CalculatorTimestampQuality),
                    ViewType = typeof(CalculatorTimestampQualityDisplay),
                    EditorType = typeof(CalculatorTimestampQualityEditor)
                },
                new()
                {
                    Category = "Integrity",
                    DisplayName = "Duplicate Events",
                    Description = "Detects duplicate events in the event log - events with the same CaseId, Activity, and optionally Timestamp.",
                    BlockType = EBlockType.CalculatorBlockType,
                    OperatorName = "CalculatorDuplicateEvents",
                    OperatorType = typeof(CalculatorDuplicateEvents),
                    ViewType = typeof(CalculatorDuplicateEventsDisplay),
                    EditorType = typeof(CalculatorDuplicateEventsEditor)
                }
            });
        }
    }
}
