/*
 * Persists and fetches short-link records in TblTinyUrls by their Guid key, with a sync and an
 * async form of each operation. Removal looks the row up, deletes it and saves. Any exception from
 * the delete step is logged through Serilog and reported as false instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class TinyUrlRepository : RepositoryPermissioned<TblTinyUrl>
    {
        public TinyUrlRepository(
            ValdetorContext context,
            PermissionProfile permissions)
            : base(context, permissions)
        {
        }

        public async Task<TblTinyUrl> AddTinyUrlAsync(TblTinyUrl tblTinyUrl)
        {
            // The returned object is the same instance that was passed in, now tracked, with any
            // database-generated values filled in by the save.
            Context.TblTinyUrls.Add(tblTinyUrl);
            await Context.SaveChangesAsync();
            return tblTinyUrl;
        }

        public TblTinyUrl AddTinyUrl(TblTinyUrl tblTinyUrl)
        {
            Context.TblTinyUrls.Add(tblTinyUrl);
            Context.SaveChanges();
            return tblTinyUrl;
        }

        public async Task<TblTinyUrl> GetTinyUrlAsync(Guid tinyUrlId)
        {
            // FindAsync checks entities already tracked by the context before querying the
            // database, and gives null when the key is absent.
            return await Context.TblTinyUrls.FindAsync(tinyUrlId);
        }

        /// <summary>
        /// The predicate is an expression tree, so EF translates it to SQL; a predicate EF cannot
        /// translate throws when ToListAsync runs.
        /// </summary>
        public async Task<List<TblTinyUrl>> FindTinyUrlAsync(Expression<Func<TblTinyUrl, bool>> predicate)
        {
            return await Context.TblTinyUrls.Where(predicate).ToListAsync();
        }

        public TblTinyUrl GetTinyUrl(Guid tinyUrlId)
        {
            return Context.TblTinyUrls.Find(tinyUrlId);
        }

        public async Task<bool> RemoveTinyUrlAsync(Guid tinyUrlId)
        {
            // The lookup sits outside the try, so a failure while finding the row reaches the
            // caller instead of becoming false.
            var dbTinyUrl = await GetTinyUrlAsync(tinyUrlId);
            try
            {
                if (dbTinyUrl != null)
                {
                    Context.TblTinyUrls.Remove(dbTinyUrl);
                    // SaveChangesAsync returns the number of rows written, so true means at least
                    // one row was actually deleted.
                    if (await Context.SaveChangesAsync() > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return false;
            }
            return false;
        }

        public bool RemoveTinyUrl(Guid tinyUrlId)
        {
            // Same flow as RemoveTinyUrlAsync: a lookup failure propagates, while a delete failure
            // is logged and returns false.
            var dbTinyUrl = GetTinyUrl(tinyUrlId);
            try
            {
                if (dbTinyUrl != null)
                {
                    Context.TblTinyUrls.Remove(dbTinyUrl);
                    if (Context.SaveChanges() > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return false;
            }
            return false;
        }
    }
}
