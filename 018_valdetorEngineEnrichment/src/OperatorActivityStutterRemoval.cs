/*
 * Collapses repeated occurrences of one activity within each case into a single event. With
 * MustFollowDirectly set, which is the default, only runs of back-to-back events with ActivityName
 * are merged. Otherwise all of a case's events with that activity are merged, wherever they sit.
 * Merging keeps the first event, writes the merged count to CountColumnName, optionally joins
 * chosen string attributes into it, and hides the rest. The count column is added when missing,
 * and the case view is regenerated afterwards.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Serilog;
using valdetor.Engine.Helpers;
using valdetor.Engine.EnrichmentAPI;
using types = valdetor.Engine.Model;

namespace valdetor.Engine.Enrichment;
using Super = valdetor.Engine.Model.Super;

public class OperatorActivityStutterRemoval : IEnrichmentOperator
{
    [JsonIgnore]
    public string OperatorName { get => this.GetType ().Name;}

    public string ActivityName { get; set; }
    public bool MustFollowDirectly { get; set; } = true;
    public List <string> ConcatenateAttributes { get; set; } = new List <string> ();
    public string CountColumnName { get; set; }

    public Super.SuperLog Execute (Super.SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
    {
        ArgumentNullException.ThrowIfNull (ActivityName, nameof (ActivityName));
        ArgumentNullException.ThrowIfNull (CountColumnName, nameof (CountColumnName));
        if (!log.HasColumn (CountColumnName))
        {
            log.EventTable.AddColumnLater (CountColumnName, types.TypeEnum.Int32, false, types.SuperColumnType.Derived, null, new string [] { ActivityName }, CountColumnName, Types.DisplayFormatEnum.Number);
        }
        foreach (var caseRow in log.CaseView.Rows)
        {
            if (MustFollowDirectly)
            {
                // The returned index points at the first event after the run, which is not
                // ActivityName, so skipping it with i++ loses nothing. Example: A, X, X, X, B with
                // ActivityName X merges events 1 to 3 into event 1 with count 3, and scanning
                // resumes at 5.
                for (var i = 0; i < caseRow.Events.Length - 1; i++)
                {
                    if (caseRow.Events [i].Activity == ActivityName && caseRow.Events [i + 1].Activity == ActivityName)
                    {
                        i = CollapseStutterRows (caseRow, i);
                    }
                }
            }
            else
            {
                var colapseEventList = new List <Super.SuperEventRow> ();
                var events = caseRow.Events.Where (e => e.Activity == ActivityName).ToArray ();
                // A single occurrence is left as it is, with no count written.
                if (events.Length > 1)
                {
                    colapseEventList.Add (events [0]);
                    for (var i = 1; i < events.Length; i++)
                    {
                        colapseEventList.Add (events [i]);
                    }
                    FixEvents (colapseEventList);
                }
            }
        }
        log.EventTable.ShrinkRowCapacity ();
        log.GenerateCaseView ();
        return log;
    }

    private void FixEvents (List <Super.SuperEventRow> colapseEventList)
    {
        var firstEvent = colapseEventList [0];
        // Values are joined in event order with ", ", skipping nulls, so a, null, b gives "a, b".
        // If every value is null, an empty string is written, not null.
        if (ConcatenateAttributes.Count > 0)
        {
            foreach (var attributeName in ConcatenateAttributes)
            {
                var resultValue = new StringBuilder ();
                foreach (var collapseEvent in colapseEventList)
                {
                    var value = collapseEvent.GetValue (attributeName);
                    if (value != null)
                    {
                        if (resultValue.Length > 0)
                        {
                            resultValue.Append (", ");
                        }
                        resultValue.Append (value);
                    }
                }
                firstEvent.SetValue (attributeName, resultValue.ToString ());
            }
        }
        for (var i = 1; i < colapseEventList.Count; i++)
        {
            colapseEventList [i].HideThisEvent ();
        }
        ArgumentNullException.ThrowIfNull (CountColumnName, nameof (CountColumnName));
        // The count includes the kept first event, so a run of three stores 3.
        firstEvent.SetValue (CountColumnName, colapseEventList.Count);
    }
    /// <summary>
    /// Starting at startIndex, this collects the run of consecutive events with ActivityName and
    /// merges it through FixEvents. It returns the index just past the run, or the event count if
    /// the run reaches the end.
    /// </summary>
    private int CollapseStutterRows (Super.SuperCaseRow caseRow, int startIndex)
    {
        List<Super.SuperEventRow> stutterList = [ caseRow.Events [startIndex] ];
        var index = startIndex + 1;
        if (startIndex < caseRow.Events.Length)
        {
            var stutterCount = 1;
            while (index < caseRow.Events.Length)
            {
                if (caseRow.Events [index].Activity == ActivityName)
                {
                    stutterList.Add (caseRow.Events [index]);
                    index++;
                    stutterCount++;
                }
                else break;
            }
            FixEvents (stutterList);
        }
        return index;
    }
    /// <summary>
    /// Lists event columns suited to ConcatenateAttributes: string columns, other than the activity
    /// column, that are neither calculated nor hidden.
    /// </summary>
    public static Super.SuperColumn [] GetValidConcatenateAttributes (Super.SuperCaseView caseView)
    {
        return caseView.Log.EventTable.ColumnList.Where (column => column.DataType == types.TypeEnum.String && column.ColumnName != caseView.Log.EventTable.ActivityColumnName && !column.IsCalculated && !column.Hidden).ToArray ();
    }
    public bool IsAlreadyCalculated (Super.SuperLog log)
    {
        return false;
    }
    public void LoadSettingsFromText (string text)
    {
        // Copies all four settings from a temporary instance; a null result leaves the current
        // settings unchanged.
        var settings = JsonConvert.DeserializeObject<OperatorActivityStutterRemoval> (text);
        if (settings != null)
        {
            this.ActivityName = settings.ActivityName;
            this.MustFollowDirectly = settings.MustFollowDirectly;
            this.ConcatenateAttributes = settings.ConcatenateAttributes;
            this.CountColumnName = settings.CountColumnName;
        }
    }
    public string SaveSettingsToString ()
    {
        return ValdetorJson.SerializeObject (this);
    }
}
