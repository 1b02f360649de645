using System.Xml.Linq;
using Microsoft.Extensions.Logging.Abstractions;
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

    private BpmnGenerationService Bpmn() =>
        new(CopilotServiceFactory.CreateForConsoleApp(_db.AsSystem()), NullLogger<BpmnGenerationService>.Instance);

    [Fact]
    public async Task Bpmn_reply_of_the_model_gets_a_diagram_layout()
    {
        // The stand-in answers with the user's text, so the description plays the model's BPMN reply.
        const string process = """
            ```xml
            <?xml version="1.0" encoding="UTF-8"?>
            <definitions xmlns="http://www.omg.org/spec/BPMN/20100524/MODEL" id="d1">
              <process id="p1">
                <startEvent id="s"/><task id="a" name="Order"/><task id="b" name="Ship"/><endEvent id="e"/>
                <sequenceFlow id="f1" sourceRef="s" targetRef="a"/><sequenceFlow id="f2" sourceRef="a" targetRef="b"/>
                <sequenceFlow id="f3" sourceRef="b" targetRef="e"/>
              </process>
            </definitions>
            ```
            """;
        var result = await Bpmn().GenerateAsync(new BpmnGenerationRequest { TenantId = await TenantAsync(withModel: true), Description = process });

        Assert.True(result.Success, result.ErrorMessage);
        XNamespace di = "http://www.omg.org/spec/BPMN/20100524/DI", dc = "http://www.omg.org/spec/DD/20100524/DC";
        var doc = XDocument.Parse(result.Xml!);
        var x = doc.Descendants(di + "BPMNShape").ToDictionary(e => (string)e.Attribute("bpmnElement")!, e => (double)e.Element(dc + "Bounds")!.Attribute("x")!);
        Assert.True(x["s"] < x["a"] && x["a"] < x["b"] && x["b"] < x["e"]);
        Assert.Equal(3, doc.Descendants(di + "BPMNEdge").Count());
    }

    [Fact]
    public async Task A_reply_that_is_neither_xml_nor_questions_fails()
    {
        var result = await Bpmn().GenerateAsync(new BpmnGenerationRequest { TenantId = await TenantAsync(withModel: true), Description = "an order process" });

        Assert.False(result.Success);
        Assert.StartsWith("AI call failed:", result.ErrorMessage);
    }

    public void Dispose()
    {
        _server.Dispose();
        _db.Dispose();
    }
}
