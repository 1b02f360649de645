/*
 * Event payload that wraps a single Exception instance for its subscribers.
 */
using System;

namespace valdetor.Shared.Events;

public class ShowExceptionDialogEvent
{
    public Exception Exception { get; set; }
}
