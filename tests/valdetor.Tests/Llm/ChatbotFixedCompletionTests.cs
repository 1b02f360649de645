using valdetor.Engine.Blocks;
using valdetor.Engine.Chatbot.OpenAI;
using valdetor.Engine.FilterAndCalculator.Filter.Event;

namespace valdetor.Tests.Llm;

[Collection("DatasetPipelineStatics")]
public class ChatbotFixedCompletionTests
{
    [Fact]
    public async Task FixedCompletionForAPromptBecomesAFilterBlock()
    {
        const string prompt = "keep cases with three events";
        OpenAiHelper.BaseUrl = "http://127.0.0.1:9/";
        ValdetorChatFixedCompletion.Instance = new ValdetorChatFixedCompletion(new Dictionary<string, string>
        {
            [prompt] = """{"BlockTypeName":"FilterBlock","OperatorName":"FilterEventCountPerCase","MinCount":3,"MaxCount":3}"""
        });
        try
        {
            var result = await new OpenAiHelper().GetCompletionAsync(prompt, "model");
            var block = result.GetBlock();

            Assert.True(block.Success, block.ErrorMessage);
            var filter = Assert.IsType<FilterEventCountPerCase>(Assert.IsType<FilterBlock>(block.Block).Filter);
            Assert.Equal((3, 3), (filter.MinCount, filter.MaxCount));
        }
        finally
        {
            ValdetorChatFixedCompletion.Instance = null;
        }
    }
}
