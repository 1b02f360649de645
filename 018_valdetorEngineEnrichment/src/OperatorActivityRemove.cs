/*
 * Removes every event with one given activity from all cases. Execute rebuilds each case's event
 * list from the events whose activity differs from RemoveActivity, then regenerates the case view
 * once all cases are done. RemoveActivity is the only setting and is round-tripped as JSON.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.EnrichmentAPI;

using valdetor.SuperLogging;

namespace valdetor.Engine.Enrichment;
using Super = valdetor.Engine.Model.Super;

public class OperatorActivityRemove : IEnrichmentOperator
{
    [JsonIgnore]
    public string OperatorName { get => this.GetType ().Name;}

    public string RemoveActivity { get; set; }
    public Super.SuperLog Execute (Super.SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
    {
        Log.Information ("OperatorActivityRemove - Start");
        foreach (var caseRow in log.CaseView.Rows)
        {
            var events = caseRow.Events.Where (e => e.Activity != RemoveActivity).ToArray ();
            caseRow.ClearEvents ();
            caseRow.AddEventRange (events);
        }
        Log.Information ("OperatorActivityRemove - Start : ReGenerateCaseView");
        log.ReGenerateCaseView ();
        Log.Information ("OperatorActivityRemove - Start : Done");
        return log;
    }
    public bool IsAlreadyCalculated (Super.SuperLog log)
    {
        // Throws if no activity is configured; otherwise reports the work as done when the
        // activity no longer appears in the case view.
        ArgumentNullException.ThrowIfNull (RemoveActivity, nameof (RemoveActivity)); return !log.CaseView.DoesActivityExist (RemoveActivity);
    }
    public void LoadSettingsFromText (string text)
    {
        // Deserializes into a temporary instance and copies only RemoveActivity; a null result
        // leaves the current value unchanged.
        var settings = JsonConvert.DeserializeObject<OperatorActivityRemove> (text);
        if (settings != null)
        {
            RemoveActivity = settings.RemoveActivity;
        }
    }
    public string SaveSettingsToString ()
    {
        return ValdetorJson.SerializeObject (this);
    }
}
