/*
 * Records log rows in memory and also forwards each one to the static Log sink, so a step's own
 * text can be read back afterwards. Error(Exception) stores the exception with its message. The
 * combined getters filter the rows by type and join them with the platform newline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Actions.SharpScript.Script;
using valdetor.SuperLogging;

namespace valdetor.Engine.Actions;

public class ActionLogger : IScriptLogger
{
	private readonly List<LogRow> _logRowList = new List<LogRow>();

	public List<LogRow> LogRowList => _logRowList;

	public void Error(Exception ex)
	{
		var logRow = new LogRow
		{
			LogType = LogTypeEnum.Exception,
			Message = ex.Message,
			Ex = ex
		};

		LogRowList.Add(logRow);

		// The null-coalescing applies only to the text passed to the sink; the stored row keeps
		// ex.Message unchanged.
		Log.Error(ex, ex.Message ?? "");
	}

	public void Error(string errorMessage)
	{
		var logRow = new LogRow
		{
			LogType = LogTypeEnum.Error,
			Message = errorMessage
		};

		LogRowList.Add(logRow);

		Log.Error(errorMessage);
	}

	public void Information(string message)
	{
		var logRow = new LogRow
		{
			LogType = LogTypeEnum.Information,
			Message = message
		};

		LogRowList.Add(logRow);

		Log.Information(message);
	}

	public string GetCombinedInformation()
	{
		var informationMessageArray = _logRowList
			.Where(log => log.LogType == LogTypeEnum.Information)
			.Select(log => log.Message)
			.ToArray();

		return string.Join(Environment.NewLine, informationMessageArray);
	}

	public string GetCombinedErrorsAndException()
	{
		// Exception rows count as errors here, so both Error overloads feed this text.
		var combinedMessageArray = _logRowList
			.Where(log => log.LogType == LogTypeEnum.Error || log.LogType == LogTypeEnum.Exception)
			.Select(log => log.Message)
			.ToArray();

		return string.Join(Environment.NewLine, combinedMessageArray);
	}
}
