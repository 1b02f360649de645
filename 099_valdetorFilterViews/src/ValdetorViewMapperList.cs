/*
 * Builds a fixed catalogue of 45 filter entries. Each entry pairs a filter operator with the
 * interface types that display and edit it. The constructor is the only code that fills the
 * catalogue. It seeds Data with one entry through a collection initializer and then appends the
 * rest one at a time, so the list keeps that insertion order. Every entry uses
 * EBlockType.FilterBlockType and has an OperatorName equal to the name of its OperatorType, so the
 * string and the Type identify the same operator. Optional settings such as Hidden, MiniViewType,
 * AutoTitleEnabled, UsageFrequencyPercent and ProcessName appear on only some entries; the rest
 * keep the ValdetorViewMapper defaults.
 */
using System.Collections.Generic;
using valdetor.BlockViews;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.FilterAndCalculator.Filter.Advanced;
using valdetor.Engine.FilterAndCalculator.Filter.Calculation;
using valdetor.Engine.FilterAndCalculator.Filter.Case;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Follows;
using valdetor.Engine.FilterAndCalculator.Filter.Frequency;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;
using valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable;
using valdetor.Engine.FilterAndCalculator.Filter.Text;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.FilterViews.Activity.ActivityFrequency;
using valdetor.FilterViews.Activity.ActivityMoreThan;
using valdetor.FilterViews.Activity.ActivityNotPresent;
using valdetor.FilterViews.Activity.ActivityOnce;
using valdetor.FilterViews.Advanced.Ranges;
using valdetor.FilterViews.Advanced.SmallEnds;
using valdetor.FilterViews.Attribute.Attribute;
using valdetor.FilterViews.Attribute.AttributeEvents;
using valdetor.FilterViews.Calculation;
using valdetor.FilterViews.Case.CasesWithAttribute;
using valdetor.FilterViews.Date;
using valdetor.FilterViews.Duration.CaseDuration;
using valdetor.FilterViews.Duration.TimeBetweenActivities;
using valdetor.FilterViews.Event.ActivityLoops;
using valdetor.FilterViews.Event.DateRange;
using valdetor.FilterViews.Event.EventAttribute;
using valdetor.FilterViews.Event.EventAttributeContain;
using valdetor.FilterViews.Event.EventAttributesMustAllBeTheSame;
using valdetor.FilterViews.Event.EventAttributeNotAllTheSame;
using valdetor.FilterViews.Event.EventsBeforeOrAfterActivity;
using valdetor.FilterViews.Event.EndsWith;
using valdetor.FilterViews.Event.MaxEndTime;
using valdetor.FilterViews.Event.MinStartTime;
using valdetor.FilterViews.Event.PastMonths;
using valdetor.FilterViews.Event.StartsWith;
using valdetor.FilterViews.Follows.Follows;
using valdetor.FilterViews.Frequency;
using valdetor.FilterViews.Generic;
using valdetor.FilterViews.Logical.And;
using valdetor.FilterViews.Logical.Or;
using valdetor.FilterViews.ProcessSpecific.AccountsPayable.DiscountDate;
using valdetor.FilterViews.ProcessSpecific.AccountsPayable.DueDate;
using valdetor.FilterViews.Text;
using valdetor.FilterViews.Time;
using valdetor.FilterViews.Time.Period;
using valdetor.FilterViews.Time.RemoveActivityIfSimilarTime;
using valdetor.FilterViews.Time.RemoveActivityIfSameDay;
using valdetor.FilterViews.Variant.SelectedVariants;
using valdetor.FilterViews.Variant.TopVariants;
using valdetor.FilterViews.Variant.VariantFrequency;
using valdetor.Studio.Types;

namespace valdetor.FilterViews;

/// <summary>
/// Implements IValdetorViewMapperList with a single list property and no methods beyond the
/// constructor. Each new instance builds all 45 entries as fresh objects, so two instances never
/// share an entry object.
/// </summary>
public class ValdetorViewMapperList : IValdetorViewMapperList
{
    /// <summary>
    /// Category label shared by eight entries, four of them hidden. Keeping it in one constant
    /// stops those entries drifting apart through a typo. The other categories, apart from
    /// Frequency, are written as literals at each use.
    /// </summary>
    private const string CATEGORY_TIME = "Time";

