using System;
using System.Linq;
using valdetor.DatabaseRepository.Models;
using valdetor.SuperLogging;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// The names and conformance notes a dataset keeps for its variants, one row per variant string.
	/// </summary>
	public class DatasetVarientInfoRepository : RepositoryPermissioned<TblDatasetVariantInfo>
	{
		public DatasetVarientInfoRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		public TblDatasetVariantInfo[] GetInfos(Guid datasetId)
		{
			return Context.TblDatasetVariantInfos.AsNoTracking()
				.Where(v => v.DatasetId == datasetId)
				.ToArray();
		}

		/// <summary>
		/// Adds the row; returns it as saved, or null when the save fails (the error is logged).
		/// </summary>
		public TblDatasetVariantInfo Add(TblDatasetVariantInfo variantInfo)
		{
			try
			{
				variantInfo.DateCreated = DateTime.UtcNow;
				variantInfo.CreatedBy ??= Permissions?.ValdetorUserId;
				Context.TblDatasetVariantInfos.Add(variantInfo);
				Context.SaveChanges();
				return variantInfo;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{nameof(Add)} - dataset {variantInfo?.DatasetId}");
				Context.ChangeTracker.Clear();
				return null;
			}
		}

		/// <summary>
		/// Updates the row of the same dataset and variant string; null when there is none or the
		/// save fails.
		/// </summary>
		public TblDatasetVariantInfo Update(TblDatasetVariantInfo variantInfo)
		{
			try
			{
				var row = Context.TblDatasetVariantInfos
					.FirstOrDefault(v => v.DatasetId == variantInfo.DatasetId && v.VariantFullString == variantInfo.VariantFullString);
				if (row == null)
				{
					return null;
				}

				row.VariantName = variantInfo.VariantName;
				row.VarientDescription = variantInfo.VarientDescription;
				row.VariantGroupname = variantInfo.VariantGroupname;
				row.Severity = variantInfo.Severity;
				row.ConformanceIssue = variantInfo.ConformanceIssue;
				row.ConformanceIssueSeverity = variantInfo.ConformanceIssueSeverity;
				row.ConformanceSource = variantInfo.ConformanceSource;
				row.ConformanceNotes = variantInfo.ConformanceNotes;
				row.DateModified = DateTime.UtcNow;
				row.ModifiedBy = Permissions?.ValdetorUserId;
				Context.SaveChanges();
				return row;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{nameof(Update)} - dataset {variantInfo?.DatasetId}");
				Context.ChangeTracker.Clear();
				return null;
			}
		}
	}
}
