using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

public class LlmModelRepository : RepositoryPermissioned<TblLlmModel>
{
	public LlmModelRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
	{
	}

	public async Task<List<TblLlmModel>> GetAllAsync(Guid tenantId)
	{
		// The inner join drops models whose provider row does not exist. Models of server-wide
		// providers never match a tenant id.
		return await Context.TblLlmModels
			.Join(
				Context.TblLlmProviders,
				model => model.LlmProviderId,
				provider => provider.LlmProviderId,
				(model, provider) => new { model, provider })
			.Where(x => x.provider.TenantId == tenantId)
			.OrderBy(x => x.provider.ProviderName)
			.ThenBy(x => x.model.DisplayName)
			.Select(x => x.model)
			.ToListAsync();
	}

	/// <summary>
	/// Gets the models of providers that belong to no tenant.
	/// </summary>
	public async Task<List<TblLlmModel>> GetServerModelsAsync()
	{
		// TenantId == null becomes IS NULL, which selects providers shared across the server.
		return await Context.TblLlmModels
			.Join(
				Context.TblLlmProviders,
				model => model.LlmProviderId,
				provider => provider.LlmProviderId,
				(model, provider) => new { model, provider })
			.Where(x => x.provider.TenantId == null)
			.OrderBy(x => x.provider.ProviderName)
			.ThenBy(x => x.model.DisplayName)
			.Select(x => x.model)
			.ToListAsync();
	}

	/// <summary>
	/// Marks exactly the selected model in a set of AI settings as its agent default.
	/// Clears the marker on every other model of the set; a null id clears them all.
	/// </summary>
	public async Task SetAgentModelAsync(Guid? tenantId, Guid? llmModelId)
	{
		// A null tenantId selects the server-wide providers' models, because EF translates the
		// comparison into IS NULL.
		var models = await Context.TblLlmModels
			.Join(
				Context.TblLlmProviders,
				model => model.LlmProviderId,
				provider => provider.LlmProviderId,
				(model, provider) => new { model, provider })
			.Where(x => x.provider.TenantId == tenantId)
			.Select(x => x.model)
			.ToListAsync();

		// The check runs before any change, so an id outside this set throws and leaves every
		// marker as it was.
		if (llmModelId.HasValue && models.All(model => model.LlmModelId != llmModelId.Value))
		{
			throw new InvalidOperationException(
				$"Model {llmModelId} is not one of these AI settings' models.");
		}

		foreach (var model in models)
		{
			var isDefault = llmModelId.HasValue && model.LlmModelId == llmModelId.Value;

			// Only rows whose marker actually changes get a new DateModified, so repeating the
			// same call touches nothing.
			if (model.IsAgentDefault != isDefault)
			{
				model.IsAgentDefault = isDefault;
				model.DateModified = DateTime.UtcNow;
			}
		}

		await Context.SaveChangesAsync();
	}

	/// <summary>
	/// Get all models defined for a specific provider
	/// </summary>
	public async Task<List<TblLlmModel>> GetByProviderIdAsync(Guid providerId)
	{
		// Default models come first, then the rest in display-name order.
		return await Context.TblLlmModels
			.Where(m => m.LlmProviderId == providerId)
			.OrderByDescending(m => m.IsDefault)
			.ThenBy(m => m.DisplayName)
			.ToListAsync();
	}

	/// <summary>
	/// Get a model by its ID
	/// </summary>
	public async Task<TblLlmModel?> GetByIdAsync(Guid modelId)
	{
		return await Context.TblLlmModels
			.FirstOrDefaultAsync(m => m.LlmModelId == modelId);
	}

	/// <summary>
	/// Get the default model for a provider
	/// </summary>
	public async Task<TblLlmModel?> GetDefaultModelAsync(Guid providerId)
	{
		// An inactive model flagged as default is skipped. If several rows are flagged, the first
		// row returned wins.
		return await Context.TblLlmModels
			.FirstOrDefaultAsync(m => m.LlmProviderId == providerId && m.IsDefault && m.IsActive);
	}

	/// <summary>
	/// Add a new model
	/// </summary>
	public async Task<TblLlmModel> AddAsync(TblLlmModel model)
	{
		ArgumentNullException.ThrowIfNull(model);

		// A caller may supply its own id. Only Guid.Empty is replaced, so a duplicate supplied id
		// fails when saving.
		if (model.LlmModelId == Guid.Empty)
		{
			model.LlmModelId = Guid.NewGuid();
		}

		Context.TblLlmModels.Add(model);
		await Context.SaveChangesAsync();

		return model;
	}

