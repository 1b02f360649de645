/*
 * Reads and writes recommendation rows through the context inherited from RepositoryPermissioned,
 * always filtered by project. Notebook overloads join recommendations to entity links, where the
 * recommendation id equals the link source and the notebook id equals the link target. Reads end
 * in FirstOrDefault or ToArray, so each query runs when its method returns. Writes save to the
 * database at once.
 */
using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class RecommendationRepository : RepositoryPermissioned<TblRecommendation>
	{
		public RecommendationRepository(ValdetorContext context, PermissionProfile permissions)
			: base(context, permissions)
		{
		}

		/// <summary>
		/// The cast to DateOnly? makes a project with no rows return null instead of DateOnly's
		/// default value.
		/// </summary>
		public DateOnly? GetLatestRecommendationDate(Guid projectId)
		{
			return Context.TblRecommendations
				.Where(r => r.ProjectId == projectId)
				.OrderByDescending(r => r.RecommendationDate)
				.Select(r => (DateOnly?)r.RecommendationDate)
		   .FirstOrDefault();
		}

		/// <summary>
		/// The join yields one row per matching link, but only the newest date is taken.
		/// </summary>
		public DateOnly? GetLatestRecommendationDate(Guid projectId, Guid notebookId)
		{
			return Context.TblRecommendations
				.Join(Context.TblEntityLinks,
					r => r.RecommendationId,
					el => el.SourceObjectId,
					(r, el) => new { r, el })
				.Where(x => x.r.ProjectId == projectId && x.el.TargetObjectId == notebookId)
				.OrderByDescending(x => x.r.RecommendationDate)
				.Select(x => (DateOnly?)x.r.RecommendationDate)
		   .FirstOrDefault();
		}
	 
		/// <summary>
		/// Grouping on the date gives each distinct date once. There is no OrderBy, so the order of
		/// the result is not set.
		/// </summary>
		public DateOnly[] GetAllRecommendationDates (Guid projectId)
		{
			return Context.TblRecommendations
				.Where (r => r.ProjectId == projectId)
				.GroupBy (r => r.RecommendationDate)
				.Select (grp => grp.Key)
		   .ToArray ();
		}

		/// <summary>
		/// Grouping collapses rows repeated by the join into one date each.
		/// </summary>
		public DateOnly[] GetAllRecommendationDates(Guid projectId, Guid notebookId)
		{
			return Context.TblRecommendations
				.Join(Context.TblEntityLinks,
					r => r.RecommendationId,
					el => el.SourceObjectId,
					(r, el) => new { r, el })
				.Where (x => x.r.ProjectId == projectId && x.el.TargetObjectId == notebookId)
				.OrderBy(x => x.r.RecommendationDate)
				.GroupBy (x => x.r.RecommendationDate, x => x.r)
				.Select (grp => grp.Key)
		   .ToArray ();
		}
	 
		public TblRecommendation[] LoadRecommendations (Guid projectId)
		{
			return Context.TblRecommendations
				.Where (r => r.ProjectId == projectId)
				.OrderBy (p => p.Priority)
				.ToArray ();
		}
	 
		/// <summary>
		/// Only the calendar day of date is compared, so any time on that day matches.
		/// </summary>
		public TblRecommendation[] LoadRecommendations (Guid projectId, DateTime date)
		{
			return Context.TblRecommendations
				.Where (r => r.ProjectId == projectId && r.RecommendationDate == DateOnly.FromDateTime(date.Date))
				.OrderBy (p => p.Priority)
				.ToArray ();
		}

		/// <summary>
		/// Each matching link yields its recommendation, sorted by Priority.
		/// </summary>
		public TblRecommendation[] LoadRecommendations(Guid projectId, Guid notebookId, DateTime date)
		{
			return Context.TblRecommendations
				.Join(Context.TblEntityLinks,
					r => r.RecommendationId,
					el => el.SourceObjectId,
					(r, el) => new { r, el })
				.Where (x => x.r.ProjectId == projectId && x.el.TargetObjectId == notebookId && x.r.RecommendationDate == DateOnly.FromDateTime(date.Date))
				.OrderBy (x => x.r.Priority)
				.Select(x => x.r)
				.ToArray ();
		}
	 
		/// <summary>
		/// An existing RecommendationId makes this do nothing, with no error and no save.
		/// </summary>
		public void AddRecommendations (TblRecommendation recommendation)
		{
			if (FindRecommendation(recommendation.RecommendationId) == null)
			{
				Context.TblRecommendations.Add(recommendation);
				Context.SaveChanges();
			}
		}
	 
		public void UpdateRecommendation (TblRecommendation recommendation)
		{
			Context.TblRecommendations.Update(recommendation);
			Context.SaveChanges();
		}
	 
		public void DeleteRecommendation (TblRecommendation recommendation)
		{
			Context.TblRecommendations.Remove(recommendation);
			Context.SaveChanges();
		}
		/// <summary>
		/// The lookup runs synchronously and only the save is awaited. An unknown id does nothing.
		/// </summary>
		public async Task DeleteRecommendationByIdAsync(Guid recommendationId)
		{
			var entity = Context.TblRecommendations.FirstOrDefault(e => e.RecommendationId == recommendationId);
			if (entity != null)
			{
				Context.TblRecommendations.Remove(entity);
				await Context.SaveChangesAsync();
			}
		}
		public TblRecommendation FindRecommendation(Guid recommendationId)
		{
			// Returns null when no row matches, which AddRecommendations relies on.
			return Context.TblRecommendations.Where(r => r.RecommendationId == recommendationId).FirstOrDefault();
		}
		public TblRecommendation FindRecommendationByTaskId(Guid taskId)
		{
			// Several rows with the same TaskId return whichever comes first, since there is no
			// ordering.
			return Context.TblRecommendations.Where(r => r.TaskId == taskId).FirstOrDefault();
		}
	}
}
