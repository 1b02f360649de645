/*
 * Keeps chat notebook history rows keyed by ChatSessionId and looked up by dataset or tenant, with
 * deletion done by setting IsDeleted rather than removing rows. Every read filters out deleted
 * rows, and Delete goes through Find, so a deleted row is invisible to both. Each write saves
 * immediately.
 */
namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	using System;
	using System.Linq;
	using valdetor.DatabaseRepository.Models;

	public class ChatNotebookHistoriesRepository : RepositoryPermissioned<TblChatNotebookHistory>
	{
		protected Microsoft.EntityFrameworkCore.DbSet<TblChatNotebookHistory> NotebookHistories;

		/// <summary>
		/// Main constructor, loads database context for the repository
		/// </summary>
		/// <param name="context">database context</param>
		/// <param name="permissions">Permission Context for security checking</param>
		public ChatNotebookHistoriesRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
			// Context here is the one the base constructor received.
			NotebookHistories = Context.TblChatNotebookHistories;
		}

		public int Add(TblChatNotebookHistory entity)
		{
			ArgumentNullException.ThrowIfNull(entity);

			NotebookHistories.Add(entity);
			Context.SaveChanges();

			// Read after SaveChanges, so the returned key is whatever the entity holds once saved.
			return entity.ChatSessionId;
		}

		public TblChatNotebookHistory Find(int chatSessionId)
		{
			// Non-positive ids return null without running a query.
			if (chatSessionId <= 0) {
				return null;
			}
			return NotebookHistories.FirstOrDefault(_ => _.ChatSessionId == chatSessionId && !_.IsDeleted);
		}

		public TblChatNotebookHistory[] GetDatasetChatHistory(Guid datasetId)
		{
			if (datasetId == Guid.Empty)
			{
				// An empty id yields an empty array without querying.
				return new TblChatNotebookHistory[0];
			}
			return NotebookHistories.Where(_ => _.DatasetId == datasetId && !_.IsDeleted).ToArray();
		}

		public TblChatNotebookHistory[] GetAll(Guid tenantId)
		{
			if (tenantId == Guid.Empty)
			{
				// An empty tenant id yields an empty array without querying.
				return new TblChatNotebookHistory[0];
			}
			return NotebookHistories.Where(_ => _.TenantId == tenantId && !_.IsDeleted).ToArray();
		}

		public void Update(TblChatNotebookHistory entity)
		{
			ArgumentNullException.ThrowIfNull(entity);

			// Set before Update so the new timestamp is saved in the same call.
			entity.DateModified = DateTime.UtcNow;

			NotebookHistories.Update(entity);
			Context.SaveChanges();

			return;
		}

		public void Delete(int chatSessionId)
		{
			if (chatSessionId <= 0)
			{
				return;
			}

			// Find already excludes deleted rows, so deleting an already-deleted session returns
			// here as a no-op.
			TblChatNotebookHistory entity = Find(chatSessionId);

			if (entity == null || entity.IsDeleted)
			{
				return;
			}

			entity.IsDeleted = true;

			NotebookHistories.Update(entity);
			Context.SaveChanges();
			return;
		}

		public void DeleteByDatasetId(Guid datasetId)
		{
			if (datasetId == Guid.Empty)
			{
				return;
			}

			// Each row goes through Delete, which looks it up again and saves it separately, so n
			// rows mean n lookups and n SaveChanges calls.
			TblChatNotebookHistory[] entities = GetDatasetChatHistory(datasetId);

			foreach (TblChatNotebookHistory entity in entities)
			{
				Delete(entity.ChatSessionId);
			}
		}
	}
}
