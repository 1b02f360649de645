using Microsoft.SemanticKernel.ChatCompletion;
using valdetor.SemanticKernel.DataDesigner.Agents;

namespace valdetor.Tests.Llm;

public class ChatHistoryStoreTests
{
    [Fact]
    public async Task Legacy_session_is_imported_and_only_user_and_assistant_turns_reach_the_model()
    {
        var dir = Directory.CreateTempSubdirectory("h8chat").FullName;
        try
        {
            var json = Path.Combine(dir, "agent-session.json");
            await File.WriteAllTextAsync(json, """
                {"messages":[{"role":"User","content":"Which tables hold invoices?"},{"role":"tool","content":"x"},
                {"role":"assistant","content":"AP_INVOICE"},{"role":"user","content":"  "}]}
                """);
            using var store = new ChatHistoryStore(dir);
            await store.InitializeAsync();

            await store.ImportFromJsonSessionAsync(json, "agent");

            var session = await store.GetActiveSessionAsync("agent");
            Assert.Equal("Which tables hold invoices?", session!.Title);
            var history = await store.GetMessagesForLlmAsync(session.SessionId);
            Assert.Equal(new[] { AuthorRole.User, AuthorRole.Assistant }, history.Select(m => m.Role));
            Assert.Equal("AP_INVOICE", history[1].Content);
        }
        finally
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }
    }
}
