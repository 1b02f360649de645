using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// API key for a PI project. Only the hash is stored (plaintext is shown
/// once at creation). Keys are scoped to their own PI project; the API
/// validates HTTP Basic Auth presented to the project's internal URL.
/// </summary>
public partial class TblPiProjectKey
{
    /// <summary>
    /// A key is valid until DateRevoked is set; revoking leaves the row in place.
    /// </summary>
    public Guid PiProjectKeyId { get; set; }

    public Guid PiProjectId { get; set; }

    public Guid TenantId { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Hex SHA-256 of the plaintext key.
    /// </summary>
    public string KeyHash { get; set; }

    /// <summary>
    /// The short lookup prefix (first 8 chars) used to find candidate rows.
    /// </summary>
    public string KeyPrefix { get; set; }

    public Guid? CreatedBy { get; set; }

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Updated when the key is used, so it shows the key's last use.
    /// </summary>
    public DateTime? DateLastUsed { get; set; }

    public DateTime? DateRevoked { get; set; }

    public Guid? RevokedBy { get; set; }
}
