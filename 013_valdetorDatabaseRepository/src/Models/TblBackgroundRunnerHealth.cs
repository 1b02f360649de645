using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One row per (runner, machine). Upserted by each runner at the end of every tick (recording either
/// success or failure). Vital-sign query: SELECT * FROM TblBackgroundRunnerHealth ORDER BY DateModified DESC.
/// </summary>
public partial class TblBackgroundRunnerHealth
{
    /// <summary>
    /// Together with MachineName this names the row, so each machine running the same runner keeps
    /// its own health.
    /// </summary>
    public string RunnerName { get; set; } = null!;

    public string MachineName { get; set; } = null!;

    /// <summary>
    /// Both last-outcome stamps are nullable: a runner that has only ever failed has no
    /// LastSuccessUtc.
    /// </summary>
    public DateTime? LastSuccessUtc { get; set; }

    public DateTime? LastFailureUtc { get; set; }

    public string? LastError { get; set; }

    /// <summary>
    /// Reset or increment on each tick outcome; a growing count with an old LastSuccessUtc marks a
    /// stuck runner.
    /// </summary>
    public int ConsecutiveFailures { get; set; }

    public DateTime DateModified { get; set; }
}
