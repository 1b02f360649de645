/*
 * Collects errors, warnings and output text for a transform step. Success means only that no error
 * was recorded, so warnings never change it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace valdetor.Engine.TranformData.Results
{
	public class TransformResultBase
	{
		public List<string> ErrorMessageList { get; set; } = new List<string>();
		public List<string> WarningMessageList { get; set; } = new List<string>();

		private StringBuilder _outputStringBuilder {get;set;} = new StringBuilder();

		public bool Success
		{
			get
			{
				return ErrorMessageList.Count == 0;
			}
		}

		public void AddError( string message )
		{
			ErrorMessageList.Add( message );
		}

		public bool HasWarnings
		{
			get
			{
				return WarningMessageList.Count > 0;
			}
		}

		public int GetErroredCount()
		{
			return ErrorMessageList.Count;
		}

		/// <summary>
		/// Errors are joined with a comma and a space; an empty list gives an empty string.
		/// </summary>
		public string GetErrorMessage()
		{
			return string.Join(", ", ErrorMessageList);
		}

		/// <summary>
		/// The other result's errors are appended without removing duplicates, so copying the same
		/// result twice repeats them; warnings are not copied.
		/// </summary>
		public void CopyErrorMessages(TransformResultBase results)
		{
			ErrorMessageList.AddRange(results.ErrorMessageList);
		}

		/// <summary>
		/// Returns the same message so a caller can record it and use it in one expression.
		/// </summary>
		public string AddWarning(string message)
		{
			WarningMessageList.Add(message);
			return message;
		}

		public void AddOutputMessage(string message)
		{
			// The prefix is UTC time to the millisecond, followed by a colon and a space.
			string timeStamp = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff}: ";
			string ln = timeStamp + message;
			_outputStringBuilder.AppendLine( ln );
		}

		/// <summary>
		/// Unlike AddOutputMessage, this adds no timestamp.
		/// </summary>
		public void OutputMessageAppendLine( string message)
		{
			_outputStringBuilder.AppendLine(message);
		}


		public string GetOutputText()
		{
			return _outputStringBuilder.ToString();
		}

		public void SaveOutputToFile( string outputFilePath )
		{
			File.WriteAllText( outputFilePath, GetOutputText() );
		}
	}
}
