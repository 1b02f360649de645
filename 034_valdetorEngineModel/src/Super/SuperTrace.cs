/*
 * One trace as a sequence of strings that can be enumerated directly; the record's equality
 * compares the array reference, not its contents.
 */
using System.Collections;
using System.Collections.Generic;

namespace valdetor.Engine.Model.Super
{
    public record SuperTrace(string[] Trace) : IEnumerable<string>
    {
        public IEnumerator<string> GetEnumerator()
        {
            return ((IEnumerable<string>)Trace).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
