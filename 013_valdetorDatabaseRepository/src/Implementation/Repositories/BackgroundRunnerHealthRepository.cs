/*
 * Loads all background runner health rows without change tracking and returns them as an array
 * sorted by runner name.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class BackgroundRunnerHealthRepository : RepositoryBase
    {
        public BackgroundRunnerHealthRepository(ValdetorContext context) : base(context)
        {
        }

        public TblBackgroundRunnerHealth[] GetAll()
        {
            // AsNoTracking leaves these rows untracked, so a later SaveChanges on this context
            // ignores edits made to them.
            return Context.TblBackgroundRunnerHealths
                .AsNoTracking()
                .OrderBy(runner => runner.RunnerName)
                .ToArray();
        }
    }
}
