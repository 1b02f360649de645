/*
 * Record of tenant identity and display details, carried by ExecutionParameters.TenantInfo.
 */
using System;

namespace valdetor.Engine.Actions.Models;

public record TenantInfo
{
    /// <summary>
    /// Required members: every object initializer must set Id and Name.
    /// </summary>
    public required Guid Id { get; set; }
    public required string Name { get; set; }
    public string DisplayName { get; set; }
    public string BaseCurrencyCode { get; set; }
}
