using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using valdetor.Blazor.Components.CompressedFileUpload.ServerAPI;
using valdetor.Engine.Storage;

namespace valdetor.Tests.Compress;

/// <summary>The compressed uploader's server side (069 ChunksManager): chunks are kept under the storage folder.</summary>
// One at a time: these set the storage folder.
[Collection("DatasetPipelineStatics")]
public class ChunksManagerTests
{
    private static HttpRequest Chunk(string basePath, string guid, byte[] bytes)
    {
        var context = new DefaultHttpContext();
        context.Request.Body = new MemoryStream(bytes);
        context.Request.Headers["x-file-guid"] = guid;
        context.Request.Headers["x-chunk-number"] = "0";
        context.Request.Headers["x-Base-Path"] = basePath;
        context.Request.Headers["x-md5-hash"] = Convert.ToHexString(MD5.HashData(bytes));
        return context.Request;
    }

    [Fact]
    public async Task ChunksAreWrittenAndJoinedInTheTenantTempFolderAndAFolderOutsideTheStorageIsRefused()
    {
        var storage = Directory.CreateTempSubdirectory("chunks-storage-").FullName;
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, storage);
        var temp = TenantStorageDirectory.GetTenantTempDirectory("acme");
        var guid = Guid.NewGuid().ToString();
        var manager = new ChunksManager();

        await manager.ReceiveFileChunkAsync(Chunk(temp, guid, Encoding.UTF8.GetBytes("case;activity")));
        var join = Chunk(temp, guid, Array.Empty<byte>());
        join.Headers["x-file-name"] = "log.csv";
        Assert.Equal("case;activity", File.ReadAllText(manager.JoinChunks(join)));

        var elsewhere = Directory.CreateTempSubdirectory("chunks-elsewhere-").FullName;
        await Assert.ThrowsAsync<ArgumentException>(() => manager.ReceiveFileChunkAsync(Chunk(elsewhere, guid, Encoding.UTF8.GetBytes("x"))));
        Assert.Empty(Directory.GetFileSystemEntries(elsewhere));
        var notes = Path.Combine(Directory.CreateDirectory(Path.Combine(elsewhere, guid)).FullName, "notes.txt");
        File.WriteAllText(notes, "kept");
        join.Headers["x-Base-Path"] = elsewhere;
        Assert.Throws<ArgumentException>(() => manager.JoinChunks(join));
        Assert.True(File.Exists(notes));
    }
}
