/*
 * Runs its steps in list order and stops at the first failure, whether a step returns an error
 * result or throws; the returned result holds the results of the steps that ran.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Engine.Actions;

public class ValdetorAction
{
	public List<ActionStepBase> ActionSteps { get; set; }

	public ValdetorAction(List<ActionStepBase> actionSteps)
	{
		ActionSteps = actionSteps;
	}

	public ValdetorAction()
	{
		ActionSteps = new List<ActionStepBase>();
	}

	public async Task<ActionExecuteResult> Execute(ValdetorActionData actionData, string parameterJson)
	{
		var result = new ActionExecuteResult();

		foreach (var actionStep in ActionSteps)
		{
			try
			{
				var stepResult = await actionStep.Execute(actionData, parameterJson);
				result.AddStepResult(stepResult);
				if (stepResult.HasError)
				{
					break;
				}
			}
			catch (Exception ex)
			{
				// A thrown exception becomes a fresh step result carrying the step's description
				// and type name, so callers see it through HasError like any other failure.
				var errorResult = new ActionStepExecuteResult(actionStep);
				result.AddStepResult(errorResult.AddErrorMessage($"Error executing action: {actionStep.Description} ({actionStep.GetActionStepTypeName()}), {ex.Message}", ex));
				break;
			}
		}

		return result;
	}
}
