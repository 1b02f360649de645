using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Holds only the context given to it; it has no methods of its own to read or write job
    /// actions.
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
    }
}
