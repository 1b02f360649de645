using Stubs.OpenAiCompatible;
using valdetor.Api.Client;
using valdetor.Api.Client.Models;
using valdetor.Api.Dto;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Blocks;
using valdetor.Engine.Chatbot.OpenAI;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Tests.Database;
using BlockReturn = valdetor.Api.Client.Models.BlockReturn;

namespace valdetor.Tests.StudioApi;

/// <summary>
/// ChatBotClient (064): a prompt sent to the completion service (a local one here), its answer
/// made into a block, each stage recorded on the prompt's row of the database.
/// </summary>
// The client opens the database through the static connection string.
[Collection("DatasetPipelineStatics")]
public class ChatBotClientTests : IDisposable
{
    private readonly SqliteTestDatabase db = new();

    public ChatBotClientTests() => ValdetorDatabase.StaticConnectionString = db.ConnectionString;

    public void Dispose() => db.Dispose();

    private static Task<BlockReturn> Ask(string baseUrl, string prompt)
    {
        OpenAiHelper.BaseUrl = baseUrl;
        return new ChatBotClient("sk-local", "gpt-test").ExecuteChatBotBlockQuery(new BlockRequest { Prompt = prompt, ProductName = "Studio" });
    }

    [Fact]
    public async Task AnAnswerHoldingABlockComesBackAsThatBlockAndIsRecordedAsSuccess()
    {
        using var llm = new OpenAiCompatibleServer();

        // The local service echoes the prompt, so the answer is this filter's block language.
        var result = await Ask(llm.BaseUrl[..^"v1/".Length], """{"BlockTypeName":"FilterBlock","OperatorName":"FilterEventCountPerCase","MinCount":3,"MaxCount":3}""");

        Assert.Equal(ChatBotReturnStatus.Success, result.Status);
        var filter = Assert.IsType<FilterEventCountPerCase>(Assert.IsType<FilterBlock>(result.Block).Filter);
        Assert.Equal((3, 3), (filter.MinCount, filter.MaxCount));
        Assert.Equal("gpt-test", (string)Assert.Single(llm.Requests)["model"]!);
        var row = db.AsSystem().ChatbotResults.GetChatPromptById(result.ChatPromptId);
        Assert.Equal(("SUCCESS", "SUCCESS", "Studio"), (row.CompletionResult, row.EntityResult, row.RequestType));
        Assert.Equal(result.Block!.BlockId, row.EntityId);
    }

    [Fact]
    public async Task ARefusedPromptAndAFailingServiceGetTheirOwnStatuses()
    {
        using var llm = new OpenAiCompatibleServer();
        using var failing = new LocalApi((503, """{"error":"overloaded"}"""));

        var refused = await Ask(llm.BaseUrl[..^"v1/".Length], """{"BlockTypeName":"NotValid","OperatorName":"NotValid","BlockSettings":{}}""");
        var failed = await Ask(failing.BaseUrl, "keep long cases");

        Assert.Equal((ChatBotReturnStatus.DontUnderstand, "NotAValidPrompt"), (refused.Status, refused.ErrorMessage));
        Assert.Equal(ChatBotReturnStatus.ExternalApiError, failed.Status);
        Assert.Contains("overloaded", failed.ErrorMessage);
        var row = db.AsSystem().ChatbotResults.GetChatPromptById(failed.ChatPromptId);
        Assert.Equal(("keep long cases", "FAILURE"), (row.Prompt, row.CompletionResult));
    }
}
