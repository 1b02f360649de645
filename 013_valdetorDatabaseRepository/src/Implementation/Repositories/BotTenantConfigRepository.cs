/*
 * Keeps one configuration row per Teams tenant id. It maps that id to an API key and tenant. Reads
 * use no tracking. SaveConfigAsync acts as an upsert: it updates the matching row or inserts a new
 * one, then detaches the result so the entity is not tracked after it returns.
 */
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Repository for Teams bot tenant configuration. Not tenant-scoped (looks up by teams tenant ID).
/// </summary>
public class BotTenantConfigRepository
{
	private readonly ValdetorContext _context;

	public BotTenantConfigRepository(ValdetorContext context)
	{
		_context = context;
	}

	public TblBotTenantConfig? GetByTeamsTenantId(string teamsTenantId)
	{
		// Null or empty ids throw before any query runs.
		ArgumentException.ThrowIfNullOrEmpty(teamsTenantId);
		return _context.TblBotTenantConfigs
			.AsNoTracking()
			.FirstOrDefault(c => c.TeamsTenantId == teamsTenantId);
	}

	public async Task<TblBotTenantConfig?> GetByTeamsTenantIdAsync(string teamsTenantId)
	{
		ArgumentException.ThrowIfNullOrEmpty(teamsTenantId);
		return await _context.TblBotTenantConfigs
			.AsNoTracking()
			.FirstOrDefaultAsync(c => c.TeamsTenantId == teamsTenantId);
	}

	public async Task<TblBotTenantConfig> SaveConfigAsync(string teamsTenantId, string valdetorApiKey,
		Guid valdetorTenantId, string tenantName, string configuredBy)
	{
		ArgumentException.ThrowIfNullOrEmpty(teamsTenantId);
		ArgumentException.ThrowIfNullOrEmpty(valdetorApiKey);

		// This read is tracked, so the property changes below are picked up by SaveChangesAsync.
		var existing = await _context.TblBotTenantConfigs
			.FirstOrDefaultAsync(c => c.TeamsTenantId == teamsTenantId);

		if (existing != null)
		{
			existing.ValdetorApiKey = valdetorApiKey;
			existing.ValdetorTenantId = valdetorTenantId;
			existing.TenantName = tenantName;
			existing.ConfiguredBy = configuredBy;
			// Updating refreshes DateModified but leaves DateCreated and BotTenantConfigId
			// unchanged.
			existing.DateModified = DateTime.UtcNow;
		}
		else
		{
			existing = new TblBotTenantConfig
			{
				BotTenantConfigId = Guid.NewGuid(),
				TeamsTenantId = teamsTenantId,
				ValdetorApiKey = valdetorApiKey,
				ValdetorTenantId = valdetorTenantId,
				TenantName = tenantName,
				ConfiguredBy = configuredBy,
				DateCreated = DateTime.UtcNow
			};
			// Insert branch: the key is made here and only DateCreated is stamped.
			_context.TblBotTenantConfigs.Add(existing);
		}

		await _context.SaveChangesAsync();
		// Detach to avoid stale tracking across scoped lifetimes
		_context.Entry(existing).State = EntityState.Detached;
		return existing;
	}

	public async Task DeleteByTeamsTenantIdAsync(string teamsTenantId)
	{
		// The id is not validated here. When no row matches, nothing is removed and nothing is
		// saved.
		var existing = await _context.TblBotTenantConfigs
			.FirstOrDefaultAsync(c => c.TeamsTenantId == teamsTenantId);

		if (existing != null)
		{
			_context.TblBotTenantConfigs.Remove(existing);
			await _context.SaveChangesAsync();
		}
	}
}
