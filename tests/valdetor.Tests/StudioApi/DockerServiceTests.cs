using valdetor.Services.Docker;

namespace valdetor.Tests.StudioApi;

/// <summary>DockerService (106) on a machine where no Docker engine runs.</summary>
public class DockerServiceTests
{
    [Fact]
    public async Task WithNoEngineTheServiceReportsItUnavailableAndItsCallsFail()
    {
        using var docker = new DockerService();

        Assert.Equal("unix:///var/run/docker.sock", docker.CurrentEndpointUrl);
        Assert.False(await docker.IsDaemonAvailableAsync());
        await Assert.ThrowsAnyAsync<Exception>(() => docker.ListContainersAsync(includeStopped: true));

        docker.UpdateEndpoint("tcp://127.0.0.1:9");
        Assert.Equal("tcp://127.0.0.1:9", docker.CurrentEndpointUrl);
        Assert.False(await docker.IsDaemonAvailableAsync());
        Assert.Throws<ArgumentException>(() => docker.UpdateEndpoint("not a uri"));
        Assert.Equal("tcp://127.0.0.1:9", docker.CurrentEndpointUrl);
    }
}
