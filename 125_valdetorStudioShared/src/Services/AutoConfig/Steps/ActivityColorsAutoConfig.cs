/*
 * Assigns a color to each distinct activity of an event log and writes the colors into the log's
 * activity info list. LoadDataAsync collects and sorts the activity names and keeps the log in an
 * instance field. GetAiRecommendationAsync takes the colors suggested by WizardLlm and fills any
 * activity without a suggestion from a fixed palette. ApplyAsync then reads the log stored by
 * LoadDataAsync, so it only has an effect after LoadDataAsync has run on the same instance.
 */
using valdetor.DatabaseRepository;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared.Services.WizardLlm;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services.AutoConfig.Steps;

/// <summary>
/// Auto-configuration step for activity colors.
/// </summary>
public class ActivityColorsAutoConfig : IAutoConfigStep
{
	private readonly ValdetorDbService _dbService;
	private readonly ILogger<ActivityColorsAutoConfig> _logger;
	/// <summary>
	/// Set by LoadDataAsync and read by ApplyAsync; this is the only state shared between the two
	/// calls.
	/// </summary>
	private SuperLog _eventLog;

	/// <summary>
	/// Ten colors that are used in turn for activities the AI suggestion leaves out.
	/// </summary>
	private static readonly string[] FallbackPalette =
	[
		"#3B82F6", "#10B981", "#F59E0B", "#EF4444", "#8B5CF6",
		"#EC4899", "#14B8A6", "#F97316", "#6366F1", "#84CC16"
	];

	public string StepName => "Activity Colors";
	/// <summary>
	/// The orchestrator runs steps in ascending Order, so this step runs after steps with a lower
	/// value.
	/// </summary>
	public int Order => 2;

	public ActivityColorsAutoConfig(
		ValdetorDbService dbService,
		ILogger<ActivityColorsAutoConfig> logger)
	{
		_dbService = dbService;
		_logger = logger;
	}

	public Task<AutoConfigStepData> LoadDataAsync(
		SuperLog log,
		ValdetorEnrichment enrichment)
	{
		_eventLog = log;

		var stepData = new ActivityColorsStepData
		{
			StepName = StepName,
			DatasetId = log.DatasetId
		};

		var activities = log.CaseView?.GetAllActivities(false);
		// A missing case view and an empty activity array are treated the same way: the step is
		// skipped with a reason.
		if (activities == null || activities.Length == 0)
		{
			stepData.HasSufficientData = false;
			stepData.InsufficientDataReason = "No activities found in the event log.";
			return Task.FromResult<AutoConfigStepData>(stepData);
		}

		// Sorting fixes the order in which fallback colors are handed out, so the same set of
		// activities gets the same palette colors each run.
		stepData.Activities = activities.OrderBy(a => a).ToList();

		_logger.LogInformation(
			"Loaded {Count} activities for color assignment",
			stepData.Activities.Count);

		return Task.FromResult<AutoConfigStepData>(stepData);
	}

	public async Task<AutoConfigRecommendation> GetAiRecommendationAsync(
		AutoConfigStepData stepData,
		Guid tenantId,
		CancellationToken cancellationToken)
	{
		var data = (ActivityColorsStepData)stepData;
		var recommendation = new AutoConfigRecommendation
		{
			StepName = StepName
		};

		// Any exception, including ToDictionary throwing on a repeated ActivityName in the
		// suggestion, becomes a failed recommendation instead of propagating.
		try
		{
			// Ask the AI for semantic color assignments
			var suggestion = await WizardLlm.WizardLlm.SuggestActivityColorsAsync(
				data.Activities, tenantId, cancellationToken);

			// Build a lookup of AI-suggested colors
			var aiColors = suggestion?.Assignments?
				.ToDictionary(a => a.ActivityName, a => a.Color, StringComparer.Ordinal)
				?? new Dictionary<string, string>();

			// Assign colors: use AI suggestion, fall back to palette for anything missing
			var assignments = new List<ActivityColorAssignment>();
			// Advances only on a miss. For example, with activities A, B and C where only B was
			// suggested, A gets palette[0] and C gets palette[1]; the eleventh miss wraps back to
			// palette[0].
			var fallbackIndex = 0;
			foreach (var activity in data.Activities)
			{
				string color;
				if (aiColors.TryGetValue(activity, out var aiColor))
				{
					color = aiColor;
				}
				else
				{
					color = FallbackPalette[fallbackIndex % FallbackPalette.Length];
					fallbackIndex++;
				}

				assignments.Add(new ActivityColorAssignment
				{
					ActivityName = activity,
					Color = color
				});
			}

			recommendation.IsEnabled = true;
			recommendation.Reasoning = suggestion?.Reasoning
				?? "Colors assigned based on activity semantics.";

			recommendation.Settings = new ActivityColorsSettings
			{
				Assignments = assignments
			};

			// aiColors.Count can include suggested names that are not among the loaded activities,
			// so it may differ from the number actually taken from the AI.
			_logger.LogInformation(
				"Color assignments prepared for {Count} activities ({Suggested} from AI)",
				assignments.Count, aiColors.Count);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex,
				"Error getting AI recommendation for activity colors");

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
		// Also skips when Settings is of another type, leaving the colors unchanged.
		if (!recommendation.IsEnabled
			|| recommendation.Settings is not ActivityColorsSettings settings)
		{
			_logger.LogInformation(
				"Activity Colors: Feature disabled, skipping");
			return Task.CompletedTask;
		}

		// Apply colors to the event log's ActivityInfoList
		if (_eventLog == null)
		{
			// Reached when ApplyAsync is called before LoadDataAsync on this instance.
			_logger.LogWarning(
				"Activity Colors: Event log not available");
			return Task.CompletedTask;
		}

		var activityInfoList = _eventLog.ActivityInfoList;

		foreach (var assignment in settings.Assignments)
		{
			// An activity that already has an info entry gets its Color overwritten. Otherwise a
			// new entry is added that carries only the name and the color.
			var info = activityInfoList.FindInfo(assignment.ActivityName);
			if (info != null)
			{
				info.Color = assignment.Color;
			}
			else
			{
				activityInfoList.AddInfo(new SuperActivityInfo
				{
					ActivityName = assignment.ActivityName,
					Color = assignment.Color
				});
			}
		}

		_logger.LogInformation(
			"Activity Colors applied for {Count} activities",
			settings.Assignments.Count);

		return Task.CompletedTask;
	}
}
