/*
 * Collects the outcome of running an action's steps. Each step result passed to AddStepResult is
 * stored in order, and its log rows are copied into this result's Logger, so the action-level log
 * holds the rows of every step added. HasError and the combined strings are computed on demand
 * from the stored results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Actions;

public class ActionExecuteResult
{
   public Guid ExecutionId { get; set; }

	public ActionExecuteResult()
	{
		StepResultList = new List<ActionStepExecuteResult>();
		Logger = new ActionLogger();
	}

	public List<ActionStepExecuteResult> StepResultList { get; set; }

	public bool HasError => StepResultList.Any(p => p.HasError);

	public ActionLogger Logger { get; internal set; }

	public ActionExecuteResult AddStepResult(ActionStepExecuteResult stepResult)
	{
		if (stepResult != null)
		{
			StepResultList.Add(stepResult);
			// The rows are copied at the moment of adding, so rows the step logs later do not
			// appear here.
			Logger.LogRowList.AddRange(stepResult.Logger.LogRowList);
		}
		return this;
	}

	public void AddLogs(ActionLogger logger)
	{
		Logger.LogRowList.AddRange(logger.LogRowList);
	}

	public string GetCombinedErrorMessage()
	{
		// Only failing steps with a non-empty message contribute; messages "a" and "b" join to
		// "a\nb", and no failures give an empty string.
		var errorMessageArray = StepResultList
			.Where(stepResult => stepResult.HasError && !string.IsNullOrEmpty(stepResult.ErrorMessage))
			.Select(stepResult => stepResult.ErrorMessage)
			.ToArray();

		return string.Join("\n", errorMessageArray);
	}

	public string GetCombinedNotes()
	{
		var notesArray = StepResultList
			.Where(stepResult => !stepResult.HasError && !string.IsNullOrEmpty(stepResult.Notes))
			.Select(stepResult => stepResult.Notes)
			.ToArray();

		return string.Join("\n", notesArray);
	}
}
