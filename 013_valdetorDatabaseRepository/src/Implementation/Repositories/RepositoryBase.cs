/*
 * Holds the context given at construction and exposes it read-only through the Context property,
 * with no query logic of its own.
 */
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class RepositoryBase
    {
        private readonly ValdetorContext _valdetorContext;

        public RepositoryBase(ValdetorContext valdetorContext)
        {
            _valdetorContext = valdetorContext;
        }

        public ValdetorContext Context
        {
            get { return _valdetorContext; }
        }
    }
}
