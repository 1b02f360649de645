using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// The LLM service catalog queries and writes - the <c>tbl_saas_llm_provider</c>
/// and <c>tbl_saas_llm_model</c> tables and the LLM request rates in the
/// central price table, all against <c>ValdetorContext</c>:
///
///   - <see cref="GetProvidersAsync"/> / <see cref="GetModelsAsync"/> /
///     <see cref="GetModelRatesInForceAsync"/> - reads (no-tracking),
///   - <see cref="AddProviderAsync"/> / <see cref="UpdateProviderAsync"/> and
///     <see cref="AddModelAsync"/> / <see cref="UpdateModelAsync"/> (each
///     stamps <c>date_modified</c>) - the editor writes, each a single row.
/// </summary>
public class LlmServiceCatalogRepository
{
    /// <summary>The <c>tbl_central_cost_rate.kind</c> naming an LLM request.</summary>
    public const string LlmRequestRateKind = "llm_request";

    /// <summary>The LLM service catalog's database context.</summary>
    protected readonly ValdetorContext Context;

    public LlmServiceCatalogRepository(ValdetorContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        Context = context;
    }

    // =====================================================================
    // READ queries
    // =====================================================================

    public Task<List<TblSaasLlmProvider>> GetProvidersAsync(CancellationToken cancellationToken = default) =>
        Context.TblSaasLlmProviders.AsNoTracking()
            .OrderBy(provider => provider.Name).ToListAsync(cancellationToken);

    /// <summary>
    /// No-tracking, so the returned rows are snapshots; changing them writes nothing.
    /// </summary>
    public Task<List<TblSaasLlmModel>> GetModelsAsync(CancellationToken cancellationToken = default) =>
        Context.TblSaasLlmModels.AsNoTracking()
            .OrderBy(model => model.Name).ToListAsync(cancellationToken);

    /// <summary>The LLM-request rates in force at <paramref name="atUtc"/>, ordered by model and rate.</summary>
    public Task<List<TblCentralCostRate>> GetModelRatesInForceAsync(
        DateTime atUtc, CancellationToken cancellationToken = default) =>
        Context.TblCentralCostRates.AsNoTracking()
            .Where(rate => rate.Kind == LlmRequestRateKind
                           && rate.EffectiveFrom <= atUtc
                           && (rate.EffectiveTo == null || rate.EffectiveTo > atUtc))
            .OrderBy(rate => rate.ModelId).ThenBy(rate => rate.RateId)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Exact match in the query, so case and trailing spaces follow the database collation. The
    /// check is separate from the insert, and a concurrent add can still create the same name.
    /// </summary>
    public Task<bool> ProviderNameExistsAsync(string name,
        CancellationToken cancellationToken = default) =>
        Context.TblSaasLlmProviders.AnyAsync(provider => provider.Name == name, cancellationToken);

    public Task<bool> ModelNameExistsAsync(string name,
        CancellationToken cancellationToken = default) =>
        Context.TblSaasLlmModels.AnyAsync(model => model.Name == name, cancellationToken);

    // =====================================================================
    // WRITE commands - the editor's.
    // =====================================================================

    /// <summary>Add a provider.</summary>
    public async Task<TblSaasLlmProvider> AddProviderAsync(
        string name, string kind, string? baseAddress, string? region, bool isEnabled,
        string? modifiedBy, CancellationToken cancellationToken = default)
    {
        // One timestamp for both stamps, so DateCreated and DateModified match exactly on a new
        // row.
        var now = DateTime.UtcNow;
        var row = new TblSaasLlmProvider
        {
            LlmProviderId = Guid.NewGuid(), Name = name, Kind = kind,
            BaseAddress = baseAddress, Region = region, IsEnabled = isEnabled,
            DateCreated = now, DateModified = now, ModifiedBy = modifiedBy
        };
        Context.TblSaasLlmProviders.Add(row);
        await Context.SaveChangesAsync(cancellationToken);
        return row;
    }

    /// <summary>Update the provider's editable columns by PK - false when absent. The name is never changed.</summary>
    public async Task<bool> UpdateProviderAsync(
        Guid providerId, string kind, string? baseAddress, string? region, bool isEnabled,
        string? modifiedBy, CancellationToken cancellationToken = default)
    {
        // The tracked entity is loaded so SaveChangesAsync writes only the columns that changed.
        // SingleOrDefault throws if two rows share the key.
        var entity = await Context.TblSaasLlmProviders
            .SingleOrDefaultAsync(provider => provider.LlmProviderId == providerId, cancellationToken);
        // An unknown id is reported as false and nothing is saved.
        if (entity == null)
        {
            return false;
        }

        // Name is left as it was, so a rename is not possible through this method.
        entity.Kind = kind;
        entity.BaseAddress = baseAddress;
        entity.Region = region;
        entity.IsEnabled = isEnabled;
        entity.DateModified = DateTime.UtcNow;
        entity.ModifiedBy = modifiedBy;
        await Context.SaveChangesAsync(cancellationToken);
        return true;
    }

    /// <summary>Add a model.</summary>
    public async Task<TblSaasLlmModel> AddModelAsync(
        LlmServiceModelValues values, string name, string? modifiedBy,
        CancellationToken cancellationToken = default)
    {
        // Values are read straight into the row, so a null is rejected before any row is built.
        ArgumentNullException.ThrowIfNull(values);

        var now = DateTime.UtcNow;
        var row = new TblSaasLlmModel
        {
            LlmModelId = Guid.NewGuid(), Name = name, DateCreated = now
        };
        // Apply gets the same now as DateCreated, so a new row's created and modified stamps are
        // equal.
        Apply(row, values, now, modifiedBy);
        Context.TblSaasLlmModels.Add(row);
        await Context.SaveChangesAsync(cancellationToken);
        return row;
    }

    /// <summary>Update the model's editable columns by PK (the catalog name stays the key) - false when absent.</summary>
    public async Task<bool> UpdateModelAsync(
        Guid modelId, LlmServiceModelValues values, string? modifiedBy,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(values);

        // Tracked load, unlike the no-tracking reads, so the changes made by Apply are saved.
        var entity = await Context.TblSaasLlmModels
            .SingleOrDefaultAsync(model => model.LlmModelId == modelId, cancellationToken);
        if (entity == null)
        {
            return false;
        }

        // The update stamps its own time; DateCreated stays as loaded.
        Apply(entity, values, DateTime.UtcNow, modifiedBy);
        await Context.SaveChangesAsync(cancellationToken);
        return true;
    }

    /// <summary>
    /// Copies every editable column and stamps the modification, so add and update keep the same
    /// column set. The name, key and DateCreated are never touched here; a new editable column must
    /// be added both here and to LlmServiceModelValues.
    /// </summary>
    private static void Apply(TblSaasLlmModel row, LlmServiceModelValues values, DateTime now, string? modifiedBy)
    {
        row.LlmProviderId = values.ProviderId;
        row.ProviderModel = values.ProviderModel;
        row.Dialects = values.Dialects;
        row.SupportsTools = values.Tools;
        row.SupportsPictures = values.Pictures;
        row.ContextWindow = values.ContextWindow;
        row.MaxOutputTokens = values.MaxOutputTokens;
        row.IsOffered = values.IsOffered;
        row.DateModified = now;
        row.ModifiedBy = modifiedBy;
    }
}
