using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.SemanticKernel.ProcessMining.Filters;

/// <summary>
/// Simple rework filter that keeps or removes cases based on whether they have repeated activities.
/// </summary>
public class SimpleReworkFilter : IFilter
{
    /// <summary>
    /// If true, keep cases with rework (repeated activities).
    /// If false, keep cases without rework.
    /// </summary>
    public bool KeepRework { get; set; }

    /// <summary>
    /// Event raised when filter progress changes.
    /// </summary>
    public event FilterProgressChangedEventHandler? ProgressEvent;

    public SimpleReworkFilter()
    {
    }

    public SimpleReworkFilter(bool keepRework)
    {
        KeepRework = keepRework;
    }

    /// <summary>
    /// Filter cases based on whether they have repeated activities.
    /// </summary>
    public SuperCaseView Filter(SuperCaseView caseView)
    {
        // An empty view is returned as the same instance rather than a copy.
        if (caseView == null)
            throw new ArgumentNullException(nameof(caseView));

        if (caseView.Rows.Count == 0)
            return caseView;

        // Check each case for repeated activities
        var filteredRows = caseView.Rows.Where(c =>
        {
            // Group events by activity and check if any activity appears more than once
            var hasRework = c.Events
                .GroupBy(e => e.Activity)
                .Any(g => g.Count() > 1);

            // Keep based on whether we want rework or not
            return KeepRework ? hasRework : !hasRework;
        }).ToArray();

        // The result is a new view over the same case table, so the input view keeps its rows.
        var view = new SuperCaseView(caseView.CaseTable);
        view.Rows.AddRange(filteredRows);
        return view;
    }

    /// <summary>
    /// Save filter settings to a JSON string.
    /// </summary>
    public string SaveSettingsToString()
    {
        // Only KeepRework is written, e.g. {"KeepRework":true}; LoadSettingsFromText reads the
        // same shape back.
        var settings = new
        {
            KeepRework = KeepRework
        };
        return JsonConvert.SerializeObject(settings);
    }

    /// <summary>
    /// Load filter settings from a JSON string.
    /// </summary>
    public void LoadSettingsFromText(string text)
    {
        // The JSON is deserialised into a throwaway filter instance and only its KeepRework value
        // is copied; JSON that yields null leaves the current setting unchanged.
        var settings = JsonConvert.DeserializeObject<SimpleReworkFilter>(text);
        if (settings != null)
        {
            KeepRework = settings.KeepRework;
        }
    }

    /// <summary>
    /// Get human-readable description of the filter operation.
    /// </summary>
    public string ToEnglish(SuperCaseView caseView)
    {
        if (!KeepRework)
            return "Select cases without repeated activities (no rework)";
        return "Select cases with repeated activities (rework)";
    }

    /// <summary>
    /// Validate the filter and provide suggestions if needed.
    /// </summary>
    public Engine.FilterAndCalculator.ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
    {
        // Simple filter doesn't need validation
        return new Engine.FilterAndCalculator.ValidationAndSuggestionReturn(
            Engine.FilterAndCalculator.ValidationAndSuggestionResultEnum.Success);
    }

    /// <summary>
    /// Safely fire the progress event with a percentage value.
    /// </summary>
    public void SafelyFireProgressEvent(int percent)
    {
        try
        {
            // Values above 100 are clamped to 100; lower values are passed through unchanged.
            if (percent > 100)
            {
                percent = 100;
            }
            ProgressEvent?.Invoke(this, percent);
        }
        catch
        {
            // Ignore event errors
        }
    }
}
