/*
 * Wraps a public list of ConsoleInstance settings, which the constructor creates empty.
 */
using System.Collections.Generic;

namespace solvoVex
{
    public class ConsoleInstanceList
    {
		public List<ConsoleInstance> List;

		public ConsoleInstanceList()
		{
			List = new List<ConsoleInstance>();
		}
	}
}
