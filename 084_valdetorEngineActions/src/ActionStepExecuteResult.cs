/*
 * Holds one step's outcome: a start time set at construction, a finish time set by
 * ExecuteFinished, an error message whose presence alone marks failure, an optional exception,
 * free-text notes and a per-step logger. The combined getters merge these fields with the matching
 * rows from that logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Actions;

public class ActionStepExecuteResult
{
	private string _errorMessage;

	public DateTime? StartTime { get; private set; }

	public DateTime? FinishTime { get; private set; }

	public ActionStepBase ActionStep { get; set; }

	public string Notes { get; set; }

	public ActionLogger Logger { get; internal set; }

	private Exception Ex;

	public ActionStepExecuteResult(ActionStepBase actionStep)
	{
		ActionStep = actionStep;
		StartTime = DateTime.UtcNow;
		Logger = new ActionLogger();
	}

	/// <summary>
	/// Any non-null message counts as an error, even an empty string, although the combined getters
	/// skip empty text.
	/// </summary>
	public bool HasError => _errorMessage != null;

	public string ErrorMessage
	{
		get => _errorMessage;
		set => _errorMessage = value;
	}

	public string ErrorMessageWithException
	{
		get
		{
			if (Ex == null)
			{
				return _errorMessage;
			}

			return $"{_errorMessage}, {Ex}";
		}
	}

	public ActionStepExecuteResult AddException(Exception exception)
	{
		// Each Add method overwrites the message rather than appending to it, so only the last
		// error set is kept.
		_errorMessage = exception.Message;
		Ex = exception;

		return this;
	}

	public ActionStepExecuteResult AddErrorMessage(string errorMessage, Exception exception)
	{
		_errorMessage = errorMessage;
		Ex = exception;

		return this;
	}

	public ActionStepExecuteResult AddError(string errorMessage)
	{
		_errorMessage = errorMessage;

		return this;
	}

	public void ExecuteFinished()
	{
		FinishTime = DateTime.UtcNow;
	}

	/// <summary>
	/// Returns null until ExecuteFinished has been called; the pattern match unwraps both nullable
	/// times so they can be subtracted.
	/// </summary>
	public TimeSpan? ExecutionDuration()
	{
		if (StartTime != null && FinishTime != null)
		{
			if (FinishTime is DateTime finish && StartTime is DateTime start)
			{
				return finish - start;
			}
		}

		return null;
	}

	public string GetCombinedErrorMessage()
	{
		var messages = new List<string>();

		if (!string.IsNullOrWhiteSpace(_errorMessage))
		{
			messages.Add(_errorMessage);
		}

		if (Ex != null)
		{
			messages.Add(Ex.ToString());
		}

		// OfType<string> drops null messages before the whitespace filter; logger errors follow
		// the step's own message and exception text.
		var logErrorsAndExceptions = this.Logger.LogRowList
			.Where(l => l.LogType == LogTypeEnum.Error || l.LogType == LogTypeEnum.Exception)
			.Select(l => l.Message)
			.OfType<string>()
			.Where(msg => !string.IsNullOrWhiteSpace(msg));

		messages.AddRange(logErrorsAndExceptions);

		return string.Join(Environment.NewLine, messages);
	}

	public string GetCombinedNotes()
	{
		var messages = new List<string>();

		if (!string.IsNullOrWhiteSpace(Notes))
		{
			messages.Add(Notes);
		}

		var logInformation = this.Logger.LogRowList
			.Where(l => l.LogType == LogTypeEnum.Information)
			.Select(l => l.Message)
			.OfType<string>()
			.Where(msg => !string.IsNullOrWhiteSpace(msg));

		messages.AddRange(logInformation);

		return string.Join(Environment.NewLine, messages);
	}
}