	/// <summary>
	/// Update an existing model
	/// </summary>
	public async Task<TblLlmModel?> UpdateAsync(TblLlmModel model)
	{
		ArgumentNullException.ThrowIfNull(model);

		var existingModel = await Context.TblLlmModels
			.FirstOrDefaultAsync(m => m.LlmModelId == model.LlmModelId);

		if (existingModel == null)
		{
			return null;
		}

		// The move is handled here because ApplyEdit never copies LlmProviderId. Loading both
		// providers in one query lets MoveToProvider check that they exist and share a tenant
		// before anything is saved.
		if (existingModel.LlmProviderId != model.LlmProviderId)
		{
			var providers = await Context.TblLlmProviders
				.Where(provider => provider.LlmProviderId == existingModel.LlmProviderId ||
					provider.LlmProviderId == model.LlmProviderId)
				.ToListAsync();

			MoveToProvider(existingModel, model.LlmProviderId, providers);
		}

		ApplyEdit(existingModel, model);

		Context.TblLlmModels.Update(existingModel);
		await Context.SaveChangesAsync();

		return existingModel;
	}

	/// <summary>
	/// Copies an edit onto the stored row.
	/// </summary>
	private static void ApplyEdit(TblLlmModel existingModel, TblLlmModel model)
	{
		// LlmProviderId and creation fields are not copied. DateModified is always set to the
		// current UTC time, whatever the incoming value.
		existingModel.ModelId = model.ModelId;
		existingModel.DisplayName = model.DisplayName;
		existingModel.ProviderModelName = model.ProviderModelName;
		existingModel.ModelFamily = model.ModelFamily;
		existingModel.DefaultTemperature = model.DefaultTemperature;
		existingModel.IsActive = model.IsActive;
		existingModel.IsDefault = model.IsDefault;
		existingModel.DateModified = DateTime.UtcNow;
		existingModel.ModifiedBy = model.ModifiedBy;
		existingModel.SupportsTemperature = model.SupportsTemperature;
		existingModel.SupportsTopP = model.SupportsTopP;
		existingModel.SupportsFrequencyPenalty = model.SupportsFrequencyPenalty;
		existingModel.SupportsPresencePenalty = model.SupportsPresencePenalty;
		existingModel.SupportsReasoningEffort = model.SupportsReasoningEffort;
		existingModel.SupportsVerbosity = model.SupportsVerbosity;
		existingModel.SupportsSystemMessages = model.SupportsSystemMessages;
		existingModel.SupportsToolCalling = model.SupportsToolCalling;
		existingModel.SupportsVision = model.SupportsVision;
		existingModel.SupportsStreaming = model.SupportsStreaming;
		existingModel.MaxContextTokens = model.MaxContextTokens;
		existingModel.MaxOutputTokens = model.MaxOutputTokens;
		existingModel.ModelTier = model.ModelTier;
	}

	/// <summary>
	/// Moves the model to another provider of the same AI settings, clearing the old provider's
	/// small, large and thinking model pointers that named it.
	/// </summary>
	private static void MoveToProvider(
		TblLlmModel existingModel, Guid chosenProviderId, IReadOnlyCollection<TblLlmProvider> providers)
	{
		// Single throws if the model's current provider row is missing, so a move is refused
		// before any pointer is touched.
		var currentProvider = providers.Single(provider => provider.LlmProviderId == existingModel.LlmProviderId);
		var chosenProvider = providers.SingleOrDefault(provider => provider.LlmProviderId == chosenProviderId) ??
			throw new InvalidOperationException($"Provider {chosenProviderId} does not exist.");

		// Comparing TenantIds also lets a server-wide provider (null) pass only to another
		// server-wide provider, since null equals null here.
		if (chosenProvider.TenantId != currentProvider.TenantId)
		{
			throw new InvalidOperationException(
				$"Model {existingModel.LlmModelId} can only move to a provider of the same AI settings.");
		}

		var movedModelId = existingModel.LlmModelId;

		// Only the old provider's pointers are cleared; the chosen provider's pointers are left as
		// they are. Both provider rows are tracked, so these changes are saved with the model's
		// edit.
		ClearDefaultsNaming(currentProvider, movedModelId);

		existingModel.LlmProviderId = chosenProviderId;
	}

	/// <summary>
	/// The providers that name the model as a small, large or thinking default.
	/// </summary>
	private IQueryable<TblLlmProvider> ProvidersNaming(Guid modelId)
	{
		return Context.TblLlmProviders
			.Where(provider => provider.DefaultSmallModelId == modelId ||
				provider.DefaultLargeModelId == modelId ||
				provider.DefaultThinkingModelId == modelId);
	}

