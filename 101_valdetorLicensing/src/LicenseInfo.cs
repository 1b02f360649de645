using System;
using System.Text.Json;

namespace valdetor.Licensing;

/// <summary>
/// Represents license information.
/// </summary>
/// <param name="LicenseId">The unique identifier for the license.</param>
/// <param name="IsTrial">Indicates whether this is a trial license.</param>
/// <param name="UserEmail">The email address of the user who owns this license.</param>
/// <param name="ValidityPeriod">The expiration date of the license, or null if none is set.</param>
public record LicenseInfo (
    ulong LicenseId,
    bool IsTrial,
    string UserEmail,
    DateTime? ValidityPeriod
    );
