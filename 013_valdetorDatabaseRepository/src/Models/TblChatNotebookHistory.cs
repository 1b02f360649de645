/*
 * Holds one chat session tied to a tenant and a dataset, with its title, block-language text,
 * audit stamps and a deletion flag.
 */
using System;

namespace valdetor.DatabaseRepository.Models
{
	public class TblChatNotebookHistory
	{
		public int ChatSessionId { get; set; }

		public Guid TenantId { get; set; }

		public Guid DatasetId { get; set; }

		public string ChatTitle { get; set; }

		public string ValdetorBlockLanguage { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateModified { get; set; }

		public Guid? CreatedBy { get; set; }

		public Guid? ModifiedBy { get; set; }

		public bool IsDeleted { get; set; }
	}
}