	/// <summary>
	/// One provider can name the model in several slots, so each slot is checked separately, and
	/// any other slot keeps its value.
	/// </summary>
	private static void ClearDefaultsNaming(TblLlmProvider provider, Guid modelId)
	{
		provider.DefaultSmallModelId = provider.DefaultSmallModelId == modelId
			? null
			: provider.DefaultSmallModelId;
		provider.DefaultLargeModelId = provider.DefaultLargeModelId == modelId
			? null
			: provider.DefaultLargeModelId;
		provider.DefaultThinkingModelId = provider.DefaultThinkingModelId == modelId
			? null
			: provider.DefaultThinkingModelId;
	}

	/// <summary>
	/// Deletes a model, first detaching it from every provider default it is named in.
	/// </summary>
	public async Task<bool> DeleteAsync(Guid modelId)
	{
		var model = await Context.TblLlmModels
			.FirstOrDefaultAsync(m => m.LlmModelId == modelId);

		if (model == null)
		{
			return false;
		}

		// Each provider that names the model as a small, large or thinking default is cleared in
		// the same SaveChanges as the removal, so no provider is left pointing at a deleted row.
		foreach (var provider in await ProvidersNaming(modelId).ToListAsync())
		{
			ClearDefaultsNaming(provider, modelId);
		}

		Context.TblLlmModels.Remove(model);
		await Context.SaveChangesAsync();

		return true;
	}

	/// <summary>
	/// Gets all LLM models belonging to a tenant, ordered by provider name and then model display name.
	/// </summary>
	public List<TblLlmModel> GetAll(Guid tenantId)
	{
		// This is the synchronous twin of GetAllAsync and uses the same join, filter and order.
		return Context.TblLlmModels
			.Join(
				Context.TblLlmProviders,
				model => model.LlmProviderId,
				provider => provider.LlmProviderId,
				(model, provider) => new { model, provider })
			.Where(x => x.provider.TenantId == tenantId)
			.OrderBy(x => x.provider.ProviderName)
			.ThenBy(x => x.model.DisplayName)
			.Select(x => x.model)
			.ToList();
	}

	/// <summary>
	/// Get all models defined for a specific provider
	/// </summary>
	public List<TblLlmModel> GetByProviderId(Guid providerId)
	{
		return Context.TblLlmModels
			.Where(m => m.LlmProviderId == providerId)
			.OrderByDescending(m => m.IsDefault)
			.ThenBy(m => m.DisplayName)
			.ToList();
	}

	/// <summary>
	/// Get a model by its ID
	/// </summary>
	public TblLlmModel? GetById(Guid modelId)
	{
		return Context.TblLlmModels
			.FirstOrDefault(m => m.LlmModelId == modelId);
	}

	/// <summary>
	/// Get the default model for a provider
	/// </summary>
	public TblLlmModel? GetDefaultModel(Guid providerId)
	{
		return Context.TblLlmModels
			.FirstOrDefault(m => m.LlmProviderId == providerId && m.IsDefault && m.IsActive);
	}

	/// <summary>
	/// Add a new model
	/// </summary>
	public TblLlmModel Add(TblLlmModel model)
	{
		ArgumentNullException.ThrowIfNull(model);

		if (model.LlmModelId == Guid.Empty)
		{
			model.LlmModelId = Guid.NewGuid();
		}

		Context.TblLlmModels.Add(model);
		Context.SaveChanges();

		return model;
	}

	/// <summary>
	/// Update an existing model
	/// </summary>
	public TblLlmModel? Update(TblLlmModel model)
	{
		ArgumentNullException.ThrowIfNull(model);

		// This mirrors UpdateAsync: it returns null for an unknown id, and a change of provider
		// goes through MoveToProvider before the edit is applied.
		var existingModel = Context.TblLlmModels
			.FirstOrDefault(m => m.LlmModelId == model.LlmModelId);

		if (existingModel == null)
		{
			return null;
		}

		if (existingModel.LlmProviderId != model.LlmProviderId)
		{
			var providers = Context.TblLlmProviders
				.Where(provider => provider.LlmProviderId == existingModel.LlmProviderId ||
					provider.LlmProviderId == model.LlmProviderId)
				.ToList();

			MoveToProvider(existingModel, model.LlmProviderId, providers);
		}

		ApplyEdit(existingModel, model);

		Context.TblLlmModels.Update(existingModel);
		Context.SaveChanges();

		return existingModel;
	}

	/// <summary>
	/// Delete a model
	/// </summary>
	public bool Delete(Guid modelId)
	{
		var model = Context.TblLlmModels
			.FirstOrDefault(m => m.LlmModelId == modelId);

		if (model == null)
		{
			return false;
		}

		// As in DeleteAsync, the providers' defaults are cleared in the same save as the removal.
		foreach (var provider in ProvidersNaming(modelId).ToList())
		{
			ClearDefaultsNaming(provider, modelId);
		}

		Context.TblLlmModels.Remove(model);
		Context.SaveChanges();

		return true;
	}
}
