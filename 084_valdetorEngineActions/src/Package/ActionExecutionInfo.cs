using System;
using System.Collections.Generic;

namespace valdetor.Engine.Actions.Package;

/// <summary>
/// Contents of a package's ActionExecutionInfo.json, which the Python prelude reads: each notebook
/// with the blocks whose data sits in Notebooks/{NotebookId}/Blocks/{BlockId}.
/// </summary>
public class ActionExecutionInfo
{
	public Guid ActionId { get; set; }
	public string ActionName { get; set; }
	public Guid ExecutionId { get; set; }
	public Guid TenantId { get; set; }
	public string TenantName { get; set; }
	public List<PackageNotebookInfo> NotebookInfoList { get; set; } = new List<PackageNotebookInfo>();
}

public class PackageNotebookInfo
{
	public Guid NotebookId { get; set; }
	public string NotebookName { get; set; }
	public List<PackageBlockInfo> Blocks { get; set; } = new List<PackageBlockInfo>();
}

public class PackageBlockInfo
{
	public Guid BlockId { get; set; }
	public string BlockTitle { get; set; }
	public string OperatorName { get; set; }

	/// <summary>
	/// File names (not paths) in the block's folder, e.g. Table0.csv, Value.txt.
	/// </summary>
	public List<string> OutputFiles { get; set; } = new List<string>();
}
