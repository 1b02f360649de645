using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// The Easy valdetor configuration of a dataset: one row per dataset, holding its JSON.
	/// </summary>
	public class EasyValdetorRepository : RepositoryPermissioned<TblEasyValdetor>
	{
		public EasyValdetorRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		/// <summary>The dataset's row, or null when it has none.</summary>
		public TblEasyValdetor GetByDatasetId(Guid datasetId)
		{
			return Context.TblEasyValdetors.FirstOrDefault(e => e.DatasetId == datasetId);
		}

		public bool ExistsForDataset(Guid datasetId)
		{
			return Context.TblEasyValdetors.Any(e => e.DatasetId == datasetId);
		}

		public List<TblEasyValdetor> GetByProjectId(Guid projectId)
		{
			return Context.TblEasyValdetors
				.Where(e => e.ProjectId == projectId)
				.OrderByDescending(e => e.DateModified ?? e.DateCreated)
				.ToList();
		}

		/// <summary>
		/// Writes the dataset's configuration: updates its row when there is one, else adds one.
		/// </summary>
		public TblEasyValdetor Upsert(Guid datasetId, Guid projectId, string configurationJson, Guid? userId)
		{
			var row = GetByDatasetId(datasetId);
			if (row == null)
			{
				row = new TblEasyValdetor
				{
					EasyValdetorId = Guid.NewGuid(),
					DatasetId = datasetId,
					ProjectId = projectId,
					ConfigurationJson = configurationJson,
					DateCreated = DateTime.UtcNow,
					CreatedBy = userId,
				};
				Context.TblEasyValdetors.Add(row);
			}
			else
			{
				row.ProjectId = projectId;
				row.ConfigurationJson = configurationJson;
				row.DateModified = DateTime.UtcNow;
				row.ModifiedBy = userId;
			}

			Context.SaveChanges();
			return row;
		}

		/// <summary>Deletes the dataset's row; false when it had none.</summary>
		public bool DeleteByDatasetId(Guid datasetId)
		{
			var row = GetByDatasetId(datasetId);
			if (row == null)
			{
				return false;
			}

			Context.TblEasyValdetors.Remove(row);
			Context.SaveChanges();
			return true;
		}
	}
}
