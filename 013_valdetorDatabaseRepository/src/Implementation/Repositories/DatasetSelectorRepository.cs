using System;
using System.Linq;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// The selectors that tell a pipeline which dataset (and which point of its history) it reads.
	/// </summary>
	public class DatasetSelectorRepository : RepositoryPermissioned<TblDatasetSelector>
	{
		public DatasetSelectorRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		/// <summary>The selector, or null when there is none with that id.</summary>
		public TblDatasetSelector GetSelector(Guid selectorId)
		{
			return Context.TblDatasetSelectors.FirstOrDefault(s => s.DatasetSelectorId == selectorId);
		}

		public TblDatasetSelector Add(TblDatasetSelector selector)
		{
			ArgumentNullException.ThrowIfNull(selector);
			if (selector.DatasetSelectorId == Guid.Empty)
			{
				selector.DatasetSelectorId = Guid.NewGuid();
			}
			if (selector.CreatedDate == default)
			{
				selector.CreatedDate = DateTime.UtcNow;
			}
			selector.CreatedBy ??= Permissions?.ValdetorUserId == Guid.Empty ? null : Permissions?.ValdetorUserId;

			Context.TblDatasetSelectors.Add(selector);
			Context.SaveChanges();
			return selector;
		}

		/// <summary>Removes the selector; false when there was none with that id.</summary>
		public bool Remove(Guid selectorId)
		{
			var selector = GetSelector(selectorId);
			if (selector == null)
			{
				return false;
			}

			Context.TblDatasetSelectors.Remove(selector);
			Context.SaveChanges();
			return true;
		}

		/// <summary>
		/// Copies the selector the enrichment's pipeline reads from, as a new selector on the same
		/// dataset. Throws when the enrichment has no pipeline or the pipeline's selector is gone.
		/// </summary>
		public TblDatasetSelector CopyEnrichmentDatasetSelector(Guid enrichmentId)
		{
			var pipeline = Context.TblDatasetPipelines.FirstOrDefault(p => p.EnrichmentId == enrichmentId)
				?? throw new ArgumentException($"No pipeline found for enrichment '{enrichmentId}'");

			var source = GetSelector(pipeline.SelectorId)
				?? throw new ArgumentException($"No selector found with id '{pipeline.SelectorId}'");

			return Add(new TblDatasetSelector
			{
				DatasetSelectorId = Guid.NewGuid(),
				DatasetId = source.DatasetId,
				HistoryDatetime = source.HistoryDatetime,
				HistoryDayOffset = source.HistoryDayOffset,
			});
		}
	}
}
