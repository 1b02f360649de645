/*
 * Makes sure an agent's sandbox has event-log data by sending CSV bytes through AgentApiClient.
 * EnsureUploadedAsync first asks the agent for its state and returns early if a project exists.
 * Otherwise it reads the investigation's inputs from the repository, loads each qualifying dataset
 * through DatasetCsvLoader and uploads it. When no input qualifies, or none of them loads, a
 * generated synthetic CSV is uploaded instead. A rejected upload throws and ends the loop partway,
 * so files sent earlier may already be on the agent.
 */
using Microsoft.Extensions.Logging;
using System.Text;
using valdetor.DatabaseRepository.Implementation.Repositories;

namespace valdetor.Studio.Shared.Services.AiInvestigation;

/// <summary>
/// Uploads an investigation's event log(s) to an agent's sandbox.
///
/// The upload only happens when the agent reports no project yet. Once a
/// project exists, the sandbox is left alone.
/// </summary>
public class SandboxUploader
{
    private readonly AgentApiClient _agent;
    private readonly AiInvestigationInputRepository _inputRepo;
    private readonly DatasetCsvLoader _datasetLoader;
    private readonly ILogger<SandboxUploader> _logger;

    public SandboxUploader(
        AgentApiClient agent,
        AiInvestigationInputRepository inputRepo,
        DatasetCsvLoader datasetLoader,
        ILogger<SandboxUploader> logger)
    {
        _agent = agent;
        _inputRepo = inputRepo;
        _datasetLoader = datasetLoader;
        _logger = logger;
    }

    public async Task EnsureUploadedAsync(
        string agentBaseUrl,
        Guid tenantId,
        Guid aiInvestigationId,
        CancellationToken ct = default)
    {
        var existing = await _agent.GetStateAsync(agentBaseUrl, ct);
        // If the state comes back null, this check is false and the upload goes ahead.
        if (existing?.HasProject == true)
        {
            _logger.LogInformation(
                "Agent at {Url} already has project, skipping upload",
                agentBaseUrl);
            return;
        }

        // Only `dataset` inputs that carry a DatasetId get uploaded.
        var inputs = await _inputRepo.ListByInvestigationAsync(aiInvestigationId);
        // The type match ignores case, so "Dataset" or "DATASET" also qualifies.
        var datasetInputs = inputs
            .Where(i => string.Equals(i.InputType, "dataset", StringComparison.OrdinalIgnoreCase)
                     && i.DatasetId.HasValue)
            .ToList();

        if (datasetInputs.Count == 0)
        {
            await UploadSyntheticAsync(agentBaseUrl, ct);
            return;
        }

        int uploadedCount = 0;
        foreach (var input in datasetInputs)
        {
            // The null-forgiving operator relies on the filter above having kept only inputs that
            // carry a DatasetId.
            var loaded = await _datasetLoader.LoadAsync(
                tenantId, input.DatasetId!.Value, ct);
            // A null load is logged and skipped rather than thrown, so one missing dataset does
            // not block the rest.
            if (loaded is null)
            {
                _logger.LogWarning(
                    "Dataset {DatasetId} could not be loaded for investigation {InvId}; skipping",
                    input.DatasetId, aiInvestigationId);
                continue;
            }

            // The stream wraps the loaded bytes and is disposed at the end of each loop iteration.
            using var ms = new System.IO.MemoryStream(loaded.Value.Bytes);
            var ok = await _agent.UploadFileAsync(agentBaseUrl, loaded.Value.FileName, ms, ct);
            if (!ok)
            {
                // A rejection aborts the whole call: files uploaded in earlier iterations stay on
                // the agent, and the synthetic fallback below does not run.
                throw new InvalidOperationException(
                    $"Agent at {agentBaseUrl} rejected upload of dataset {input.DatasetId} ({loaded.Value.FileName}).");
            }

            _logger.LogInformation(
                "Uploaded {FileName} ({Bytes} bytes) to {Url}",
                loaded.Value.FileName, loaded.Value.Bytes.Length, agentBaseUrl);
            uploadedCount++;
        }

        if (uploadedCount == 0)
        {
            // Every linked dataset failed to load — fall back to synthetic so the
            // agent at least has something to work with on this turn.
            _logger.LogWarning(
                "No dataset inputs were uploadable for investigation {InvId}; falling back to synthetic event log",
                aiInvestigationId);
            await UploadSyntheticAsync(agentBaseUrl, ct);
        }
    }

    /// <summary>
    /// Sends the generated CSV as UTF-8 under the fixed name event_log.csv, and throws on rejection
    /// just as a dataset upload does.
    /// </summary>
    private async Task UploadSyntheticAsync(string agentBaseUrl, CancellationToken ct)
    {
        var csv = SyntheticEventLog();
        using var ms = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(csv));
        var ok = await _agent.UploadFileAsync(agentBaseUrl, "event_log.csv", ms, ct);
        if (!ok)
        {
            throw new InvalidOperationException(
                "Agent at " + agentBaseUrl + " rejected the synthetic upload.");
        }
        _logger.LogInformation("Uploaded synthetic event log to {Url}", agentBaseUrl);
    }

    /// <summary>
    /// Builds a 20-case CSV with the header case_id,activity,timestamp. The fixed seed 42 makes the
    /// approve/reject split repeat from run to run.
    /// </summary>
    private static string SyntheticEventLog()
    {
        var sb = new StringBuilder();
        sb.AppendLine("case_id,activity,timestamp");
        var rng = new Random(42);
        for (int c = 1; c <= 20; c++)
        {
            // Case c starts 4·c hours after the base time. For example, case 3 starts at +12h,
            // with later events at +13h, +14h and +15h. Cases are 4 hours apart and last at most 3
            // hours, so they never overlap.
            var start = new DateTime(2024, 1, 1).AddHours(c * 4);
            // Ids are zero-padded to three digits (c001 to c020). The trailing Z is literal text,
            // while the DateTime itself has an unspecified kind.
            sb.AppendLine($"c{c:D3},Created,{start:yyyy-MM-ddTHH:mm:ssZ}");
            sb.AppendLine($"c{c:D3},Submitted,{start.AddHours(1):yyyy-MM-ddTHH:mm:ssZ}");
            // About 80% of cases get Approved then Closed (four events). The rest end with
            // Rejected (three events).
            if (rng.NextDouble() < 0.8)
            {
                sb.AppendLine($"c{c:D3},Approved,{start.AddHours(2):yyyy-MM-ddTHH:mm:ssZ}");
                sb.AppendLine($"c{c:D3},Closed,{start.AddHours(3):yyyy-MM-ddTHH:mm:ssZ}");
            }
            else
            {
                sb.AppendLine($"c{c:D3},Rejected,{start.AddHours(2):yyyy-MM-ddTHH:mm:ssZ}");
            }
        }
        return sb.ToString();
    }
}
