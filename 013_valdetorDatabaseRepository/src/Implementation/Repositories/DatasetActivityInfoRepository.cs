/*
 * Stores per-dataset activity metadata rows keyed by dataset id and activity name, through the
 * context inherited from RepositoryPermissioned. Add acts as an upsert: it looks the pair up with
 * GetInfo and then either inserts the row or hands it to Update. CopyActivityInfo reuses that same
 * path to clone a row into another dataset. UpdateRange does the same split in bulk, sending
 * unknown names to AddRange and editing loaded rows in place. Writes are saved inside each method
 * rather than left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System.IO.Compression;
using Newtonsoft.Json;
using Serilog;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Implementation.Repositories;

// Repository module for the datasetActivityInfos table

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class DatasetActivityInfoRepository : RepositoryPermissioned<TblDatasetActivityInfo>
	{
		public DatasetActivityInfoRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{

		}

		// Functions associated with the DatasetActivityInfoRepository

        #region DatasetActivityInfo

        public TblDatasetActivityInfo Add(TblDatasetActivityInfo activityInfo)
		{
			try
			{
			    // A row with the same dataset id and activity name counts as the same entry, so
			    // its values are merged through Update instead of a second row being inserted for
			    // a pair that can already be found.
			    if (GetInfo(activityInfo.DatasetId, activityInfo.ActivityName) == null)
			    {
			        Context.TblDatasetActivityInfos.Add(activityInfo);
			        Context.SaveChanges();
			        return activityInfo;
			    }
			    else
			    {
			        return Update(activityInfo);
			    }
			}
			catch (Exception ex)
			{
				// Failures are logged with the activity name and rethrown unchanged, so callers
				// still see the original exception.
				Log.Error(ex, "Add error in DatasetActivityInfoRepository: " + activityInfo.ActivityName);
				throw;
			}

        }


		public TblDatasetActivityInfo[] AddRange(IEnumerable<TblDatasetActivityInfo> activityInfos)
		{
			// There is no existence check here, unlike Add; UpdateRange only passes names it did
			// not find among the stored rows.
			Context.TblDatasetActivityInfos.AddRange(activityInfos);
			Context.SaveChanges();
			return activityInfos.ToArray();
		}

        public TblDatasetActivityInfo Update(TblDatasetActivityInfo activityInfo)
        {
            // Matches on dataset id and activity name; when no row matches, null is returned and
            // nothing is written.
            TblDatasetActivityInfo entityInDatabase = GetInfo(activityInfo.DatasetId, activityInfo.ActivityName);

            if (entityInDatabase == null)
                return null;

            // ActivityName is the lookup key and stays as stored; DateCreated, ConformanceNotes
            // and ExpectedOrder are not copied, and DateModified takes the current UTC time rather
            // than the caller's value.
            entityInDatabase.Color = activityInfo.Color;
			entityInDatabase.CreatedBy = activityInfo.CreatedBy;
			entityInDatabase.DatasetId = activityInfo.DatasetId;
			entityInDatabase.DateModified = DateTime.UtcNow;
			entityInDatabase.Description = activityInfo.Description;
			entityInDatabase.DisplayName = activityInfo.DisplayName;
			entityInDatabase.EstimatedCost = activityInfo.EstimatedCost;
			entityInDatabase.IsDerived = activityInfo.IsDerived;
			entityInDatabase.ModifiedBy = activityInfo.ModifiedBy;
			entityInDatabase.ConformanceIssueSeverity = activityInfo.ConformanceIssueSeverity;
			entityInDatabase.ConformanceSource = activityInfo.ConformanceSource;
			entityInDatabase.EsimatedTime = activityInfo.EsimatedTime;

            Context.TblDatasetActivityInfos.Update(entityInDatabase);

            Context.SaveChanges();

            return entityInDatabase;
        }

		public void UpdateRange(IEnumerable<TblDatasetActivityInfo> activityInfos)
		{
			if (activityInfos == null)
			{
				return;
			}
			if (activityInfos.Any())
			{
				var newActivityInfos = new List<TblDatasetActivityInfo>();
				var oldActivityInfos = new List<TblDatasetActivityInfo>();
				// Stored rows are loaded once, for the first item's dataset only, and every item
				// is matched by activity name within that set. For example, items A and B for
				// dataset D, where D holds only A, edit A in place and send B to AddRange.
				var activityInfosInDatabase = GetInfos(activityInfos.First<TblDatasetActivityInfo>().DatasetId);

				foreach(var activityInfo in activityInfos)
				{
					var entityInDatabase = activityInfosInDatabase.FirstOrDefault(i => i.ActivityName == activityInfo.ActivityName);
				
					if (entityInDatabase != null)
					{
						entityInDatabase.Color = activityInfo.Color;
						entityInDatabase.CreatedBy = activityInfo.CreatedBy;
						// Unlike Update, this path also copies DateCreated from the input.
						entityInDatabase.DateCreated = activityInfo.DateCreated;
						entityInDatabase.DatasetId = activityInfo.DatasetId;
						entityInDatabase.DateModified = DateTime.UtcNow;
						entityInDatabase.Description = activityInfo.Description;
						entityInDatabase.DisplayName = activityInfo.DisplayName;
						entityInDatabase.EstimatedCost = activityInfo.EstimatedCost;
						entityInDatabase.IsDerived = activityInfo.IsDerived;
						entityInDatabase.ModifiedBy = activityInfo.ModifiedBy;
						entityInDatabase.ConformanceIssueSeverity = activityInfo.ConformanceIssueSeverity;
						entityInDatabase.ConformanceSource = activityInfo.ConformanceSource;
						entityInDatabase.EsimatedTime = activityInfo.EsimatedTime;

						oldActivityInfos.Add(entityInDatabase);
					}
					else
					{
						newActivityInfos.Add(activityInfo);
					}
				}
				// New rows are inserted and saved before the edited ones, in two separate
				// SaveChanges calls.
				if (newActivityInfos.Any())
				{
					AddRange(newActivityInfos);
				}

				if (oldActivityInfos.Any())
				{
					Context.TblDatasetActivityInfos.UpdateRange(oldActivityInfos);
					Context.SaveChanges();
				}
				
			}
		}

        public TblDatasetActivityInfo[] GetInfos(Guid datasetId)
        {
            return (from x in Context.TblDatasetActivityInfos where x.DatasetId == datasetId select x).ToArray();
        }

        public TblDatasetActivityInfo GetInfo(Guid datasetId, string activityName)
        {
            return (from x in Context.TblDatasetActivityInfos where x.DatasetId == datasetId && x.ActivityName == activityName select x).FirstOrDefault();
        }

        public void DeleteInfo(Guid datasetId, string activityName)
        {
            var activityInfo = (from x in Context.TblDatasetActivityInfos
                     where x.DatasetId == datasetId && x.ActivityName == activityName
                     select x).FirstOrDefault();

            if (activityInfo != null)
            {
                Context.TblDatasetActivityInfos.Remove(activityInfo);
                Context.SaveChanges();
            }
        }

		#endregion

		#region DatasetCopy

		/// <summary>
		/// Builds a fresh row for the target dataset with new creation and modification times, then
		/// goes through Add. If the target already has that activity name, Add takes the Update
		/// path, which does not carry over ConformanceNotes or ExpectedOrder.
		/// </summary>
		internal void CopyActivityInfo(TblDatasetActivityInfo activityInfo, Guid targetDatasetId)
		{
			var record = new TblDatasetActivityInfo()
			{
				DatasetId = targetDatasetId,
				ActivityName = activityInfo.ActivityName,
				Color = activityInfo.Color,
				ConformanceIssueSeverity = activityInfo.ConformanceIssueSeverity,
				ConformanceNotes = activityInfo.ConformanceNotes,
				ConformanceSource = activityInfo.ConformanceSource,
				CreatedBy = activityInfo.CreatedBy,
				DateCreated = DateTime.UtcNow,
				DateModified = DateTime.UtcNow,
				Description = activityInfo.Description,
				DisplayName = activityInfo.DisplayName,
				EsimatedTime = activityInfo.EsimatedTime,
				EstimatedCost = activityInfo.EstimatedCost,
				ExpectedOrder = activityInfo.ExpectedOrder,
				IsDerived = activityInfo.IsDerived,
				ModifiedBy = activityInfo?.ModifiedBy
			};
			Add(record);
		}

		#endregion
	}
}
