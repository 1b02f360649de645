/*
 * Exposes a case view as an event log of activity names.
 */
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery.InductiveMiner.Utilities;

public class SuperLogAdapter : ILog<string>
{
    private readonly SuperCaseView CaseView;

    public SuperLogAdapter(SuperCaseView caseView)
    {
        CaseView = caseView;
    }

    /// <summary>
    /// Each row becomes one trace of its events' activities in event order, and the arrays are
    /// rebuilt on every read.
    /// </summary>
    public IEnumerable<IEnumerable<string>> Traces => CaseView.Rows.Select(superCaseView => superCaseView.Events.Select(e => e.Activity).ToArray()).ToArray();
}
