using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Repository class for querying all certified Known Chat prompts
	/// </summary>
	public class ChatKnownPromptRepository
	{
		/// <summary>
		/// Database context that the repository operates on
		/// </summary>
		protected readonly ValdetorContext Context;

		public ChatKnownPromptRepository(ValdetorContext context)
		{
			Context = context;
		}

		/// <summary>
		/// Method to get all known chat prompts
		/// </summary>
		/// <returns>Array of the TblChatKnownPrompt</returns>
		public TblChatKnownPrompt[] GetAll()
		{
			// Loads every known prompt with no filter or paging; the result size grows with the
			// table.
			return this.Context.TblChatKnownPrompts.ToArray();
		}
	}
}
