/*
 * Stores per-dataset edge metadata, keyed by dataset id plus an ordered pair of activity names.
 * Add inserts without checking for an existing row. Update loads the stored row for the same key
 * through GetInfo, copies the caller's fields onto it and saves.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System.IO.Compression;
using Newtonsoft.Json;
using Serilog;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Implementation.Repositories;

// Repository module for the datasetEdgeInfos table

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class DatasetEdgeInfoRepository : RepositoryPermissioned<TblDatasetEdgeInfo>
	{
		public DatasetEdgeInfoRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{

		}

		// Functions associated with the DatasetEdgeInfoRepository

		#region DatasetEdgeInfo

		public TblDatasetEdgeInfo Add(TblDatasetEdgeInfo edgeInfo)
		{
			
			// Unlike the activity repository's Add, there is no existence check, so a second call
			// for the same key attempts a second insert.
			Context.TblDatasetEdgeInfos.Add(edgeInfo);
			Context.SaveChanges();
			return edgeInfo;
		}

        public TblDatasetEdgeInfo Update(TblDatasetEdgeInfo edgeInfo)
        {
            // ActivityName1 and ActivityName2 are matched in order, so the pair (A, B) does not
            // find a row stored as (B, A); when nothing matches, null is returned and nothing is
            // written.
            TblDatasetEdgeInfo entityInDatabase = GetInfo(edgeInfo.DatasetId, edgeInfo.ActivityName1, edgeInfo.ActivityName2);

            if (entityInDatabase == null)
                return null;

            entityInDatabase.Description = edgeInfo.Description;
            entityInDatabase.Color = edgeInfo.Color;
			entityInDatabase.ConformanceIssueSeverity = edgeInfo.ConformanceIssueSeverity;
            entityInDatabase.CreatedBy = edgeInfo.CreatedBy;
            entityInDatabase.DatasetId = edgeInfo.DatasetId;
            // Both timestamps come from the caller rather than the clock, so a caller that leaves
            // them unset overwrites the stored dates with whatever unset value they hold.
            entityInDatabase.DateCreated = edgeInfo.DateCreated; 
            entityInDatabase.DateModified = edgeInfo.DateModified;
            entityInDatabase.Description = edgeInfo.Description;
            entityInDatabase.ModifiedBy = edgeInfo.ModifiedBy;
			entityInDatabase.ConformanceSource= edgeInfo.ConformanceSource;
			Context.TblDatasetEdgeInfos.Update(entityInDatabase);

            Context.SaveChanges();

            return entityInDatabase;
        }
        public TblDatasetEdgeInfo[] GetInfos(Guid datasetId)
        {
            return (from x in Context.TblDatasetEdgeInfos where x.DatasetId == datasetId select x).ToArray();
        }

        public TblDatasetEdgeInfo GetInfo(Guid datasetId, string activityName1, string activityName2)
        {
            return (from x in Context.TblDatasetEdgeInfos where x.DatasetId == datasetId && x.ActivityName1 == activityName1 && x.ActivityName2 == activityName2 select x).FirstOrDefault();
        }

        #endregion


    }
}
