/*
 * Pairs the next run time with the current time, each in both UTC and local form.
 */
using System;

namespace valdetor.AutomatedActions.Models;

public record NextRuntimeResult
{
    public DateTime NextRunTimeUtc { get; set; }
    public DateTime CurrentTimeLocal { get; set; }
    public DateTime NextRunTimeLocal { get; set; }
    /// <summary>
    /// Settable only within this assembly.
    /// </summary>
    public DateTime CurrentTimeUtc { get; internal set; }
}
