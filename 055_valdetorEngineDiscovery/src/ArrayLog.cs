/*
 * Keeps a log of traces in which a repeated trace is stored once, with a count for each distinct
 * trace. The constructor feeds every input trace through AddTrace. Traces then lists the distinct
 * traces in the order each first appeared.
 */
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Discovery.InductiveMiner;

public class ArrayLog<TVertex> : ILog<TVertex> {
    private readonly List<IEnumerable<TVertex>> _traces;
    private readonly Dictionary<IEnumerable<TVertex>, int> _traceCounts;

    public IEnumerable<IEnumerable<TVertex>> Traces {
        get { return _traces; }
    }

    public ArrayLog(IEnumerable<IEnumerable<TVertex>> traces) {
        _traceCounts = new Dictionary<IEnumerable<TVertex>, int>(new SequenceEqualityComparer<TVertex>());
        _traces = new List<IEnumerable<TVertex>>();
        foreach (var trace in traces) {
            AddTrace(trace);
        }
    }

    public void AddTrace(IEnumerable<TVertex> trace) {
        // _traceCounts uses SequenceEqualityComparer, so a trace it treats as equal to an earlier
        // one only raises that count and is not appended again. For example, the input A,B then
        // A,B gives one entry with count 2.
        if (!_traceCounts.ContainsKey(trace)) {
            _traces.Add(trace);
            _traceCounts[trace] = 1;
        } else {
            _traceCounts[trace]++;
        }
    }

    public static List<List<string>> ConvertToStandardTraces(ArrayLog<string> log) {
        var convertedList = new List<List<string>>();
        foreach (var innerEnumerable in log.Traces) {
            convertedList.Add(innerEnumerable.ToList());
        }
        return convertedList;
    }
}
