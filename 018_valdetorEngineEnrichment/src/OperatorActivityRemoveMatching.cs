/*
 * Hides repeated events within each case, keeping only the first of any events that compare equal
 * through Equal. Each event from the second onward is compared with every earlier event in its
 * case, so a case of n events costs up to n(n-1)/2 comparisons. For A, B, A, A, the last two are
 * hidden. The event table is then shrunk and the case view regenerated.
 */
using System;
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;

using Serilog;

namespace valdetor.Engine.Enrichment;
using Super = valdetor.Engine.Model.Super;

public class OperatorActivityRemoveMatching : IEnrichmentOperator
{
    [JsonIgnore]
    public string OperatorName { get => this.GetType ().Name;}

    public Super.SuperLog Execute (Super.SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
    {
        foreach (var caseRow in log.CaseView.Rows)
        {
            var events = caseRow.GetEventArray ();
            for (var i = 1; i < caseRow.Events.Length; i++)
            {
                var currentEvent = events [i];
                if (MatchPrevious (events, currentEvent, i))
                    currentEvent.HideThisEvent ();
            }
        }
        log.EventTable.ShrinkRowCapacity ();
        log.GenerateCaseView ();
        return log;
    }
    private bool MatchPrevious (Super.SuperEventRow[] eventArray, Super.SuperEventRow eventRow, int curIndex)
    {
        for (var i = 0; i < curIndex; i++)
        {
            var prevRow = eventArray [i];
            if (eventRow.Equal (prevRow))
            {
                return true;
            }
        }
        return false;
    }
    public bool IsAlreadyCalculated (Super.SuperLog log)
    {
        return false;
    }
    public void LoadSettingsFromText (string text)
    {
    }
    public string SaveSettingsToString ()
    {
        return "";
    }
}
