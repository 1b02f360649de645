/*
 * Client contract for AI investigations in a tenant and project. It covers paged listing and CRUD,
 * dataset inputs, container start, stop and status, chat with the agent, and the produced reports
 * and files. Every call is scoped by tenant and project ids, plus the investigation id for
 * single-investigation work. Most calls return a nullable result or a bool, and all but
 * StreamEventsAsync take an optional cancellation token.
 */
using valdetor.Studio.Api.Dto.AiInvestigation;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services.AiInvestigation
{
    public interface IAiInvestigationService
    {
        /// <summary>
        /// Pages through the project's investigations using page and pageSize as given.
        /// </summary>
        Task<AiInvestigationListReturn?> ListAsync(Guid tenantId, Guid projectId, int page, int pageSize, CancellationToken cancellationToken = default);
        Task<AiInvestigationReturn?> GetAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);
        /// <summary>
        /// CreateAsync is the only call that takes a userId alongside its request.
        /// </summary>
        Task<AiInvestigationReturn?> CreateAsync(Guid tenantId, Guid projectId, Guid userId, CreateAiInvestigationRequest request, CancellationToken cancellationToken = default);
        Task<AiInvestigationReturn?> UpdateAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, UpdateAiInvestigationRequest request, CancellationToken cancellationToken = default);
        Task<bool> DeleteAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);

        Task<List<AiInvestigationInputReturn>?> GetInputsAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);
        /// <summary>
        /// The dataset ids go over as one list in a single call, with a bool for the outcome.
        /// </summary>
        Task<bool> ReplaceDatasetInputsAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, List<Guid> datasetIds, CancellationToken cancellationToken = default);
        Task<List<AvailableDatasetReturn>?> ListAvailableDatasetsAsync(Guid tenantId, Guid projectId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Refresh, status, start and stop all return AiInvestigationStatusReturn, so callers read
        /// the investigation state the same way after each.
        /// </summary>
        Task<AiInvestigationStatusReturn?> RefreshInputsAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);

        Task<AiInvestigationStatusReturn?> GetStatusAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);
        Task<AiInvestigationStatusReturn?> StartAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);
        Task<AiInvestigationStatusReturn?> StopAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);

        // Chat passthrough — controller proxies to the per-conversation agent container.
        Task<bool> SendMessageAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, ChatMessageRequest request, CancellationToken cancellationToken = default);
        Task<bool> CancelAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);
        Task<ChatHistoryReturn?> GetHistoryAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Events are handed to onEvent as strings together with a token. Unlike every other
        /// member, this cancellation token has no default and must be passed.
        /// </summary>
        Task StreamEventsAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, Func<string, CancellationToken, Task> onEvent, CancellationToken cancellationToken);

        /// <summary>
        /// Reports come back as AiReportReturn items, while other outputs arrive only as plain
        /// strings.
        /// </summary>
        Task<List<AiReportReturn>?> GetReportsAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);
        Task<List<string>?> GetOtherOutputFilesAsync(Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default);
    }
}
