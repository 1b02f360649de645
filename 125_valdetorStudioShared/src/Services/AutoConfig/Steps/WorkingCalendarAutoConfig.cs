/*
 * Builds a working-calendar setup for an event log in three stages. LoadDataAsync counts event
 * timestamps by hour of day and by day of week and records their earliest and latest values.
 * GetAiRecommendationAsync sends those counts to the wizard LLM and maps its answer onto a fixed
 * set of preset names. ApplyAsync turns the chosen preset into an OperatorSetWorkingCalendar and
 * stores it in a "Working Calendar" notebook, which it saves through the application state. The
 * step data handed to the recommendation stage must be the WorkingCalendarStepData produced by the
 * load stage, because it is cast directly.
 */
using Microsoft.Extensions.Logging;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Services.WizardLlm;

namespace valdetor.Studio.Shared.Services.AutoConfig.Steps;

/// <summary>
/// Auto-configuration step for Working Calendar based on activity distribution.
/// </summary>
public class WorkingCalendarAutoConfig : IAutoConfigStep
{
    private readonly ILogger<WorkingCalendarAutoConfig> _logger;

    public string StepName => "Working Calendar";
    public int Order => 3;

    public WorkingCalendarAutoConfig(ILogger<WorkingCalendarAutoConfig> logger)
    {
        _logger = logger;
    }

    public Task<AutoConfigStepData> LoadDataAsync(SuperLog log, ValdetorEnrichment enrichment)
    {
        var stepData = new WorkingCalendarStepData
        {
            StepName = StepName
        };

        // Returns early when the case view or its rows are missing or empty, marking the step data
        // as insufficient with a reason instead of throwing.
        if (log.CaseView?.Rows == null || log.CaseView.Rows.Count == 0)
        {
            stepData.HasSufficientData = false;
            stepData.InsufficientDataReason = "No cases found in the event log.";
            return Task.FromResult<AutoConfigStepData>(stepData);
        }

        // Get the timestamp column name
        var timeColumnName = log.EventTable.TimeColumnName;

        // Aggregate hourly and daily distributions
        var hourlyDistribution = new Dictionary<int, int>();
        var dayOfWeekDistribution = new Dictionary<DayOfWeek, int>();

        // Every hour 0–23 and every weekday starts at zero, so the dictionaries passed on always
        // hold all 24 and all 7 keys even for hours with no events, and the increments below never
        // hit a missing key.
        for (int h = 0; h < 24; h++)
        {
            hourlyDistribution[h] = 0;
        }

        foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
        {
            dayOfWeekDistribution[day] = 0;
        }

        DateTime? minTimestamp = null;
        DateTime? maxTimestamp = null;

        foreach (var caseRow in log.CaseView.Rows)
        {
            var events = caseRow.Events;
            // Cases with a null event list are skipped.
            if (events == null) continue;

            foreach (var evt in events)
            {
                var timeValue = evt.GetValue(timeColumnName);
                // Only DateTime values count; a null or any other type in the time column is
                // ignored, both for the counts and for the range. An event at 14:30 on a Tuesday
                // adds one to hour 14 and one to Tuesday.
                if (timeValue is DateTime timestamp)
                {
                    // Count by hour
                    hourlyDistribution[timestamp.Hour]++;

                    // Count by day of week
                    dayOfWeekDistribution[timestamp.DayOfWeek]++;

                    // Track min/max
                    if (minTimestamp == null || timestamp < minTimestamp.Value)
                        minTimestamp = timestamp;
                    if (maxTimestamp == null || timestamp > maxTimestamp.Value)
                        maxTimestamp = timestamp;
                }
            }
        }

        // Both stay null only when no event anywhere had a DateTime timestamp, which gives a
        // second insufficient-data reason.
        if (minTimestamp == null || maxTimestamp == null)
        {
            stepData.HasSufficientData = false;
            stepData.InsufficientDataReason = "No valid timestamps found in the event log.";
            return Task.FromResult<AutoConfigStepData>(stepData);
        }

        // Distributions and the range are filled in only once at least one timestamp has been
        // found.
        stepData.HourlyDistribution = hourlyDistribution;
        stepData.DayOfWeekDistribution = dayOfWeekDistribution;
        stepData.MinTimestamp = minTimestamp.Value;
        stepData.MaxTimestamp = maxTimestamp.Value;

        _logger.LogInformation(
            "Loaded timestamp distribution from {Min} to {Max}",
            stepData.MinTimestamp,
            stepData.MaxTimestamp);

        return Task.FromResult<AutoConfigStepData>(stepData);
    }

