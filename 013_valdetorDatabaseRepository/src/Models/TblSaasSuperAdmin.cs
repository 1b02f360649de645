using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// valdetor staff email added to the super admin list on the Software-as-a-Service usage server.
/// </summary>
public class TblSaasSuperAdmin
{
    /// <summary>
    /// One row per staff email on the list.
    /// </summary>
    public Guid SuperAdminId { get; set; }

    public string Email { get; set; }

    public string AddedBy { get; set; }

    public DateTime DateAdded { get; set; }
}
