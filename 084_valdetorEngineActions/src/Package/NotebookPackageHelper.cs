using System;
using System.IO;
using System.Linq;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.IO.Common;
using valdetor.SuperLogging;

namespace valdetor.Engine.Actions.Package;

/// <summary>
/// Writes the executed notebooks of an action run into a package folder that scripts and the
/// package viewer read.
/// </summary>
public static class NotebookPackageHelper
{
	public const string ActionExecutionInfoFileName = "ActionExecutionInfo.json";

	/// <summary>
	/// Writes each notebook's blocks (tables as Table{n}.csv, single values as Value.txt) to
	/// Notebooks/{NotebookId}/Blocks/{BlockId} under a folder of this execution, and
	/// ActionExecutionInfo.json beside them. A block that has an error or cannot be written is
	/// skipped with a warning; any other failure gives Success = false.
	/// </summary>
	public static SaveActionDataResult SaveActionData(ValdetorActionData actionData, TenantInfo tenantInfo)
	{
		var result = new SaveActionDataResult();

		try
		{
			ArgumentNullException.ThrowIfNull(actionData);
			ArgumentNullException.ThrowIfNull(tenantInfo);

			result.ActionExecutionsDir = IOHelper.GetTempValdetorMyPath("ActionExecutions", true);
			var workingDir = IOHelper.GetTempValdetorMyPath(Path.Combine("ActionPackages", actionData.ExecutionId.ToString()));
			// A rerun of the same execution starts from an empty folder.
			if (Directory.Exists(workingDir))
			{
				Directory.Delete(workingDir, true);
			}
			Directory.CreateDirectory(workingDir);
			result.WorkingDir = workingDir;

			var info = new ActionExecutionInfo
			{
				ActionId = actionData.ActionId,
				ActionName = actionData.ActionName,
				ExecutionId = actionData.ExecutionId,
				TenantId = tenantInfo.Id,
				TenantName = tenantInfo.Name
			};

			foreach (var notebook in actionData.GetNotebookList())
			{
				var notebookInfo = new PackageNotebookInfo { NotebookId = notebook.NotebookId, NotebookName = notebook.Name };
				info.NotebookInfoList.Add(notebookInfo);

				foreach (var block in notebook.Blocks)
				{
					if (block.HasError)
					{
						result.SkippedBlocks++;
						result.Warnings.Add($"Block '{block.Title}' ({block.BlockId}) in notebook '{notebook.Name}' has an error: {block.ErrorMessage}");
						continue;
					}

					var blockDir = Path.Combine(workingDir, "Notebooks", notebook.NotebookId.ToString(), "Blocks", block.BlockId.ToString());
					try
					{
						Directory.CreateDirectory(blockDir);
						block.SaveBlockPackage(blockDir);
						notebookInfo.Blocks.Add(new PackageBlockInfo
						{
							BlockId = block.BlockId,
							BlockTitle = block.Title,
							OperatorName = block.GetOperatorTypeName(),
							OutputFiles = Directory.GetFiles(blockDir).Select(Path.GetFileName).OrderBy(p => p).ToList()
						});
					}
					catch (Exception ex)
					{
						result.SkippedBlocks++;
						result.Warnings.Add($"Block '{block.Title}' ({block.BlockId}) in notebook '{notebook.Name}' could not be saved: {ex.Message}");
						Log.Warning($"[NotebookPackageHelper] Skipped block {block.BlockId}: {ex.Message}");
					}
				}
			}

			var infoJson = System.Text.Json.JsonSerializer.Serialize(info, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
			File.WriteAllText(Path.Combine(workingDir, ActionExecutionInfoFileName), infoJson);

			result.ActionExecutionInfo = info;
			result.Success = true;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "[NotebookPackageHelper] Couldn't save the action data package");
			result.Success = false;
			result.ErrorMessage = ex.Message;
		}

		return result;
	}
}
