using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services.AiInvestigation
{
    /// <summary>
    /// Thin HTTP client for the consolidated valdetor-orchestrator.
    /// Talks to <c>POST /containers/{name}/start</c>, <c>DELETE /containers/{name}</c>,
    /// and <c>GET /containers/{name}</c>.
    /// </summary>
    public class HttpOrchestratorHost : IAiInvestigationContainerHost
    {
        private readonly HttpClient _http;
        private readonly ILogger<HttpOrchestratorHost> _logger;
        private readonly string _orchestratorUrl;
        private readonly string _agentImage;
        private readonly string _agentHostname;
        private readonly string _openAiKey;
        private readonly int _portStart;
        private readonly int _portEnd;

        // Host ports handed out in this process, by investigation, so two running investigations
        // never share one.
        private static readonly Dictionary<Guid, int> _ports = new();

        public HttpOrchestratorHost(
            IHttpClientFactory httpFactory,
            IConfiguration config,
            ILogger<HttpOrchestratorHost> logger)
        {
            _http = httpFactory.CreateClient("HttpOrchestratorHost");
            // The two-minute timeout covers each single request, including each health probe, so
            // one hanging probe can push the loop well past its 60-second deadline.
            _http.Timeout = TimeSpan.FromMinutes(2);
            _logger = logger;

            // Configuration values with defaults for running outside a configured environment.
            _orchestratorUrl = config["AiInvestigation:OrchestratorUrl"] ?? "http://docker-host.example:18000";
            _agentImage = config["AiInvestigation:AgentImage"] ?? "valdetor-agent-service-pi:1.0.0";
            _agentHostname = config["AiInvestigation:AgentHostname"] ?? "docker-host.example";
            _openAiKey = config["AiInvestigation:OpenAiKey"] ?? "";
            // A missing or non-numeric range value falls back to the default on its own, so one
            // configured bound can be paired with the other's default.
            _portStart = int.TryParse(config["AiInvestigation:PortRangeStart"], out var ps) ? ps : 19001;
            _portEnd = int.TryParse(config["AiInvestigation:PortRangeEnd"], out var pe) ? pe : 19099;
        }

        public async Task<AgentEndpoint> StartAsync(Guid aiInvestigationId, CancellationToken ct = default)
        {
            var containerName = ContainerName(aiInvestigationId);
            // The port starts at the id hash and moves on past ports other investigations hold; the
            // default range of 19001 to 19099 gives 99 slots.
            var port = ChoosePort(aiInvestigationId);
            var body = new
            {
                image = _agentImage,
                ports = new Dictionary<string, int> { ["8001/tcp"] = port },
                env = new Dictionary<string, string>
                {
                    ["OPENAI_API_KEY"] = _openAiKey,
                    ["PI_MODEL"] = "gpt-5-mini",
                },
            };

            var resp = await _http.PostAsJsonAsync(
                $"{_orchestratorUrl}/containers/{containerName}/start", body, ct);
            // A non-success reply from the orchestrator throws here, before any health polling
            // starts.
            resp.EnsureSuccessStatusCode();

            // baseUrl as seen on Studio's network: the configured agent host plus the
            // published host port, not an internal container alias.
            var baseUrl = $"http://{_agentHostname}:{port}";

            // Poll the health endpoint until the agent answers or the deadline passes.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            // The deadline is checked only before each probe, and a cancelled token ends the wait
            // with an exception rather than the timeout message.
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
                    // not ready yet — keep polling
                }
                await Task.Delay(500, ct);
            }

            throw new InvalidOperationException(
                $"Agent {containerName} did not respond on {baseUrl}/healthz within 60s.");
        }

        public async Task<bool> StopAsync(Guid aiInvestigationId, CancellationToken ct = default)
        {
            var name = ContainerName(aiInvestigationId);
            var req = new HttpRequestMessage(HttpMethod.Delete, $"{_orchestratorUrl}/containers/{name}");
            var resp = await _http.SendAsync(req, ct);
            if (resp.IsSuccessStatusCode)
                lock (_ports) _ports.Remove(aiInvestigationId);
            return resp.IsSuccessStatusCode;
        }

        public async Task<ContainerState> GetStatusAsync(Guid aiInvestigationId, CancellationToken ct = default)
        {
            var name = ContainerName(aiInvestigationId);
            try
            {
                var resp = await _http.GetAsync($"{_orchestratorUrl}/containers/{name}", ct);
                // A 404 means the orchestrator holds no such container, so it is reported as
                // "inactive" without a name or URL.
                if (resp.StatusCode == HttpStatusCode.NotFound)
                    return new ContainerState("inactive");

                resp.EnsureSuccessStatusCode();
                var json = await resp.Content.ReadAsStringAsync(ct);
                using var doc = JsonDocument.Parse(json);
                var status = doc.RootElement.TryGetProperty("status", out var s)
                    ? s.GetString() ?? "unknown"
                    : "unknown";

                // Reconstruct endpoint metadata for callers that need it. Same hostname as
                // StartAsync above.
                var port = ChoosePort(aiInvestigationId);
                var baseUrl = $"http://{_agentHostname}:{port}";
                return new ContainerState(status, name, baseUrl);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Status check failed for {Name}", name);
                // Any failure, including a bad JSON body or a non-404 error status, is reported as
                // "error" and not thrown.
                return new ContainerState("error", name);
            }
        }

        /// <summary>
        /// The name keeps the first 12 hex digits of the id, so two ids sharing that prefix map to
        /// the same container.
        /// </summary>
        private static string ContainerName(Guid id) => $"ai-{id.ToString("N")[..12]}";

        /// <summary>
        /// Port assignment within the configured range: the same aiInvestigationId keeps its host
        /// port until it is stopped, and a new one takes the first port from its hash slot on that
        /// no other investigation holds (its hash slot when all are held).
        /// </summary>
        private int ChoosePort(Guid id)
        {
            var range = _portEnd - _portStart + 1;
            // Math.Abs throws OverflowException when the hash equals int.MinValue. The remainder
            // assumes end is at least start; with end below start the range is zero or negative.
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
