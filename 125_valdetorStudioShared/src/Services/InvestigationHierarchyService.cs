using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace valdetor.Studio.Shared.Services
{
	/// <summary>
	/// Result of creating an investigation
	/// </summary>
	public class InvestigationCreationResult
	{
		/// <summary>
		/// Indicates whether the investigation was created successfully
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// The created investigation
		/// </summary>
		public TblInvestigation Investigation { get; set; }

		/// <summary>
		/// The main notebook that was created
		/// </summary>
		public TblNotebook MainNotebook { get; set; }

		/// <summary>
		/// Error message if creation failed
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Creates a successful result
		/// </summary>
		/// <param name="investigation">The created investigation</param>
		/// <param name="mainNotebook">The created main notebook</param>
		/// <returns>Success creation result</returns>
		public static InvestigationCreationResult Ok(TblInvestigation investigation, TblNotebook mainNotebook)
		{
			// Success leaves ErrorMessage null, so callers should test Success rather than
			// checking for a message.
			return new InvestigationCreationResult
			{
				Success = true,
				Investigation = investigation,
				MainNotebook = mainNotebook
			};
		}

		/// <summary>
		/// Creates a failed result
		/// </summary>
		/// <param name="error">Error message</param>
		/// <returns>Failed creation result</returns>
		public static InvestigationCreationResult Fail(string error)
		{
			// Failure leaves Investigation and MainNotebook null; callers must check Success
			// before reading either entity.
			return new InvestigationCreationResult
			{
				Success = false,
				ErrorMessage = error
			};
		}
	}

	/// <summary>
	/// Result of updating an investigation
	/// </summary>
	public class InvestigationUpdateResult
	{
		/// <summary>
		/// Indicates whether the update was successful
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// The updated investigation
		/// </summary>
		public TblInvestigation Investigation { get; set; }

		/// <summary>
		/// Error message if update failed
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Creates a successful result
		/// </summary>
		/// <param name="investigation">The updated investigation</param>
		/// <returns>Success update result</returns>
		public static InvestigationUpdateResult Ok(TblInvestigation investigation)
		{
			// Success carries only the investigation; ErrorMessage stays null, so Success is the
			// field that tells the outcome.
			return new InvestigationUpdateResult
			{
				Success = true,
				Investigation = investigation
			};
		}

		/// <summary>
		/// Creates a failed result
		/// </summary>
		/// <param name="error">Error message</param>
		/// <returns>Failed update result</returns>
		public static InvestigationUpdateResult Fail(string error)
		{
			// Failure leaves Investigation null, so a caller must not read it to see what was
			// stored after a failed update.
			return new InvestigationUpdateResult
			{
				Success = false,
				ErrorMessage = error
			};
		}
	}

	/// <summary>
	/// Result of deleting an investigation
	/// </summary>
	public class InvestigationDeletionResult
	{
		/// <summary>
		/// Indicates whether the deletion was successful
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Error message if deletion failed
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Creates a successful result
		/// </summary>
		/// <returns>Success deletion result</returns>
		public static InvestigationDeletionResult Ok()
		{
			// Deletion reports no entity, so Success alone tells a caller the outcome, with
			// ErrorMessage left null.
			return new InvestigationDeletionResult { Success = true };
		}

		/// <summary>
		/// Creates a failed result
		/// </summary>
		/// <param name="error">Error message</param>
		/// <returns>Failed deletion result</returns>
		public static InvestigationDeletionResult Fail(string error)
		{
			// The error string is stored as given; no check here stops it being null or empty, so
			// a caller must not rely on its presence.
			return new InvestigationDeletionResult
			{
				Success = false,
				ErrorMessage = error
			};
		}
	}

	/// <summary>
	/// Result of cloning an investigation
	/// </summary>
	public class InvestigationCloneResult
	{
		/// <summary>
		/// Indicates whether the clone was successful
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// The cloned investigation
		/// </summary>
		public TblInvestigation ClonedInvestigation { get; set; }

		/// <summary>
		/// Number of notebooks copied
		/// </summary>
		public int NotebooksCopied { get; set; }

		/// <summary>
		/// Error message if cloning failed
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Creates a successful result
		/// </summary>
		/// <param name="investigation">The cloned investigation</param>
		/// <param name="notebooksCopied">Number of notebooks copied</param>
		/// <returns>Success clone result</returns>
		public static InvestigationCloneResult Ok(TblInvestigation investigation, int notebooksCopied)
		{
			// NotebooksCopied is stored as passed and never validated, so zero or a negative count
			// can still come with Success true.
			return new InvestigationCloneResult
			{
				Success = true,
				ClonedInvestigation = investigation,
				NotebooksCopied = notebooksCopied
			};
		}

		/// <summary>
		/// Creates a failed result
		/// </summary>
		/// <param name="error">Error message</param>
		/// <returns>Failed clone result</returns>
		public static InvestigationCloneResult Fail(string error)
		{
			// Failure leaves ClonedInvestigation null and NotebooksCopied at its default of 0, so
			// a zero count alone does not mean success.
			return new InvestigationCloneResult
			{
				Success = false,
				ErrorMessage = error
			};
		}
	}

	/// <summary>
	/// Result of creating a folder
	/// </summary>
	public class FolderCreationResult
	{
		/// <summary>
		/// Indicates whether the folder was created successfully
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// The created folder
		/// </summary>
		public TblInvestigationFolder Folder { get; set; }

		/// <summary>
		/// Error message if creation failed
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Creates a successful result
		/// </summary>
		/// <param name="folder">The created folder</param>
		/// <returns>Success creation result</returns>
		public static FolderCreationResult Ok(TblInvestigationFolder folder)
		{
			// Success leaves ErrorMessage null; callers should test Success rather than the
			// presence of a message.
			return new FolderCreationResult
			{
				Success = true,
				Folder = folder
			};
		}

		/// <summary>
		/// Creates a failed result
		/// </summary>
		/// <param name="error">Error message</param>
		/// <returns>Failed creation result</returns>
		public static FolderCreationResult Fail(string error)
		{
			// Failure leaves Folder null, so callers must check Success before reading the folder.
			return new FolderCreationResult
			{
				Success = false,
				ErrorMessage = error
			};
		}
	}

	/// <summary>
	/// Result of updating a folder
	/// </summary>
	public class FolderUpdateResult
	{
		/// <summary>
		/// Indicates whether the update was successful
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// The updated folder
		/// </summary>
		public TblInvestigationFolder Folder { get; set; }

		/// <summary>
		/// Error message if update failed
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Creates a successful result
		/// </summary>
		/// <param name="folder">The updated folder</param>
		/// <returns>Success update result</returns>
		public static FolderUpdateResult Ok(TblInvestigationFolder folder)
		{
			// Success carries only the folder, with ErrorMessage left null, matching the
			// investigation update result.
			return new FolderUpdateResult
			{
				Success = true,
				Folder = folder
			};
		}

		/// <summary>
		/// Creates a failed result
		/// </summary>
		/// <param name="error">Error message</param>
		/// <returns>Failed update result</returns>
		public static FolderUpdateResult Fail(string error)
		{
			// Failure leaves Folder null; the error string is kept as given without any check.
			return new FolderUpdateResult
			{
				Success = false,
				ErrorMessage = error
			};
		}
	}

	/// <summary>
	/// Result of deleting a folder
	/// </summary>
	public class FolderDeletionResult
	{
		/// <summary>
		/// Indicates whether the deletion was successful
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Error message if deletion failed
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Creates a successful result
		/// </summary>
		/// <returns>Success deletion result</returns>
		public static FolderDeletionResult Ok()
		{
			// Deletion reports no entity, so Success alone tells the outcome, with ErrorMessage
			// left null.
			return new FolderDeletionResult { Success = true };
		}

		/// <summary>
		/// Creates a failed result
		/// </summary>
		/// <param name="error">Error message</param>
		/// <returns>Failed deletion result</returns>
		public static FolderDeletionResult Fail(string error)
		{
			// The error string is kept as given; none of these Fail factories check it for null or
			// empty input.
			return new FolderDeletionResult
			{
				Success = false,
				ErrorMessage = error
			};
		}
	}
}
