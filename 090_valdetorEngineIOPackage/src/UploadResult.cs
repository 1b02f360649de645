/*
 * Carries an upload's outcome: a parsed SuperLog, error messages when parsing fails, and warnings,
 * with internal helpers that append messages.
 */
using valdetor.Engine.Model.Super;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace valdetor.Engine.IO.Package
{
	public record UploadResult
	{
		/// <summary>
		/// Success needs an empty error list and a non-null log; the attribute lets callers use
		/// SuperLog without null checks after a true result.
		/// </summary>
		[MemberNotNullWhen(returnValue: true, nameof(SuperLog))]
		public bool Success => !ErrorMessageList.Any() && SuperLog != null;

		public SuperLog? SuperLog { get; set; } = null;

		public List<string> ErrorMessageList { get; private set; } = new();

		public List<string> WarningMessageList { get; private set; } = new();

		public UploadResult() { }

		public UploadResult(SuperLog log, string[]? warningMessages = null)
		{
			SuperLog = log;

			// A null array leaves the warning list empty.
			if (warningMessages is not null)
			{
				WarningMessageList.AddRange(warningMessages);
			}
		}

		/// <summary>
		/// Only used when the upload cannot parse into a log.
		/// </summary>
		public UploadResult(string errorMessage)
		{
			AddErrorMessage(errorMessage);
		}

		internal UploadResult AddErrorMessage(string message)
		{
			ErrorMessageList.Add(message);
			// Returning this lets calls chain.
			return this;
		}

		internal UploadResult AddWarningMessage(string message)
		{
			WarningMessageList.Add(message);
			return this;
		}
	}
}