    /// <summary>
    /// Category label shared by eight entries, none of them hidden. Changing the text here renames
    /// the category for all eight at once.
    /// </summary>
    private const string CATEGORY_FREQUENCY = "Frequency";

    /// <summary>
    /// The property has only a getter, so the list reference cannot be replaced after construction.
    /// The List itself is handed out as is, though, so holders of it can still add, remove or
    /// reorder entries.
    /// </summary>
    public List<ValdetorViewMapper> Data { get; }

    /// <summary>
    /// Fills Data in a fixed order: the first entry comes from the list's collection initializer
    /// and the other 44 from Data.Add calls. Because Add appends, an entry's index equals its place
    /// in this constructor. For example, Cases with Attribute is at index 0 and Events with
    /// Attribute at index 1, so any lookup by position depends on this order.
    /// </summary>
    public ValdetorViewMapperList()
    {
        // The target-typed new() below creates the first ValdetorViewMapper. Data is null until
        // this assignment completes, so every Data.Add call must come after it.
        Data = new List<ValdetorViewMapper>
        {

            new()
            {
                // Cases with Attribute is the only entry with its own main view and mini view,
                // FilterAttributeDisplay and FilterAttributeMiniDisplay. Every other entry uses
                // FilterGenericDisplay or FilterGenericSliderDisplay for its main view. It is one
                // of two entries with AutoTitleEnabled, and its 0.99 is the second highest usage
                // value after Time Period's 1.0.
                AutoTitleEnabled = true,
                Category = "Attribute",
                DisplayName = "Cases with Attribute",
                Description = "Find cases with specific values of a selected attribute.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterAttribute",
                OperatorType = typeof(FilterAttribute),
                ViewType = typeof(FilterAttributeDisplay),
                EditorType = typeof(FilterAttributeEditor),
                MiniViewType = typeof(FilterAttributeMiniDisplay),
                UsageFrequencyPercent = 0.99
            }
        };


        // Events with Attribute is the event-level twin of the entry above. It has no MiniViewType
        // and uses the generic main view, so only its editor is specific to the operator. At 0.98
        // it ranks third by usage value, after 1.0 and 0.99.
        Data.Add(new ValdetorViewMapper
        {
            AutoTitleEnabled = true,
            Category = "Attribute",
            DisplayName = "Events with Attribute",
            Description = "Find events with specific values of a selected attribute.",
            BlockType = EBlockType.FilterBlockType,
            OperatorName = "FilterAttributeEvents",
                        OperatorType = typeof(FilterAttributeEvents),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterAttributeEventsEditor),
                        UsageFrequencyPercent = 0.98
            });


