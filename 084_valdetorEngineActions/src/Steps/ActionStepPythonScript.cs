/*
 * Runs a user-supplied Python script inside a container image. Execute validates its inputs and
 * has NotebookPackageHelper write the action's notebook data into a working directory. It then
 * writes script.py there as a generated prelude followed by the user script, zips the directory
 * into the executions folder under the execution id, and runs the script through PythonRunner.
 * GenerateDevPackage builds the same package without running it and returns the zip path. The
 * prelude loads ActionExecutionInfo.json and gives the script helpers that resolve notebook and
 * block names to the table CSV and Value.txt files in the package.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using valdetor.Compress;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Actions.Package;
using valdetor.Engine.Helpers;
using valdetor.Engine.Python;
using valdetor.SuperLogging;
using valdetor.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.Actions.Steps;

public class ActionStepPythonScript : ActionStepBase
{
	/// <summary>
	/// Holds the runner output of the most recent Execute call; it is overwritten on each run and
	/// read only inside Execute.
	/// </summary>
	PythonRunScriptResult _scriptResult;

	/// <summary>
	/// User code appended after the prelude; null yields a script that holds only the prelude.
	/// </summary>
	public string PythonScript { get; set; }

	/// <summary>
	/// Image handed to PythonRunner; Execute refuses to run when it is blank.
	/// </summary>
	public string DockerImage { get; set;}

	public override bool PackageActionType => true;

	public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorScriptData, string parameterJson)
	{
		// The result is created first, so its StartTime marks the start of the step, and every
		// early exit returns it with an error set instead of throwing.
		ActionStepExecuteResult stepResult = new ActionStepExecuteResult(this);

		// The elapsed time is only reported in the completion log line and is not stored on the
		// result.
		var methodStopwatch = System.Diagnostics.Stopwatch.StartNew();

		try
		{
			// Validation failures return an error result rather than throwing, so ValdetorAction
			// stops the sequence through HasError rather than through its catch block.
			if (string.IsNullOrWhiteSpace(parameterJson))
			{
				return stepResult.AddError($"parameterJson is null");
			}
			if(string.IsNullOrWhiteSpace(DockerImage))
			{
				return stepResult.AddError($"DockerImage is null");
			}

			// This uses System.Text.Json, while the settings use Newtonsoft. A literal JSON null
			// gives a null object, and malformed JSON throws into the catch below.
			var executionParameters = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);

			if (executionParameters == null)
			{
				return stepResult.AddError($"ExecutionParameters is null");
			}

			// The tenant is passed to the package save below, and a missing one stops the step
			// before anything is written.
			if (executionParameters.TenantInfo == null)
			{
				return stepResult.AddError($"A tenant cannot be null");
			}

			// Save the action package
			SaveActionDataResult result = NotebookPackageHelper.SaveActionData(valdetorScriptData, executionParameters.TenantInfo);


			// On failure the helper's message becomes the step error; setting the property
			// directly has the same effect as AddError.
			if (!result.Success)
			{
				stepResult.ErrorMessage = result.ErrorMessage;
				Log.Error($"Action package creation failed: {result.ErrorMessage}");
				return stepResult;
			}

			// Log any warnings from the action package creation
			if (result.Warnings.Count > 0)
			{
				// Warnings and skipped blocks are only logged; the step still continues and can
				// succeed.
				Log.Warning($"Action package created with {result.Warnings.Count} warnings:");
				foreach (var warning in result.Warnings)
				{
					Log.Warning($"  {warning}");
				}
			}

			// Log skipped blocks warning if applicable
			if (result.SkippedBlocks > 0)
			{
				Log.Warning($"WARNING: {result.SkippedBlocks} blocks were skipped due to errors. Python script will have partial data.");
			}

			// Three directories come back from the save: WorkingDir receives script.py and is
			// zipped, WorkingDirectory is handed to the runner, and ActionExecutionsDir receives
			// the archive. Any one missing throws, and the catch turns that into an exception
			// result.
			if (result.WorkingDir == null)
			{
				throw new ArgumentNullException("result.WorkingDir");
			}

			var pythonScript = CreatePythonScript();
			// The script must be written before compressing so that the zip contains it next to
			// the package data.
			var scriptFullPath = Path.Combine(result.WorkingDir, "script.py");
			File.WriteAllText(scriptFullPath, pythonScript);


			if (result.WorkingDirectory == null)
			{
				throw new ArgumentNullException("result.WorkingDirectory");
			}

			if (scriptFullPath == null)
			{
				throw new ArgumentNullException(nameof(scriptFullPath));
			}

			if(result.ActionExecutionsDir==null)
			{
				throw new ArgumentNullException("result.ActionExecutionsDir");
			}
			// The archive is named by the execution id, so running again with the same id reuses
			// the same file name.
			var fileName = $"{valdetorScriptData.ExecutionId}.zip";
			var fileFullPath = Path.Combine(result.ActionExecutionsDir, fileName);
			CompressionHelper.CompressDirectoryToFile(result.WorkingDir, fileFullPath);
		
			// A new runner is created for each execution, using the configured image.
			var pythonRunner = new PythonRunner(DockerImage);

			// The script's output and its ErrorMessage are logged. A reported ErrorMessage fails
			// the step.
			_scriptResult = await pythonRunner.RunScriptAsync(scriptFullPath, result.WorkingDirectory);

			// Stdout and stderr reach only the log; they are not copied onto the step result's
			// notes or logger.
			Log.Information($"pythonRunner.RunScriptAsync finished - {_scriptResult.Stdout}, {_scriptResult.Stderr}, {_scriptResult.ErrorMessage}");
			Log.Information($"Saved execution: {valdetorScriptData.ExecutionId}, MethodStopwatch: {methodStopwatch.ElapsedMilliseconds} ms");

			// Error text that is only whitespace is treated as success.
			if (!string.IsNullOrWhiteSpace(_scriptResult.ErrorMessage))
			{
				return stepResult.AddError(_scriptResult.ErrorMessage);
			}
		}
		catch (Exception ex)
		{
			// Failures in validation, packaging, compression or the run end up here, so Execute
			// returns an exception result instead of throwing; AddException makes the exception
			// message the error.
			Log.Error(ex, "Couldn't finish SaveActionResultData");

			stepResult.AddException(ex);

			return stepResult;
		}

		return stepResult;
	}

	/// <summary>
	/// Builds the same package as Execute without running the script and returns the zip's full
	/// path; failures surface as a thrown ValdetorEngineException rather than an error result.
	/// </summary>
	public string GenerateDevPackage(ValdetorActionData valdetorScriptData, string parameterJson)
	{
		ActionStepExecuteResult stepResult = new ActionStepExecuteResult(this);
		var methodStopwatch = System.Diagnostics.Stopwatch.StartNew();

		try
		{
			// Only null is rejected here, unlike in Execute; an empty string reaches the
			// deserializer and throws there. DockerImage is not checked because no container is
			// started.
			if (parameterJson == null)
			{
				throw new ArgumentNullException(nameof(parameterJson));
			}

			var executionParameters = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson) ?? throw new ArgumentNullException("executionParameters");
			if (executionParameters.TenantInfo == null)
			{
				throw new ArgumentNullException("executionParameters.TenantInfo");
			}

			// Save the action package
			SaveActionDataResult result = NotebookPackageHelper.SaveActionData(valdetorScriptData, executionParameters.TenantInfo);

			if (!result.Success)
			{
				// This path does not report package warnings or skipped blocks; only a failed save
				// stops it.
				throw new ValdetorEngineException(result.ErrorMessage);
			}

			if (result.WorkingDir == null)
			{
				throw new ArgumentNullException("result.WorkingDir");
			}

			var pythonScript = CreatePythonScript();
			var scriptFullPath = Path.Combine(result.WorkingDir, "script.py");
			File.WriteAllText(scriptFullPath, pythonScript);

			if (result.WorkingDirectory == null)
			{
				throw new ArgumentNullException("result.WorkingDirectory");
			}

			if (scriptFullPath == null)
			{
				throw new ArgumentNullException(nameof(scriptFullPath));
			}
			Log.Information($"Saved execution: {valdetorScriptData.ExecutionId}, MethodStopwatch: {methodStopwatch.ElapsedMilliseconds} ms");
             
            if(result.ActionExecutionsDir==null)
			{
				throw new ArgumentNullException("result.ActionExecutionsDir");
			}
			var fileName = $"{valdetorScriptData.ExecutionId}.zip";
			var fileFullPath = Path.Combine(result.ActionExecutionsDir, fileName);
			CompressionHelper.CompressDirectoryToFile(result.WorkingDir, fileFullPath);
			return fileFullPath;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Couldn't finish SaveActionResultData");
			// Every failure, including the ValdetorEngineException thrown above, is rewrapped with
			// the original message appended and without the inner exception.
			throw new valdetor.Types.ValdetorEngineException("Unknown error saving package: " + ex.Message);
		}
	}

	/// <summary>
	/// Returns the fixed prelude placed before every user script. Its helpers expect the working
	/// directory to hold ActionExecutionInfo.json, with a NotebookInfoList of notebooks and their
	/// blocks, and Notebooks/&lt;NotebookId&gt;/Blocks/&lt;BlockId&gt; folders holding TableN.csv
	/// and Value.txt. The column of the raw literal's closing quotes sets the indentation stripped
	/// from each line, so the Python starts at column zero.
	/// </summary>
	public static string CreatePythonPreScript()
	{
		// Paths are built with backslashes and turned into forward slashes before files are
		// opened. For an unknown notebook or block, the table loaders end with an empty DataFrame
		// once the file is not found, and read_block_value returns None. The final marker line
		// separates the prelude from the user code.
		string preScript =
		""""

		import pandas as pd
		import json
		import os

		# Path to the JSON file
		file_path = 'ActionExecutionInfo.json'

		# Global variable to hold the loaded JSON data
		global data

		# Load the JSON data
		with open(file_path, 'r') as file:
		    data = json.load(file)
		    # Print the data in a nicely formatted way
		    # print(json.dumps(data, indent=4))

		# Function to find NotebookId by NotebookName
		def find_notebook_id(notebook_name):
		    """
		    Finds and returns the NotebookId for a given notebook name.

		    This function searches the loaded JSON data for the specified notebook name
		    and returns its associated NotebookId if found.

		    Args:
		        notebook_name (str): The name of the notebook to search for.

		    Returns:
		        str: The NotebookId if found, otherwise the string "Notebook name not found".
		    """
		    global data
		    for notebook_info in data.get("NotebookInfoList", []):
		        if notebook_info.get("NotebookName") == notebook_name:
		            return notebook_info.get("NotebookId")
		    return "Notebook name not found"

		# Function to find BlockId by NotebookName and BlockName
		def find_block_id(notebook_name, block_title):
		    """
		    Finds and returns the BlockId for a given notebook and block name.

		    This function searches the loaded JSON data for the specified notebook and block name
		    and returns its associated BlockId if found.

		    Args:
		        notebook_name (str): The name of the notebook to search for.
		        block_title (str): The title of the block to search for.

		    Returns:
		        str: The BlockId if found, otherwise the string "Block name not found in the specified notebook".
		    """
		    for notebook_info in data.get("NotebookInfoList", []):
		        if notebook_info.get("NotebookName") == notebook_name:
		            for block in notebook_info.get("Blocks", []):
		                if block.get("BlockTitle") == block_title:
		                    return block.get("BlockId")
		    return "Block name not found in the specified notebook"

		def get_notebook_directory(notebook_name):
		    """
		    Returns the directory path for a given notebook name.

		    This function searches the loaded JSON data for the specified notebook name,
		    retrieves its NotebookId, and constructs the directory path where the notebook's
		    files are stored.

		    Args:
		        notebook_name (str): The name of the notebook.

		    Returns:
		        str: The directory path for the notebook if found, otherwise a 'not found' message.
		    """
		    base_path = "Notebooks"
		    notebook_id = None
		    for notebook_info in data.get("NotebookInfoList", []):
		        if notebook_info.get("NotebookName") == notebook_name:
		            notebook_id = notebook_info.get("NotebookId")
		            break
		    if notebook_id is None:
		        return "Notebook name not found"
		    notebook_directory = os.path.join(base_path, notebook_id)
		    return notebook_directory

		# Function to get directory path from NotebookName and BlockName
		def get_block_directory(notebook_name, block_title):
		    """
		    Returns the directory path for a given block in a notebook.

		    This function finds the block's directory path by first finding the block ID
		    and notebook ID, then constructing the path.

		    Args:
		        notebook_name (str): The name of the notebook.
		        block_title (str): The title of the block.

		    Returns:
		        str: The directory path for the block if found, otherwise a 'not found' message.
		    """
		    base_path = "Notebooks"
		    block_id = find_block_id(notebook_name, block_title)
		    if block_id is None:
		        return "Notebook or Block name not found"
		    notebook_id = None
		    for notebook_info in data.get("NotebookInfoList", []):
		        if notebook_info.get("NotebookName") == notebook_name:
		            notebook_id = notebook_info.get("NotebookId")
		            break
		    if notebook_id is None:
		        return "Notebook name not found"
		    directory_path = f"{base_path}\\{notebook_id}\\Blocks\\{block_id}"
		    return directory_path

		def get_first_table_filename(notebook_name, block_title):
		    """
		    Returns the file path for the first table (Table0.csv) in a given block.

		    Args:
		        notebook_name (str): The name of the notebook.
		        block_title (str): The title of the block.

		    Returns:
		        str: The file path for Table0.csv if found, otherwise a 'not found' message.
		    """
		    block_directory = get_block_directory(notebook_name, block_title)
		    if block_directory:
		        return f"{block_directory}\\Table0.csv"
		    else:
		        return "Block directory not found"

		def get_table_filename(notebook_name, block_title, table_index):
		    """
		    Returns the file path for a specific table in a given block.

		    Args:
		        notebook_name (str): The name of the notebook.
		        block_title (str): The title of the block.
		        table_index (int): The index of the table (e.g., 0 for Table0.csv).

		    Returns:
		        str: The file path for the specified table if found, otherwise a 'not found' message.
		    """
		    block_directory = get_block_directory(notebook_name, block_title)
		    if block_directory:
		        table_file_name = f"Table{table_index}.csv"
		        return f"{block_directory}\\{table_file_name}"
		    else:
		        return "Block directory not found"

		def load_csv_as_dataframe(file_path):
		    """
		    Loads a CSV file as a pandas DataFrame.

		    Args:
		        file_path (str): The path to the CSV file.

		    Returns:
		        pd.DataFrame: The loaded DataFrame, or an empty DataFrame if the file is not found.
		    """
		    try:
		        return pd.read_csv(file_path)
		    except FileNotFoundError:
		        return pd.DataFrame()  # Return an empty DataFrame if file is not found

		def load_first_table(notebook_name, block_title):
		    """
		    Loads the first table (Table0.csv) from a given block as a pandas DataFrame.

		    Args:
		        notebook_name (str): The name of the notebook.
		        block_title (str): The title of the block.

		    Returns:
		        pd.DataFrame: The loaded DataFrame, or an empty DataFrame if the file is not found.
		    """
		    csv_path = get_first_table_filename(notebook_name, block_title)
		    csv_path = csv_path.replace("\\", "/")
		    return load_csv_as_dataframe(csv_path)

		def load_table(notebook_name, block_title, table_index):
		    """
		    Loads a specific table from a given block as a pandas DataFrame.

		    Args:
		        notebook_name (str): The name of the notebook.
		        block_title (str): The title of the block.
		        table_index (int): The index of the table (e.g., 0 for Table0.csv).

		    Returns:
		        pd.DataFrame: The loaded DataFrame, or an empty DataFrame if the file is not found.
		    """
		    csv_path = get_table_filename(notebook_name, block_title, table_index)
		    csv_path = csv_path.replace("\\", "/")
		    return load_csv_as_dataframe(csv_path)

		def read_block_value(notebook_name, block_title):
		    """
		    Reads the value from Value.txt in the specified block's directory.

		    Args:
		        notebook_name (str): The name of the notebook.
		        block_title (str): The title of the block.

		    Returns:
		        str or None: The value as a string if found, otherwise None.
		    """
		    block_dir = get_block_directory(notebook_name, block_title)
		    if not block_dir or 'not found' in block_dir:
		        return None
		    value_path = os.path.join(block_dir, 'Value.txt').replace("\\", "/")
		    try:
		        with open(value_path, 'r', encoding='utf-8') as f:
		            return f.read().strip()
		    except FileNotFoundError:
		        return None

		### User Script Start ------------------------------------------------            

		"""";

		return preScript;
	}

	/// <summary>
	/// Creates a Python script for use within the application by concatenating a base script with an optional user-provided script.
	/// </summary>
	/// <param name="userScript">An optional user script to include in the Python script.</param>
	/// <returns>The complete Python script for the application.</returns>
	public static string CreatePythonScript(string? userScript)
	{
		// For a user script "print(1)" the result is the prelude, a newline, then "print(1)"; an
		// empty string still adds the newline, while null returns the prelude alone.
		string baseScript = CreatePythonPreScript();

		if (userScript != null)
		{
			return baseScript + "\n" + userScript;
		}
		else
		{
			return baseScript;
		}
	}

	/// <summary>
	/// Instance shortcut that applies the configured PythonScript.
	/// </summary>
	private string CreatePythonScript()
	{
		return CreatePythonScript(PythonScript);
	}

	/// <summary>
	/// Divides the byte length by 1,048,576, so 3,145,728 bytes give 3.0.
	/// </summary>
	private static double GetFileSizeInMB(string filePath)
	{
		if (File.Exists(filePath))
		{
			FileInfo fileInfo = new FileInfo(filePath);
			// Convert bytes to MB (1 MB = 1024^2 bytes)
			return fileInfo.Length / (1024.0 * 1024.0);
		}
		else
		{
			// Return -1 if the file does not exist
			return -1;
		}
	}

	public override Type GetActionStepType()
	{
		return typeof(ActionStepPythonScript);
	}

	public override string GetActionStepTypeName()
	{
		return nameof(ActionStepPythonScript);
	}

	/// <summary>
	/// Only PythonScript and DockerImage are copied. Invalid JSON throws from Newtonsoft, and a
	/// JSON null leaves the current settings unchanged.
	/// </summary>
	public override void LoadSettings(string jsonText)
	{
		var detail = JsonConvert.DeserializeObject<ActionStepPythonScript>(jsonText);

		if (detail != null)
		{
			this.PythonScript = detail.PythonScript;
			this.DockerImage = detail.DockerImage;
		}
	}

	/// <summary>
	/// LoadSettings reads back only PythonScript and DockerImage from this text.
	/// </summary>
	public override string SaveSettings()
	{
		return ValdetorJson.SerializeObject(this);
	}
}
