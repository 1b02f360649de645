/*
 * Logs one visit by a user to a screen of a tenant's PI project, with the resulting status code
 * and visit time.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblPiScreenVisit
{
    public Guid PiScreenVisitId { get; set; }

    public Guid TenantId { get; set; }

    public Guid PiProjectId { get; set; }

    /// <summary>
    /// Email address of the signed-in user.
    /// </summary>
    public string UserId { get; set; }

    public string UserName { get; set; }

    public string Screen { get; set; }

    public int StatusCode { get; set; }

    public DateTime DateVisited { get; set; }
}
