/*
 * Reads and writes saved attribute views of a dataset, each identified by its own id and linked to
 * a dataset id. Lookups return null or an empty array when nothing matches. Each write method
 * saves through the shared context before returning, and AddAsync is the awaitable counterpart of
 * Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.IO.Compression;
using Newtonsoft.Json;
using Serilog;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Implementation.Repositories;

// Repository module for the datasetAttributeView table

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class DatasetAttributeViewRepository : RepositoryPermissioned<TblDatasetAttributeView>
    {
        public DatasetAttributeViewRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
            
        }

        // Standard GET repository function
        public TblDatasetAttributeView Get(Guid datasetAttributeViewId)
        {
            // Returns null when no view has this id; Delete relies on that to skip unknown ids.
            return (from datasetView in Context.TblDatasetAttributeViews
                    where datasetView.DatasetAttributeViewId == datasetAttributeViewId
                    select datasetView).FirstOrDefault();
        }

        public IEnumerable<TblDatasetAttributeView> GetAll()
        {
            return Context.TblDatasetAttributeViews.ToArray();
        }

        public IEnumerable<TblDatasetAttributeView> GetByDatasetId(Guid datasetId)
        {
            try
            {
                // ToArray materialises the result, so an empty array means the dataset has no
                // views; the catch only rethrows.
                return (from datasetView in Context.TblDatasetAttributeViews
                        where datasetView.DatasetId == datasetId
                        select datasetView).ToArray();
            }
            catch
            {
                throw;
            }
        }

        public TblDatasetAttributeView Add(TblDatasetAttributeView view)
        {
            try
            {
                // A null view is passed back as null, and nothing is saved.
                if (view != null)
                {
                    // Any DateCreated set by the caller is overwritten with the current UTC time.
                    view.DateCreated = DateTime.UtcNow;
                    Context.Add(view);
                    Context.SaveChanges();
                }
            }
            catch
            {
                throw;
            }
            return view;
        }

        public async Task<TblDatasetAttributeView> AddAsync(TblDatasetAttributeView view)
        {
            try
            {
                if (view != null)
                {
                    view.DateCreated = DateTime.UtcNow;
                    await Context.AddAsync(view);
                    await Context.SaveChangesAsync();
                }
            }
            catch
            {
                throw;
            }
            return view;
        }

        public void Update(TblDatasetAttributeView view)
        {
            // Attaches the given object and marks all its columns modified, so every field,
            // DateCreated included, is written from the caller's copy.
            Context.TblDatasetAttributeViews.Update(view);
            Context.SaveChanges();
        }

        public void Delete(Guid datasetAttributeViewId)
        {
            var datasetAttributeView = Get(datasetAttributeViewId);
            if (datasetAttributeView != null)
            {
                Context.TblDatasetAttributeViews.Remove(datasetAttributeView);
                Context.SaveChanges();
            }
        }

        public void DeleteByDatasetId(Guid datasetId)
        {
            // An empty result deletes nothing.
            var datasetAttributeViews = GetByDatasetId(datasetId);
            if (datasetAttributeViews != null)
            {
                foreach(var datasetAttributeView in datasetAttributeViews)
                {
                    Context.TblDatasetAttributeViews.Remove(datasetAttributeView);
                    // SaveChanges runs once per removed view, so each deletion is committed
                    // separately.
                    Context.SaveChanges();
                }
            }
        }
    }
}
