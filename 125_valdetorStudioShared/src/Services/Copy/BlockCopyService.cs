using System.Linq;
using valdetor.Studio.Shared.Services.Copy;

namespace valdetor.Shared.Services
{
    /// <summary>
    /// Reads the enrichment blocks a user has copied (kept in the enrichment block copy cache) for
    /// the paste dialog.
    /// </summary>
    public class BlockCopyService
    {
        private readonly EnrichmentBlockCopyCache _copyCache;

        public BlockCopyService(EnrichmentBlockCopyCache copyCache)
        {
            _copyCache = copyCache;
        }

        /// <summary>The serialized block the user copied last; null when nothing was copied.</summary>
        public string? GetLatestBlockSetting(Guid userId) => _copyCache.GetUserCopyCache(userId)?.Values.FirstOrDefault();
    }
}
