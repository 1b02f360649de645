using System;
using System.IO;
using System.Threading.Tasks;
using valdetor.Compress;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Helpers;
using valdetor.SuperLogging;

namespace valdetor.Engine.Actions.Package;

/// <summary>
/// Saves the action's executed notebooks as a package and zips it to
/// ActionExecutions/{ExecutionId}.zip, where the actions history offers it for download.
/// </summary>
public class ActionStepSavePackage : ActionStepBase
{
	public override Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
	{
		var stepResult = new ActionStepExecuteResult(this);

		try
		{
			if (string.IsNullOrWhiteSpace(parameterJson))
			{
				return Task.FromResult(stepResult.AddError("parameterJson is null"));
			}

			var executionParameters = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);
			if (executionParameters?.TenantInfo == null)
			{
				return Task.FromResult(stepResult.AddError("A tenant cannot be null"));
			}

			var result = NotebookPackageHelper.SaveActionData(valdetorActionData, executionParameters.TenantInfo);
			if (!result.Success)
			{
				return Task.FromResult(stepResult.AddError(result.ErrorMessage));
			}

			foreach (var warning in result.Warnings)
			{
				stepResult.Logger.Information(warning);
			}

			var zipPath = Path.Combine(result.ActionExecutionsDir, $"{valdetorActionData.ExecutionId}.zip");
			CompressionHelper.CompressDirectoryToFile(result.WorkingDir, zipPath);
			stepResult.Notes = $"Package saved: {zipPath}";
			Log.Information($"[ActionStepSavePackage] {stepResult.Notes}");
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Couldn't save the action package");
			stepResult.AddException(ex);
		}

		return Task.FromResult(stepResult);
	}

	public override Type GetActionStepType()
	{
		return typeof(ActionStepSavePackage);
	}

	public override string GetActionStepTypeName()
	{
		return nameof(ActionStepSavePackage);
	}

	/// <summary>
	/// The step has no settings of its own; the JSON is only checked to be readable.
	/// </summary>
	public override void LoadSettings(string jsonText)
	{
		Newtonsoft.Json.JsonConvert.DeserializeObject<ActionStepSavePackage>(jsonText);
	}

	public override string SaveSettings()
	{
		return ValdetorJson.SerializeObject(this);
	}
}