    public async Task<AutoConfigRecommendation> GetAiRecommendationAsync(
        AutoConfigStepData stepData,
        Guid tenantId,
        CancellationToken cancellationToken)
    {
        // The cast sits outside the try block, so a step data of any other type throws
        // InvalidCastException to the caller instead of becoming a failed recommendation.
        var data = (WorkingCalendarStepData)stepData;
        var recommendation = new AutoConfigRecommendation
        {
            StepName = StepName
        };

        try
        {
            var aiResult = await WizardLlm.WizardLlm.SuggestWorkingCalendarAsync(
                data.HourlyDistribution,
                data.DayOfWeekDistribution,
                data.MinTimestamp,
                data.MaxTimestamp,
                tenantId,
                cancellationToken);

            // A null result or a null preset falls back to Standard.
            var preset = aiResult?.Preset ?? "Standard";

            // Validate preset
            var validPresets = new[] { "Standard", "Extended", "TwentyFourSeven", "Custom" };
            // Any name outside the list also becomes Standard. The comparison is case-sensitive,
            // so "standard" is replaced by "Standard" through this fallback.
            if (!validPresets.Contains(preset))
            {
                preset = "Standard";
            }

            // Enabled whichever preset was chosen; the reasoning falls back to a generated
            // sentence when the model gave none.
            recommendation.IsEnabled = true;
            recommendation.Reasoning = aiResult?.Reasoning ?? $"Using {preset} calendar based on activity patterns.";
            recommendation.Settings = new WorkingCalendarSettings
            {
                Preset = preset
            };

            _logger.LogInformation("AI suggested calendar preset: {Preset}", preset);
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation through the token, ends here. The recommendation
            // is marked unsuccessful and carries the exception message, with IsEnabled and
            // Settings left as constructed.
            _logger.LogError(ex, "Error getting AI recommendation for working calendar");
            recommendation.Success = false;
            recommendation.ErrorMessage = ex.Message;
        }

        return recommendation;
    }

