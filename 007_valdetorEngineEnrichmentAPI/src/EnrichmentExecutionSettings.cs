namespace valdetor.Engine.EnrichmentAPI;

using System;
using System.IO;

/// <summary>
/// Per-run context passed to every block: the run and enrichment ids, the working directory and
/// optional LLM access.
/// </summary>
public class EnrichmentExecutionSettings
{
    /// <summary>
    /// The unique Id that identifies this enrichment execution.
    /// </summary>
    public Guid ExecutionId { get; set; }

    /// <summary>
    /// The unique Id that identifies the enrichment block being executed.
    /// </summary>
    public Guid EnrichmentId { get; set; }

    /// <summary>
    /// Root directory for block working folders and saved model files.
    /// </summary>
    public string ProjectDir { get; set; }

    /// <summary>
    /// Optional LLM handle supplied by the host so block executors that need LLM access
    /// (e.g. the Direct LLM Query enrichment) can use the same backend + system-prompt
    /// state the rest of the app uses. When null (e.g. inside unit tests), LLM-aware ops
    /// fall back to constructing their own service from the connector's API key + URL via
    /// FactoryFactory.CreateLLMService.
    /// </summary>
    public EnrichmentLlm Llm { get; set; }

    /// <summary>
    /// The default constructor creates new ids and a relative directory name, so files land under
    /// the process's current working directory.
    /// </summary>
    public EnrichmentExecutionSettings ()
    {
        EnrichmentId = Guid.NewGuid ();
        ExecutionId = Guid.NewGuid ();
        ProjectDir = @"ProjectTempDir";
    }

    /// <summary>
    /// Unlike the default constructor, this one leaves Llm unset; it stays null until the host
    /// assigns it.
    /// </summary>
    public EnrichmentExecutionSettings (string projectDir, Guid enrichmenId, Guid executionId)
    {
        ProjectDir = projectDir;
        ExecutionId = executionId;
        EnrichmentId = enrichmenId;
    }

    /// <summary>
    /// The directory where a specific enrichment block will be saved or read when it's being created
    /// or it will be executed.
    /// </summary>
    /// <param name="enrichmentBlockId"></param>
    /// <returns></returns>
    public string GetEnrichmentBlockExecutionDir (Guid enrichmentBlockId)
    {
        // The folder depends on the run id as well as the block id, so every run gets its own
        // folder. For example, ProjectDir/EBlocks/{ExecutionId}/{blockId}.
        return Path.Combine (ProjectDir, "EBlocks", ExecutionId.ToString (), enrichmentBlockId.ToString ());
    }

    /// <summary>
    /// Model folders are keyed only by model id, not by run, so a model saved by one run can be
    /// read by later runs.
    /// </summary>
    public static string GetEnrichmentModelDirectory (string projectDir, Guid enrichmentModelId)
    {
        return Path.Combine (projectDir, "EModels", enrichmentModelId.ToString ());
    }

    public static string GetEnrichmentModelFile (string projectDir, Guid enrichmentModelId)
    {
        // Every model is stored under the same fixed file name inside its own folder.
        return Path.Combine (GetEnrichmentModelDirectory (projectDir, enrichmentModelId), "model.zip");
    }
}
