/*
 * Stores and reads AI provider rows for tenants and for the server. Each provider's API key is
 * encrypted at rest with its owner's AES key and IV, and rows are handed back with the key
 * decrypted. Reads load the rows, find the owner's keys (the server's fixed pair when TenantId is
 * null, otherwise the tenant row's pair) and decrypt in place. Writes first require those keys,
 * throwing when they are absent, then encrypt before saving and decrypt afterwards, so the
 * returned object holds plain text. The resolve methods ask AiChoiceRepository whether AI is off
 * and which choice the tenant made, then build ResolvedAiSettings from the tenant's or the
 * server's providers and models.
 */
using valdetor.Compress;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Repository for managing the ownership of AI (LLM) providers.
	///
	/// A provider either belongs to one tenant (TenantId set) or to the server (TenantId null).
	/// WHOSE models ARE USED is decided by the tenant's AI choice (read through
	/// AiChoiceRepository), which ResolveAiSettingsAsync turns into the tenant's own settings
	/// or the server's.
	/// </summary>
	public class LlmProviderRepository : RepositoryPermissioned<TblLlmProvider>
	{
		/// <summary>
		/// Creates a provider repository.
		/// </summary>
		/// <param name="context">The database context.</param>
		/// <param name="permissions">The user's permission profile.</param>
		public LlmProviderRepository (ValdetorContext context, PermissionProfile permissions) : base (context, permissions) { }

		/// <summary>
		/// Gets all AI providers a tenant owns.
		/// </summary>
		/// <param name="tenantId">The tenant whose providers to return.</param>
		/// <returns>The providers, with their API keys decrypted.</returns>
		public async Task<List<TblLlmProvider>> GetAllAsync (Guid tenantId)
		{
			// The non-null tenantId only matches tenant-owned rows; server rows are reached
			// through GetServerProvidersAsync.
			return await GetAllOwnedByAsync (tenantId);
		}

		/// <summary>
		/// Gets the AI providers the server owns and offers to every tenant.
		/// </summary>
		/// <returns>The providers, with their API keys decrypted.</returns>
		public async Task<List<TblLlmProvider>> GetServerProvidersAsync ()
		{
			// A null owner selects the rows whose TenantId is null, which EF Core translates into
			// an IS NULL test.
			return await GetAllOwnedByAsync (null);
		}

		/// <summary>
		/// Gets an AI provider by its ID.
		/// </summary>
		/// <param name="providerId">The provider ID.</param>
		/// <returns>The provider with its API key decrypted, or null if not found.</returns>
		public async Task<TblLlmProvider> GetByIdAsync (Guid providerId)
		{
			// The lookup is by ID alone, so both tenant-owned and server-owned rows are found; the
			// decryption key comes from the row's own TenantId.
			var provider = await Context.TblLlmProviders
				.FirstOrDefaultAsync (p => p.LlmProviderId == providerId);

			// When the owner has no keys, DecryptAsync leaves ApiKey as the stored value.
			if (provider != null)
				await DecryptAsync (provider);

			return provider;
		}

		/// <summary>
		/// Gets a tenant's default AI provider.
		/// </summary>
		/// <param name="tenantId">The tenant to check.</param>
		/// <returns>The tenant's default provider, or null if it has none.</returns>
		public async Task<TblLlmProvider> GetDefaultProviderAsync (Guid tenantId)
		{
			// Only a row that is both IsDefault and IsActive counts, so an inactive default yields
			// null.
			return await GetDefaultOwnedByAsync (tenantId);
		}

		/// <summary>
		/// Gets the server's default AI provider.
		/// </summary>
		/// <returns>The server default provider, or null if the server has none.</returns>
		public async Task<TblLlmProvider> GetServerDefaultProviderAsync ()
		{
			return await GetDefaultOwnedByAsync (null);
		}

		/// <summary>
		/// Gets the SETTINGS that serve a tenant's query: the tenant's own, or the server's,
		/// as the tenant's AI choice dictates.
		/// </summary>
		/// <param name="tenantId">The tenant issuing the request.</param>
		/// <returns>
		/// The settings to use, or null when AI is off or the owner has no providers. THROWS when
		/// the tenant's AI choice is one that no settings know how to serve.
		/// </returns>
		public async Task<ResolvedAiSettings> ResolveAiSettingsAsync (Guid tenantId)
		{
			// The choice repository shares this context and permission profile, so its reads run
			// on the same database context.
			var choices = new AiChoiceRepository (Context, Permissions);

			// The choice made on the AiChoice page decides WHOSE MODELS ARE USED
			// as well as whether any of them are.
			if (await choices.IsAiOffAsync (tenantId))
				return null;

			// The choice is read only after the off check, so a tenant with AI off never reaches
			// the switch.
			var tenantChoice = await choices.ReadTenantChoiceAsync (tenantId);

			// The switch has no default branch: any other AiChoice value falls out of it into the
			// throw below.
			switch (tenantChoice.Choice)
			{
				// If the tenant has no providers of its own, this returns null; there is no
				// fallback to the server's models.
				case AiChoice.OwnModels:
					// The tenant set its own AI settings up: a query uses the tenant's models.
					return await SettingsOwnedByAsync (tenantId, AiSettingsSource.Tenant);

				// The tenant's own providers are ignored here, even when it has some.
				case AiChoice.ValdetorAi:
					// This tenant relies on valdetor AI: a query uses the server's models.
					return await SettingsOwnedByAsync (null, AiSettingsSource.Server);
			}

			// A choice no settings are resolved for fails here, loudly, the first time AI is used.
			throw new InvalidOperationException ($"Tenant {tenantId} has the AI choice '{tenantChoice.Choice}', which no AI settings are resolved for.");
		}

		/// <summary>
		/// The plain-language answer to "I asked for AI but none came back": AI switched off by
		/// an administrator, valdetor AI chosen but not set up on the server, or no active AI
		/// model configured.
		/// </summary>
		/// <param name="tenantId">The tenant whose AI has just failed to answer.</param>
		/// <returns>A sentence fit to show a person.</returns>
		public async Task<string> WhyNoAiSettingsAsync (Guid tenantId)
		{
			// The checks run in the same order as ResolveAiSettingsAsync, so the message names the
			// reason resolution gave null.
			var choices = new AiChoiceRepository (Context, Permissions);

			if (await choices.IsAiOffAsync (tenantId))
				return "AI is turned off by an administrator. You can still connect your own agent to your projects: create a tenant key on Settings > API Keys, then run mz setup --tenant on your computer.";

			var tenantChoice = await choices.ReadTenantChoiceAsync (tenantId);

			// Because && short-circuits, ValdetorAiIsNotSetUpAsync is only queried for tenants
			// that chose valdetor AI.
			if (tenantChoice.Choice == AiChoice.ValdetorAi
				&& await choices.ValdetorAiIsNotSetUpAsync ())
				return "valdetor AI is not available yet: no valdetor AI model is set up on this server. Please contact valdetor support.";

			// Reached for OwnModels with no providers, and for ValdetorAi when the server counts
			// as set up but no settings came back.
			return "AI is not set up: there is no active AI model in this tenant's AI settings or in the server's. An administrator can add one under AI settings.";
		}

		/// <summary>
		/// Resolves the MODEL a tenant's "ask a question" uses, and the provider that hosts
		/// it, from the settings ResolveAiSettingsAsync picks.
		/// </summary>
		/// <param name="tenantId">The tenant issuing the request.</param>
		/// <returns>The provider and model to use, or null when the tenant has none.</returns>
		public async Task<ResolvedAiProvider> ResolveDefaultProviderAsync (Guid tenantId)
		{
			// An unknown AI choice throws from here, before any model is picked.
			var settings = await ResolveAiSettingsAsync (tenantId);

			if (settings == null)
				return null;

			// The "ask a question" path reads DefaultModel; ResolveAgentProviderAsync differs only
			// in reading AgentModel. Source records whether tenant or server models answer.
			var model = settings.DefaultModel;

			return new ResolvedAiProvider (settings.ProviderOf (model), model, settings.Source);
		}

		/// <summary>
		/// Resolves the MODEL a tenant's agent work uses, and the provider that hosts it.
		/// WHOSE agent model serves a tenant is decided by the settings ResolveAiSettingsAsync
		/// picks - its own, or the server's.
		/// </summary>
		/// <param name="tenantId">The tenant issuing the request.</param>
		/// <returns>The provider and agent model to use, or null when the tenant has none.</returns>
		public async Task<ResolvedAiProvider> ResolveAgentProviderAsync (Guid tenantId)
		{
			var settings = await ResolveAiSettingsAsync (tenantId);

			if (settings == null)
				return null;

			// Same flow as ResolveDefaultProviderAsync, except that the agent model is read.
			var model = settings.AgentModel;

			return new ResolvedAiProvider (settings.ProviderOf (model), model, settings.Source);
		}

		/// <summary>
		/// Builds one of the two AI settings this class serves a tenant with: the AI settings a
		/// tenant set up for itself (owner = the tenant) or the ones set up for the whole
		/// server (owner = null).
		/// </summary>
		/// <param name="owner">The tenant the settings belong to, or null for the server's.</param>
		/// <param name="source">Which setting this is.</param>
		/// <returns>The settings, or null when their owner has no AI configured.</returns>
		private async Task<ResolvedAiSettings> SettingsOwnedByAsync (Guid? owner, AiSettingsSource source)
		{
			// The providers come back ordered default first, then by name, with their keys
			// decrypted; an empty list means this owner has no AI configured.
			var providers = await GetAllOwnedByAsync (owner);

			if (providers.Count == 0)
				return null;

			// The models of this owner's providers.
			var providerIds = providers.Select (provider => provider.LlmProviderId).ToList ();

			var models = await Context.TblLlmModels
				.Where (model => providerIds.Contains (model.LlmProviderId))
				.ToListAsync ();

			// The decrypted providers and their models are passed on together;
			// ResolvedAiSettings.Create builds the settings from them.
			return ResolvedAiSettings.Create (source, providers, models);
		}

		/// <summary>
		/// Adds a new AI provider. The API key is encrypted before saving.
		/// </summary>
		/// <param name="provider">The provider to add.</param>
		/// <returns>The saved provider.</returns>
		public async Task<TblLlmProvider> AddAsync (TblLlmProvider provider)
		{
			ArgumentNullException.ThrowIfNull (provider);

			// Keys are fetched before anything is added to the context, so an owner with no keys
			// throws NoKeys and nothing is tracked or saved.
			var keys = await RequireKeysAsync (provider.TenantId);
			// This encrypts the caller's own object in place; a null or empty ApiKey is left
			// unchanged.
			EncryptApiKey (provider, keys.Key, keys.Iv);

			// A caller-supplied ID is kept; only Guid.Empty is replaced with a new one.
			if (provider.LlmProviderId == Guid.Empty)
				provider.LlmProviderId = Guid.NewGuid ();

			Context.TblLlmProviders.Add (provider);
			await Context.SaveChangesAsync ();

			// Decrypting after the save lets the returned object hold the plain key while the
			// stored column keeps the ciphertext.
			DecryptApiKey (provider, keys.Key, keys.Iv);

			return provider;
		}

		/// <summary>
		/// Sets the models a provider fills its two model slots with: the SMALL default used by
		/// "ask a question" and the LARGE default used as the agent model. Each model must
		/// belong to the provider.
		/// </summary>
		/// <param name="providerId">The provider whose models are set.</param>
		/// <param name="smallModelId">The model "ask a question" uses, or null to clear it.</param>
		/// <param name="largeModelId">The agent model, or null to clear it.</param>
		public async Task SetModelSlotsAsync (Guid providerId, Guid? smallModelId, Guid? largeModelId)
		{
			// An unknown provider throws here, whereas UpdateAsync returns null for the same case.
			var provider = await Context.TblLlmProviders
				.FirstOrDefaultAsync (p => p.LlmProviderId == providerId)

				?? throw new InvalidOperationException ($"AI provider {providerId} was not found.");

			// Only IDs of models that belong to this provider are loaded, which is the set both
			// slots are checked against.
			var modelIds = await Context.TblLlmModels
				.Where (model => model.LlmProviderId == providerId)
				.Select (model => model.LlmModelId)
				.ToListAsync ();

			// Both slots are validated before either is assigned, so one bad ID leaves the row
			// unchanged. A null ID skips the check and later clears the slot; for example,
			// (validId, null) sets the small slot and empties the large one.
			foreach (Guid? modelId in new Guid? [] { smallModelId, largeModelId })
			{
				if (modelId.HasValue && !modelIds.Contains (modelId.Value))
					throw new InvalidOperationException ($"Model {modelId.Value} is not a model of AI provider '{provider.ProviderName}'.");
			}

			provider.DefaultSmallModelId = smallModelId;
			provider.DefaultLargeModelId = largeModelId;
			// Setting the slots also stamps DateModified, the same way CopyEditableValues does.
			provider.DateModified = DateTime.UtcNow;

			await Context.SaveChangesAsync ();
		}

		/// <summary>
		/// Updates an AI provider. The API key is encrypted before saving.
		/// </summary>
		/// <param name="provider">The provider with updated values.</param>
		/// <returns>The updated provider, or null if not found.</returns>
		public async Task<TblLlmProvider> UpdateAsync (TblLlmProvider provider)
		{
			ArgumentNullException.ThrowIfNull (provider);

			// The stored row, not the incoming one, is the source of TenantId, and
			// CopyEditableValues never copies TenantId, so an update cannot move a provider to
			// another owner.
			var existingProvider = await Context.TblLlmProviders
				.FirstOrDefaultAsync (p => p.LlmProviderId == provider.LlmProviderId);

			if (existingProvider == null)
				return null;

			// Missing owner keys throw before any value is copied, so a failed update leaves the
			// tracked row untouched.
			var keys = await RequireKeysAsync (existingProvider.TenantId);

			CopyEditableValues (provider, existingProvider);

			// Only re-encrypt if a new API key was provided
			if (!string.IsNullOrEmpty (provider.ApiKey))
			{
				// A new plain-text key replaces the stored ciphertext and is then encrypted with
				// the existing owner's keys.
				existingProvider.ApiKey = provider.ApiKey;
				EncryptApiKey (existingProvider, keys.Key, keys.Iv);
			}
			else
				existingProvider.ApiKey = Context.Entry (existingProvider).Property (p => p.ApiKey).OriginalValue;

			// When no new key was sent, the else branch has restored ApiKey to the value EF
			// loaded, so the existing ciphertext is written back unchanged.
			Context.TblLlmProviders.Update (existingProvider);
			await Context.SaveChangesAsync ();

			// The entity is decrypted after the save, so the caller gets the plain key back and
			// the database keeps the encrypted one.
			DecryptApiKey (existingProvider, keys.Key, keys.Iv);

			return existingProvider;
		}

		/// <summary>
		/// Deletes an AI provider.
		/// </summary>
		/// <param name="providerId">The provider ID to delete.</param>
		/// <returns>True if deleted, false if not found.</returns>
		public async Task<bool> DeleteAsync (Guid providerId)
		{
			// Deletion is by ID alone, whatever owner the row has; a missing row reports false
			// instead of throwing.
			var provider = await Context.TblLlmProviders
				.FirstOrDefaultAsync (p => p.LlmProviderId == providerId);

			if (provider == null)
				return false;

			Context.TblLlmProviders.Remove (provider);
			await Context.SaveChangesAsync ();

			return true;
		}

		#region Sync operations

		/// <summary>
		/// Gets all AI providers for a tenant, the default first and then by name, with their
		/// API keys DECRYPTED.
		/// </summary>
		/// <param name="tenantId">The tenant whose providers to return.</param>
		/// <returns>The providers.</returns>
		public List<TblLlmProvider> GetAll (Guid tenantId)
		{
			// This mirrors GetAllOwnedByAsync, but for tenant-owned rows only, because tenantId is
			// not nullable here.
			var providers = Context.TblLlmProviders
				.Where (p => p.TenantId == tenantId)
				.OrderByDescending (p => p.IsDefault)
				.ThenBy (p => p.ProviderName)
				.ToList ();

			// When the tenant has no keys, the rows are returned with ApiKey still holding the
			// stored value.
			var keys = KeysOf (tenantId);

			if (keys != null)
			{
				foreach (var provider in providers)
					DecryptApiKey (provider, keys.Value.Key, keys.Value.Iv);
			}

			return providers;
		}

		/// <summary>
		/// Gets an AI provider by ID with its API key DECRYPTED with the owner's key.
		/// </summary>
		/// <param name="providerId">The provider ID.</param>
		/// <returns>The provider with its API key decrypted, or null if not found.</returns>
		public TblLlmProvider GetById (Guid providerId)
		{
			var provider = Context.TblLlmProviders
				.FirstOrDefault (p => p.LlmProviderId == providerId);

			if (provider != null)
			{
				// A server-owned row has a null TenantId, so KeysOf returns the server's fixed key
				// pair for it.
				var keys = KeysOf (provider.TenantId);

				if (keys != null)
					DecryptApiKey (provider, keys.Value.Key, keys.Value.Iv);
			}

			return provider;
		}

		/// <summary>
		/// Gets the default AI provider for a tenant with its API key DECRYPTED.
		/// SYNCHRONOUS sibling of GetDefaultProviderAsync.
		/// </summary>
		/// <param name="tenantId">The tenant ID.</param>
		/// <returns>The default provider, or null if not found.</returns>
		public TblLlmProvider GetDefaultProvider (Guid tenantId)
		{
			// Like GetDefaultOwnedByAsync, this needs both IsDefault and IsActive, but it only
			// ever looks at tenant-owned rows.
			var provider = Context.TblLlmProviders
				.FirstOrDefault (p => p.TenantId == tenantId && p.IsDefault && p.IsActive);

			if (provider != null)
			{
				var keys = KeysOf (tenantId);

				if (keys != null)
					DecryptApiKey (provider, keys.Value.Key, keys.Value.Iv);
			}

			return provider;
		}

		/// <summary>
		/// Adds a new AI provider. The API key is encrypted before saving.
		/// </summary>
		/// <param name="provider">The provider to add.</param>
		/// <returns>The saved provider.</returns>
		public TblLlmProvider Add (TblLlmProvider provider)
		{
			ArgumentNullException.ThrowIfNull (provider);

			// The order is the same as in AddAsync: require the keys, encrypt, assign an ID if
			// missing, save, then decrypt for the caller.
			var keys = RequireKeys (provider.TenantId);

			EncryptApiKey (provider, keys.Key, keys.Iv);

			if (provider.LlmProviderId == Guid.Empty)
				provider.LlmProviderId = Guid.NewGuid ();

			Context.TblLlmProviders.Add (provider);
			Context.SaveChanges ();

			DecryptApiKey (provider, keys.Key, keys.Iv);

			return provider;
		}

		/// <summary>
		/// Updates an AI provider. The API key is encrypted before saving.
		/// </summary>
		/// <param name="provider">The provider with updated values.</param>
		/// <returns>The updated provider, or null if not found.</returns>
		public TblLlmProvider Update (TblLlmProvider provider)
		{
			ArgumentNullException.ThrowIfNull (provider);

			// This follows UpdateAsync step for step, using the synchronous EF calls.
			var existingProvider = Context.TblLlmProviders
				.FirstOrDefault (p => p.LlmProviderId == provider.LlmProviderId);

			if (existingProvider == null)
				return null;

			var keys = RequireKeys (existingProvider.TenantId);

			CopyEditableValues (provider, existingProvider);

			// Only re-encrypt if a new API key was provided
			if (!string.IsNullOrEmpty (provider.ApiKey))
			{
				existingProvider.ApiKey = provider.ApiKey;
				EncryptApiKey (existingProvider, keys.Key, keys.Iv);
			}
			else
				existingProvider.ApiKey = Context.Entry (existingProvider).Property (p => p.ApiKey).OriginalValue;

			Context.TblLlmProviders.Update (existingProvider);
			Context.SaveChanges ();

			DecryptApiKey (existingProvider, keys.Key, keys.Iv);

			return existingProvider;
		}

		/// <summary>
		/// Deletes an AI provider.
		/// </summary>
		/// <param name="providerId">The provider ID to delete.</param>
		/// <returns>True if deleted, false if not found.</returns>
		public bool Delete (Guid providerId)
		{
			// Synchronous twin of DeleteAsync, returning false for an unknown ID.
			var provider = Context.TblLlmProviders
				.FirstOrDefault (p => p.LlmProviderId == providerId);

			if (provider == null)
				return false;

			Context.TblLlmProviders.Remove (provider);
			Context.SaveChanges ();

			return true;
		}

		#endregion

		/// <summary>
		/// Gets the AI providers an owner OWNS, the default first and then by name, with their
		/// API keys decrypted.
		/// </summary>
		/// <param name="tenantId">The tenant - or null for the providers the server owns and offers to every tenant.</param>
		/// <returns>The providers.</returns>
		private async Task<List<TblLlmProvider>> GetAllOwnedByAsync (Guid? tenantId)
		{
			// The nullable parameter lets one query serve both owners: a tenant ID matches that
			// tenant's rows, and null matches server rows.
			var providers = await Context.TblLlmProviders
				.Where (p => p.TenantId == tenantId)
				.OrderByDescending (p => p.IsDefault)
				.ThenBy (p => p.ProviderName)
				.ToListAsync ();

			// The keys are looked up once for the whole list, because every row here shares the
			// same owner.
			var keys = await KeysOfAsync (tenantId);

			if (keys != null)
			{
				foreach (var provider in providers)
					DecryptApiKey (provider, keys.Value.Key, keys.Value.Iv);
			}

			return providers;
		}

		/// <summary>
		/// Gets the active DEFAULT AI provider an owner has, with its key decrypted.
		/// </summary>
		/// <param name="tenantId">The tenant, or null for the server's default provider.</param>
		/// <returns>The default provider, or null if the owner has none.</returns>
		private async Task<TblLlmProvider> GetDefaultOwnedByAsync (Guid? tenantId)
		{
			// FirstOrDefaultAsync has no ordering, so when several active defaults match, the one
			// returned is not fixed.
			var provider = await Context.TblLlmProviders
				.FirstOrDefaultAsync (p => p.TenantId == tenantId && p.IsDefault && p.IsActive);

			if (provider != null)
				await DecryptAsync (provider);

			return provider;
		}

		/// <summary>Decrypts a provider's API key with the key of the owner of the provider.</summary>
		private async Task DecryptAsync (TblLlmProvider provider)
		{
			// Keys are found from the row's own TenantId, so tenant and server rows each decrypt
			// with their owner's pair.
			var keys = await KeysOfAsync (provider.TenantId);

			if (keys != null)
				DecryptApiKey (provider, keys.Value.Key, keys.Value.Iv);
		}

		/// <summary>Copies the values an administrator edits onto the stored row.</summary>
		private static void CopyEditableValues (TblLlmProvider from, TblLlmProvider to)
		{
			// ApiKey, TenantId and the model slot IDs are not copied; keys go through the encrypt
			// branch of the update, and slots go through SetModelSlotsAsync.
			to.ProviderName = from.ProviderName;
			to.ProviderType = from.ProviderType;
			to.BaseUrl = from.BaseUrl;
			to.OrganizationId = from.OrganizationId;
			to.ApiVersion = from.ApiVersion;
			to.IsActive = from.IsActive;
			to.IsDefault = from.IsDefault;
			// DateModified is set to the current UTC time rather than taken from the incoming
			// object.
			to.DateModified = DateTime.UtcNow;
			to.ModifiedBy = from.ModifiedBy;
			to.Settings = from.Settings;
		}

		/// <summary>
		/// The AES key and IV that encrypt a provider's API key FOR ONE OWNER, or null when the
		/// tenant does not exist or has no key.
		/// </summary>
		/// <param name="tenantId">The owning tenant, or null for a server-owned provider.</param>
		/// <returns>The key and IV, or null when there is no owner to encrypt or decrypt for.</returns>
		/// <remarks>
		/// TenantId null means THE SERVER'S fixed key.
		/// </remarks>
		private async Task<(byte[] Key, byte[] Iv)?> KeysOfAsync (Guid? tenantId)
		{
			// Server-owned providers need no database read; the fixed ServerSecretKey pair is
			// always returned for them.
			if (!tenantId.HasValue)
				return (ServerSecretKey.Key, ServerSecretKey.Iv);

			// An unknown tenant makes FirstOrDefaultAsync return null, which TenantKeys turns into
			// null keys.
			return TenantKeys (await Context.TblTenants
				.FirstOrDefaultAsync (t => t.TenantId == tenantId));
		}

		/// <summary>
		/// Synchronous twin of KeysOfAsync, used by the sync members: the server pair for null,
		/// otherwise the tenant row's pair.
		/// </summary>
		private (byte[] Key, byte[] Iv)? KeysOf (Guid? tenantId)
		{
			if (!tenantId.HasValue)
				return (ServerSecretKey.Key, ServerSecretKey.Iv);

			return TenantKeys (Context.TblTenants
				.FirstOrDefault (t => t.TenantId == tenantId));
		}

		/// <summary>
		/// The key and IV a TENANT encrypts and decrypts its own AI provider API keys with, or
		/// null when the tenant is unknown or its keys are absent.
		/// </summary>
		private static (byte[] Key, byte[] Iv)? TenantKeys (TblTenant tenant)
		{
			// Both the key and the IV must be present; a null tenant short-circuits through ?. and
			// also yields null.
			if (tenant?.AesEncryptionKey == null || tenant.AesEncryptionIv == null)
				return null;

			return (tenant.AesEncryptionKey, tenant.AesEncryptionIv);
		}

		/// <summary>The error every write path throws when an owner cannot be encrypted for.</summary>
		private static InvalidOperationException NoKeys (Guid? tenantId)
		{
			// The message interpolates the ID as given, so a null server owner would print as an
			// empty ID.
			return new InvalidOperationException (
				$"Tenant {tenantId} does not exist or has no encryption key, so an AI provider's API key cannot be stored for it.");
		}

		/// <summary>
		/// Write paths call this so that a missing key pair fails loudly instead of the API key
		/// being stored unencrypted.
		/// </summary>
		private async Task<(byte[] Key, byte[] Iv)> RequireKeysAsync (Guid? tenantId)
		{
			var keys = await KeysOfAsync (tenantId);

			return keys
				?? throw NoKeys (tenantId);
		}

		private (byte[] Key, byte[] Iv) RequireKeys (Guid? tenantId)
		{
			var keys = KeysOf (tenantId);

			return keys
				?? throw NoKeys (tenantId);
		}

		/// <summary>
		/// Encrypts the API key with the given owner's key and IV.
		/// </summary>
		private void EncryptApiKey (TblLlmProvider provider, byte[] key, byte[] iv)
		{
			// Null or empty keys are never encrypted, so an empty ApiKey stays empty, which the
			// update path reads as "keep the old key".
			if (!string.IsNullOrEmpty (provider.ApiKey))
				provider.ApiKey = EncryptionAesHelper.EncryptStringToString (provider.ApiKey, key, iv);
		}

		/// <summary>
		/// Decrypts the API key with the given owner's key and IV.
		/// </summary>
		private void DecryptApiKey (TblLlmProvider provider, byte[] key, byte[] iv)
		{
			// Null or empty values are skipped, so rows without an API key pass through every read
			// path unchanged.
			if (!string.IsNullOrEmpty (provider.ApiKey))
				provider.ApiKey = EncryptionAesHelper.DecryptStringToString (provider.ApiKey, key, iv);
		}
	}
}
