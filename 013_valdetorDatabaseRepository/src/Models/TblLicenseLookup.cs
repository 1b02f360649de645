using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the tblLicenseLookup table in ValdetorAdmin database.
/// Used to lookup which tenant owns a given license ID.
/// Stored in ValdetorAdmin database but repository is in DatabaseRepository to avoid circular dependencies.
/// </summary>
public partial class TblLicenseLookup
{
    /// <summary>
    /// The 22-character license ID (primary key).
    /// </summary>
    public string LicenseId { get; set; }

    /// <summary>
    /// The 27-character license key.
    /// </summary>
    public string LicenseKey { get; set; }

    /// <summary>
    /// The email address of the customer who owns this license.
    /// </summary>
    public string CustomerEmail { get; set; }

    /// <summary>
    /// The expiry date of the license (null if no expiry).
    /// </summary>
    public DateTime? LicenseExpiry { get; set; }

    /// <summary>
    /// The last time this license was checked/validated.
    /// </summary>
    public DateTime? LicenseLastCheck { get; set; }

    /// <summary>
    /// Indicates if this is a trial license.
    /// </summary>
    public bool? IsTrial { get; set; }

    /// <summary>
    /// The valdetor product ID that the license is associated with
    /// </summary>
    public long? ProductId { get; set; }

    /// <summary>
    /// The cached product name
    /// </summary>
    public string ProductName { get; set; }

}
