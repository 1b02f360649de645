/*
 * Contract for action steps: Execute runs a step on the action data and a JSON parameter string,
 * while LoadSettings and SaveSettings round-trip the step's configuration as JSON text.
 */
using System;
using System.Threading.Tasks;

namespace valdetor.Engine.Actions;

public abstract class ActionStepBase
{
	public abstract Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson);
	public abstract void LoadSettings(string jsonText);
	public abstract string SaveSettings();

	public abstract string GetActionStepTypeName();

	public abstract Type GetActionStepType();

	public string Description { get; set; }

	public int StepNumber { get; set; }

	public virtual bool PackageActionType => true;
}
