using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /**
     * <summary>
     * Repository for the AI choice setting, which decides whether a tenant's AI calls go to
     * valdetor AI, to the tenant's own models, or are off altogether.
     *
     * <para>
     * Tenant choices live in tblTenantSetting, one row per tenant under SettingKey 'AiChoice';
     * the server choice lives in tblServerSetting under the same key. A missing row is a valid,
     * normal state.
     * </para>
     *
     * <para>
     * The effective choice is derived: a stored tenant choice wins; without one, a tenant with a
     * usable model of its own uses OwnModels; otherwise SaaS hosting means valdetor AI, and a
     * self-hosted deployment follows the server choice (off when the server is off, valdetor AI
     * otherwise).
     * </para>
     * </summary>
     */
    public class AiChoiceRepository : RepositoryPermissioned<TblTenantSetting>
    {
        // Metadata written on every AI choice setting row.
        private const string Category = "Ai";
        private const string SettingName = "AI choice";
        private const string SettingDescription = "Which AI is used: valdetor AI, own models, or off.";
        private const string SettingType = "String";
        public AiChoiceRepository(ValdetorContext context, PermissionProfile permissions)
            : base(context, permissions)
        {
        }

        /**
         * <summary>
         * Returns the effective AI choice for a tenant, derived fresh from the stored tenant
         * choice, the tenant's model configuration, the hosting mode and the server choice.
         * </summary>
         */
        public async Task<TenantAiChoice> ReadTenantChoiceAsync(Guid tenantId)
        {
            var storedTenantChoice = await ReadStoredTenantChoiceAsync(tenantId);

            if (storedTenantChoice.HasValue)
                return new TenantAiChoice(storedTenantChoice.Value, AiChoiceOrigin.TenantChoice);

            // Owning an active model on an active provider is enough to switch an unconfigured
            // tenant to OwnModels, ahead of both the hosting mode and the server choice.
            // Deactivating the tenant's last model or provider moves it back to the server-based
            // fallback.
            if (await TenantHasUsableModelAsync(tenantId))
                return new TenantAiChoice(AiChoice.OwnModels, AiChoiceOrigin.TenantOwnModels);

            // On SaaS hosting the server choice is never read; tenants without a stored choice or
            // own models always get ValdetorAi.
            if (AiServerHosting.IsSaas)
                return new TenantAiChoice(AiChoice.ValdetorAi, AiChoiceOrigin.Server);

            var storedServerChoice = await ReadStoredServerChoiceAsync();
            // Without a stored tenant choice or an own model, a self-hosted tenant follows the
            // server only when the server is Off; a stored ValdetorAi, OwnModels or no server row
            // at all all resolve to ValdetorAi. OwnModels is never passed on from the server.
            return new TenantAiChoice(storedServerChoice == AiChoice.Off ? AiChoice.Off : AiChoice.ValdetorAi, AiChoiceOrigin.Server);
        }

        /**
         * <summary>
         * True if AI is off, either because this tenant's effective choice is off or because
         * the deployment is self-hosted and the server's own choice is off.
         * </summary>
         */
        public async Task<bool> IsAiOffAsync(Guid tenantId)
        {
            var tenantChoice = await ReadTenantChoiceAsync(tenantId);
            if (tenantChoice.IsOff)
                return true;

            if (AiServerHosting.IsSaas)
                return false;

            // Reached only when self-hosted and the tenant's choice is not Off. A tenant that
            // stored ValdetorAi or OwnModels still counts as off when the server choice is Off.
            var storedServerChoice = await ReadStoredServerChoiceAsync();
            return storedServerChoice == AiChoice.Off;
        }

        /**
         * <summary>
         * Which of the given tenants resolve to OwnModels: a stored choice decides where one
         * exists, otherwise a usable model of the tenant's own does.
         * </summary>
         */
        public async Task<HashSet<Guid>> ReadTenantsOnOwnModelsAsync(IReadOnlyCollection<Guid> tenantIds)
        {
            ArgumentNullException.ThrowIfNull(tenantIds);

            // Duplicates are removed so each tenant is checked once. An empty input returns an
            // empty set without querying the database.
            var ids = tenantIds.Distinct().ToList();
            if (ids.Count == 0)
                return new HashSet<Guid>();

            // ToDictionary throws on a duplicate key, so two AiChoice rows for one tenant fail the
            // whole batch. Each stored value is parsed here, so an unparseable value fails the
            // batch too.
            var choices = (await Context.TblTenantSettings
                .Where(setting => ids.Contains(setting.TenantId) && setting.SettingKey == "AiChoice")
                .Select(setting => new { setting.TenantId, setting.SettingValue })
                .ToListAsync())
                .ToDictionary(
                    setting => setting.TenantId,
                    setting => AiChoiceText.Parse(setting.SettingValue, $"tenant {setting.TenantId}"));

            // Server-owned providers have a null TenantId and are filtered out; OfType<Guid> then
            // drops the nullable wrapper, so the set holds only tenant ids.
            var usable = (await Context.TblLlmModels
                .Where(model => model.IsActive)
                .Join(
                    Context.TblLlmProviders.Where(provider => provider.TenantId != null && ids.Contains(provider.TenantId!.Value) && provider.IsActive),
                    model => model.LlmProviderId,
                    provider => provider.LlmProviderId,
                    (model, provider) => provider.TenantId)
                .Distinct()
                .ToListAsync())
                .OfType<Guid>()
                .ToHashSet();

            // A stored choice overrides the model check in both directions: a tenant that stored
            // ValdetorAi or Off is excluded even with usable models, and one that stored OwnModels
            // is included even without any. This mirrors the first two steps of
            // ReadTenantChoiceAsync.
            return ids
                .Where(tenantId => choices.TryGetValue(tenantId, out var choice)
                    ? choice == AiChoice.OwnModels
                    : usable.Contains(tenantId))
                .ToHashSet();
        }

        /**
         * <summary>
         * True if this tenant's AI requests run through valdetor's LLM service: never on SaaS
         * hosting, otherwise only when the tenant's effective choice is valdetor AI and the
         * server choice sends it to the service.
         * </summary>
         */
        public async Task<bool> RunsThroughValdetorLlmServiceAsync(Guid tenantId, bool isDesktop)
        {
            if (AiServerHosting.IsSaas)
                return false;

            // OwnModels and Off both stop here, whether they were stored or derived.
            var tenantChoice = (await ReadTenantChoiceAsync(tenantId)).Choice;
            if (tenantChoice != AiChoice.ValdetorAi)
                return false;

            // With the tenant on ValdetorAi and no server row, desktop sends the request to the
            // service and non-desktop does not. A server row set to OwnModels also falls to the
            // isDesktop default.
            return ServerSendsValdetorAiToTheService(await ReadStoredServerChoiceAsync(), isDesktop);
        }

        /**
         * <summary>
         * Whether a valdetor AI request goes to the service for the given server choice:
         * always when the server chose valdetor AI, never when it is off, and on the desktop
         * only when no server choice is stored.
         * </summary>
         */
        public static bool ServerSendsValdetorAiToTheService(AiChoice? storedServerChoice, bool isDesktop)
            => storedServerChoice switch
            {
                AiChoice.ValdetorAi => true,
                AiChoice.Off => false,
                _ => isDesktop
            };

        /**
         * <summary>
         * True when the deployment is SaaS-hosted but the server owns no usable model, so
         * valdetor AI is selected but not available. Always false outside SaaS hosting.
         * </summary>
         */
        public async Task<bool> ValdetorAiIsNotSetUpAsync()
            => AiServerHosting.IsSaas && !await ServerHasUsableModelAsync();

        /**
         * <summary>
         * Reads the stored tenant choice. Null means no explicit choice: a normal state, for
         * which the fallbacks apply.
         * </summary>
         */
        public async Task<AiChoice?> ReadStoredTenantChoiceAsync(Guid tenantId)
        {
            // Only the first matching row is read, so with duplicate rows the result depends on
            // database order, unlike the batch read, which throws.
            var valueText = await Context.TblTenantSettings
                .Where(s => s.TenantId == tenantId && s.SettingKey == "AiChoice")
                .Select(s => s.SettingValue)
                .FirstOrDefaultAsync();

            // A missing row gives null; a stored value that cannot be parsed is handled by
            // AiChoiceText.Parse, which receives the tenant for context.
            return valueText is null ? null : AiChoiceText.Parse(valueText, $"tenant {tenantId}");
        }

        /// <summary>
        /// Reads the stored server choice. Null means no explicit choice.
        /// </summary>
        public async Task<AiChoice?> ReadStoredServerChoiceAsync()
        {
            var valueText = await Context.TblServerSettings
                .Where(s => s.SettingKey == "AiChoice")
                .Select(s => s.SettingValue)
                .FirstOrDefaultAsync();

            return valueText is null ? null : AiChoiceText.Parse(valueText, "the server");
        }

        /// <summary>
        /// True if the tenant owns at least one active model on an active provider.
        /// </summary>
        public async Task<bool> TenantHasUsableModelAsync(Guid tenantId)
            => await OwnerHasUsableModelAsync(tenantId);

        /// <summary>
        /// True if the server owns at least one active model on an active provider.
        /// </summary>
        public async Task<bool> ServerHasUsableModelAsync()
            => await OwnerHasUsableModelAsync(null);

        /// <summary>
        /// Sets a tenant's choice. Creates or updates the tenant's AiChoice setting row;
        /// the row's ModifiedBy records the actor.
        /// </summary>
        public async Task SetTenantChoiceAsync(Guid tenantId, AiChoice choice, Guid? userId)
        {
            var value = AiChoiceText.Of(choice);

            var existing = await Context.TblTenantSettings
                .FirstOrDefaultAsync(s => s.TenantId == tenantId && s.SettingKey == "AiChoice");

            // Read-then-insert is not atomic: two concurrent first writes for one tenant can both
            // add a row.
            if (existing == null)
            {
                Context.TblTenantSettings.Add(new TblTenantSetting
                {
                    TenantId = tenantId,
                    SettingKey = "AiChoice",
                    SettingName = SettingName,
                    SettingDescription = SettingDescription,
                    SettingValue = value,
                    SettingType = SettingType,
                    Category = Category,
                    IsEncrypted = false,
                    DateCreated = DateTime.UtcNow,
                    ModifiedBy = userId,
                });
            }
            else
            {
                existing.SettingValue = value;
                // DateCreated is set only on insert and DateModified only on update, so a row that
                // was never updated keeps DateModified unset.
                existing.DateModified = DateTime.UtcNow;
                existing.ModifiedBy = userId;
            }

            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Removes the tenant's AI choice, so the fallbacks apply again.
        /// </summary>
        public async Task ClearTenantChoiceAsync(Guid tenantId)
        {
            // ExecuteDeleteAsync runs immediately and bypasses the change tracker and SaveChanges.
            // Deleting when no row exists is a no-op.
            await Context.TblTenantSettings
                .Where(s => s.TenantId == tenantId && s.SettingKey == "AiChoice")
                .ExecuteDeleteAsync();
        }

        /// <summary>
        /// Sets the server-level AI choice. Creates or updates the server's AiChoice setting row.
        /// </summary>
        public async Task SetServerChoiceAsync(AiChoice choice, Guid? userId)
        {
            var value = AiChoiceText.Of(choice);

            var existing = await Context.TblServerSettings
                .FirstOrDefaultAsync(s => s.SettingKey == "AiChoice");

            // Read-then-insert is not atomic here either; concurrent first writes can create two
            // server rows, and the reads then take whichever row comes first.
            if (existing == null)
            {
                Context.TblServerSettings.Add(new TblServerSetting
                {
                    SettingKey = "AiChoice",
                    SettingName = SettingName,
                    SettingDescription = SettingDescription,
                    SettingValue = value,
                    SettingType = SettingType,
                    Category = Category,
                    IsEncrypted = false,
                    DateCreated = DateTime.UtcNow,
                    ModifiedBy = userId,
                });
            }
            else
            {
                existing.SettingValue = value;
                existing.DateModified = DateTime.UtcNow;
                existing.ModifiedBy = userId;
            }

            await Context.SaveChangesAsync();
        }

        /// <summary>Removes the server-level AI choice.</summary>
        public async Task ClearServerChoiceAsync()
        {
            // Removes every server AiChoice row, leaving self-hosted tenants without a stored
            // choice or own model on ValdetorAi.
            await Context.TblServerSettings
                .Where(s => s.SettingKey == "AiChoice")
                .ExecuteDeleteAsync();
        }

        // Shared by the tenant and server checks: an active model on an active provider owned by
        // the given owner (null for the server).
        private async Task<bool> OwnerHasUsableModelAsync(Guid? owner)
            => await Context.TblLlmModels
                .Where(model => model.IsActive)
                .Join(
                    Context.TblLlmProviders.Where(provider => provider.TenantId == owner && provider.IsActive),
                    model => model.LlmProviderId,
                    provider => provider.LlmProviderId,
                    (model, provider) => model.LlmModelId)
                .AnyAsync();
    }
}
