/*
 * Four result types for enrichment create, update, delete and notebook create, each built only
 * through its static Success or Failure factory. IsSuccess tells the caller which of the other
 * fields carry meaning. On success the entity fields are filled and the error fields stay null. On
 * failure the error message is set, the entity fields stay null, and the error code is set only
 * when the caller passes one.
 */
using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.Shared.Services;

/// <summary>
/// Result of an enrichment creation operation.
/// </summary>
public class EnrichmentCreationResult
{
    /// <summary>
    /// True only when the object came from Success. When it is false, read ErrorMessage and
    /// ErrorCode, not the entity fields.
    /// </summary>
    public bool IsSuccess { get; set; }
    public TblEnrichment? Enrichment { get; set; }
    public TblDatasetPipeline? Pipeline { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorCode { get; set; }

    /// <summary>
    /// Pipeline is optional: EnrichmentService passes null when no source selector was given, and
    /// also for a copied enrichment.
    /// </summary>
    public static EnrichmentCreationResult Success(TblEnrichment enrichment, TblDatasetPipeline? pipeline = null) => new()
    {
        IsSuccess = true,
        Enrichment = enrichment,
        Pipeline = pipeline
    };

    /// <summary>
    /// EnrichmentService passes a code such as "DATASET_NOT_FOUND" for not-found cases, and no code
    /// when it catches an exception.
    /// </summary>
    public static EnrichmentCreationResult Failure(string error, string? code = null) => new()
    {
        IsSuccess = false,
        ErrorMessage = error,
        ErrorCode = code
    };
}

/// <summary>
/// Result of an enrichment update operation.
/// </summary>
public class EnrichmentUpdateResult
{
    public bool IsSuccess { get; set; }
    public TblEnrichment? Enrichment { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorCode { get; set; }

    public static EnrichmentUpdateResult Success(TblEnrichment enrichment) => new()
    {
        IsSuccess = true,
        Enrichment = enrichment
    };

    public static EnrichmentUpdateResult Failure(string error, string? code = null) => new()
    {
        IsSuccess = false,
        ErrorMessage = error,
        ErrorCode = code
    };
}

/// <summary>
/// Result of an enrichment deletion operation.
/// </summary>
public class EnrichmentDeletionResult
{
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorCode { get; set; }

    /// <summary>
    /// There is no payload, because the enrichment no longer exists once it has been deleted.
    /// </summary>
    public static EnrichmentDeletionResult Success() => new()
    {
        IsSuccess = true
    };

    public static EnrichmentDeletionResult Failure(string error, string? code = null) => new()
    {
        IsSuccess = false,
        ErrorMessage = error,
        ErrorCode = code
    };
}

/// <summary>
/// Result of an enrichment notebook creation operation.
/// </summary>
public class EnrichmentNotebookCreationResult
{
    public bool IsSuccess { get; set; }
    public TblEnrichmentNotebook? Notebook { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorCode { get; set; }

    /// <summary>
    /// Notebook holds the new row, including the NotebookOrder that EnrichmentService worked out.
    /// </summary>
    public static EnrichmentNotebookCreationResult Success(TblEnrichmentNotebook notebook) => new()
    {
        IsSuccess = true,
        Notebook = notebook
    };

    public static EnrichmentNotebookCreationResult Failure(string error, string? code = null) => new()
    {
        IsSuccess = false,
        ErrorMessage = error,
        ErrorCode = code
    };
}
