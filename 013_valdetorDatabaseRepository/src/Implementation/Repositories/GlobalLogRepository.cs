/*
 * Appends global log rows and reads them back by time range through the shared context. Both
 * methods catch any exception and log it with the class and method name instead of rethrowing it.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.SuperLogging;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository used to make queries to the Global Log table.
    /// </summary>
    public class GlobalLogRepository : Repository<TblGlobalLog>
    {
        public GlobalLogRepository(ValdetorContext context)
            : base(context)
        {
        }

        public async Task AddAsync(TblGlobalLog log)
        {
            try
            {
                await Context.TblGlobalLogs.AddAsync(log);
                await Context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }

        public TblGlobalLog[] GetByDateRange(DateTime dateFrom, DateTime dateTo)
        {
            try
            {
                // Compares full timestamps rather than dates, with both bounds inclusive, and
                // returns the newest rows first.
                return Context.TblGlobalLogs
                    .Where(log => log.DateCreated >= dateFrom && log.DateCreated <= dateTo)
                    .OrderByDescending(log => log.DateCreated)
                    .ToArray();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                // A failed query yields an empty array, which callers cannot tell apart from a
                // range that holds no rows.
                return Array.Empty<TblGlobalLog>();
            }
        }
    }
}
