namespace valdetor.DatabaseRepository.Implementation;

/// <summary>
/// The resolved AI mode the engine sees at call time. Operator's stored choice
/// can only be ValdetorAi or OwnModels; the effective value can additionally be Off
/// when the deployment has no shared AI key configured at server scope.
/// </summary>
public enum AiChoice
{
    /// <summary>
    /// The stored operator choice may only be ValdetorAi or OwnModels.
    /// </summary>
    ValdetorAi = 0,
    OwnModels = 1,
    /// <summary>
    /// Off is never stored; it only appears in the resolved value when no server-scope key exists.
    /// </summary>
    Off = 2
}

/// <summary>
/// Which layer the resolved AI mode came from. Lets the UI render
/// "Using valdetor AI (set by your administrator)" vs "Using your own models".
/// </summary>
public enum AiChoiceOrigin
{
    /// <summary>
    /// Row exists in tbl_tenant_ai — operator made an explicit choice.
    /// </summary>
    TenantChoice = 0,

    /// <summary>
    /// No tenant row but tenant has at least one [PREFIX]_API / [PREFIX]_KEY_URL
    /// secret — they're already using their own models.
    /// </summary>
    TenantOwnModels = 1,

    /// <summary>
    /// No tenant signal — fall through to server-scope: configured by the
    /// streamlit admin, applies to every tenant by default.
    /// </summary>
    Server = 2
}

/// <summary>
/// Trust signal returned by <see cref="Repositories.SecretVaultRepository.GetAiSettings"/>.
/// Tells callers (incident drilldown, importance drilldown) WHY they got the
/// ChoiceOrigin they got, so the banner can say "Using valdetor AI (set by
/// your administrator)" vs "Using valdetor AI (default)" vs "Using your own
/// models". Tenant_BYOM and Server source rows look identical otherwise.
/// </summary>
public enum AiSettingsSource
{
    /// <summary>
    /// Trust from a tbl_tenant_ai row.
    /// </summary>
    Tenant = 0,

    /// <summary>
    /// Trust from server-scope SecretVault atoms.
    /// </summary>
    Server = 1
}
