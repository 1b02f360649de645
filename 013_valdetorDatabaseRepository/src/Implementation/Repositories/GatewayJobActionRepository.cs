using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Reads the gateway's job actions.
    /// </summary>
    public class GatewayJobActionRepository
    {
        protected readonly ValdetorContext Context;

        /// <summary>
        /// Create a new GatewayJobActionRepository accessor using the valdetorContext provided
        /// </summary>
        /// <param name="context">The valdetorContext we are going to use to update / replace the data in the database</param>
        public GatewayJobActionRepository(ValdetorContext context)
        {
            Context = context;
        }

        /// <summary>
        /// The latest job actions of the tenant's gateway data sources, newest first, at most <paramref name="count"/>.
        /// </summary>
        public TblGatewayJobAction[] GetLatest(Guid tenantId, int count)
        {
            return Context.TblGatewayJobActions
                .Where(a => a.Job.Datasource.TenantId == tenantId)
                .OrderByDescending(a => a.DateCreated)
                .Take(count)
                .ToArray();
        }
    }
}
