using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Docker.DotNet;
using Docker.DotNet.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services.AiInvestigation
{
    /// <summary>
    /// Talks to the local Docker daemon directly via the unix socket on Linux
    /// and the named pipe on Windows, bypassing the orchestrator.
    /// </summary>
    public class LocalDockerHost : IAiInvestigationContainerHost
    {
        private readonly Docker.DotNet.DockerClient _docker;
        private readonly HttpClient _http;
        private readonly ILogger<LocalDockerHost> _logger;
        private readonly string _agentImage;
        private readonly string _agentHostname;
        private readonly string _openAiKey;
        private readonly string _anthropicKey;
        private readonly string _agentModel;
        private readonly int _portStart;
        private readonly int _portEnd;

        // Process-static so the orphan sweep fires exactly once per Studio process
        // on the first StartAsync call.
        private static int _orphanSweepFired;

        // Host ports handed out in this process, by investigation, so two running investigations
        // never share one.
        private static readonly Dictionary<Guid, int> _ports = new();

        public LocalDockerHost(
            IHttpClientFactory httpFactory,
            IConfiguration config,
            ILogger<LocalDockerHost> logger)
        {
            _http = httpFactory.CreateClient("LocalDockerHost");
            // Five seconds bounds each health probe, so a hanging probe cannot use up much of the
            // 60-second start window.
            _http.Timeout = TimeSpan.FromSeconds(5);
            _logger = logger;

            _agentImage = config["AiInvestigation:AgentImage"] ?? "valdetor-agent-service-pi:1.0.0";
            // The hostname returned in AgentEndpoint.BaseUrl has to be an address that
            // resolves from Studio. For remote Docker, override via AiInvestigation:AgentHostname.
            _agentHostname = config["AiInvestigation:AgentHostname"] ?? "localhost";
            // Per-provider keys. pi-services use OPENAI_API_KEY, legacy agent-services use
            // ANTHROPIC_API_KEY; the image name decides which one is required.
            _openAiKey = config["AiInvestigation:OpenAiKey"] ?? Environment.GetEnvironmentVariable("OPENAI_API_KEY") ?? "";
            _anthropicKey = config["AiInvestigation:AnthropicKey"] ?? Environment.GetEnvironmentVariable("ANTHROPIC_API_KEY") ?? "";
            _agentModel = config["AiInvestigation:AgentModel"] ?? "gpt-5-mini";
            _portStart = int.TryParse(config["AiInvestigation:PortRangeStart"], out var ps) ? ps : 19001;
            _portEnd = int.TryParse(config["AiInvestigation:PortRangeEnd"], out var pe) ? pe : 19099;

            var endpoint = config["AiInvestigation:DockerEndpoint"];
            if (string.IsNullOrWhiteSpace(endpoint))
            {
                endpoint = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                    ? "npipe://./pipe/docker_engine"
                    : "unix:///var/run/docker.sock";
            }

            // A configured endpoint must be an absolute URI or the constructor throws, so the host
            // cannot be built at all.
            _docker = new DockerClientConfiguration(new Uri(endpoint)).CreateClient();
        }

        public async Task<AgentEndpoint> StartAsync(Guid aiInvestigationId, CancellationToken ct = default)
        {
            var containerName = ContainerName(aiInvestigationId);
            var port = ChoosePort(aiInvestigationId);

            // Fail fast on missing key, only for the provider this image will actually use.
            if (_agentImage.Contains("agent-service-pi", StringComparison.OrdinalIgnoreCase)
                && string.IsNullOrEmpty(_openAiKey))
            {
                throw new InvalidOperationException(
                    "OPENAI_API_KEY is not set. Configure AiInvestigation:OpenAiKey in appsettings " +
                    "or set the OPENAI_API_KEY environment variable before starting the agent.");
            }

            if (_agentImage.StartsWith("valdetor-agent-service:", StringComparison.OrdinalIgnoreCase)
                && string.IsNullOrEmpty(_anthropicKey))
            {
                throw new InvalidOperationException(
                    "ANTHROPIC_API_KEY is not set. Configure AiInvestigation:AnthropicKey in appsettings " +
                    "or set the ANTHROPIC_API_KEY environment variable before starting the agent.");
            }

            // One-time orphan sweep — fires on the first call into StartAsync for
            // this Studio process and removes any ai-* containers from a prior run.
            if (Interlocked.Exchange(ref _orphanSweepFired, 1) == 0)
            {
                try
                {
                    // The sweep removes every ai- container, including ones still in use by other
                    // investigations on the same daemon.
                    await CleanupOrphansAsync(ct);
                }
                catch (Exception ex)
                {
                    // Cleanup is best-effort. Don't let it block the user's start.
                    _logger.LogWarning(ex, "Orphan sweep failed; ignoring.");
                }
            }

            // Removal must come before create, because Docker rejects a second container with the
            // same name.
            await EnsureNoExistingContainerAsync(containerName, ct);
            await EnsureImagePresentAsync(_agentImage, ct);

            // pi-services listen on 8001 by convention, legacy agent-services on 8000.
            var containerPort = _agentImage.Contains("agent-service-pi", StringComparison.OrdinalIgnoreCase)
                ? 8001
                : 8000;
            var exposedKey = $"{containerPort}/tcp";

            // Pass both keys in the env; the model variable depends on the image.
            var env = new List<string>
            {
                "OPENAI_API_KEY=" + _openAiKey,
                "ANTHROPIC_API_KEY=" + _anthropicKey
            };
            if (_agentImage.Contains("agent-service-pi", StringComparison.OrdinalIgnoreCase))
                env.Add("PI_MODEL=" + _agentModel);
            else
                env.Add("CLAUDE_MODEL=" + _agentModel);

            // The host port is not checked against containers outside this process, so a clash
            // with one of those makes create or start fail.
            var create = await _docker.Containers.CreateContainerAsync(new CreateContainerParameters
            {
                Image = _agentImage,
                Name = containerName,
                Env = env,
                ExposedPorts = new Dictionary<string, EmptyStruct>
                {
                    [exposedKey] = default
                },
                HostConfig = new HostConfig
                {
                    PortBindings = new Dictionary<string, IList<PortBinding>>
                    {
                        [exposedKey] = new List<PortBinding>
                        {
                            new PortBinding { HostPort = port.ToString() }
                        }
                    },
                    RestartPolicy = new RestartPolicy { Name = RestartPolicyKind.No }
                }
            }, ct);

            // A container that fails to start is left created; the next start for the same id
            // removes it first.
            var started = await _docker.Containers.StartContainerAsync(create.ID, new ContainerStartParameters(), ct);
            if (!started)
            {
                throw new InvalidOperationException(
                    $"Docker refused to start container {containerName}.");
            }

            _logger.LogInformation(
                "Started local container {Name} on host port {Port}",
                containerName, port);

            var baseUrl = $"http://{_agentHostname}:{port}";

            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < deadline)
            {
                try
                {
                    var hr = await _http.GetAsync($"{baseUrl}/healthz", ct);
                    if (hr.IsSuccessStatusCode)
                        return new AgentEndpoint(baseUrl, containerName, port);
                }
                catch
                {
                    // not ready yet
                }
                await Task.Delay(500, ct);
            }

            // On timeout the started container is left running; a later StopAsync or the next
            // start for the same id removes it.
            throw new InvalidOperationException(
                $"Local agent {containerName} did not respond on {baseUrl}/healthz within 60s.");
        }

        public async Task<bool> StopAsync(Guid aiInvestigationId, CancellationToken ct = default)
        {
            var name = ContainerName(aiInvestigationId);
            var existing = await FindContainerAsync(name, ct);
            if (existing == null)
            {
                // A container that is already gone counts as stopped, so repeated calls succeed.
                lock (_ports) _ports.Remove(aiInvestigationId);
                return true;
            }

            try
            {
                // Stop errors are only logged, since the forced remove below also kills a running
                // container.
                await _docker.Containers.StopContainerAsync(
                    existing.ID,
                    new ContainerStopParameters { WaitBeforeKillSeconds = 5 },
                    ct);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Stop call failed for {Name}; proceeding to remove", name);
            }

            try
            {
                await _docker.Containers.RemoveContainerAsync(
                    existing.ID,
                    new ContainerRemoveParameters { Force = true },
                    ct);
                lock (_ports) _ports.Remove(aiInvestigationId);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Remove call failed for {Name}", name);
                return false;
            }
        }

        public async Task<ContainerState> GetStatusAsync(Guid aiInvestigationId, CancellationToken ct = default)
        {
            var name = ContainerName(aiInvestigationId);
            var c = await FindContainerAsync(name, ct);
            if (c == null)
                return new ContainerState("inactive");

            var port = ChoosePort(aiInvestigationId);
            var baseUrl = $"http://{_agentHostname}:{port}";

            // Only "running" maps to "active"; any other Docker state is passed through unchanged.
            var status = string.Equals(c.State, "running", StringComparison.OrdinalIgnoreCase)
                ? "active"
                : (c.State ?? "unknown");

            return new ContainerState(status, name, baseUrl);
        }

        private async Task<ContainerListResponse?> FindContainerAsync(string name, CancellationToken ct)
        {
            var list = await _docker.Containers.ListContainersAsync(
                new ContainersListParameters { All = true },
                ct);
            // Docker lists names with a leading slash, and both forms are matched.
            return list.FirstOrDefault(c => c.Names.Any(n => n == "/" + name || n == name));
        }

        private async Task EnsureNoExistingContainerAsync(string name, CancellationToken ct)
        {
            var existing = await FindContainerAsync(name, ct);
            if (existing == null)
                return;

            // Leftover from a previous run. Remove it before re-creating.
            _logger.LogInformation(
                "Container {Name} already exists ({State}); removing before recreate",
                name, existing.State);

            try
            {
                await _docker.Containers.RemoveContainerAsync(
                    existing.ID,
                    new ContainerRemoveParameters { Force = true },
                    ct);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not remove existing container {Name}", name);
                // Fall through; CreateContainerAsync will fail and the caller will see it.
            }
        }

        private async Task EnsureImagePresentAsync(string image, CancellationToken ct)
        {
            var images = await _docker.Images.ListImagesAsync(
                new ImagesListParameters { All = true },
                ct);

            // Only an exact repo:tag match counts, and the image is never pulled here.
            if (!images.Any(i => i.RepoTags != null && i.RepoTags.Contains(image)))
            {
                throw new InvalidOperationException(
                    $"Image '{image}' is not present on the local Docker daemon. " +
                    $"Pull it first: docker pull {image}");
            }
        }

        /// <summary>
        /// Walks every container whose name starts with <c>ai-</c>, force-removes
        /// it, and logs a summary of what was removed.
        /// </summary>
        private async Task CleanupOrphansAsync(CancellationToken ct)
        {
            var list = await _docker.Containers.ListContainersAsync(
                new ContainersListParameters { All = true },
                ct);

            var candidates = list
                .Where(c => c.Names.Any(n => n.StartsWith("/ai-", StringComparison.Ordinal)))
                .ToList();

            if (candidates.Count == 0)
            {
                _logger.LogInformation("AI Investigation orphan sweep: nothing to clean.");
                return;
            }

            var killed = new List<string>(candidates.Count);
            foreach (var c in candidates)
            {
                try
                {
                    await _docker.Containers.RemoveContainerAsync(
                        c.ID,
                        new ContainerRemoveParameters { Force = true },
                        ct);
                    killed.Add(c.Names.FirstOrDefault() ?? c.ID);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Could not remove orphan container {Id}", c.ID);
                }
            }

            _logger.LogInformation(
                "AI Investigation orphan sweep: removed {Count} stale containers ({Names}).",
                killed.Count, string.Join(", ", killed));
        }

        private static string ContainerName(Guid id) => $"ai-{id.ToString("N")[..12]}";

        /// <summary>
        /// The same aiInvestigationId keeps its host port until it is stopped; a new one takes the
        /// first port from its hash slot on that no other investigation holds (its hash slot when
        /// all are held).
        /// </summary>
        private int ChoosePort(Guid id)
        {
            var range = _portEnd - _portStart + 1;
            var hash = Math.Abs(id.GetHashCode());
            lock (_ports)
            {
                if (_ports.TryGetValue(id, out var held)) return held;
                for (var i = 0; i < range; i++)
                {
                    var port = _portStart + (hash % range + i) % range;
                    if (!_ports.ContainsValue(port)) return _ports[id] = port;
                }
            }
            return _portStart + (hash % range);
        }
    }
}
