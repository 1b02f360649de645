/*
 * Creates, reads, renames, looks up and deletes API keys stored per tenant, with a reserved tenant
 * id marking server-wide (global) keys. Creation validates the name and the creating user, and
 * rejects a name already used in that tenant, ignoring case. It then generates a secret that is
 * not yet in the table, retrying until the value is unique. Read and rename methods blank the
 * secret on untracked copies, so the key value is returned only by the create methods, GetKeyValue
 * and FindKey. FindByKeyAsync also stamps the last-used time of the matched key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using valdetor.Helpers;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

public class TblApiKeyRepository : RepositoryPermissioned<TblTenant>
{
	private readonly DbSet<TblApiKey> ApiKeys;

	/// <summary>
	/// Reserved tenant id shared by every global key; IsGlobalKey and the global create and list
	/// methods compare against it.
	/// </summary>
	public static readonly Guid GLOBAL_TENANT_ID = new Guid("00000000-0000-0000-0000-000000000001");

	public TblApiKeyRepository(ValdetorContext context, PermissionProfile permissions)
		: base(context, permissions)
	{
		ApiKeys = context.TblApiKeys;
	}

	public TblApiKey CreateAndAddKey(string name, Guid tenantId, Guid? createdBy)
	{
		ArgumentNullException.ThrowIfNull(name, "name");
		if (string.IsNullOrWhiteSpace(name))
		{
			throw new ArgumentException("Name cannot be null or empty.", "name");
		}
		if (tenantId == Guid.Empty)
		{
			throw new ArgumentException("TenantId cannot be empty.", "tenantId");
		}
		// A null or empty creator is refused, so every key created here records a user.
		if (!createdBy.HasValue || createdBy == Guid.Empty)
		{
			throw new ArgumentException("API key must be linked to a user (createdBy is required for audit trail).", "createdBy");
		}
		// Duplicate names are checked per tenant with both sides lowercased, so 'Build' and
		// 'build' collide within one tenant but not across tenants.
		if (Context.TblApiKeys.Any((TblApiKey p) => p.TenantId == tenantId && p.Name.ToLower() == name.ToLowerInvariant()))
		{
			throw new ArgumentException("That name has already been used");
		}
		TblApiKey tblApiKey = new TblApiKey
		{
			Name = name.Trim(),
			TenantId = tenantId,
			CreatedBy = createdBy,
			ApiKeyId = Guid.NewGuid(),
			Key = GenerateTenantApiKey(),
			DateCreated = DateTime.UtcNow
		};
		ApiKeys.Add(tblApiKey);
		Context.SaveChanges();
		// Detaching after the save leaves the returned object untracked, so later changes to it
		// are not saved by this context; its key stays visible for the caller.
		Context.Entry(tblApiKey).State = EntityState.Detached;
		return tblApiKey;
	}

	public TblApiKey CreateAndAddGlobalKey(string name, Guid? createdBy)
	{
		ArgumentNullException.ThrowIfNull(name, "name");
		if (string.IsNullOrWhiteSpace(name))
		{
			throw new ArgumentException("Name cannot be null or empty.", "name");
		}
		if (!createdBy.HasValue || createdBy == Guid.Empty)
		{
			throw new ArgumentException("Global API key must be linked to a user (createdBy is required for audit trail).", "createdBy");
		}
		if (Context.TblApiKeys.Any((TblApiKey p) => p.TenantId == GLOBAL_TENANT_ID && p.Name.ToLower() == name.ToLowerInvariant()))
		{
			throw new ArgumentException("A global API key with that name already exists");
		}
		TblApiKey tblApiKey = new TblApiKey
		{
			Name = name.Trim(),
			TenantId = GLOBAL_TENANT_ID,
			CreatedBy = createdBy,
			ApiKeyId = Guid.NewGuid(),
			Key = GenerateServerApiKey(),
			DateCreated = DateTime.UtcNow
		};
		ApiKeys.Add(tblApiKey);
		Context.SaveChanges();
		Context.Entry(tblApiKey).State = EntityState.Detached;
		return tblApiKey;
	}

	public TblApiKey Update(Guid apiKeyId, string apiKeyName)
	{
		TblApiKey tblApiKey = ApiKeys.FirstOrDefault((TblApiKey p) => p.ApiKeyId == apiKeyId);
		if (tblApiKey == null)
		{
			throw new ArgumentException($"Couldn't find an Api key with id '{apiKeyId}'");
		}
		ArgumentException.ThrowIfNullOrEmpty(apiKeyName, "apiKeyName");
		tblApiKey.Name = apiKeyName.Trim();
		Context.SaveChanges();
		// The entity is detached before HideKey blanks its key, so a later SaveChanges never
		// writes the empty value back.
		Context.Entry(tblApiKey).State = EntityState.Detached;
		HideKey(tblApiKey);
		return tblApiKey;
	}

	public TblApiKey Get(Guid apiKeyId)
	{
		// Read without tracking, so blanking the key affects only the returned copy.
		TblApiKey tblApiKey = ApiKeys.AsNoTracking().FirstOrDefault((TblApiKey p) => p.ApiKeyId == apiKeyId);
		if (tblApiKey == null)
		{
			throw new ArgumentException($"Couldn't find an Api key with id '{apiKeyId}'");
		}
		HideKey(tblApiKey);
		return tblApiKey;
	}

	public TblApiKey[] GetAll(Guid tenantId)
	{
		TblApiKey[] keys = ApiKeys.AsNoTracking().Where((TblApiKey p) => p.TenantId == tenantId).ToArray();
		HideKey(keys);
		return keys;
	}

	public async Task<TblApiKey> FindByKeyAsync(string key)
	{
		ArgumentException.ThrowIfNullOrEmpty(key, "key");
		// The secret is compared as given. A miss returns null without any write, and a hit saves
		// the new last-used time before the key is hidden.
		TblApiKey tblApiKey = await ApiKeys.FirstOrDefaultAsync((TblApiKey p) => p.Key == key);
		if (tblApiKey == null)
		{
			return null;
		}
		tblApiKey.LastUsed = DateTime.UtcNow;
		Context.SaveChanges();
		Context.Entry(tblApiKey).State = EntityState.Detached;
		HideKey(tblApiKey);
		return tblApiKey;
	}

	public void Delete(Guid apiKeyId)
	{
		// Remove attaches the untracked entity and marks it deleted; an unknown id returns without
		// saving.
		TblApiKey tblApiKey = ApiKeys.AsNoTracking().FirstOrDefault((TblApiKey p) => p.ApiKeyId == apiKeyId);
		if (tblApiKey == null)
		{
			return;
		}
		ApiKeys.Remove(tblApiKey);
		Context.SaveChanges();
	}

	public bool HasDuplicateName(string apiKeyName, TblTenant tenant)
	{
		ArgumentException.ThrowIfNullOrEmpty(apiKeyName, "apiKeyName");
		// Compares the name as given without lowercasing, unlike the check in the create methods.
		return (from apiKey in ApiKeys
			join tblTenant in Context.TblTenants on apiKey.TenantId equals tenant.TenantId
			where apiKey.Name == apiKeyName && tblTenant.TenantId == tenant.TenantId
			select apiKey).Any();
	}

	public TblApiKey FindKey(string apiKeyName, Guid tenantId)
	{
		ArgumentException.ThrowIfNullOrEmpty(apiKeyName, "apiKeyName");
		// Returns the tracked entity with its key value intact, or null when no key in the tenant
		// has that exact name.
		return ApiKeys.Where((TblApiKey apiKey) => apiKey.Name == apiKeyName && apiKey.TenantId == tenantId).FirstOrDefault();
	}

	public TblApiKey[] GetAllGlobalKeys()
	{
		TblApiKey[] keys = ApiKeys.AsNoTracking().Where((TblApiKey p) => p.TenantId == GLOBAL_TENANT_ID).ToArray();
		HideKey(keys);
		return keys;
	}

	public bool IsGlobalKey(Guid tenantId)
	{
		return tenantId == GLOBAL_TENANT_ID;
	}

	public bool IsGlobalKey(TblApiKey apiKey)
	{
		ArgumentNullException.ThrowIfNull(apiKey, "apiKey");
		return IsGlobalKey(apiKey.TenantId);
	}

	public bool HasDuplicateGlobalKeyName(string apiKeyName)
	{
		ArgumentException.ThrowIfNullOrEmpty(apiKeyName, "apiKeyName");
		return ApiKeys.Any((TblApiKey k) => k.TenantId == GLOBAL_TENANT_ID && k.Name == apiKeyName);
	}

	public string GetKeyValue(Guid apiKeyId)
	{
		// Projects only the key column; an unknown id yields null.
		return ApiKeys.AsNoTracking().Where((TblApiKey p) => p.ApiKeyId == apiKeyId).Select(p => p.Key).FirstOrDefault();
	}

	private string GenerateServerApiKey()
	{
		// Server keys and tenant keys get different prefixes. If the generated value already
		// exists, the method calls itself until it draws one that does not.
		string key = KeyGenerator.GenerateApiKey("mz_sk_", 48);
		if (HasDuplicateAPISecret(key))
		{
			return GenerateServerApiKey();
		}
		return key;
	}

	private string GenerateTenantApiKey()
	{
		string key = KeyGenerator.GenerateApiKey("mz_tk_", 48);
		if (HasDuplicateAPISecret(key))
		{
			return GenerateTenantApiKey();
		}
		return key;
	}

	private bool HasDuplicateAPISecret(string key)
	{
		// Searches stored keys across all tenants, so uniqueness holds table-wide.
		return ApiKeys.Any((TblApiKey x) => x.Key == key);
	}

	private static void HideKey(params TblApiKey[] apiKeys)
	{
		foreach (TblApiKey tblApiKey in apiKeys)
		{
			// Changes only the objects in memory; every caller passes untracked or detached
			// entities, so nothing is saved.
			tblApiKey.Key = string.Empty;
		}
	}

	/// <summary>
	/// Creates an API key without security checks - only for internal server use
	/// </summary>
	public TblApiKey CreateInternalKey(string name, Guid tenantId, Guid createdBy)
	{
		// Unlike CreateAndAddKey, this path skips the duplicate-name check and does not detach the
		// saved entity, which stays tracked by the context.
		ArgumentNullException.ThrowIfNull(name, "name");
		if (string.IsNullOrWhiteSpace(name))
		{
			throw new ArgumentException("Name cannot be null or empty.", "name");
		}
		if (tenantId == Guid.Empty)
		{
			throw new ArgumentException("TenantId cannot be empty.", "tenantId");
		}
		if (createdBy == Guid.Empty)
		{
			throw new ArgumentException("CreatedBy cannot be empty.", "createdBy");
		}
		TblApiKey tblApiKey = new TblApiKey
		{
			Name = name.Trim(),
			TenantId = tenantId,
			CreatedBy = createdBy,
			ApiKeyId = Guid.NewGuid(),
			Key = GenerateTenantApiKey(),
			DateCreated = DateTime.UtcNow
		};
		ApiKeys.Add(tblApiKey);
		Context.SaveChanges();
		return tblApiKey;
	}

	public async Task DeleteKeyAsync(Guid apiKeyId)
	{
		// Looks the key up with tracking so Remove acts on it directly; an unknown id does
		// nothing.
		TblApiKey tblApiKey = await ApiKeys.FirstOrDefaultAsync((TblApiKey p) => p.ApiKeyId == apiKeyId);
		if (tblApiKey != null)
		{
			ApiKeys.Remove(tblApiKey);
			await Context.SaveChangesAsync();
		}
	}
}
