using System;
using valdetor.Engine.Blocks;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.Shared.Services.ChatBot.Session
{
	/// <summary>
	/// Session object representing a single chat bot conversation session
	/// </summary>
	public record ChatBotSession
	{
		#region Properties
		/// <summary>
		/// The investigation associated with this session
		/// </summary>
		public ValdetorInvestigation Investigation { get; set; }

		/// <summary>
		/// The notebook that was created for this session (and ultimately saved)
		/// </summary>
		public ValdetorNotebook Notebook { get; set; }

		/// <summary>
		/// Contains the dataset and connection information
		/// </summary>
		public TblDataset Dataset { get; set; }

		/// <summary>
		/// The ID of this session
		/// </summary>
		public int SessionId { get; set; }

		/// <summary>
		/// The title of this session (used in the notebook when it's saved)
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// The date the session was created and/or the investigation file was created
		/// </summary>
		public DateTime DateCreated { get; set; }

		/// <summary>
		/// The date the notebook was modified or saved/last saved
		/// </summary>
		public DateTime? DateModified { get; set; }

		/// <summary>
		/// The user associated with this session
		/// </summary>
		public TblUser User { get; set; }

		/// <summary>
		/// The last user to modify this session
		/// </summary>
		public TblUser ModifiedUser { get; set; }

		/// <summary>
		/// The tenant associated with this session
		/// </summary>
		public TblTenant Tenant { get; set; }

		/// <summary>
		/// If this session has been deleted
		/// </summary>
		public bool IsDeleted { get; set; }
		#endregion
	}
}
