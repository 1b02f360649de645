/*
 * Flags events whose order within a case cannot be trusted because their timestamps tie. Execute
 * registers two event columns and three case columns. It then clears the flag and category on
 * every event so nothing from an earlier run remains. Each case is checked twice: once for events
 * sharing an exact timestamp that has a time of day, and once for events sharing a date where at
 * least one sits at midnight. The second pass reads the categories written by the first, so the
 * passes must keep this order.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using Serilog;
using valdetor.Engine.EnrichmentAPI;
using types = valdetor.Engine.Model;

namespace valdetor.Engine.Enrichment;
using Super = valdetor.Engine.Model.Super;

public class OperatorActivityOrderClassification : IEnrichmentOperator
{
    [JsonIgnore]
    public string OperatorName { get => this.GetType ().Name;}

    public const string orderUncertaintyColumnName = "OrderUncertainty";
    public  const string orderUncertaintyCategoryColumnName = "OrderUncertaintyCategory";
    public const string SameDayAndTime = "SameDayAndTime";
    public const string SameDay = "SameDay";    
    public const string uncertainEventOrderColumnName = "UncertainEventOrder";
    public const string uncertainEventOrderCountColumnName = "UncertainEventOrderCount";
    public const string uncertainEventOrderCategoryColumnName =  "UncertainEventOrderCategory";
    private const string SameTime = "SameTime";
    

    public Super.SuperLog Execute (Super.SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
    {
        log.EventTable.AddColumnLater(orderUncertaintyColumnName, types.TypeEnum.Boolean, false, types.SuperColumnType.Derived, null, null, orderUncertaintyColumnName, Types.DisplayFormatEnum.TrueFalse);
        log.EventTable.AddColumnLater(orderUncertaintyCategoryColumnName, types.TypeEnum.String, false, types.SuperColumnType.Derived, null, null, orderUncertaintyCategoryColumnName, Types.DisplayFormatEnum.Unknown);
        
        // add attributes to casetable
        log.CaseTable.AddColumnLater(uncertainEventOrderColumnName, types.TypeEnum.Boolean, false, types.SuperColumnType.Derived, null, null, uncertainEventOrderColumnName, Types.DisplayFormatEnum.TrueFalse);
        log.CaseTable.AddColumnLater(uncertainEventOrderCountColumnName, types.TypeEnum.Int32, false, types.SuperColumnType.Derived, null, null, uncertainEventOrderCountColumnName, Types.DisplayFormatEnum.Number);
        log.CaseTable.AddColumnLater(uncertainEventOrderCategoryColumnName, types.TypeEnum.String, false, types.SuperColumnType.Derived, null, null, uncertainEventOrderCategoryColumnName, Types.DisplayFormatEnum.Unknown);
        
        // Reset every event first so flags and categories from an earlier run do not survive.
        foreach (var e in log.CaseView.GetAllEvents())
        {
            e.SetValue(orderUncertaintyColumnName, false);
            e.SetValue(orderUncertaintyCategoryColumnName, (string)null);
        }
        
        foreach (var caseRow in log.CaseView.Rows)
        {
            var uncertainEventCount = 0;
            string activityOrderCategory = null;
            // The case category is cleared here because it is only written below when a category
            // was found, while the count and flag are always overwritten.
            caseRow.SetValue(uncertainEventOrderCategoryColumnName, (string)null);

            // Type 1; same date and time
            var sameDateAndTimeEvents = caseRow.Events
                .GroupBy(e => e.TimeRaw)
                .Where(grp => grp.Count() > 1 && grp.ToArray().Any(p => p.TimeRaw.TimeOfDay != TimeSpan.Zero))
                .ToArray();
            // Groups share one full timestamp, so the Any check only excludes groups tied at
            // exactly midnight, which the date pass below handles instead.
            if (sameDateAndTimeEvents.Any())
            {
                foreach (var grp in sameDateAndTimeEvents)
                {
                    foreach (var e in grp.ToArray())
                    {
                        var superRow = e;
                        superRow.SetValue(orderUncertaintyColumnName, true);
                        superRow.SetValue(orderUncertaintyCategoryColumnName, SameTime);
                        // Every event in a tied group is counted, so two events at 10:00 add 2.
                        uncertainEventCount++;
                        activityOrderCategory = SameTime;
                    }

                }
            }
            // Type 2; same date (time missing)
            var sameDateBut2MissingTimeEvents = caseRow.Events
                .GroupBy(e => e.TimeRaw.Date)
                .Where(grp => grp.Count() > 1 && grp.ToArray().Any(p => p.TimeRaw.TimeOfDay == TimeSpan.Zero))
                .ToArray();
            // A date qualifies when it holds two or more events and at least one is at midnight;
            // every event on that date is then flagged, including ones with a real time.
            if (sameDateBut2MissingTimeEvents.Any())
            {
                foreach (var grp in sameDateBut2MissingTimeEvents)
                {

                    foreach (var e in grp.ToArray())
                    {
                        var superRow = e;
                        superRow.SetValue(orderUncertaintyColumnName, true);
                        // An event already marked SameTime is upgraded to SameDayAndTime without
                        // being counted again. Example: events at 10:00, 10:00 and 00:00 on one
                        // day give count 2 after the first pass, the midnight event adds 1 for 3,
                        // and the case category becomes SameDayAndTime.
                        if (superRow.GetValue(orderUncertaintyCategoryColumnName) == null)
                        {
                            superRow.SetValue(orderUncertaintyCategoryColumnName, SameDay);
                            uncertainEventCount++;
                            // A case that already has SameTime ties and now gains a SameDay tie is
                            // reported as SameDayAndTime.
                            if (activityOrderCategory == SameTime || activityOrderCategory == SameDayAndTime)
                                activityOrderCategory = SameDayAndTime;
                            else activityOrderCategory = SameDay;
                        }
                        else
                        {
                            superRow.SetValue(orderUncertaintyCategoryColumnName, SameDayAndTime);
                            activityOrderCategory = SameDayAndTime;
                        }
                    }

                }
            }
            // Update Case

            var notOrderedCase = caseRow;
            notOrderedCase.SetValue(uncertainEventOrderCountColumnName, uncertainEventCount);
            notOrderedCase.SetValue(uncertainEventOrderColumnName, uncertainEventCount > 0);
            
            // if the category is not empty 
            if (activityOrderCategory != null)
                notOrderedCase.SetValue(uncertainEventOrderCategoryColumnName, activityOrderCategory);
        }
        return log;
    }
    public bool IsAlreadyCalculated (Super.SuperLog log)
    {
        // Always reports false, so the classification is never treated as already present.
        return false;
    }
    /// <summary>
    /// The operator has no settings: loading ignores the text and saving returns an empty string.
    /// </summary>
    public void LoadSettingsFromText (string text)
    {
    }
    public string SaveSettingsToString ()
    {
        return "";
    }
}
