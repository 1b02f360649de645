using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Shared.Services
{
    /// <summary>
    /// Looks a block up by its id across all tenants (the block search dialog), with its notebook,
    /// investigation, project and tenant loaded.
    /// </summary>
    public class BlockSearchService
    {
        private readonly ValdetorDbService _dbService;

        public BlockSearchService(ValdetorDbService dbService)
        {
            _dbService = dbService;
        }

        /// <summary>Null when no block has this id.</summary>
        public TblBlock? SearchBlock(Guid blockId) => _dbService.Database.Blocks.SeachBlockByBlockId(blockId);
    }
}
