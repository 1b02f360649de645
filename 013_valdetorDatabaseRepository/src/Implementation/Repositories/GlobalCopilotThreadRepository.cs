/*
 * Stores and queries Copilot thread rows through the shared context. Add and update save
 * immediately, log any exception under the class and method name, and do not rethrow it, so
 * callers get no signal of failure. The two preset windows compute a UTC day range and pass it to
 * GetRecordsWithThreadText, which filters on calendar dates.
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
    /// Repository used to make queries to the Copilot Thread table.
    /// </summary>
    public class GlobalCopilotThreadRepository : Repository<TblGlobalCopilotRun>
    {
        public GlobalCopilotThreadRepository(ValdetorContext context)
            : base(context)
        {
        }

        public async Task AddAsync(TblGlobalCopilotThread copilotThread)
        {
            try
            {
                await Context.TblGlobalCopilotThreads.AddAsync(copilotThread);
                await Context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }

        public async Task UpdateAsync(TblGlobalCopilotThread copilotThread)
        {
            try
            {
                Context.TblGlobalCopilotThreads.Update(copilotThread);
                await Context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }

        public TblGlobalCopilotThread? Find(string thread_id)
        {
            // Returns null when no thread has this id.
            return Context.TblGlobalCopilotThreads.Where(p => p.ThreadId == thread_id).FirstOrDefault();
        }

        /// <summary>
        /// Gets records with non-null ThreadText for the given date range.
        /// </summary>
        public TblGlobalCopilotThread[] GetRecordsWithThreadText(DateTime startDate, DateTime endDate)
        {
            // Only the date part is compared and both ends are inclusive, so a row created at
            // 23:59 on endDate still matches; rows without thread text are left out.
            return Context.TblGlobalCopilotThreads
                .Where(p => p.ThreadText != null
                    && p.DateCreated.Date >= startDate.Date
                    && p.DateCreated.Date <= endDate.Date)
                .ToArray();
        }

        /// <summary>
        /// Gets records from the past 7 days that have thread text.
        /// </summary>
        public TblGlobalCopilotThread[] GetPast7DaysWithThreadText()
        {
            var endDate = DateTime.UtcNow.Date;
            // Subtracting 6 rather than 7 keeps the window at seven days counting today: for an
            // end of the 10th the start is the 4th, and the 4th through the 10th make seven days.
            var startDate = endDate.AddDays(-6);
            return GetRecordsWithThreadText(startDate, endDate);
        }

        /// <summary>
        /// Gets records from the past 30 days that have thread text.
        /// </summary>
        public TblGlobalCopilotThread[] GetPast30DaysWithThreadText()
        {
            var endDate = DateTime.UtcNow.Date;
            // Likewise, subtracting 29 gives thirty inclusive days, the 1st through the 30th for
            // an end of the 30th.
            var startDate = endDate.AddDays(-29);
            return GetRecordsWithThreadText(startDate, endDate);
        }
    }
}
