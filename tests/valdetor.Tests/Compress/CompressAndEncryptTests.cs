using System.Security.Cryptography;
using System.Text;
using valdetor.Compress;

namespace valdetor.Tests.Compress;

public class CompressAndEncryptTests
{
    private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("test key"));
    private static readonly byte[] Iv = MD5.HashData(Encoding.UTF8.GetBytes("test iv"));

    [Fact]
    public async Task PackedDatasetUnpacksToTheSameBytes()
    {
        var dataset = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("case1;A;2024-01-01\n", 500)));

        var packed = await CompressAndEncryptHelper.PackArrayToArrayAsync(dataset, Key, Iv);

        Assert.True(packed.Length < dataset.Length / 4, "a repetitive dataset is compressed before it is encrypted");
        Assert.Equal(packed, CompressAndEncryptHelper.PackArrayToArray(dataset, Key, Iv));
        Assert.Equal(dataset, CompressAndEncryptHelper.UnpackArray(packed, Key, Iv));
    }

    [Fact]
    public void UnpackingWithAnotherKeyFails()
    {
        var packed = CompressAndEncryptHelper.PackArrayToArray(Encoding.UTF8.GetBytes("secret rows"), Key, Iv);
        var otherKey = SHA256.HashData(Encoding.UTF8.GetBytes("other key"));

        Assert.ThrowsAny<Exception>(() => CompressAndEncryptHelper.UnpackArray(packed, otherKey, Iv));
    }
}
