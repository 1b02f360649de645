/*
 * Logs one action taken on a gateway job, with its source, notes, creation time and the job row.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblGatewayJobAction
{
    public Guid JobActionId { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid JobId { get; set; }

    public string Action { get; set; }

    public string Source { get; set; }

    public string Notes { get; set; }

    public virtual TblGatewayJob Job { get; set; }
}