            // One of only six entries with a UsageFrequencyPercent. Those set range from 0.95 here
            // to 1.0 for Time Period, so the highest value marks the most used filter. Entries
            // without a value get whatever default ValdetorViewMapper assigns.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_FREQUENCY,
                DisplayName = "Selected Activity Frequency",
                Description = "Find cases in which a selected activity was performed over a given number of times.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterActivityMoreThan",
                OperatorType = typeof(FilterActivityMoreThan),
                ViewType = typeof(FilterGenericDisplay),
                EditorType = typeof(FilterActivityMoreThanEditor),
                UsageFrequencyPercent = 0.95
            });

            // Activity Performed Once has no usage value and pairs the generic display with its
            // own editor. That pattern covers 36 of the 45 entries.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_FREQUENCY,
                DisplayName = "Activity Performed Once",
                Description = "Find cases in which a selected activity was performed once.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterActivityOnce",
                OperatorType = typeof(FilterActivityOnce),
                ViewType = typeof(FilterGenericDisplay),
                EditorType = typeof(FilterActivityOnceEditor)
            });


            // Last of three Frequency entries that each test one selected activity: more than a
            // count, exactly once, or not at all. All three use the generic display and differ
            // only in names, operator and editor.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_FREQUENCY,
                DisplayName = "Activity Not Performed",
                Description = "Find cases in which a selected activity was not performed.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterActivityNotPresent",
                OperatorType = typeof(FilterActivityNotPresent),
                ViewType = typeof(FilterGenericDisplay),
                EditorType = typeof(FilterActivityNotPresentEditor)
            });

            // Deadline shares the literal "Duration" category with Case Duration and Time Between
            // Activities. No constant ties the three together, so the string must be spelled
            // identically in each to keep them grouped.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Duration",
                DisplayName = "Deadline",
                Description = "Find cases in which a selected activity was performed before, on or after a selected time.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterDeadline",
                        OperatorType = typeof(FilterDeadline),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterDeadlineEditor)
            });

            // First of the 14 entries flagged Hidden. Hidden entries still name their operator and
            // editor types in full, so the mapping for FilterPeriod is as complete as for a
            // visible entry.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                Category = CATEGORY_TIME,
                DisplayName = "Last Period",
                Description = "Find cases from a selected last period (e.g., last month).",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterPeriod",
                        OperatorType = typeof(FilterPeriod),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterPeriodEditor)
            });


            // Only entry in the "Advanced" category. DisplayName and Description are the same text
            // here, as they are for Case attribute filter, Due Date, Discount Date and Remove
            // Activity Loops.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                Category = "Advanced",
                DisplayName = "Ranges filter",
                Description = "Ranges filter",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterRanges",
                OperatorType = typeof(FilterRanges),
                ViewType = typeof(FilterGenericDisplay),
                EditorType = typeof(FilterRangesEditor)
            });

            // Placed in the Time category with neither a Hidden flag nor a usage value, so it
            // takes the ValdetorViewMapper defaults for both. The trailing comma after EditorType
            // is legal in an object initializer and changes nothing.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_TIME,
                DisplayName = "Remove Data from Underactive Periods",
                Description = "Remove cases which start or end during periods with few events.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterSmallEnds",
                        OperatorType = typeof(FilterSmallEnds),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterSmallEndsEditor),
            });

            // Text Search covers both cases and events in a single entry, per its description. It
            // is not split into a case variant and an event variant the way Cases with Attribute
            // and Events with Attribute are.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Attribute",
                DisplayName = "Text Search",
                Description = "Find cases or events with given text in any attribute.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterSuperText",
                        OperatorType = typeof(FilterSuperText),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterSuperTextEditor)
            });

            // Hidden, and the only entry in the "Case" category. Description is assigned before
            // DisplayName here, the reverse of the usual order. Order inside an object initializer
            // has no effect on the result, because each assignment sets a different property.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                Category = "Case",
                Description = "Case attribute filter",
                DisplayName = "Case attribute filter",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterCaseAttribute",
                        OperatorType = typeof(FilterCaseAttribute),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterCasesWithAttibuteEditor)
            });

            // Hidden is set last here instead of first, which has the same effect. When searching
            // for hidden entries, look for the flag anywhere inside each block, not only on its
            // first line.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Duration",
                DisplayName = "Case Duration",
                Description = "Find cases with durations between given minimum and maximum case duration values.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterCaseDuration",
                        OperatorType = typeof(FilterCaseDuration),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterCaseDurationEditor),
                Hidden = true,
            });

            // Uses the shared FilterGenericEditor instead of an operator-specific editor, one of
            // five entries that do so. Its description names no value to choose, only a condition
            // on the case's own events.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Attribute",
                DisplayName = "Cases with Identical Event Timestamps",
                Description = "Find cases in which at least two events have identical timestamps.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterSameTimeActivities",
                        OperatorType = typeof(FilterSameTimeActivities),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterGenericEditor),
            });

            // Companion to the timestamp entry above, with the same category, view and shared
            // editor. Per the descriptions, it compares dates only, so two events at different
            // times on one day match here but not in the timestamp entry.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Attribute",
                DisplayName = "Cases with Identical Event Dates",
                Description = "Find cases in which at least two events have identical dates.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterSameDayActivities",
                        OperatorType = typeof(FilterSameDayActivities),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterGenericEditor),
            });

            // Hidden Last months entry in the Activity category. Its description of keeping recent
            // cases overlaps with the hidden Last Period and Specific Period entries in Time.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                Category = "Activity",
                DisplayName = "Last months",
                Description = "Keeps all the cases in the last months.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterPastMonths",
                        OperatorType = typeof(FilterPastMonths),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterPastMonthsEditor)
            });

            // Hidden, and selects cases between a start and an end date. The visible Time Period
            // entry further down, with the top usage value of 1.0, also selects cases by time
            // period.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                Category = CATEGORY_TIME,
                DisplayName = "Specific Period",
                Description = "Find cases performed between a selected start date and a selected end date.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterDateRange",
                        OperatorType = typeof(FilterDateRange),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterDateRangeEditor)
            });

            // First of five entries in the literal "Order" category: Case Start, Case End, Process
            // Variants, Event Order, and Events Before or After Activity.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Order",
                DisplayName = "Case Start",
                Description = "Find cases which started with a selected activity.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterStartsWith",
                        OperatorType = typeof(FilterStartsWith),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterStartsWithEditor)
            });

            // Mirror of Case Start for the last activity of a case. The two entries differ only in
            // names, description, and operator and editor types.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Order",
                DisplayName = "Case End",
                Description = "Find cases which ended with a selected activity.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterEndsWith",
                        OperatorType = typeof(FilterEndsWith),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterEndsWithEditor)
            });

            // Cases with Changed Attribute and the next entry are complements by description:
            // changed values versus unchanged values of one attribute. Each has its own editor but
            // the same generic view.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Attribute",
                DisplayName = "Cases with Changed Attribute",
                Description = "Find cases with changed values of a selected attribute.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterEventAttributesNotAllTheSame",
                        OperatorType = typeof(FilterEventAttributesNotAllTheSame),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterEventAttributeNotAllTheSameEditor)
            });

            // Counterpart of the entry above. Both operator names use the plural EventAttributes,
            // while the editor names differ in form, so copy type names exactly as declared when
            // editing either entry.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Attribute",
                DisplayName = "Cases with Unchanged Attribute",
                Description = "Find cases with unchanged values of a selected attribute.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterEventAttributesMustAllBeTheSame",
                        OperatorType = typeof(FilterEventAttributesMustAllBeTheSame),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterEventAttributesMustAllBeTheSameEditor)
            });

            // Hidden Activity entry that keeps cases when any activity has the specified value.
            // The next entry does the same by containment rather than by match, as the
            // descriptions state.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                Category = "Activity",
                DisplayName = "Activity attribute filter",
                Description = "Keep cases if any activities has with the specified value",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterEventAttribute",
                        OperatorType = typeof(FilterEventAttribute),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterEventAttributeEditor)
            });


            // Hidden partner of the entry above, keeping cases where any activity contains the
            // specified value. It has its own operator and editor types.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                Category = "Activity",
                DisplayName = "Activity attribute contains",
                Description = "Keep cases if any activities contain the specified value",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterEventAttributeContain",
                        OperatorType = typeof(FilterEventAttributeContain),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterEventAttributeContainEditor)
            });

            // Start Date and End Date below are a hidden pair of one-sided bounds. Used together,
            // they describe the same span that Specific Period covers with one start date and one
            // end date.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                Category = CATEGORY_TIME,
                DisplayName = "Start Date",
                Description = "Find cases performed after a selected date.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterMinStartTime",
                        OperatorType = typeof(FilterMinStartTime),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterMinStartTimeEditor)
            });

            // Upper-bound half of the pair. Like Start Date, it is in the Time category and uses
            // the generic display with its own editor.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                Category = CATEGORY_TIME,
                DisplayName = "End Date",
                Description = "Find cases performed before a selected date.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterMaxEndTime",
                        OperatorType = typeof(FilterMaxEndTime),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterMaxEndTimeEditor)
            });

            // Needs no settings, so it shares FilterGenericEditor. By its description, a case with
            // one activity is removed and a case with two or more is kept.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_FREQUENCY,
                DisplayName = "Single Activity Cases",
                Description = "Remove cases in which only one activity was performed.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterRemoveSingleEventCases",
                        OperatorType = typeof(FilterRemoveSingleEventCases),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterGenericEditor)
            });

            // Selects cases that follow the top N process variants; with the description's
            // example, N = 3 keeps cases on the three most frequent variants. It is filed under
            // Order, while Variant Frequency and Select Variants sit under Frequency.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Order",
                DisplayName = "Process Variants",
                Description = "Find cases which follow a selected number of top process variants (e.g., top 3 variants).",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterTopVariants",
                        OperatorType = typeof(FilterTopVariants),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterTopVariantsEditor),
            });

            // Event Order's 0.97 ranks fourth among the six usage values, which in descending
            // order are 1.0, 0.99, 0.98, 0.97, 0.96 and 0.95.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Order",
                DisplayName = "Event Order",
                Description = "Find cases in which one selected event is performed after another selected event.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterFollows",
                OperatorType = typeof(FilterFollows),
                ViewType = typeof(FilterGenericDisplay),
                EditorType = typeof(FilterFollowsEditor),
                UsageFrequencyPercent = 0.97
            });


            // Hidden, and the only hidden one of the five entries that use the shared
            // FilterGenericEditor. The others are the two identical-time entries, Single Activity
            // Cases, and the last entry in the list.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                Category = "Attribute",
                DisplayName = "Duplicate Cases",
                Description = "Find cases with identical values of selected attributes.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterDuplicates",
                        OperatorType = typeof(FilterDuplicates),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterGenericEditor),
            });

            // Only this entry and Discount Date set ProcessName. Both set it to "AccountsPayable",
            // the same text as their Category, and both are hidden.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                ProcessName = "AccountsPayable",
                Category = "AccountsPayable",
                DisplayName = "Due Date",
                Description = "Due Date",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterDueDate",
                        OperatorType = typeof(FilterDueDate),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterDueDateEditor)
            });

            // Same shape as Due Date. Only the display name, description, operator type and editor
            // type differ.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                ProcessName = "AccountsPayable",
                Category = "AccountsPayable",
                DisplayName = "Discount Date",
                Description = "Discount Date",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterDiscountDate",
                        OperatorType = typeof(FilterDiscountDate),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterDiscountDateEditor)
            });

            // The "Output" block that the investigations write with this operator; it has nothing to
            // edit.
            Data.Add(new ValdetorViewMapper
            {
                Hidden = true,
                DisplayName = "Output",
                Description = "Passes the cases on unchanged.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "PassThroughFilter",
                OperatorType = typeof(PassThroughFilter),
                ViewType = typeof(FilterGenericDisplay)
            });


            // Time Period holds the highest usage value, 1.0, so ranking by that value in
            // descending order puts it first, ahead of Cases with Attribute at 0.99. It is
            // visible, unlike the four hidden Time entries that also select by date.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_TIME,
                DisplayName = "Time Period",
                Description = "Find cases from a selected time period",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterDate",
                OperatorType = typeof(FilterDate),
                ViewType = typeof(FilterGenericDisplay),
                EditorType = typeof(FilterDateEditor),
                UsageFrequencyPercent = 1.0
            });

            // The view stays generic, but the editor is specific to the operator, since the
            // criterion the description mentions has to be entered.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Attribute",
                DisplayName = "Compare Attribute Values",
                Description = "Find cases in which selected attribute values satisfy a given criterion.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterCompareWithCalculation",
                        OperatorType = typeof(FilterCompareWithCalculation),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterCompareWithCalculationEditor)
            });

            // Thresholds on how often a value of one attribute occurs. Unlike Variant Frequency
            // and Activity Frequency further down, it keeps the generic display instead of a
            // slider. The blank line inside the initializer has no effect.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_FREQUENCY,
                DisplayName = "Value Frequency",
                Description = "Find cases which satisfy a selected value frequency threshold for a specific attribute.",

                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterValueFrequency",
                        OperatorType = typeof(FilterValueFrequency),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterValueFrequencyEditor)
            });

            // The only Duration entry with a usage value; its 0.96 ranks fifth of six. Per its
            // description, with a one-day threshold a two-day gap between the two activities
            // matches and a half-day gap does not.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Duration",
                DisplayName = "Time Between Activities",
                Description = "Find cases in which time between two selected activities is over a given threshold.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterTimeBetweenActivities",
                        OperatorType = typeof(FilterTimeBetweenActivities),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterTimeBetweenActivitiesEditor),
                        UsageFrequencyPercent = 0.96
            });

            // Per the descriptions, this entry and the next remove a single activity, not whole
            // cases. This one also considers only activities that carry both a date and a time.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_TIME,
                DisplayName = "Remove Activity with a Similar Time",
                Description = "Remove a selected activity if its time is similar to the time of another selected activity. (Only activities with date and time are considered.)",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterRemoveActivityIfSimilarTime",
                        OperatorType = typeof(FilterRemoveActivityIfSimilarTime),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterRemoveActivityIfSimilarTimeEditor),
            });

            // Date-only counterpart of the entry above: two activities on the same calendar day
            // match even when their times are hours apart.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_TIME,
                DisplayName = "Remove Activity with the Same Date",
                Description = "Remove a selected activity if its date is the same as the date of another selected activity.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterRemoveActivityIfSameDay",
                        OperatorType = typeof(FilterRemoveActivityIfSameDay),
                        ViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterRemoveActivityIfSameDayEditor),
            });

            // First of the only two entries that use FilterGenericSliderDisplay. It sets the
            // slider view both as ViewType and, through MiniViewType, as the mini view.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_FREQUENCY,
                DisplayName = "Variant Frequency",
                Description = "Removes all cases that do not satisfy a selected variant frequency threshold.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterVariantFrequency",
                        OperatorType = typeof(FilterVariantFrequency),
                        ViewType = typeof(FilterGenericSliderDisplay),
                        MiniViewType = typeof(FilterGenericSliderMiniDisplay),
                        EditorType = typeof(FilterVariantFrequencyEditor)
            });

            // Second slider entry, built the same way as Variant Frequency. By its description, it
            // removes activities rather than cases.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_FREQUENCY,
                DisplayName = "Activity Frequency",
                Description = "Removes all activities that do not satisfy a selected frequency threshold.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterActivityFrequency",
                        OperatorType = typeof(FilterActivityFrequency),
                        ViewType = typeof(FilterGenericSliderDisplay),
                        MiniViewType = typeof(FilterGenericSliderMiniDisplay),
                        EditorType = typeof(FilterActivityFrequencyEditor)
            });

            // The only entry with ExcludeFromOrFilter set. It shares the "Logical" category with
            // Filter List.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Logical",
                DisplayName = "Or Filter",
                Description = "",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterOr",
                OperatorType = typeof(FilterOr),
                ViewType = typeof(FilterGenericDisplay),
                EditorType = typeof(FilterOrEditor),
                ExcludeFromOrFilter = true
            });

            // Shown as Filter List, but its operator is FilterAnd. Lookups by OperatorName must
            // use "FilterAnd", not the display text.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Logical",
                DisplayName = "Filter List",
                Description = "Select a list of filters that are combined into a single filter block.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterAnd",
                OperatorType = typeof(FilterAnd),
                ViewType = typeof(FilterGenericDisplay),
                EditorType = typeof(FilterAndEditor)
            });


            // Sets MiniViewType to the same FilterGenericDisplay used as its main view, one of two
            // entries that do so.
            Data.Add(new ValdetorViewMapper
            {
                Category = CATEGORY_FREQUENCY,
                DisplayName = "Select Variants",
                Description = "Selects cases with specific variants",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterSelectedVariants",
                        OperatorType = typeof(FilterSelectedVariants),
                        ViewType = typeof(FilterGenericDisplay),
                        MiniViewType = typeof(FilterGenericDisplay),
                        EditorType = typeof(FilterSelectedVariantsEditor)
            });

            // Second entry with AutoTitleEnabled, and second with MiniViewType equal to
            // FilterGenericDisplay. Per its description, the one operator can select or remove
            // events, either before or after the chosen activity.
            Data.Add(new ValdetorViewMapper
            {
                AutoTitleEnabled = true,
                Category = "Order",
                DisplayName = "Events Before or After Activity",
                Description = "Select or remove events that happened before or after a selected activity.",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterEventsBeforeOrAfterActivity",
                                OperatorType = typeof(FilterEventsBeforeOrAfterActivity),
                                ViewType = typeof(FilterGenericDisplay),
                                MiniViewType = typeof(FilterGenericDisplay),
                                EditorType = typeof(FilterEventsBeforeOrAfterActivityEditor)
            });

            // Activity entry whose description repeats its display name. It pairs its own editor
            // with the generic view.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Activity",
                DisplayName = "Remove Activity Loops",
                Description = "Remove Activity Loops",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterActivityLoops",
                OperatorType = typeof(FilterActivityLoops),
                ViewType = typeof(FilterGenericDisplay),
                EditorType = typeof(FilterActivityLoopsEditor)
            });

            // Appended last, so it ends the list at index 44. It compares an event attribute with
            // a case attribute, yet uses the shared FilterGenericEditor.
            Data.Add(new ValdetorViewMapper
            {
                Category = "Activity",
                DisplayName = "Keep events with same value as case attribute",
                Description = "Select all events that have the same event attribute value as a case attribute",
                BlockType = EBlockType.FilterBlockType,
                OperatorName = "FilterEventAttributeSameAsCaseAttribute",
                OperatorType = typeof(FilterEventAttributeSameAsCaseAttribute),
                ViewType = typeof(FilterGenericDisplay),
                EditorType = typeof(FilterGenericEditor)
            });

    }
}
