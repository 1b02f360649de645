namespace valdetor.Engine.EnrichmentAPI;

using System;
using valdetor.Engine.Llm;

/// <summary>
/// Bundle of LLM dependencies made available to enrichment block executors via
/// <see cref="EnrichmentExecutionSettings.Llm"/>.
///
/// <para>
/// Lives in <c>valdetor.Engine.EnrichmentAPI</c> (rather than <c>valdetor.Engine.Llm</c> or
/// the console) because the host constructs it via a <see cref="Func{Exception,String}"/>
/// closure — that closure references console-side helpers (e.g.
/// <c>SearchAndLookupChats.SentenceOfProviderFailure</c>) and must stay on the host side of
/// the boundary. Putting the class in the consumer's project lets the host inject the
/// dependency without inverting the project hierarchy. This mirrors the engine's existing
/// pattern of exposing <c>Func&lt;...&gt;</c> hooks on consumer-side classes
/// (see <c>Log.CacheManager</c> in <c>valdetor.Engine.Helpers</c>).
/// </para>
///
/// <para>
/// There are two shapes:
/// </para>
/// <list type="bullet">
///   <item><b>Ready</b> when the host has the resolved connector + key + prompt —
///   <see cref="Service"/>, <see cref="ModelId"/>, and the failure sentencer are populated,
///   and <see cref="WhyNone"/> is <see langword="null"/>.</item>
///   <item><b>None</b> when no LLM is available, e.g. the Backend is set to None, or the
///   selected connector is missing / has no credential. <see cref="Service"/> and
///   <see cref="ModelId"/> are <see langword="null"/> and <see cref="WhyNone"/> carries a
///   human-readable reason. LLM-aware block executors fail fast with that reason instead of
///   falling back to a cloud entry that would also be missing the credential.</item>
/// </list>
/// </summary>
public sealed class EnrichmentLlm
{
    /// <summary>
    /// Null only for the None shape. SentenceOf relies on that to return null.
    /// </summary>
    private readonly Func<Exception, string> _sentenceOfFailure;

    /// <summary>
    /// The constructor is private so that only the Ready and None factories can create instances.
    /// That keeps exactly one of Service or WhyNone set.
    /// </summary>
    private EnrichmentLlm (ILLMService service, string modelId, string whyNone,
        Func<Exception, string> sentenceOfFailure)
    {
        Service = service;
        ModelId = modelId;
        WhyNone = whyNone;
        _sentenceOfFailure = sentenceOfFailure;
    }

    /// <summary>
    /// A ready-to-use LLM service. <see langword="null"/> when <see cref="WhyNone"/> is set.
    /// </summary>
    public ILLMService Service { get; }

    /// <summary>
    /// Resolved model id for <see cref="Service"/>. <see langword="null"/> when
    /// <see cref="WhyNone"/> is set.
    /// </summary>
    public string ModelId { get; }

    /// <summary>
    /// Populated only on the <see cref="None"/> shape — the reason no LLM is available
    /// (e.g. "Backend is set to None" or "connector '&lt;name&gt;' has no API key"). The block
    /// executor surfaces this verbatim in its own error so the notebook shows exactly why
    /// the LLM call did not happen. <see langword="null"/> when <see cref="Service"/> is set.
    /// </summary>
    public string WhyNone { get; }

    /// <summary>
    /// Creates a "ready" bundle. <paramref name="service"/>, <paramref name="modelId"/>, and
    /// <paramref name="sentenceOfFailure"/> must all be non-null/non-empty.
    /// </summary>
    public static EnrichmentLlm Ready (
        ILLMService service,
        string modelId,
        Func<Exception, string> sentenceOfFailure)
    {
        // All three arguments are checked before construction, so a Ready instance never has a
        // null service, a blank model id or a missing sentencer.
        ArgumentNullException.ThrowIfNull(service);
        ArgumentException.ThrowIfNullOrWhiteSpace(modelId);
        ArgumentNullException.ThrowIfNull(sentenceOfFailure);
        return new EnrichmentLlm(service, modelId, null, sentenceOfFailure);
    }

    /// <summary>
    /// Creates a "None" bundle that block executors recognize as "do not call the LLM, fail
    /// with this reason". <paramref name="whyNone"/> must be a non-empty human-readable
    /// reason that's safe to surface verbatim in the notebook error text.
    /// </summary>
    public static EnrichmentLlm None (string whyNone)
    {
        // A blank reason is rejected because an empty WhyNone would look the same as the Ready
        // shape to a caller that only checks WhyNone.
        ArgumentException.ThrowIfNullOrWhiteSpace(whyNone);
        return new EnrichmentLlm(null, null, whyNone, null);
    }

    /// <summary>
    /// Maps a caught exception from <see cref="Service"/> into a short, human-readable
    /// sentence. Safe to call when this instance is the None shape —
    /// returns <see langword="null"/> in that case (the caller should fail with
    /// <see cref="WhyNone"/> instead).
    /// </summary>
    public string SentenceOf (Exception failure)
    {
        ArgumentNullException.ThrowIfNull(failure);
        // The null-conditional call makes this return null for the None shape instead of throwing.
        // A null failure still throws.
        return _sentenceOfFailure?.Invoke(failure);
    }
}
