/*
 * One in-memory log entry: its type, message and optional exception.
 */
using System;

namespace valdetor.Engine.Actions;

public class LogRow
{
	public LogTypeEnum LogType { get; set; }

	public string Message { get; set; }

	public Exception Ex { get; set; }
}
