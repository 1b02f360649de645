using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Links a Microsoft Teams directory tenant (Entra ID tenant id) to a valdetor tenant + API key.
/// One row per Teams tenant that consented to the valdetor bot install. Owned by the assistant /
/// Teams-bot layer — valdetor-next only stores it as an opaque row and never interprets it.
/// </summary>
public partial class TblBotTenantConfig
{
    /// <summary>
    /// Surrogate key; TeamsTenantId is the value the bot looks rows up by.
    /// </summary>
    public Guid BotTenantConfigId { get; set; }

    /// <summary>
    /// Claimed Entra ID (Azure AD) tenant id the Teams bot runs under. The inbound Bot Framework JWT
    /// proves the caller effectively admin-consented in this exact tenant, which is what makes the
    /// mapping to a valdetor tenant safe.
    /// </summary>
    public string TeamsTenantId { get; set; } = null!;

    /// <summary>
    /// The key used on behalf of the Teams tenant; it must belong to ValdetorTenantId for requests
    /// to succeed.
    /// </summary>
    public string ValdetorApiKey { get; set; } = null!;

    public Guid ValdetorTenantId { get; set; }

    public string? TenantName { get; set; }

    public string? ConfiguredBy { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }
}
