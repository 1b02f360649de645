/*
 * Starts, stops and queries an agent container keyed by AI investigation id. StartAsync yields its
 * endpoint, StopAsync a success flag and GetStatusAsync its state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services.AiInvestigation
{
    public interface IAiInvestigationContainerHost
    {
        Task<AgentEndpoint> StartAsync(Guid aiInvestigationId, CancellationToken ct = default);
        Task<bool> StopAsync(Guid aiInvestigationId, CancellationToken ct = default);
        Task<ContainerState> GetStatusAsync(Guid aiInvestigationId, CancellationToken ct = default);
    }
}
