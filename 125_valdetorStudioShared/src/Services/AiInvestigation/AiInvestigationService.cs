/*
 * Manages tenant- and project-scoped AI investigation rows, their dataset and supporting-file
 * inputs, the sandbox container that runs an agent for each one, and the chat and report traffic
 * with that agent. Most public methods that take an investigation id first load the row by
 * investigation and project id, and treat a tenant mismatch like a missing row, returning null,
 * false, an empty list or a not_found status. Container state is read from the host on each call.
 * Its BaseUrl is the address handed to the agent client, and an empty BaseUrl stops chat, history,
 * streaming and report reconciliation before the agent is called. Reports the agent lists are
 * copied into report rows whenever reports are read.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Api.Dto.AiInvestigation;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services.AiInvestigation
{
    /// <summary>
    /// CRUD for AI Investigations, inputs, container lifecycle, chat relay, and reports.
    /// </summary>
    public class AiInvestigationService : IAiInvestigationService
    {
        private readonly AiInvestigationRepository _repo;
        private readonly AiInvestigationInputRepository _inputRepo;
        private readonly AiReportRepository _reportRepo;
        /// <summary>
        /// Owns the sandbox containers keyed by investigation id; its status supplies the BaseUrl
        /// and ContainerName that the agent calls and the returned statuses use.
        /// </summary>
        private readonly IAiInvestigationContainerHost _host;
        /// <summary>
        /// Calls the agent over HTTP; every call is given the BaseUrl read from _host just before
        /// it.
        /// </summary>
        private readonly AgentApiClient _agent;
        /// <summary>
        /// Pushes the staged project state into a started container; within this class it is used
        /// only from StartAsync.
        /// </summary>
        private readonly SandboxUploader _uploader;
        /// <summary>
        /// Supplies dataset names for input display labels and for the dataset picker list.
        /// </summary>
        private readonly DatasetService _datasetService;
        private readonly ILogger<AiInvestigationService> _logger;

        /// <summary>
        /// Only stores its dependencies; nothing is called at construction.
        /// </summary>
        public AiInvestigationService(
            AiInvestigationRepository repo,
            AiInvestigationInputRepository inputRepo,
            AiReportRepository reportRepo,
            IAiInvestigationContainerHost host,
            AgentApiClient agent,
            SandboxUploader uploader,
            DatasetService datasetService,
            ILogger<AiInvestigationService> logger)
        {
            _repo = repo;
            _inputRepo = inputRepo;
            _reportRepo = reportRepo;
            _host = host;
            _agent = agent;
            _uploader = uploader;
            _datasetService = datasetService;
            _logger = logger;
        }

        public async Task<AiInvestigationListReturn> ListAsync(
            Guid tenantId, Guid projectId, int page, int pageSize, CancellationToken cancellationToken = default)
        {
            var all = await _repo.ListByProjectAsync(projectId);
            // Pages in memory after loading every investigation of the project. A page below 1 is
            // treated as 1, so page 3 with pageSize 20 skips 40 rows and takes 20, and page 0
            // returns the first 20.
            var paged = all
                .Where(i => i.TenantId == tenantId)
                .Skip((Math.Max(page, 1) - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            // ToDto awaits two count queries per row, so rows are converted one at a time, in
            // paged order.
            var dtos = new System.Collections.Generic.List<AiInvestigationReturn>(paged.Count);
            foreach (var entity in paged)
            {
                dtos.Add(await ToDto(entity));
            }

            // Page is echoed as passed in, even when it was below 1 and treated as page 1 above.
            return new AiInvestigationListReturn
            {
                Investigations = dtos,
                TotalCount = all.Count,
                Page = page,
                PageSize = pageSize
            };
        }

        public async Task<AiInvestigationReturn> GetAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            var row = await _repo.GetAsync(aiInvestigationId, projectId);
            // A row from another tenant is reported as null, the same as a missing row, so callers
            // cannot tell the two apart.
            if (row == null || row.TenantId != tenantId) return null;
            return await ToDto(row);
        }

        public async Task<AiInvestigationReturn> CreateAsync(
            Guid tenantId, Guid projectId, Guid userId, CreateAiInvestigationRequest request,
            CancellationToken cancellationToken = default)
        {
            // SandboxPath gets a fresh Guid in N format, 32 hex digits with no hyphens, so each
            // investigation gets its own /work/ai-... directory; UpdateAsync never changes it.
            var entity = new TblAiInvestigation
            {
                TenantId = tenantId,
                ProjectId = projectId,
                Name = request.Name,
                Description = request.Description,
                ReportingPackage = request.ReportingPackage,
                SandboxPath = $"/work/ai-{Guid.NewGuid():N}",
                AgentBackend = request.AgentBackend,
                AgentModel = request.AgentModel,
                CreatedBy = userId
            };

            // A null from the repository becomes an exception rather than a null return, unlike
            // the lookups, which use null for not found.
            var created = await _repo.CreateAsync(entity)
                ?? throw new InvalidOperationException("Failed to create AI Investigation row.");

            // Inputs (if any) get attached in the same request.
            if (request.Inputs != null && request.Inputs.Count > 0)
            {
                // Inputs reference the id the repository assigned, so they can only be built after
                // the row is created.
                var inputs = request.Inputs.Select(ri => new TblAiInvestigationInput
                {
                    AiInvestigationId = created.AiInvestigationId,
                    InputType = ri.InputType,
                    DatasetId = ri.DatasetId,
                    SupportingFileId = ri.SupportingFileId
                }).ToList();
                await _inputRepo.ReplaceForInvestigationAsync(created.AiInvestigationId, inputs);
            }

            return await ToDto(created);
        }

        public async Task<AiInvestigationReturn> UpdateAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, UpdateAiInvestigationRequest request,
            CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            // The check below compares against DateModified, or DateCreated for a row never
            // modified. ToDto uses the same fallback, so a client echoing the DTO value matches.
            // Up to 1 ms of drift is allowed: a stored 10:00:00.000 against a sent 10:00:00.0005
            // passes, against 10:00:00.003 it fails. A failure returns null, as a missing or
            // other-tenant row does, and omitting DateModified skips the check.
            if (existing == null || existing.TenantId != tenantId) return null;

            // Optimistic concurrency: caller carries the DateModified it loaded; a
            // mismatch means someone else has since saved this row.
            if (request.DateModified.HasValue &&
                Math.Abs(((existing.DateModified ?? existing.DateCreated) - request.DateModified.Value).TotalMilliseconds) > 1)
            {
                // Stale write.
                return null;
            }

            // A null field means leave unchanged, so none of these properties can be cleared to
            // null here; an empty string does overwrite.
            if (request.Name != null) existing.Name = request.Name;
            if (request.Description != null) existing.Description = request.Description;
            if (request.AgentBackend != null) existing.AgentBackend = request.AgentBackend;
            if (request.AgentModel != null) existing.AgentModel = request.AgentModel;
            if (request.ReportingPackage != null) existing.ReportingPackage = request.ReportingPackage;

            // If the repository returns null, the in-memory entity with the applied changes is
            // used for the DTO instead.
            var saved = await _repo.UpdateAsync(existing) ?? existing;

            // Inputs are replaced wholesale when provided.
            if (request.Inputs != null)
            {
                // Unlike CreateAsync, an empty but non-null Inputs list still reaches the replace
                // call, so an empty list and a null list mean different things.
                var inputs = request.Inputs.Select(ri => new TblAiInvestigationInput
                {
                    AiInvestigationId = aiInvestigationId,
                    InputType = ri.InputType,
                    DatasetId = ri.DatasetId,
                    SupportingFileId = ri.SupportingFileId
                }).ToList();
                await _inputRepo.ReplaceForInvestigationAsync(aiInvestigationId, inputs);
            }

            return await ToDto(saved);
        }

        public async Task<bool> DeleteAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            // The stop call that follows swallows every exception, cancellation included, so
            // deletion still happens when the host fails or the container is already gone.
            if (existing == null || existing.TenantId != tenantId) return false;

            // Stop the sandbox first so we don't leak a container pointing at a deleted row.
            try { await _host.StopAsync(aiInvestigationId, cancellationToken); }
            catch { /* swallow — best effort before deletion */ }

            // The project id is passed again so the delete is scoped like the lookup.
            return await _repo.DeleteAsync(aiInvestigationId, projectId);
        }

        public async Task<System.Collections.Generic.List<AiInvestigationInputReturn>> GetInputsAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            // Not found and other tenant both yield an empty list, which looks the same as an
            // investigation with no inputs.
            if (existing == null || existing.TenantId != tenantId) return new System.Collections.Generic.List<AiInvestigationInputReturn>();

            var rows = await _inputRepo.ListByInvestigationAsync(aiInvestigationId);
            // DisplayName costs one GetDataset call per row with a DatasetId; rows without one,
            // such as supporting files, get null.
            return rows.Select(r => new AiInvestigationInputReturn
            {
                InputId = r.InputId,
                AiInvestigationId = r.AiInvestigationId,
                InputType = r.InputType,
                DatasetId = r.DatasetId,
                SupportingFileId = r.SupportingFileId,
                DisplayName = ResolveInputDisplayName(r.DatasetId),
                LastSeenHash = r.LastSeenHash,
                LastSyncedAt = r.LastSyncedAt,
                DateCreated = r.DateCreated
            }).ToList();
        }

        public async Task<bool> ReplaceDatasetInputsAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId,
            System.Collections.Generic.List<Guid> datasetIds, CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            if (existing == null || existing.TenantId != tenantId) return false;

            // Replace only the dataset rows; preserve supporting_file rows so users
            // can pick new datasets from the picker without losing previously-uploaded files.
            var existingRows = await _inputRepo.ListByInvestigationAsync(aiInvestigationId);
            // Only rows typed supporting_file, in any letter case, survive; dataset rows and rows
            // of any other type are dropped. For example, ids [A, A, B] with existing rows dataset
            // C and supporting_file F give dataset A, dataset B, supporting_file F.
            var preservedSupport = existingRows.Where(r => string.Equals(r.InputType, "supporting_file", StringComparison.OrdinalIgnoreCase)).ToList();

            var combined = new System.Collections.Generic.List<TblAiInvestigationInput>(datasetIds.Count + preservedSupport.Count);
            // Distinct drops repeated ids so the same dataset is not attached twice.
            foreach (var datasetId in datasetIds.Distinct())
            {
                combined.Add(new TblAiInvestigationInput
                {
                    AiInvestigationId = aiInvestigationId,
                    InputType = "dataset",
                    DatasetId = datasetId
                });
            }
            foreach (var preserved in preservedSupport)
            {
                // Kept rows are rebuilt from InputType and SupportingFileId only, so their
                // LastSeenHash and LastSyncedAt are not carried into the new rows.
                combined.Add(new TblAiInvestigationInput
                {
                    AiInvestigationId = aiInvestigationId,
                    InputType = preserved.InputType,
                    SupportingFileId = preserved.SupportingFileId
                });
            }

            // Dataset and kept supporting-file rows are written in one replace call, and its
            // result is returned as is.
            return await _inputRepo.ReplaceForInvestigationAsync(aiInvestigationId, combined);
        }

        public Task<System.Collections.Generic.List<AvailableDatasetReturn>> ListAvailableDatasetsAsync(
            Guid tenantId, Guid projectId, CancellationToken cancellationToken = default)
        {
            // The dataset service call is synchronous, so the result is wrapped in an already
            // completed Task.
            var datasets = _datasetService.GetAllDatasetsWithEnrichmentByProjectId(projectId);
            // Newest first. Rows with a null DateModified sort last in descending order, because
            // null compares lowest, and are reported as DateTime.MinValue.
            var dtos = datasets
                .OrderByDescending(d => d.DateModified)
                .Select(d => new AvailableDatasetReturn
                {
                    DatasetId = d.DatasetId,
                    Name = d.DatasetName,
                    DateModified = d.DateModified ?? DateTime.MinValue
                })
                .ToList();
            return Task.FromResult(dtos);
        }

        /// <summary>
        /// Refreshing performs no sync of its own; it returns the same snapshot as GetStatusAsync,
        /// including not_found for a missing or other-tenant row.
        /// </summary>
        public Task<AiInvestigationStatusReturn> RefreshInputsAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            // Returns a status snapshot.
            return GetStatusAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
        }

        /// <summary>
        /// Resolves a friendly display label for an input row.
        /// Datasets use the DatasetName; supporting files return null and let
        /// the Blazor side resolve the filename.
        /// </summary>
        private string ResolveInputDisplayName(Guid? datasetId)
        {
            // Only DatasetId decides the label; if GetDataset returns null, the label is null as
            // well.
            if (datasetId.HasValue)
            {
                var dataset = _datasetService.GetDataset(datasetId.Value);
                return dataset?.DatasetName;
            }
            return null;
        }

        public async Task<AiInvestigationStatusReturn> GetStatusAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            // Missing or other-tenant rows give a not_found status object rather than null, so
            // callers always get a State to show.
            if (existing == null || existing.TenantId != tenantId)
            {
                return new AiInvestigationStatusReturn
                {
                    AiInvestigationId = aiInvestigationId,
                    State = "not_found"
                };
            }

            // State and ContainerName come live from the host, while backend, model and start time
            // come from the database row.
            var state = await _host.GetStatusAsync(aiInvestigationId, cancellationToken);
            // pi and gpt-5-mini are reported when the row leaves backend or model null; StartAsync
            // reports the same fallbacks.
            return new AiInvestigationStatusReturn
            {
                AiInvestigationId = aiInvestigationId,
                State = state.State,
                ContainerName = state.ContainerName,
                ResolvedBackend = existing.AgentBackend ?? "pi",
                ResolvedModel = existing.AgentModel ?? "gpt-5-mini",
                StartedAt = existing.LastRunStartedAt
            };
        }

        public async Task<AiInvestigationStatusReturn> StartAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            if (existing == null || existing.TenantId != tenantId)
            {
                return new AiInvestigationStatusReturn
                {
                    AiInvestigationId = aiInvestigationId,
                    State = "not_found"
                };
            }

            // The host start runs before any database change, so if it throws, the row keeps its
            // previous run status.
            var endpoint = await _host.StartAsync(aiInvestigationId, cancellationToken);

            // The run is marked running and saved before the upload, so an upload failure below
            // leaves the row as running.
            existing.LastRunStartedAt = DateTime.UtcNow;
            existing.LastRunStatus = "running";
            await _repo.UpdateAsync(existing);

            // First boot has an empty /work; push the current state immediately so the
            // agent sees the staged project state before the user sends a chat turn.
            try
            {
                // Any failure, cancellation included, is logged and swallowed, and the method
                // still reports the investigation as active.
                await _uploader.EnsureUploadedAsync(endpoint.BaseUrl, tenantId, aiInvestigationId, cancellationToken);
            }
            catch (Exception uploadEx)
            {
                _logger.LogWarning(uploadEx, "Upload after start failed");
            }

            // State is set to active directly rather than read back from the host; ContainerName
            // comes from the endpoint the host returned.
            return new AiInvestigationStatusReturn
            {
                AiInvestigationId = aiInvestigationId,
                State = "active",
                ContainerName = endpoint.ContainerName,
                ResolvedBackend = existing.AgentBackend ?? "pi",
                ResolvedModel = existing.AgentModel ?? "gpt-5-mini",
                StartedAt = existing.LastRunStartedAt
            };
        }

        public async Task<AiInvestigationStatusReturn> StopAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            if (existing == null || existing.TenantId != tenantId)
            {
                return new AiInvestigationStatusReturn
                {
                    AiInvestigationId = aiInvestigationId,
                    State = "not_found"
                };
            }

            // Unlike in DeleteAsync, a failure here propagates, and the row is then not marked
            // stopped.
            await _host.StopAsync(aiInvestigationId, cancellationToken);

            existing.LastRunStatus = "stopped";
            existing.LastRunFinishedAt = DateTime.UtcNow;
            await _repo.UpdateAsync(existing);

            // The inactive result carries no ContainerName or StartedAt, although LastRunStartedAt
            // stays on the row.
            return new AiInvestigationStatusReturn
            {
                AiInvestigationId = aiInvestigationId,
                State = "inactive"
            };
        }

        public async Task<bool> SendMessageAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, ChatMessageRequest request,
            CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            if (existing == null || existing.TenantId != tenantId) return false;

            // The base URL is looked up on every message; an empty one returns false without
            // calling the agent.
            var state = await _host.GetStatusAsync(aiInvestigationId, cancellationToken);
            if (string.IsNullOrEmpty(state.BaseUrl)) return false;
            return await _agent.SendMessageAsync(state.BaseUrl, request.Content, cancellationToken);
        }

        public async Task<bool> CancelAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            if (existing == null || existing.TenantId != tenantId) return false;

            // Same guards as SendMessageAsync; false covers not found, no base URL and whatever
            // the agent client returns.
            var state = await _host.GetStatusAsync(aiInvestigationId, cancellationToken);
            if (string.IsNullOrEmpty(state.BaseUrl)) return false;
            return await _agent.CancelAsync(state.BaseUrl, cancellationToken);
        }

        public async Task<ChatHistoryReturn> GetHistoryAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            if (existing == null || existing.TenantId != tenantId)
            {
                // History falls back to an empty list with no PendingAsk for a missing row, and
                // below for an empty base URL.
                return new ChatHistoryReturn { Messages = new System.Collections.Generic.List<ChatHistoryMessage>() };
            }

            var state = await _host.GetStatusAsync(aiInvestigationId, cancellationToken);
            if (string.IsNullOrEmpty(state.BaseUrl))
            {
                return new ChatHistoryReturn { Messages = new System.Collections.Generic.List<ChatHistoryMessage>() };
            }

            var agentHistory = await _agent.GetHistoryAsync(state.BaseUrl, cancellationToken);
            // A null history from the agent counts as no messages. Messages without a timestamp
            // get the current UTC time, so their timestamps change on every call.
            var messages = (agentHistory?.Messages ?? new System.Collections.Generic.List<AgentHistoryMessage>())
                .Select(m => new ChatHistoryMessage
                {
                    Role = m.Role,
                    Content = m.Content,
                    Timestamp = m.Timestamp ?? DateTime.UtcNow
                })
                .ToList();

            // Detect "agent called mpie_ask_user and is still awaiting". The agent's
            // ask_user tool returns terminate=true with an MPIE_REQUEST text block, so
            // the trace's last assistant message carries that block. We surface it
            // here so the chat page can render Choice bubbles after a refresh.
            PendingAskUser pending = null;
            // lastUserIdx ends at the most recent user message, or stays -1 when there is none, so
            // only messages after the user's last turn are searched.
            int lastUserIdx = -1;
            for (int i = messages.Count - 1; i >= 0; i--)
            {
                if (string.Equals(messages[i].Role, "user", StringComparison.OrdinalIgnoreCase))
                {
                    lastUserIdx = i;
                    break;
                }
            }
            // Searches role agent messages from newest to oldest, and the first one holding a
            // valid block wins. For [user, agent(ask), agent(text)], lastUserIdx is 0, index 2 has
            // no block and index 1 gives the pending question. For [user, agent(ask), user],
            // lastUserIdx is 2 and nothing is pending.
            for (int i = messages.Count - 1; i > lastUserIdx; i--)
            {
                if (string.Equals(messages[i].Role, "agent", StringComparison.OrdinalIgnoreCase))
                {
                    pending = TryExtractAskUser(messages[i].Content);
                    if (pending != null) break;
                }
            }

            return new ChatHistoryReturn { Messages = messages, PendingAsk = pending };
        }

        /// <summary>
        /// Parses an MPIE_REQUEST {type: ask_user, question, choices} block from a
        /// message body. Tolerates leading whitespace and additional text before the
        /// block. Returns null if no matching block is found.
        /// </summary>
        private static PendingAskUser TryExtractAskUser(string content)
        {
            // Null or empty content means no pending question.
            if (string.IsNullOrEmpty(content)) return null;

            // Scan line-by-line for a line starting with "MPIE_REQUEST".
            var lines = content.Split('\n');
            // Splitting on the newline character leaves any carriage return at the line end, which
            // JSON parsing accepts as trailing whitespace. The whole JSON object must sit on the
            // marker's line, because later lines are not joined.
            foreach (var raw in lines)
            {
                var line = raw.TrimStart();
                if (!line.StartsWith("MPIE_REQUEST", StringComparison.Ordinal)) continue;
                var jsonStart = line.Substring("MPIE_REQUEST".Length).TrimStart();
                // Only whitespace may come between the marker and the opening brace; anything else
                // skips the line.
                if (jsonStart.Length == 0 || jsonStart[0] != '{') continue;
                try
                {
                    using var doc = System.Text.Json.JsonDocument.Parse(jsonStart);
                    var root = doc.RootElement;
                    if (!root.TryGetProperty("type", out var typeProp)) continue;
                    // A type that is not a JSON string makes GetString throw, and the catch below
                    // then skips the line; a JSON null type is simply not equal.
                    if (!string.Equals(typeProp.GetString(), "ask_user", StringComparison.Ordinal)) continue;

                    var question = root.TryGetProperty("question", out var q) ? q.GetString() ?? "" : "";
                    var choices = new System.Collections.Generic.List<string>();
                    if (root.TryGetProperty("choices", out var c) && c.ValueKind == System.Text.Json.JsonValueKind.Array)
                    {
                        foreach (var ch in c.EnumerateArray())
                        {
                            // A null or empty choice is dropped. A number or other non-string
                            // choice makes GetString throw, and the catch discards the whole line.
                            var s = ch.GetString();
                            if (!string.IsNullOrEmpty(s)) choices.Add(s);
                        }
                    }
                    // A block without a question is ignored even if it has choices, and scanning
                    // moves on to later lines.
                    if (string.IsNullOrEmpty(question)) continue;
                    // Choices may be empty; the first qualifying line in the message is returned.
                    return new PendingAskUser { Question = question, Choices = choices };
                }
                catch
                {
                    // Malformed JSON in this line; keep scanning.
                }
            }
            return null;
        }

        public async Task StreamEventsAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId,
            Func<string, CancellationToken, Task> onEvent,
            CancellationToken cancellationToken)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            if (existing == null || existing.TenantId != tenantId)
            {
                // Errors are sent as complete server-sent event frames, an event line and a data
                // line ended by a blank line, so the caller's stream can pass them through
                // unchanged.
                await onEvent("event: error\ndata: {\"message\":\"not found\"}\n\n", cancellationToken);
                return;
            }

            var state = await _host.GetStatusAsync(aiInvestigationId, cancellationToken);
            if (string.IsNullOrEmpty(state.BaseUrl))
            {
                await onEvent("event: error\ndata: {\"message\":\"container not running\"}\n\n", cancellationToken);
                return;
            }

            using var response = await _agent.OpenStreamAsync(state.BaseUrl, cancellationToken);
            // A non-success response ends the method without writing any event to the caller.
            if (!response.IsSuccessStatusCode) return;

            using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
            using var reader = new System.IO.StreamReader(stream);

            // Chunks of up to 4096 characters are relayed as read, not split on event boundaries,
            // so one event can span several onEvent calls and one call can hold several events.
            var buf = new char[4096];
            while (!cancellationToken.IsCancellationRequested)
            {
                var read = await reader.ReadAsync(buf, cancellationToken);
                // A zero-length read means the agent's stream has ended.
                if (read == 0) break;
                await onEvent(new string(buf, 0, read), cancellationToken);
            }
        }

        public async Task<System.Collections.Generic.List<AiReportReturn>> GetReportsAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            var existing = await _repo.GetAsync(aiInvestigationId, projectId);
            // Missing or other-tenant rows return an empty list before any agent call.
            if (existing == null || existing.TenantId != tenantId) return new System.Collections.Generic.List<AiReportReturn>();

            // Reconciling first lets reports the agent has published since the last read show up
            // in the list below; it does nothing when the host gives no base URL.
            await ReconcileReportsFromAgentAsync(aiInvestigationId, cancellationToken);

            var rows = await _reportRepo.ListByInvestigationAsync(aiInvestigationId);
            // DateModified falls back to DateCreated for rows never modified.
            return rows.Select(r => new AiReportReturn
            {
                AiReportId = r.AiReportId,
                AiInvestigationId = r.AiInvestigationId,
                Name = r.Name,
                HtmlPath = r.HtmlPath,
                DateCreated = r.DateCreated,
                DateModified = r.DateModified ?? r.DateCreated
            }).ToList();
        }

        /// <summary>
        /// The agent registers every report it publishes (including ones surfaced via
        /// the display_csv_table / display_html_page tools), independent of the chat
        /// envelope. Pull that list and make sure each filename has a TblAiReport row,
        /// so reports from any tool reach the dropdown — not just publish_report ones.
        /// </summary>
        private async Task ReconcileReportsFromAgentAsync(Guid aiInvestigationId, CancellationToken ct)
        {
            // Without a base URL the agent cannot be asked, so the existing report rows are left
            // as they are.
            var state = await _host.GetStatusAsync(aiInvestigationId, ct);
            if (string.IsNullOrEmpty(state.BaseUrl)) return;

            var agentReports = await _agent.ListReportsAsync(state.BaseUrl, ct);
            if (agentReports == null || agentReports.Reports.Count == 0) return;

            var existing = await _reportRepo.ListByInvestigationAsync(aiInvestigationId);
            // Agent filenames are compared with stored HtmlPath values regardless of case, so
            // report.html and Report.HTML count as the same report.
            var existingByPath = existing
                .Select(r => r.HtmlPath)
                .Where(p => !string.IsNullOrEmpty(p))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var ar in agentReports.Reports)
            {
                if (string.IsNullOrEmpty(ar.Filename)) continue;
                if (existingByPath.Contains(ar.Filename)) continue;

                // An empty agent name falls back to the filename, and name and path are cut to 255
                // and 1024 characters.
                var name = string.IsNullOrEmpty(ar.Name) ? ar.Filename : ar.Name;
                var row = new TblAiReport
                {
                    AiInvestigationId = aiInvestigationId,
                    Name = Truncate(name, 255),
                    HtmlPath = Truncate(ar.Filename, 1024)
                };
                // A failed create is logged and the loop carries on with the remaining reports;
                // the next read tries it again, because no row matches its filename.
                var created = await _reportRepo.CreateWithDashboardAsync(row);
                if (created == null)
                {
                    _logger.LogWarning(
                        "Failed to ingest agent report {Filename} for AI investigation {AiInvestigationId}",
                        ar.Filename, aiInvestigationId);
                }
            }
        }

        /// <summary>
        /// Null and empty pass through unchanged; otherwise the first maxLength characters are
        /// kept, so ("abcdef", 4) gives "abcd".
        /// </summary>
        private static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Completes with a new empty list whatever the arguments, with no repository, host or
        /// agent call.
        /// </summary>
        public Task<System.Collections.Generic.List<string>> GetOtherOutputFilesAsync(
            Guid tenantId, Guid projectId, Guid aiInvestigationId, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(new System.Collections.Generic.List<string>());
        }

        /// <summary>
        /// Each conversion runs two count queries, inputs then reports, one after the other. A null
        /// CreatedBy becomes Guid.Empty, and DateModified falls back to DateCreated, the same
        /// fallback UpdateAsync uses in its concurrency check.
        /// </summary>
        private async Task<AiInvestigationReturn> ToDto(TblAiInvestigation i) => new()
        {
            AiInvestigationId = i.AiInvestigationId,
            TenantId = i.TenantId,
            ProjectId = i.ProjectId,
            Name = i.Name,
            Description = i.Description,
            ReportingPackage = i.ReportingPackage,
            SandboxPath = i.SandboxPath,
            AgentBackend = i.AgentBackend,
            AgentModel = i.AgentModel,
            LastRunStatus = i.LastRunStatus,
            LastRunStartedAt = i.LastRunStartedAt,
            LastRunFinishedAt = i.LastRunFinishedAt,
            CreatedBy = i.CreatedBy ?? Guid.Empty,
            DateCreated = i.DateCreated,
            DateModified = i.DateModified ?? i.DateCreated,
            InputCount = await _repo.CountInputsAsync(i.AiInvestigationId),
            ReportCount = await _repo.CountReportsAsync(i.AiInvestigationId)
        };
    }
}
