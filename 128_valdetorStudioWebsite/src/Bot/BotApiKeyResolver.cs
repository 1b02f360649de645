using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.SuperLogging;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace valdetor.Studio.Website.Bot
{
    /// <summary>
    /// Resolves API keys for bot channels. Maps Teams channel IDs to valdetor tenant configurations.
    /// Channel links are held in memory; org-wide links are persisted to the database.
    /// </summary>
    public class BotApiKeyResolver
    {
        /// <summary>
        /// Channel links exist only in this instance's memory and nothing here writes them to the
        /// database. The concurrent dictionary lets simultaneous requests read and replace links
        /// without extra locking.
        /// </summary>
        private readonly ConcurrentDictionary<string, ChannelLink> _channelLinks = new();

        /// <summary>
        /// Resolve the API key config for a Teams channel.
        /// Returns the configured tenant ID, or an unlinked result if the channel is not linked.
        /// </summary>
        public ChannelLinkResult Resolve(string channelId)
        {
            ArgumentNullException.ThrowIfNull(channelId);

            // Only in-memory channel links are checked here. Org-wide links saved by
            // ConfigureTeamsOrgAsync are found only through ResolveByTeamsTenantId.
            if (_channelLinks.TryGetValue(channelId, out var link))
            {
                return new ChannelLinkResult
                {
                    IsLinked = true,
                    TenantId = link.TenantId,
                    TenantName = link.TenantName
                };
            }

            return new ChannelLinkResult
            {
                IsLinked = false
            };
        }

        /// <summary>
        /// Resolve by Teams AAD tenant ID. Looks up persistent config from the database.
        /// This is the primary resolution path for personal chats.
        /// </summary>
        public ChannelLinkResult ResolveByTeamsTenantId(string teamsTenantId)
        {
            ArgumentNullException.ThrowIfNull(teamsTenantId);

            using var db = new ValdetorDatabase();
            // This reads the saved org-wide config synchronously and ignores in-memory channel
            // links.
            var config = db.BotTenantConfigs.GetByTeamsTenantId(teamsTenantId);
            if (config == null)
            {
                // A missing config is a normal unlinked result and carries no error message.
                return new ChannelLinkResult { IsLinked = false };
            }

            return new ChannelLinkResult
            {
                IsLinked = true,
                TenantId = config.ValdetorTenantId,
                TenantName = config.TenantName
            };
        }

        /// <summary>
        /// Connect a Teams channel by validating and storing an API key.
        /// The API key determines which valdetor tenant this channel data is scoped to.
        /// </summary>
        public async Task<ChannelLinkResult> ConnectAsync(string channelId, string apiKey)
        {
            ArgumentNullException.ThrowIfNull(channelId);
            ArgumentNullException.ThrowIfNull(apiKey);

            // Validate key format
            var trimmedKey = apiKey.Trim();
            // The cheap prefix check rejects malformed input before any database call. The trimmed
            // key is both checked and looked up, so whitespace around a pasted key is tolerated.
            if (!trimmedKey.StartsWith("mz_sk_") && !trimmedKey.StartsWith("mz_tk_"))
            {
                return new ChannelLinkResult
                {
                    IsLinked = false,
                    ErrorMessage = "Invalid API key format. Keys start with mz_sk_ or mz_tk_."
                };
            }

            // Validate key using database lookup
            using var db = new ValdetorDatabase();
            var apiKeyModel = await db.ApiKeys.FindByKeyAsync(trimmedKey);

            if (apiKeyModel == null)
            {
                return new ChannelLinkResult
                {
                    IsLinked = false,
                    ErrorMessage = "API key not found. Please check the key and try again."
                };
            }

            // A link must point to exactly one tenant, so keys belonging to the global tenant are
            // refused.
            if (apiKeyModel.TenantId == TblApiKeyRepository.GLOBAL_TENANT_ID)
            {
                return new ChannelLinkResult
                {
                    IsLinked = false,
                    ErrorMessage = "Global API keys cannot be used for Teams channels. Use a tenant-scoped API key."
                };
            }

            // Look up tenant name
            var tenant = db.Tenants.GetTenantById(apiKeyModel.TenantId);
            // A missing tenant row does not block linking. The name falls back to "Unknown" and is
            // used only for display and logging.
            var tenantName = tenant?.Name ?? "Unknown";

            // Store the mapping
            var link = new ChannelLink
            {
                ChannelId = channelId,
                TenantId = apiKeyModel.TenantId,
                TenantName = tenantName,
                ApiKeyName = apiKeyModel.Name,
                LinkedAt = DateTime.UtcNow
            };
            // The indexer overwrites any existing link, so reconnecting with another key moves the
            // channel to that key's tenant.
            _channelLinks[channelId] = link;

            // The key's name is logged, but never the key itself.
            Log.Information($"Teams bot: Channel {channelId} connected to tenant {apiKeyModel.TenantId} ({tenantName}) via API key '{apiKeyModel.Name}'");

            return new ChannelLinkResult
            {
                IsLinked = true,
                TenantId = apiKeyModel.TenantId,
                TenantName = tenantName
            };
        }

        /// <summary>
        /// Configure an org-wide link. Any user in this Teams organization will be scoped
        /// to the specified valdetor tenant. Persisted to database.
        /// </summary>
        public async Task<ChannelLinkResult> ConfigureTeamsOrgAsync(string teamsTenantId, string apiKey, string configuredBy)
        {
            ArgumentNullException.ThrowIfNull(teamsTenantId);
            ArgumentNullException.ThrowIfNull(apiKey);

            var trimmedKey = apiKey.Trim();
            // This is the same validation chain as ConnectAsync, so a change to the accepted
            // prefixes or the global-key rule must be made in both.
            if (!trimmedKey.StartsWith("mz_sk_") && !trimmedKey.StartsWith("mz_tk_"))
            {
                return new ChannelLinkResult
                {
                    IsLinked = false,
                    ErrorMessage = "Invalid API key format. Keys start with mz_sk_ or mz_tk_."
                };
            }

            using var db = new ValdetorDatabase();
            var apiKeyModel = await db.ApiKeys.FindByKeyAsync(trimmedKey);

            if (apiKeyModel == null)
            {
                return new ChannelLinkResult
                {
                    IsLinked = false,
                    ErrorMessage = "API key not found. Please check the key and try again."
                };
            }

            if (apiKeyModel.TenantId == TblApiKeyRepository.GLOBAL_TENANT_ID)
            {
                return new ChannelLinkResult
                {
                    IsLinked = false,
                    ErrorMessage = "Global API keys cannot be used. Use a tenant-scoped API key."
                };
            }

            var tenant = db.Tenants.GetTenantById(apiKeyModel.TenantId);
            var tenantName = tenant?.Name ?? "Unknown";

            // Persist to database
            await db.BotTenantConfigs.SaveConfigAsync(teamsTenantId, trimmedKey, apiKeyModel.TenantId, tenantName, configuredBy);

            // This is logged only after SaveConfigAsync completes. The trimmed key is passed to
            // storage but kept out of the log.
            Log.Information($"Teams bot: Configured Teams org {teamsTenantId} -> tenant {apiKeyModel.TenantId} ({tenantName})");

            return new ChannelLinkResult
            {
                IsLinked = true,
                TenantId = apiKeyModel.TenantId,
                TenantName = tenantName
            };
        }

        /// <summary>
        /// Disconnect a Teams channel from its valdetor tenant.
        /// </summary>
        public bool Disconnect(string channelId)
        {
            ArgumentNullException.ThrowIfNull(channelId);

            // This returns false for a channel that was never linked, and no log entry is written
            // in that case.
            var removed = _channelLinks.TryRemove(channelId, out var link);
            if (removed && link != null)
            {
                Log.Information($"Teams bot: Channel {channelId} disconnected from tenant {link.TenantId} ({link.TenantName})");
            }
            return removed;
        }

        /// <summary>
        /// Get the current channel link for a channel ID.
        /// </summary>
        public ChannelLink? GetLink(string channelId)
        {
            // A null result means the channel is unlinked.
            _channelLinks.TryGetValue(channelId, out var link);
            return link;
        }
    }
}