    public Task ApplyAsync(
        ValdetorEnrichment enrichment,
        AutoConfigRecommendation recommendation,
        ValdetorApplicationState appState)
    {
        // Skips when the recommendation is disabled or its Settings is not a
        // WorkingCalendarSettings. Both cases log the same "disabled" message.
        if (!recommendation.IsEnabled || recommendation.Settings is not WorkingCalendarSettings settings)
        {
            _logger.LogInformation("Working Calendar: Feature disabled, skipping");
            return Task.CompletedTask;
        }

        // Create the enrichment operator
        var calendarOperator = new OperatorSetWorkingCalendar();

        // Apply preset values
        switch (settings.Preset)
        {
            case "Standard":
                ApplyStandardSchedule(calendarOperator);
                calendarOperator.CalendarName = "Standard Business Hours";
                break;
            case "Extended":
                ApplyExtendedSchedule(calendarOperator);
                calendarOperator.CalendarName = "Extended Business Hours";
                break;
            case "TwentyFourSeven":
                Apply24x7Schedule(calendarOperator);
                calendarOperator.CalendarName = "24/7 Operations";
                break;
            // "Custom" passes the validation above but has no case here, so it, like any unknown
            // name, gets the standard schedule and name.
            default:
                ApplyStandardSchedule(calendarOperator);
                calendarOperator.CalendarName = "Standard Business Hours";
                break;
        }

        calendarOperator.IsEnabled = true;
        // Holidays are reset to an empty list, so the operator lists no specific dates as
        // non-working.
        calendarOperator.Holidays = new List<valdetor.Engine.Model.Calendar.NonWorkingDay>();

        // Find or create notebook
        var notebook = enrichment.FindNotebook("Working Calendar");
        // A new notebook receives the block as its first entry and is then added to the
        // enrichment.
        if (notebook == null)
        {
            notebook = new ValdetorEnrichmentNotebook
            {
                EnrichmentNotebookId = Guid.NewGuid(),
                Name = "Working Calendar",
                Enrichment = enrichment,
                EngineGenerated = false,
                DateCreated = DateTime.Now
            };

            var block = new EnrichmentBlock(calendarOperator)
            {
                Title = "Set Working Calendar",
                Description = recommendation.Reasoning,
                DateCreated = DateTime.UtcNow
            };
            notebook.AddFirst(block);
            enrichment.AddNotebook(notebook);
        }
        else
        {
            // In an existing notebook, the first block holding an OperatorSetWorkingCalendar has
            // its operator and description replaced, keeping its title and creation date. A null
            // Blocks collection is treated as no match, and a new block is then put first.
            var existingBlock = notebook.Blocks?.FirstOrDefault(b => b.Operator is OperatorSetWorkingCalendar);
            if (existingBlock != null)
            {
                existingBlock.Operator = calendarOperator;
                existingBlock.Description = recommendation.Reasoning;
            }
            else
            {
                var block = new EnrichmentBlock(calendarOperator)
                {
                    Title = "Set Working Calendar",
                    Description = recommendation.Reasoning,
                    DateCreated = DateTime.UtcNow
                };
                notebook.AddFirst(block);
            }
        }

        // Saved in every branch, including when an existing block was edited in place.
        appState.SaveDatasetNotebook(notebook);

        _logger.LogInformation(
            "Working Calendar applied with preset: {Preset}",
            settings.Preset);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Weekdays run 9 to 17, eight hours each. Saturday and Sunday get the same hours but are
    /// flagged as non-working.
    /// </summary>
    private static void ApplyStandardSchedule(OperatorSetWorkingCalendar op)
    {
        // Monday - Friday: 9 AM - 5 PM
        op.MondayIsWorkingDay = true;
        op.MondayStart = 9;
        op.MondayEnd = 17;

        op.TuesdayIsWorkingDay = true;
        op.TuesdayStart = 9;
        op.TuesdayEnd = 17;

        op.WednesdayIsWorkingDay = true;
        op.WednesdayStart = 9;
        op.WednesdayEnd = 17;

        op.ThursdayIsWorkingDay = true;
        op.ThursdayStart = 9;
        op.ThursdayEnd = 17;

        op.FridayIsWorkingDay = true;
        op.FridayStart = 9;
        op.FridayEnd = 17;

        // Saturday - Sunday: 9 AM - 5 PM (non-working days)
        op.SaturdayIsWorkingDay = false;
        op.SaturdayStart = 9;
        op.SaturdayEnd = 17;

        op.SundayIsWorkingDay = false;
        op.SundayStart = 9;
        op.SundayEnd = 17;
    }

    /// <summary>
    /// Same layout as the standard schedule but 8 to 18, ten hours a day, with weekends again
    /// flagged as non-working.
    /// </summary>
    private static void ApplyExtendedSchedule(OperatorSetWorkingCalendar op)
    {
        // Monday - Friday: 8 AM - 6 PM
        op.MondayIsWorkingDay = true;
        op.MondayStart = 8;
        op.MondayEnd = 18;

        op.TuesdayIsWorkingDay = true;
        op.TuesdayStart = 8;
        op.TuesdayEnd = 18;

        op.WednesdayIsWorkingDay = true;
        op.WednesdayStart = 8;
        op.WednesdayEnd = 18;

        op.ThursdayIsWorkingDay = true;
        op.ThursdayStart = 8;
        op.ThursdayEnd = 18;

        op.FridayIsWorkingDay = true;
        op.FridayStart = 8;
        op.FridayEnd = 18;

        // Saturday - Sunday: 8 AM - 6 PM (non-working days)
        op.SaturdayIsWorkingDay = false;
        op.SaturdayStart = 8;
        op.SaturdayEnd = 18;

        op.SundayIsWorkingDay = false;
        op.SundayStart = 8;
        op.SundayEnd = 18;
    }

    /// <summary>
    /// Every day is a working day from 0 to 24, so the end of the day is written as 24 rather than
    /// 0.
    /// </summary>
    private static void Apply24x7Schedule(OperatorSetWorkingCalendar op)
    {
        // All days: 24 hours
        op.MondayIsWorkingDay = true;
        op.MondayStart = 0;
        op.MondayEnd = 24;

        op.TuesdayIsWorkingDay = true;
        op.TuesdayStart = 0;
        op.TuesdayEnd = 24;

        op.WednesdayIsWorkingDay = true;
        op.WednesdayStart = 0;
        op.WednesdayEnd = 24;

        op.ThursdayIsWorkingDay = true;
        op.ThursdayStart = 0;
        op.ThursdayEnd = 24;

        op.FridayIsWorkingDay = true;
        op.FridayStart = 0;
        op.FridayEnd = 24;

        op.SaturdayIsWorkingDay = true;
        op.SaturdayStart = 0;
        op.SaturdayEnd = 24;

        op.SundayIsWorkingDay = true;
        op.SundayStart = 0;
        op.SundayEnd = 24;
    }
}
