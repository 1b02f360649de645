/*
 * Reads and writes Copilot run rows through the shared context, saving each change to the database
 * as soon as it is made. SetResponseIfEmpty chains Find and the synchronous Update, so a run's
 * response is written only while it is still null.
 */
using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository used to make queries to the Copilot Run table.
    /// </summary>
    public class GlobalCopilotRunRepository : Repository<TblGlobalCopilotRun>
    {
        public GlobalCopilotRunRepository(ValdetorContext context)
            : base(context)
        {
        }

        public async Task AddAsync(TblGlobalCopilotRun copilotRun)
        {
            await Context.TblGlobalCopilotRuns.AddAsync(copilotRun);
            await Context.SaveChangesAsync();
        }

        public async Task UpdateAsync(TblGlobalCopilotRun copilotRun)
        {
            Context.TblGlobalCopilotRuns.Update(copilotRun);
            await Context.SaveChangesAsync();
        }

        public void Update(TblGlobalCopilotRun copilotRun)
        {
            Context.TblGlobalCopilotRuns.Update(copilotRun);
            Context.SaveChanges();
        }

        public TblGlobalCopilotRun? Find(string run_id)
        {
            // Returns null when no run has this id; if several rows match, whichever the database
            // returns first is used.
            return Context.TblGlobalCopilotRuns.Where(p => p.RunId == run_id).FirstOrDefault();
        }

        public void SetResponseIfEmpty(string run_id, string response)
        {
            var item = Find(run_id);
            // A missing run is ignored, and an empty string counts as already set, so only a null
            // response is overwritten.
            if (item != null && item.Response == null)
            {
                item.Response = response;
                Update(item);
            }
        }
    }
}
