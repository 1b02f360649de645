/*
 * Reports whether building a project from MCL worked: Success is true exactly when ErrorMessage is
 * null, and SetError returns the same instance so calls can be chained.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Project;
using Serilog;
using valdetor.DatabaseRepository.Implementation;

namespace valdetor.SolutionIO.MCL
{
	public class CreateProjectFromMCLResult
	{
		public TblProject? Project { get; set; }
		public bool Success => ErrorMessage == null;
		public string? ErrorMessage { get; set; }

		public CreateProjectFromMCLResult SetError(string error)
		{
			ErrorMessage = error;
			return this;
		}
	}
}
