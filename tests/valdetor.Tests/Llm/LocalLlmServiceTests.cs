using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.SemanticKernel.ChatCompletion;
using valdetor.LocalLlm;

namespace valdetor.Tests.Llm;

public class LocalLlmServiceTests
{
    [Fact]
    public async Task Without_a_model_file_nothing_loads_and_no_reply_is_made_up()
    {
        var config = new LocalLlmConfig { ModelDirectory = Path.Combine(Path.GetTempPath(), "h8-no-model") };
        using var service = new LocalLlmService(config, NullLogger<LocalLlmService>.Instance);

        Assert.Throws<FileNotFoundException>(service.LoadModel);
        var status = service.GetStatus();
        Assert.False(status.IsModelAvailable);
        Assert.False(status.IsModelLoaded);
        var history = new ChatHistory();
        history.AddUserMessage("list the tables");
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.GetChatMessageContentsAsync(history));
    }

    [Fact]
    public void Memory_check_needs_eight_gigabytes_free()
    {
        Assert.False(new MemoryStats { AvailableBytes = MemoryStats.RequiredBytesForModel - 1 }.HasEnoughForModel);
        Assert.True(new MemoryStats { AvailableBytes = MemoryStats.RequiredBytesForModel }.HasEnoughForModel);
    }

    [Fact]
    public void A_long_metadata_string_does_not_hide_the_keys_after_it()
    {
        var path = Path.Combine(Path.GetTempPath(), $"gguf-{Guid.NewGuid()}.gguf");
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            void WriteString(string text) { writer.Write((ulong)text.Length); writer.Write(System.Text.Encoding.UTF8.GetBytes(text)); }
            writer.Write("GGUF"u8.ToArray());
            writer.Write(3u);
            writer.Write(0UL);
            writer.Write(2UL);
            WriteString("general.description");
            writer.Write(8u);
            WriteString(new string('d', 2000));
            WriteString("general.architecture");
            writer.Write(8u);
            WriteString("llama");
        }

        var result = GgufValidator.Validate(path);
        File.Delete(path);

        Assert.Equal("llama", result.Architecture);
        Assert.True(result.IsSupported);
    }

    [Fact]
    public async Task A_partial_import_of_another_model_is_not_continued_by_the_next_import()
    {
        var config = new LocalLlmConfig { ModelDirectory = Path.Combine(Path.GetTempPath(), $"import-{Guid.NewGuid()}") };
        var manager = new LocalLlmModelManager(config, NullLogger<LocalLlmModelManager>.Instance);
        var first = Enumerable.Repeat((byte)1, 100).ToArray();
        var second = Enumerable.Repeat((byte)2, 300).ToArray();

        await manager.ImportFromGgufAsync(new MemoryStream(first[..40]), first.Length);
        await manager.ImportFromGgufAsync(new MemoryStream(second), second.Length);

        Assert.Equal(second, File.ReadAllBytes(config.ModelFilePath));
        Directory.Delete(config.ModelDirectory, true);
    }
}
