/*
 * Event payload carrying a sequence of SuperConformanceIssue items; its parameterless constructor
 * leaves that sequence null.
 */
using valdetor.Engine.Model.Super;
using System.Collections.Generic;

namespace valdetor.Shared.Events;

public class ShowConformanceIssuesEvent
{
    public ShowConformanceIssuesEvent()
    {
    }

    public IEnumerable<SuperConformanceIssue> ConformanceIssues { get; set; }


}
