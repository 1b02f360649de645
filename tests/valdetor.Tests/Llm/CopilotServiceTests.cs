using Stubs.OpenAiCompatible;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Llm.Models;
using valdetor.Studio.CoPilot.Services;
using valdetor.Tests.Database;

namespace valdetor.Tests.Llm;

public class CopilotServiceTests : IDisposable
{
    private readonly SqliteTestDatabase _db = new();
    private readonly OpenAiCompatibleServer _server = new();

    private async Task<Guid> TenantAsync(bool withModel)
    {
        var tenant = await _db.AsSystem().Tenants.AddTenantAsync("Acme", "Acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        if (withModel)
        {
            var provider = _db.AsSystem().LlmProviders.Add(new TblLlmProvider
            {
                LlmProviderId = Guid.NewGuid(), TenantId = tenant.TenantId, ProviderName = "Local", ProviderType = "OpenAI",
                ApiKey = "local-key", BaseUrl = _server.BaseUrl, IsActive = true, IsDefault = true, DateCreated = DateTime.UtcNow
            });
            _db.AsSystem().LlmModels.Add(new TblLlmModel
            {
                LlmModelId = Guid.NewGuid(), LlmProviderId = provider.LlmProviderId, ModelId = "gpt-4o", DisplayName = "GPT-4o",
                ProviderModelName = "gpt-4o", IsActive = true, IsDefault = true, SupportsSystemMessages = true, DateCreated = DateTime.UtcNow
            });
        }
        return tenant.TenantId;
    }

    [Fact]
    public async Task Copilot_service_of_a_tenant_answers_through_its_configured_endpoint()
    {
        var factory = CopilotServiceFactory.CreateForConsoleApp(_db.AsSystem());

        var result = await factory.CreateServiceAsync(await TenantAsync(withModel: true));

        Assert.True(result.Success, result.ErrorMessage);
        Assert.False(result.IsCloudMode);
        Assert.Equal("gpt-4o", result.CurrentModel!.ModelId);
        var reply = await result.Service!.SendAsync(new LLMRequest
        {
            ModelId = result.CurrentModel.ModelId,
            Messages = { new LLMMessage { Role = LLMMessageRole.User, Content = "which cases took longest" } }
        });
        Assert.Equal("which cases took longest", reply.Content);
        Assert.Single(_server.Requests);
    }

    [Fact]
    public async Task A_tenant_without_models_falls_back_to_cloud_and_is_refused_without_a_licence()
    {
        var factory = CopilotServiceFactory.CreateForConsoleApp(_db.AsSystem());

        var result = await factory.CreateServiceAsync(await TenantAsync(withModel: false));

        Assert.False(result.Success);
        Assert.Equal(CopilotErrorType.LicenseRequired, result.ErrorType);
        Assert.Null(result.Service);
        Assert.Empty(_server.Requests);
    }

    public void Dispose()
    {
        _server.Dispose();
        _db.Dispose();
    }
}
