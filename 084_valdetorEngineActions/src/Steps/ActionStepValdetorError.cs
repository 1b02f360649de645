/*
 * Step that fails on purpose according to ErrorType. Disabled succeeds, and UnhandledException
 * throws so the caller's catch handles it. Any other value first logs an exception or an error
 * message on the step logger, then marks the step failed.
 */
using System;
using System.Threading.Tasks;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.Actions.Steps;

public class ActionStepValdetorError : ActionStepBase
{
	public ActionStepValdetorErrorType ErrorType { get; set; }

	public override Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorScriptData, string parameterJson)
	{
		var stepResult = new ActionStepExecuteResult(this);

		switch (ErrorType)
		{
			case ActionStepValdetorErrorType.Disabled:
				return Task.FromResult(stepResult);
			case ActionStepValdetorErrorType.UnhandledException:
				// The throw happens synchronously inside Execute, so ValdetorAction's catch turns
				// it into an error result that names this step.
				throw new Exception("Predefined unhandled exception from ActionStepValdetorError");
			case ActionStepValdetorErrorType.LoggedException:
				stepResult.Logger.Error(new Exception("Predefined logged exception from ActionStepValdetorError"));

				break;
			default:
				stepResult.Logger.Error("Predefined error message from ActionStepValdetorError");
				break;
		}

		// Every non-Disabled path that returns ends here, so HasError is true and ValdetorAction
		// stops after this step.
		stepResult.AddError("This has an error");

		return Task.FromResult(stepResult);
	}

	public override Type GetActionStepType()
	{
		return typeof(ActionStepValdetorError);
	}

	public override string GetActionStepTypeName()
	{
		return nameof(ActionStepValdetorError);
	}

	public override void LoadSettings(string jsonText)
	{
		var detail = JsonConvert.DeserializeObject<ActionStepValdetorError>(jsonText);

		if (detail != null)
		{
			this.ErrorType = detail.ErrorType;
		}
	}

	public override string SaveSettings()
	{
		return ValdetorJson.SerializeObject(this);
	}
}
